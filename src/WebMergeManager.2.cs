/*
 * Carries a downloaded record's people, facts, citations, notes and media into the open family
 * tree database. The constructor gives each record person a WebMergePerson entry: the focus person
 * is set to Merge against the database's current person, and everyone else to Ignore. It also
 * starts a background matcher that scores record people against the current person's relatives,
 * and a background load of existing place names. Callers then change each person through the
 * MakePersonAction and relationship query methods, which store their choices in the nested
 * MergePeople store. PerformMerge walks that store once, merging facts, creating people and
 * relationships, and attaching citations, notes, media and places through shared helpers and
 * per-instance caches, while raising status, progress and completion events.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

using FTM.Services;
using FTM.Shared;

using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;

using WebServiceProxies;

using KinshipRole = TaldaTor.Shared.KinshipRole;
#endregion

namespace FTM.Research
{
    /// <summary>
    /// Holds one merge session for a single record. The instance is also the download service
    /// provider that AttachMedia hands to DownloadMediaHelper when fetching citation images.
    /// </summary>
    public class WebMergeManager : DownloadMediaServiceProvider
    {
        /// <summary>
        /// Signature of OnCitationAdded, raised once at the end of PerformMerge with the last
        /// citation attached.
        /// </summary>
        public delegate void CitationAdded(ICitation citation);
        /// <summary>
        /// Signature of OnPlaceAdded, raised once at the end of PerformMerge with the last place
        /// set on a merged fact.
        /// </summary>
        public delegate void PlaceAdded(IPlace place);

        /// <summary>
        /// Database of the tree being merged into; members named "ftm" or "FTM" here refer to its
        /// people and relationships.
        /// </summary>
        private IDataService _dbManager;
        /// <summary>
        /// Downloaded record that supplies the people, their roles, their clans and the focus
        /// person to merge.
        /// </summary>
        private Record _mergeRecord;
        /// <summary>
        /// Per-record-person merge decisions, keyed by record person ID.
        /// </summary>
        private MergePeople _mergePeople;
        private ILocatorService _locatorService;
        /// <summary>
        /// Stays Undefined until it is set through FocusPersonSex or resolved lazily by
        /// GetNewRelationships. It decides whether the focus person takes the Primary or the
        /// Secondary slot in new couple relationships.
        /// </summary>
        private Sex _focusPersonSex = Sex.Undefined;

        #region Constructors

        /// <summary>
        /// The order of steps matters. _mergePeople must exist before InitializeManager fills it,
        /// and _placeCacheThread must be started before any CreatePlace call, because CreatePlace
        /// joins it. The matcher runs alongside InitializeManager but writes only
        /// _mostLikelyPeople, so until it finishes MostLikelyPerson returns null for people it has
        /// not reached.
        /// </summary>
        public WebMergeManager(IDataService dbManager, ILocatorService locatorService, Record mergeRecord)
        {
            _locatorService = locatorService;
            _mergePeople = new MergePeople();

            _dbManager = dbManager;
            _mergeRecord = mergeRecord;

            // InitMatcher builds the MergeMatch and then starts MatchPeople on a further thread,
            // so the constructor returns without waiting for any scoring.
            Thread tMatchPeople = new Thread(InitMatcher) { IsBackground = true };
            tMatchPeople.Start();

            // Runs synchronously, so every record person has a WebMergePerson entry before the
            // constructor returns.
            InitializeManager();

            // Loads existing place names into _placeLookup in the background. CreatePlace blocks
            // on Join until this finishes, so its lookups never see a half-filled cache.
            _placeCacheThread = new Thread(LoadPlaceCache);
            _placeCacheThread.IsBackground = true;
            _placeCacheThread.Start();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Sets FocusPersonSex.
        /// </summary>
        public Sex FocusPersonSex
        {
            // Write-only. Any value other than Undefined stops GetNewRelationships from looking
            // the sex up itself.
            set { _focusPersonSex = value; }
        }

        /// <summary>
        /// Gets or sets whether domain specific notes should be merged from people in the import.
        /// </summary>
        public bool MergeNotes { get; set; }

        /// <summary>
        /// Gets or sets whether domain specific media should be merged from people in the import.
        /// </summary>
        public bool MergeMedia { get; set; }

        #endregion Properties

        #region Internal Methods

        /// <summary>
        /// Returns the stored merge facts, or a fresh empty list when there are none. An unknown ID
        /// yields a default WebMergePerson whose MergeFacts is null, so that case also gets the
        /// empty list.
        /// </summary>
        internal List<MergeFact> GetMergeFacts(PersonID mergePersonID)
        {
            WebMergePerson thePerson = _mergePeople.GetMergePeople(mergePersonID);
            if (thePerson.MergeFacts != null)
            {
                return thePerson.MergeFacts;
            }

            return new List<MergeFact>();
        }

        /// <summary>
        /// Resolves the database person chosen for a record person. Only Merge entries keep a
        /// non-default FTMPersonID, because New and Ignore reset it.
        /// </summary>
        internal IPerson GetMatchingHostPerson(PersonID mergePersonID)
        {
            WebMergePerson thePerson = _mergePeople.GetMergePeople(mergePersonID);
            return _dbManager.People.Get(thePerson.FTMPersonID);
        }

        /// <summary>
        /// Swaps in edited facts matched by fact ID; MergePeople.UpdatePersonMergeFacts does the
        /// matching.
        /// </summary>
        internal void UpdatePersonMergeFacts(PersonID personID, List<MergeFact> mergeFacts)
        {
            _mergePeople.UpdatePersonMergeFacts(personID, mergeFacts);
        }

        /// <summary>
        /// For an unknown ID this returns the Action of a default WebMergePerson.
        /// </summary>
        internal MergePersonOption GetMergeOption(PersonID mergePersonID)
        {
            return _mergePeople.GetMergePeople(mergePersonID).Action;
        }

        internal List<PersonID> GetFtmPeopleAssignedToMerge()
        {
            return _mergePeople.GetFtmPeoplsAssignedToMerge();
        }

        /// <summary>
        /// Collects the distinct existing database relationships that other record people were
        /// assigned to as New entries, filtered by role. For a non-child role it keeps those of
        /// people with the same role; for the child role it keeps those of fathers and mothers,
        /// since a child joins its parents' couple. The person asked about is skipped. Example: if
        /// the record mother is New under relationship R and a child asks, the result is [R].
        /// </summary>
        internal List<IRelationship> GetInverseFtmRelationships(PersonID mergePersonID, string role)
        {
            List<IRelationship> relationShips = new List<IRelationship>();

            // Only New entries with a valid existing relationship appear in this map, because
            // Merge and Ignore reset FTMRelationshipID.
            var ftmRelationships = _mergePeople.GetFtmRelationships();
            if (!KinshipRole.Match(role, KinshipRole.Child))
            {
                foreach (PersonID personID in ftmRelationships.Keys)
                {
                    if (personID == mergePersonID)
                    {
                        continue;
                    }

                    // The Contains check keeps a relationship shared by several record people from
                    // being listed twice.
                    if (KinshipRole.Match(_mergeRecord.GetRole(personID), role) && !relationShips.Contains(_dbManager.Relationships.Get(ftmRelationships[personID])))
                    {
                        relationShips.Add(_dbManager.Relationships.Get(ftmRelationships[personID]));
                    }
                }
            }
            else
            {
                foreach (PersonID personID in ftmRelationships.Keys)
                {
                    if (personID == mergePersonID)
                    {
                        continue;
                    }

                    if (KinshipRole.Match(_mergeRecord.GetRole(personID), KinshipRole.Father) || KinshipRole.Match(_mergeRecord.GetRole(personID), KinshipRole.Mother))
                    {
                        if (!relationShips.Contains(_dbManager.Relationships.Get(ftmRelationships[personID])))
                        {
                            relationShips.Add(_dbManager.Relationships.Get(ftmRelationships[personID]));
                        }
                    }
                }
            }

            return relationShips;
        }

        /// <summary>
        /// Zero unless the person is New without an existing relationship; MergePeople hands out
        /// these indexes.
        /// </summary>
        internal int GetSelectedNewRelationshipID(PersonID mergePersonID)
        {
            return _mergePeople.GetMergePeople(mergePersonID).NewRelationshipID;
        }

        internal RelationshipID GetSelectedFtmRelationshipID(PersonID mergePersonID)
        {
            return _mergePeople.GetMergePeople(mergePersonID).FTMRelationshipID;
        }

        /// <summary>
        /// Builds provisional relationships from the New people that have no existing relationship,
        /// grouped by their NewRelationshipID. It then trims them to those a person in the given
        /// role could belong to. When the person is not yet placed in any of them, it appends an
        /// empty placeholder with ID 0. The IDs of the returned in-memory Relationship objects are
        /// these grouping indexes, not database IDs; MostLikelyRelationship matches them by casting
        /// NewRelationshipID.
        /// </summary>
        internal List<IRelationship> GetNewRelationships(PersonID personID, string role)
        {
            // Resolves the focus sex once, from the database's current person first and then from
            // the record's focus person. The result is cached in the field for later calls and for
            // PerformMerge.
            if (_focusPersonSex == Sex.Undefined)
            {
                _focusPersonSex = _dbManager.People.Get(_dbManager.CurrentPerson).Sex;

                if (_focusPersonSex == Sex.Undefined)
                {
                    _focusPersonSex = _mergeRecord.FocusPerson.Sex;
                }
            }

            var newRelationships = new Dictionary<int, IRelationship>();
            var peopleAndNewRelationships = _mergePeople.GetNewRelationships();
            foreach (PersonID peopleID in peopleAndNewRelationships.Keys)
            {
                string theRole = _mergeRecord.GetRole(peopleID);
                IRelationship thisRelationShip = null;

                // A later person with the same index joins the relationship already started: a
                // father goes to Primary, a mother to Secondary, a spouse to Secondary if it is
                // free and otherwise Primary, and a child to the children.
                if (newRelationships.TryGetValue(peopleAndNewRelationships[peopleID], out thisRelationShip))
                {
                    if (KinshipRole.Match(theRole, KinshipRole.Father))
                    {
                        thisRelationShip.Primary = _mergeRecord.People.Get(peopleID);
                    }
                    else if (KinshipRole.Match(theRole, KinshipRole.Mother))
                    {
                        thisRelationShip.Secondary = _mergeRecord.People.Get(peopleID);
                    }
                    else if (KinshipRole.Match(theRole, KinshipRole.Spouse))
                    {
                        if (thisRelationShip.Secondary == null)
                        {
                            thisRelationShip.Secondary = _mergeRecord.People.Get(peopleID);
                        }
                        else
                        {
                            thisRelationShip.Primary = _mergeRecord.People.Get(peopleID);
                        }
                    }
                    else if (KinshipRole.Match(theRole, KinshipRole.Child))
                    {
                        thisRelationShip.AddChild(_mergeRecord.People.Get(peopleID));
                    }

                    // This reassigns the same object; the dictionary entry already refers to it.
                    newRelationships[peopleAndNewRelationships[peopleID]] = thisRelationShip;
                }
                else
                {
                    // The first person for an index makes the focus person fill the other side.
                    // Parents get the focus person as their child; a spouse or child puts the
                    // focus person on Primary when the focus sex is Male, else on Secondary.
                    // Example: focus Male and record spouse S give Primary = focus and Secondary =
                    // S.
                    thisRelationShip = new Relationship((RelationshipID)peopleAndNewRelationships[peopleID], null, null, new List<IChild>());
                    if (KinshipRole.Match(theRole, KinshipRole.Father))
                    {
                        thisRelationShip.Primary = _mergeRecord.People.Get(peopleID);
                        thisRelationShip.AddChild(_mergeRecord.FocusPerson);
                    }
                    else if (KinshipRole.Match(theRole, KinshipRole.Mother))
                    {
                        thisRelationShip.Secondary = _mergeRecord.People.Get(peopleID);
                        thisRelationShip.AddChild(_mergeRecord.FocusPerson);
                    }
                    else if (KinshipRole.Match(theRole, KinshipRole.Spouse))
                    {
                        if (_focusPersonSex == Sex.Male)
                        {
                            thisRelationShip.Primary = _mergeRecord.FocusPerson;
                            thisRelationShip.Secondary = _mergeRecord.People.Get(peopleID);
                        }
                        else
                        {
                            thisRelationShip.Primary = _mergeRecord.People.Get(peopleID);
                            thisRelationShip.Secondary = _mergeRecord.FocusPerson;
                        }
                    }
                    else if (KinshipRole.Match(theRole, KinshipRole.Child))
                    {
                        if (_focusPersonSex == Sex.Male)
                        {
                            thisRelationShip.Primary = _mergeRecord.FocusPerson;
                        }
                        else
                        {
                            thisRelationShip.Secondary = _mergeRecord.FocusPerson;
                        }

                        thisRelationShip.AddChild(_mergeRecord.People.Get(peopleID));
                    }
                    newRelationships.Add(thisRelationShip.ID, thisRelationShip);
                }
            }

            // relationShips is trimmed while the copy checkRelationShips is iterated, so removals
            // do not disturb the loop.
            var relationShips = new List<IRelationship>(newRelationships.Values);
            // trim the list to what could possibly be set
            var checkRelationShips = new List<IRelationship>(newRelationships.Values);
            // Stays true unless some kept relationship already holds personID in the slot for the
            // role. When it stays true, the placeholder below is added.
            bool matchMergePersonID = true;
            for (int i = 0; i < checkRelationShips.Count; i++)
            {
                IRelationship theRelationShip = checkRelationShips[i];
                // True when the relationship is the focus person's parents, meaning its Primary is
                // a record father or its Secondary is a record mother.
                bool focusesFather = false;
                if (theRelationShip.Primary != null && KinshipRole.Match(_mergeRecord.GetRole(theRelationShip.Primary.ID), KinshipRole.Father))
                {
                    focusesFather = true;
                }

                if (theRelationShip.Secondary != null && KinshipRole.Match(_mergeRecord.GetRole(theRelationShip.Secondary.ID), KinshipRole.Mother))
                {
                    focusesFather = true;
                }

                // For the Father role, a parent relationship survives only if its Primary is empty
                // or is this person; non-parent relationships are removed. Example: relationship
                // #1 has father F and the focus person as child. Asking for F keeps #1 and clears
                // the flag; asking for another father G removes #1 and leaves the flag set.
                if (KinshipRole.Match(role, KinshipRole.Father))
                {
                    if (focusesFather)
                    {
                        if (theRelationShip.Primary != null && !EqualityComparer<IPerson>.Default.Equals(theRelationShip.Primary, _mergeRecord.People.Get(personID)))
                        {
                            relationShips.Remove(theRelationShip);
                        }
                        else if (EqualityComparer<IPerson>.Default.Equals(theRelationShip.Primary, _mergeRecord.People.Get(personID)))
                        {
                            matchMergePersonID = false;
                        }
                    }
                    else
                    {
                        relationShips.Remove(theRelationShip);
                    }
                }
                else if (KinshipRole.Match(role, KinshipRole.Mother))
                {
                    // Mother mirrors the father case, using Secondary.
                    if (focusesFather)
                    {
                        if (theRelationShip.Secondary != null && !EqualityComparer<IPerson>.Default.Equals(theRelationShip.Secondary, _mergeRecord.People.Get(personID)))
                        {
                            relationShips.Remove(theRelationShip);
                        }
                        else if (EqualityComparer<IPerson>.Default.Equals(theRelationShip.Secondary, _mergeRecord.People.Get(personID)))
                        {
                            matchMergePersonID = false;
                        }
                    }
                    else
                    {
                        relationShips.Remove(theRelationShip);
                    }
                }
                else if (KinshipRole.Match(role, KinshipRole.Spouse))
                {
                    // For the Spouse role, parent relationships are dropped. A couple with both
                    // partners set is kept only when personID is one of them, and a couple with a
                    // free slot stays as a candidate.
                    if (focusesFather)
                    {
                        relationShips.Remove(theRelationShip);
                    }
                    else if (theRelationShip.Primary != null && theRelationShip.Secondary != null)
                    {
                        if (theRelationShip.Primary.ID != personID && theRelationShip.Secondary.ID != personID)
                        {
                            relationShips.Remove(theRelationShip);
                        }
                        else
                        {
                            matchMergePersonID = false;
                        }
                    }
                }
                else if (KinshipRole.Match(role, KinshipRole.Child))
                {
                    // For the Child role, parent relationships are dropped. Any relationship that
                    // already lists personID as a child clears the flag, even one that was just
                    // removed above.
                    if (focusesFather)
                    {
                        relationShips.Remove(theRelationShip);
                    }

                    foreach (IChild child in theRelationShip.GetChildren(true))
                    {
                        if (child.Person != null && child.Person.ID == personID)
                        {
                            matchMergePersonID = false;
                            break;
                        }
                    }
                }
            }

            // The ID 0 placeholder offers the person a relationship of their own. The focus person
            // is pre-placed as the child for a parent role, or by focus sex for the spouse and
            // child roles.
            if (matchMergePersonID)
            {
                WebMergePerson mergePerson = _mergePeople.GetMergePeople(personID);

                Relationship relationship = new Relationship((RelationshipID)0, null, null, new List<IChild>());
                if (KinshipRole.Match(role, KinshipRole.Parent))
                {
                    relationship.AddChild(_mergeRecord.FocusPerson);
                }
                else if (KinshipRole.Match(role, KinshipRole.Spouse))
                {
                    if (_focusPersonSex == Sex.Male)
                    {
                        relationship.Primary = _mergeRecord.FocusPerson;
                    }
                    else
                    {
                        relationship.Secondary = _mergeRecord.FocusPerson;
                    }
                }
                else if (KinshipRole.Match(role, KinshipRole.Child))
                {
                    if (_focusPersonSex == Sex.Male)
                    {
                        relationship.Primary = _mergeRecord.FocusPerson;
                    }
                    else
                    {
                        relationship.Secondary = _mergeRecord.FocusPerson;
                    }
                }

                relationShips.Add(relationship);
            }

            return relationShips;
        }

        internal IPerson GetSelectedFtmPerson(PersonID personID)
        {
            WebMergePerson person = _mergePeople.GetMergePeople(personID);
            return _dbManager.People.Get(person.FTMPersonID);
        }

        internal void IgnoreMergePerson(PersonID mergePersonID)
        {
            _mergePeople.MakePersonActionIgnore(mergePersonID);
        }

        /// <summary>
        /// Plans each fact of the record person against the chosen database person. A spouse or
        /// parent also gets its first clan's couple facts planned against a database relationship.
        /// For a parent that is the chosen person's preferred relationship. For a spouse it is the
        /// first relationship of the current person that has the chosen person as a partner, or
        /// null if there is none.
        /// </summary>
        internal void MakePersonActionMerge(PersonID mergePersonID, PersonID ftmPersonID)
        {
            var mFacts = InitializeMergeFacts(_mergeRecord.People.Get(mergePersonID), _dbManager.People.Get(ftmPersonID));

            if (KinshipRole.Match(_mergeRecord.GetRole(mergePersonID), KinshipRole.Spouse) || KinshipRole.Match(_mergeRecord.GetRole(mergePersonID), KinshipRole.Parent))
            {
                IRelationship theRelationship = _dbManager.People.Get(ftmPersonID).GetPreferredRelationship();
                if (KinshipRole.Match(_mergeRecord.GetRole(mergePersonID), KinshipRole.Spouse))
                {
                    // The preferred relationship is not used for a spouse; a null relationship
                    // makes each couple fact default to Preferred with all keep flags.
                    theRelationship = null;
                    IPerson ftmPerson = _dbManager.People.Get(ftmPersonID);
                    foreach (IRelationship rel in _dbManager.People.Get(_dbManager.CurrentPerson).GetRelationships())
                    {
                        if (EqualityComparer<IPerson>.Default.Equals(rel.Primary, ftmPerson) || EqualityComparer<IPerson>.Default.Equals(rel.Secondary, ftmPerson)) 
                        {
                            theRelationship = rel;
                            break;
                        }
                    }
                }

                // Only the person's first clan supplies the relationship facts.
                mFacts.AddRange(InitializeMergeFacts(_mergeRecord.GetClans(mergePersonID)[0], theRelationship));
            }
            _mergePeople.MakePersonActionMerge(mergePersonID, ftmPersonID, mFacts);
        }

        /// <summary>
        /// Plans the person's facts against no database counterpart, so each usable fact is flagged
        /// Preferred with its sources, media and notes kept. A spouse or parent also has the first
        /// clan's facts planned against the chosen existing relationship. MergePeople decides the
        /// final NewRelationshipID.
        /// </summary>
        internal void MakePersonActionNew(PersonID mergePersonID, RelationshipID ftmRelationshipID, int newRelationshipID)
        {
            var mFacts = InitializeMergeFacts(_mergeRecord.People.Get(mergePersonID), null);

            if (KinshipRole.Match(_mergeRecord.GetRole(mergePersonID), KinshipRole.Spouse) || KinshipRole.Match(_mergeRecord.GetRole(mergePersonID), KinshipRole.Parent))
            {
                mFacts.AddRange(InitializeMergeFacts(_mergeRecord.GetClans(mergePersonID)[0], _dbManager.Relationships.Get(ftmRelationshipID)));
            }
            _mergePeople.MakePersonActionNew(mergePersonID, ftmRelationshipID, newRelationshipID, mFacts);
        }

        internal List<WebMergePerson> GetMergeList()
        {
            return _mergePeople.GetMergePeople();
        }

        #endregion Internal Methods

        /// <summary>
        /// Counts every entry, including Ignore ones, which is why PerformMerge's progress reaches
        /// 100 only after the last entry.
        /// </summary>
        public int PeopleCount
        {
            get { return _mergePeople.GetMergePeople().Count; }
        }

        #region Private Methods

        /// <summary>
        /// Database people touched by the merge, mapped to the citations attached to them. Created
        /// by the first PerformMerge and kept across later calls.
        /// </summary>
        public Dictionary<IPerson, IList<ICitation>> ChangedPeople { get; private set; }

        /// <summary>
        /// Reparses record dates in CreateFactDataFromFact.
        /// </summary>
        private DateAuthority dateAuthority = new DateAuthority();

        /// <summary>
        /// Relationships whose couple facts a parent has already merged. MergePersonFacts checks it
        /// so that a second parent of the same couple does not add them again.
        /// </summary>
        private List<RelationshipID> marriagesWithFactsMerged = new List<RelationshipID>();

        public event CitationAdded OnCitationAdded;
        /// <summary>
        /// Raises only when a handler is attached. PerformMerge calls this once at the end with
        /// _lastCitationAdded, which may be null.
        /// </summary>
        private void citationAdded(ICitation c) {
            if (OnCitationAdded != null)
            {
                OnCitationAdded((c));
            }
        }

        public event PlaceAdded OnPlaceAdded;

        /// <summary>
        /// Raises only when a handler is attached. PerformMerge calls this once at the end with
        /// _lastPlaceAdded, which may be null.
        /// </summary>
        private void placeAdded(IPlace place) {
            if (OnPlaceAdded != null)
            {
                OnPlaceAdded(place);
            }
        }

        /// <summary>
        /// Merges citations into a person's entry. An existing list gains only citations whose PID
        /// is not already present; a new person stores the given list itself. Example: existing
        /// PIDs {A} and incoming {A, B} give {A, B}.
        /// </summary>
        private void AddPersonToChangedPeople(IPerson person, IList<ICitation> citations)
        {
            if (ChangedPeople.ContainsKey(person))
            {
                IList<ICitation> oldCitations = ChangedPeople[person];
                foreach (ICitation c in citations)
                {
                    // if this person already contains the citation, ignore it
                    var pid = c.PID;
                    if (oldCitations.Where(sc => sc.PID == pid).Count() == 0)
                    {
                        oldCitations.Add(c);
                    }
                }
                ChangedPeople[person] = oldCitations;
            }
            else
            {
                ChangedPeople.Add(person, citations);
            }
        }

        /// <summary>
        /// Maps lowercased place name text to a place ID, shared by LoadPlaceCache and CreatePlace.
        /// Lowercasing makes "Paris" and "paris" resolve to one place.
        /// </summary>
        private Dictionary<string, PlaceID> _placeLookup = new Dictionary<string, PlaceID>();
        /// <summary>
        /// Maps a record media ID, or a replaced fact's media ID, to the database media that stands
        /// for it, so AttachMedia creates each item at most once per session.
        /// </summary>
        private Dictionary<MediaID, MediaID> _addedMedia = new Dictionary<MediaID, MediaID>();

        private void OnMergeStatusChanged(string message)
        {
            if (MergeStatusChanged != null)
            {
                MergeStatusChanged(this, new EventArgs<string>(message));
            }
        }

        /// <summary>
        /// Applies each WebMergePerson in one pass. Merge entries get their planned facts, their
        /// citations and, optionally, notes and media. New entries become new database people with
        /// copied facts and are wired into an existing or newly created relationship. Ignore
        /// entries only advance progress. New couples are shared through newRelationships keyed by
        /// NewRelationshipID, so people with the same index end up in one database relationship.
        /// </summary>
        public void PerformMerge()
        {
            Dictionary<PersonID, PersonID> matchList = new Dictionary<PersonID, PersonID>();
            Dictionary<int, IRelationship> newRelationships = new Dictionary<int, IRelationship>();
            // Holds the children waiting for the new relationship of their index; they are
            // attached when that relationship is created.
            Dictionary<int, List<IPerson>> childrenOfNewRelationships = new Dictionary<int, List<IPerson>>();
            int i = 0;
            if (ChangedPeople == null)
            {
                ChangedPeople = new Dictionary<IPerson, IList<ICitation>>();
            }
            foreach (WebMergePerson person in _mergePeople.GetMergePeople())
            {
                IList<ICitation> attachedCitations = new List<ICitation>();
                switch (person.Action)
                {
                    case MergePersonOption.Merge:
                        // Facts go in before notes and media, and the citations gathered from them
                        // are recorded against the database person.
                        MergePersonFacts(person, out attachedCitations);

                        IPerson ftmPerson = _dbManager.People.Get(person.FTMPersonID);

                        if (attachedCitations.Count > 0)
                        {
                            AddPersonToChangedPeople(ftmPerson, attachedCitations);
                        }

                        OnMergeStatusChanged(string.Format("Merging {0}", ftmPerson));
                        IPerson recordPerson = _mergeRecord.People.Get(person.RecordPersonID);
                        if (MergeNotes)
                        {
                            AttachNotes(recordPerson as INoteContainer, ftmPerson as INoteContainer);
                        }
                        if (MergeMedia)
                        {
                            AttachMedia(recordPerson as IMediaContainer, ftmPerson as IMediaContainer);
                        }
                        break;

                    case MergePersonOption.New:
                        attachedCitations = new List<ICitation>();
                        IPerson recordP = _mergeRecord.People.Get(person.RecordPersonID);
                        IPerson ftmP = null;
                        // The new person is created from a copy of the record data with its ID
                        // reset to 0.
                        var d = new PersonData(recordP);
                        d.ID = 0;
                        ftmP = _dbManager.People.Create(d);
                        if (ftmP != null)
                        {
                            OnMergeStatusChanged(string.Format("Adding {0}", recordP));
                            // Name and Gender facts are not recreated; their citations go onto the
                            // new person's preferred fact of that type. Other facts get a database
                            // place and fact type. A failure on one fact is swallowed so the
                            // remaining facts still copy.
                            foreach (IFact fact in recordP.Facts.GetAll())
                            {
                                var a = new List<ICitation>();
                                try
                                {
                                    if (fact.Type.ID != FactTypeID.Name && fact.Type.ID != FactTypeID.Gender)
                                    {
                                        // Create new place
                                        if(fact.Place != null)
                                            fact.Place = CreatePlace(fact.Place.Name);
                                        IFact newFact = ftmP.Facts.Create(CreateFactDataFromFact(fact));
                                        newFact.Type.Info = UpdateFactTypeInfo(fact, newFact);
                                        a = AttachCitations(fact as ICitationContainer, newFact as ICitationContainer);
                                    }
                                    else
                                    {
                                        var einFact = ftmP.Facts.GetPreferred(fact.Type.ID);
                                        a = AttachCitations(fact as ICitationContainer, einFact as ICitationContainer);
                                    }
                                }
                                catch
                                { }

                                // Only citations with a valid PID are collected, one per PID.
                                foreach (var c in a)
                                {
                                    // if this person already contains the citation, ignore it
                                    var pid = c.PID;
                                    if (pid.IsValid)
                                    {
                                        var pid2 = c.PID;
                                        if (attachedCitations.Where(sc => sc.PID == pid2).Count() == 0)
                                        {
                                            attachedCitations.Add(c);
                                        }
                                    }
                                }
                            }

                            if (attachedCitations.Count > 0)
                            {
                                AddPersonToChangedPeople(ftmP, attachedCitations);
                            }

                            string role = _mergeRecord.GetRole(recordP.ID);
                            // add special case for private records with no sex and FP sex is known; assign a spouse's sex based on the FP sex
                            if (ftmP != null && role.Equals("E") && recordP.Sex == Sex.Undefined && _focusPersonSex != Sex.Undefined)
                            {
                                // Example: focus sex Male gives Female. An Undefined focus sex or
                                // any known record sex skips this step.
                                ftmP.Sex = (_focusPersonSex == Sex.Male ? Sex.Female : Sex.Male);
                            }

                            IRelationship newRelationship = null;
                            // When an existing database relationship was chosen, non-child roles
                            // first merge the clan's event facts into it, then take the parent
                            // slot by role or the first free spouse slot. A child is simply added.
                            if (person.FTMRelationshipID.IsValid)
                            {
                                newRelationship = _dbManager.Relationships.Get(person.FTMRelationshipID);
                                if (!KinshipRole.Match(role, KinshipRole.Child))
                                {
                                    var singFacts = InitializeMergeFacts(_mergeRecord.GetClans(recordP.ID)[0], newRelationship);

                                    foreach (MergeFact mFact in singFacts)
                                    {
                                        if ((mFact.fact.Type.Info & FactTypeInfo.EventType) != 0)
                                        {
                                            HandleFact(newRelationship, mFact, out attachedCitations);
                                        }
                                    }

                                    if (KinshipRole.Match(role, KinshipRole.Father))
                                    {
                                        newRelationship.Primary = ftmP; // assumes mergeRecord are Same Sex and same sex as FP
                                    }
                                    else if (KinshipRole.Match(role, KinshipRole.Mother))
                                    {
                                        newRelationship.Secondary = ftmP; //assumes mergeRecord are Same Sex and same sex as FP
                                    }
                                    else if (KinshipRole.Match(role, KinshipRole.Spouse))
                                    {
                                        if (newRelationship.Primary == null)
                                        {
                                            newRelationship.Primary = ftmP;
                                        }
                                        else if (newRelationship.Secondary == null)
                                        {
                                            newRelationship.Secondary = ftmP;
                                        }
                                    }
                                }
                                else
                                {
                                    newRelationship.AddChild(ftmP);
                                }
                            }
                            else
                            {
                                // With no existing relationship, the first person of an index
                                // creates the database relationship, and later people with that
                                // index slot into it through the else-if branches below.
                                if (!newRelationships.TryGetValue(person.NewRelationshipID, out newRelationship))
                                {
                                    IPerson Primary = null;
                                    IPerson Secondary = null;

                                    if (KinshipRole.Match(role, KinshipRole.Father))
                                    {
                                        // add new person & set sex to male 
                                        ftmP.Sex = Sex.Male;
                                        Primary = ftmP;
                                    }
                                    else if (KinshipRole.Match(role, KinshipRole.Mother))
                                    {
                                        // add new person & set sex to female
                                        ftmP.Sex = Sex.Female;
                                        Secondary = ftmP;
                                    }
                                    else if (KinshipRole.Match(role, KinshipRole.Spouse))
                                    {
                                        // For a spouse, the current person goes opposite ftmP
                                        // according to the focus sex and takes that sex if theirs
                                        // is undefined. Example: focus Female gives Secondary =
                                        // current person and Primary = the new spouse.
                                        if (_focusPersonSex == Sex.Male)
                                        {
                                            Primary = _dbManager.People.Get(_dbManager.CurrentPerson);
                                            if (Primary.Sex == Sex.Undefined)
                                            {
                                                Primary.Sex = _focusPersonSex;
                                            }
                                            Secondary = ftmP;
                                        }
                                        else
                                        {
                                            Secondary = _dbManager.People.Get(_dbManager.CurrentPerson);
                                            if (Secondary.Sex == Sex.Undefined)
                                            {
                                                Secondary.Sex = _focusPersonSex;
                                            }
                                            Primary = ftmP;
                                        }
                                    }
                                    else if (KinshipRole.Match(role, KinshipRole.Child))
                                    {
                                        // A child whose index already has a pending list joins
                                        // that list and creates no relationship here. Otherwise
                                        // the child starts the list and puts the current person in
                                        // the parent slot that matches the focus sex.
                                        if (childrenOfNewRelationships.ContainsKey(person.NewRelationshipID))
                                        {
                                            childrenOfNewRelationships[person.NewRelationshipID].Add(ftmP);
                                        }
                                        else
                                        {
                                            List<IPerson> children = new List<IPerson>();
                                            children.Add(ftmP);

                                            if (_focusPersonSex == Sex.Male)
                                            {
                                                Primary = _dbManager.People.Get(_dbManager.CurrentPerson);
                                                if (Primary.Sex == Sex.Undefined)
                                                {
                                                    Primary.Sex = _focusPersonSex;
                                                }
                                            }
                                            else
                                            {
                                                Secondary = _dbManager.People.Get(_dbManager.CurrentPerson);
                                                if (Secondary.Sex == Sex.Undefined)
                                                {
                                                    Secondary.Sex = _focusPersonSex;
                                                }
                                            }
                                            childrenOfNewRelationships.Add(person.NewRelationshipID, children);
                                        }
                                    }

                                    // Nothing is created when both slots are empty.
                                    if (Primary != null || Secondary != null)
                                    {
                                        newRelationship = _dbManager.Relationships.Create(new RelationshipData() { Primary = Primary, Secondary = Secondary });

                                        // For a parent role, the current person becomes the child.
                                        // This relationship becomes its preferred parents when it
                                        // has none, or only one with neither parent set.
                                        if (KinshipRole.Match(role, KinshipRole.Parent))
                                        {
                                            IPerson childPerson = _dbManager.People.Get(_dbManager.CurrentPerson);
                                            newRelationship.AddChild(childPerson);

                                            //set relationship as the preferred parents relationship
                                            var preferredPR = childPerson.GetPreferredParents();
                                            if (preferredPR == null || (preferredPR.Primary == null && preferredPR.Secondary == null))
                                            {
                                                childPerson.SetPreferredParents(newRelationship);
                                            }
                                        }

                                        newRelationships.Add(person.NewRelationshipID, newRelationship);

                                        // Only event-type facts of the first clan are copied to a
                                        // new couple. Their places go through CreatePlace, and a
                                        // failing fact is skipped.
                                        if (!KinshipRole.Match(role, KinshipRole.Child))
                                        {
                                            var singFacts = InitializeMergeFacts(_mergeRecord.GetClans(recordP.ID)[0], newRelationship);

                                            foreach (MergeFact mFact in singFacts)
                                            {
                                                if ((mFact.fact.Type.Info & FactTypeInfo.EventType) != 0)
                                                {
                                                    try
                                                    {
                                                        // Create new place
                                                        if (mFact.fact.Place != null)
                                                            mFact.fact.Place = CreatePlace(mFact.fact.Place.Name);
                                                        IFact newFact = newRelationship.Facts.Create(CreateFactDataFromFact(mFact.fact));
                                                        newFact.Type.Info = UpdateFactTypeInfo(mFact.fact, newFact);
                                                        AttachCitations(mFact.fact as ICitationContainer, newFact as ICitationContainer);
                                                    }
                                                    catch
                                                    { }
                                                }
                                            }
                                        }

                                        //attach children
                                        {
                                            // need to add this person to the child list of all children that share the same old relationship
                                            List<IPerson> childrenOfNewRelationship;
                                            // Attaches the children queued for this index,
                                            // including the child whose visit created the
                                            // relationship.
                                            if (childrenOfNewRelationships.TryGetValue(person.NewRelationshipID, out childrenOfNewRelationship))
                                            {
                                                foreach (IPerson childPerson in childrenOfNewRelationship)
                                                {
                                                    newRelationship.AddChild(childPerson);
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (KinshipRole.Match(role, KinshipRole.Father))
                                {
                                    newRelationship.Primary = ftmP; // assumes mergeRecord are Same Sex and same sex as FP
                                    ftmP.Sex = Sex.Male;
                                }
                                else if (KinshipRole.Match(role, KinshipRole.Mother))
                                {
                                    newRelationship.Secondary = ftmP; //assumes mergeRecord are Same Sex and same sex as FP
                                    ftmP.Sex = Sex.Female;
                                }
                                else if (KinshipRole.Match(role, KinshipRole.Spouse))
                                {
                                    if (newRelationship.Primary == null)
                                    {
                                        newRelationship.Primary = ftmP;
                                    }
                                    else if (newRelationship.Secondary == null)
                                    {
                                        newRelationship.Secondary = ftmP;
                                    }
                                }
                                else if (KinshipRole.Match(role, KinshipRole.Child))
                                {
                                    newRelationship.AddChild(ftmP); // ftmRelationship should already have the current person as the child
                                }
                            }
                        }
                        break;
                }
                i++;
                // Example: the 3rd of 4 entries gives (3/4)*100 = 75. The cast truncates, so 1 of
                // 3 gives 33.
                int percentage = (int)(((double)i / (double)PeopleCount) * 100);
                OnProgressCountChanged(percentage);
            }

            OnMergeStatusChanged(GlobalStrings.MergeComplete);
            // Both events fire once per merge with the last citation and last place seen, either
            // of which may be null.
            citationAdded(_lastCitationAdded);
            placeAdded(_lastPlaceAdded);
            if (MergeComplete != null)
                MergeComplete(this, null);
        }

        /// <summary>
        /// Reports completion without merging: progress 100, the completion status, then
        /// MergeComplete.
        /// </summary>
        public void DoComplete()
        {
            OnProgressCountChanged(100);
            OnMergeStatusChanged(GlobalStrings.MergeComplete);
            if (MergeComplete != null)
                MergeComplete(this, null);
        }

        /// <summary>
        /// Maps a record fact to database fact data. Types numbered at or above
        /// UnhandledMergeFactType are matched by label and event kind, or created from the record's
        /// label and info; other types are fetched by ID. The date is reparsed from its text
        /// through DateAuthority. The place passes through unchanged, so callers replace it through
        /// CreatePlace first.
        /// </summary>
        private FactData CreateFactDataFromFact(IFact fact)
        {
            IFactType mFactType = null;
            if (fact.Type.ID >= FactTypeID.UnhandledMergeFactType)
            {
                mFactType = mergeFactTypeToFtmFactType(_dbManager, fact.Type);

                if (mFactType == null)
                {
                    mFactType = _dbManager.FactTypes.Create(fact.Type.Info, fact.Type.Label);
                }
            }
            else
            {
                mFactType = _dbManager.FactTypes.Get(fact.Type.ID);
            }

            IDate mFactDate = null;
            if (fact.Date != null)
            {
                mFactDate = dateAuthority.ParseDate(fact.Date.ToString());
            }

            return new FactData(new FactTypeData(mFactType)) { Date = mFactDate, Text = new Text(fact.Text), Place = fact.Place, ID = 0 };
        }

        /// <summary>
        /// Finds a database fact type whose label matches ignoring case and whose info has the same
        /// full NonEventType or EventType bits as the record type. Example: a record event type
        /// "Military" matches a database event type "military" but not a non-event "Military".
        /// Returns null when nothing matches.
        /// </summary>
        public static IFactType mergeFactTypeToFtmFactType(IDataService dbManager, IFactType factType)
        {
            return dbManager.FactTypes.Find(ft =>
            {
                bool equal = false;
                if (string.Compare(ft.Label, factType.Label, true) == 0)
                {
                    if (((ft.Info & FactTypeInfo.NonEventType) == FactTypeInfo.NonEventType && (factType.Info & FactTypeInfo.NonEventType) == FactTypeInfo.NonEventType) ||
                        ((ft.Info & FactTypeInfo.EventType) == FactTypeInfo.EventType && (factType.Info & FactTypeInfo.EventType) == FactTypeInfo.EventType))
                    {
                        equal = true;
                    }
                }

                return equal;
            });
        }

        /// <summary>
        /// Applies a Merge entry's planned facts. Event-type facts not flagged Discard belong to a
        /// couple: for a spouse, the database person's first relationship involving the current
        /// person; for a parent, the first relationship listing the current person as a child. They
        /// are applied only when such a relationship is found. All other facts go onto the database
        /// person, and a failure on one fact is swallowed.
        /// </summary>
        private void MergePersonFacts(WebMergePerson wmPerson, out IList<ICitation> attachedCitations)
        {
            attachedCitations = new List<ICitation>();
            IPerson ftmPerson = _dbManager.People.Get(wmPerson.FTMPersonID);
            IRelationship ftmRelationship = _dbManager.Relationships.Get(wmPerson.FTMRelationshipID);

            foreach (MergeFact mFact in wmPerson.MergeFacts)
            {
                IList<ICitation> attachedFactCitations = new List<ICitation>();
                try
                {
                    if ((mFact.fact.Type.Info & FactTypeInfo.EventType) != 0 && (mFact.flag & MergeFlag.Discard) != MergeFlag.Discard)
                    {
                        IRelationship ftmFactRelationship = null;

                        if (KinshipRole.Match(_mergeRecord.GetRole(wmPerson.RecordPersonID), KinshipRole.Spouse))
                        {
                            foreach (IRelationship rs in ftmPerson.GetRelationships())
                            {
                                if (EqualityComparer<IPerson>.Default.Equals(rs.Primary, _dbManager.People.Get(_dbManager.CurrentPerson))
                                   || EqualityComparer<IPerson>.Default.Equals(rs.Secondary, _dbManager.People.Get(_dbManager.CurrentPerson)))
                                {
                                    ftmFactRelationship = rs;
                                    break;
                                }
                            }
                        }
                        else if (KinshipRole.Match(_mergeRecord.GetRole(wmPerson.RecordPersonID), KinshipRole.Parent))
                        {
                            // The search ends on reaching a relationship already in
                            // marriagesWithFactsMerged, leaving no target, so the second parent of
                            // a handled couple adds nothing there.
                            foreach (IRelationship rs in ftmPerson.GetRelationships())
                            {
                                if (marriagesWithFactsMerged.Contains(rs.ID))
                                {
                                    break;
                                }

                                foreach (IChild child in rs.GetChildren(true))
                                {
                                    if (child.Person.ID == _dbManager.CurrentPerson)
                                    {
                                        ftmFactRelationship = rs;
                                        marriagesWithFactsMerged.Add(rs.ID);
                                        break;
                                    }
                                }

                                if (ftmFactRelationship != null)
                                {
                                    break;
                                }
                            }
                        }

                        if (ftmFactRelationship != null)
                        {
                            HandleFact(ftmFactRelationship, mFact, out attachedFactCitations);
                        }
                    }
                    else
                    {
                        HandleFact(ftmPerson, mFact, out attachedFactCitations);
                    }

                    // Each citation with a valid PID is added once; foundInPersons ends false when
                    // a citation with the same PID is already listed.
                    foreach (ICitation c in attachedFactCitations)
                    {
                        // if this person already contains the citation, ignore it
                        if (c.PID.IsValid)
                        {
                            bool foundInPersons = true;
                            foreach (ICitation cited in attachedCitations)
                            {
                                if (cited.PID == c.PID)
                                {
                                    foundInPersons = false;
                                }
                            }
                            if (foundInPersons)
                            {
                                attachedCitations.Add(c);
                            }
                        }
                    }
                }
                catch
                {
                } 
            }
        }

        /// <summary>
        /// Applies one merge fact according to its action. Alternate adds a copy, and Preferred
        /// adds a copy and makes it preferred. Replace adds a copy, makes it preferred, copies the
        /// record fact's citations, remembers the old preferred fact's media, deletes that fact's
        /// place when nothing else uses it, and deletes the old fact last. Discard keeps the
        /// existing preferred fact. The keep flags then copy sources, notes and media from oldFact
        /// onto the surviving fact. Any exception ends the call, leaving whatever citations were
        /// gathered.
        /// </summary>
        private void HandleFact(IFactContainer container, MergeFact mFact, out IList<ICitation> attachedCitations)
        {
            attachedCitations = new List<ICitation>();
            IFact fact = null;
            IFact oldFact = null;

            try
            {
                MergeFlag mergeAction = MergeFact.GetMergeAction(mFact.flag);
                FactData fData = CreateFactDataFromFact(mFact.fact);
                switch (mergeAction)
                {
                    case MergeFlag.Alternate:
                        if (fData.Place != null)
                        {
                            // Create new place
                            fData.Place = CreatePlace(fData.Place.Name);
                        }
                        fact = container.Facts.Create(fData);
                        // oldFact is the source for the keep flags below; here it is the record
                        // fact.
                        oldFact = mFact.fact;
                        break;

                    case MergeFlag.Preferred:
                        if (fData.Place != null)
                        {
                            // Create new place
                            fData.Place = CreatePlace(fData.Place.Name);
                        }
                        fact = container.Facts.Create(fData);
                        container.Facts.SetPreferred(fact.Type.ID, fact);
                        oldFact = mFact.fact;
                        break;

                    case MergeFlag.Replace:
                        if (fData.Place != null)
                        {
                            // Create new place
                            fData.Place = CreatePlace(fData.Place.Name);
                        }
                        fact = container.Facts.Create(fData);
                        // For Replace the source is the database's previous preferred fact, so
                        // KeepSources carries its citations over. The record fact's citations are
                        // attached two lines down regardless of flags.
                        oldFact = container.Facts.GetPreferred(fact.Type.ID);
                        container.Facts.SetPreferred(fact.Type.ID, fact);
                        AttachCitations(mFact.fact as ICitationContainer, fact as ICitationContainer);
                        // Old media IDs map to themselves, so AttachMedia reattaches the same
                        // database media instead of downloading a copy.
                        foreach (IMedia media in (oldFact as IMediaContainer).Media.GetAll())
                        {
                            if (!_addedMedia.ContainsKey(media.ID))
                            {
                                _addedMedia.Add(media.ID, media.ID);
                            }
                        }
                        IPlace removePlace = null;
                        // A reference count of 1 means only the fact being replaced uses the
                        // place.
                        if (oldFact.Place != null && _dbManager.Places.GetReferenceCount(oldFact.Place) == 1)
                        {
                            removePlace = oldFact.Place;
                        }
                        if (removePlace != null)
                        _dbManager.Places.Delete(removePlace);
                        break;

                    case MergeFlag.Discard:
                        // Discard targets the existing preferred fact, so the keep flags still
                        // copy the record fact's sources, notes and media onto it.
                        fact = container.Facts.GetPreferred(fData.Type.ID);
                        oldFact = mFact.fact;
                        break;
                }
                // fact stays null when Discard finds no preferred fact or the action matches no
                // case; then nothing further is copied.
                if (fact != null)
                {
                    fact.Type.Info = UpdateFactTypeInfo(mFact.fact, fact);
                    if (fact.Place != null)
                    {
                        _lastPlaceAdded = fact.Place;
                    }
                    if ((mFact.flag & MergeFlag.KeepSources) == MergeFlag.KeepSources)
                    {
                        attachedCitations = AttachCitations(oldFact as ICitationContainer, fact as ICitationContainer);
                    }
                    if ((mFact.flag & MergeFlag.KeepNotes) == MergeFlag.KeepNotes)
                    {
                        AttachNotes(oldFact as INoteContainer, fact as INoteContainer);
                    }
                    if ((mFact.flag & MergeFlag.KeepMedia) == MergeFlag.KeepMedia)
                    {
                        AttachMedia(oldFact as IMediaContainer, fact as IMediaContainer);
                    }

                    // The old fact is deleted last, after its citations, notes and media have been
                    // copied from it.
                    if (mergeAction == MergeFlag.Replace)
                    {
                        container.Facts.Delete(oldFact);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Widens the new fact's type info with Date, Place and Text when the record fact has those
        /// values; existing flags are never cleared. Example: info DateType plus a record fact with
        /// a place and text gives DateType|PlaceType|TextType.
        /// </summary>
        private static FactTypeInfo UpdateFactTypeInfo(IFact mergeFact, IFact newFact)
        {
            FactTypeInfo updatedINfo = newFact.Type.Info;
            if (!updatedINfo.HasFlag(FactTypeInfo.DateType) && mergeFact.Date != null)
            {
                updatedINfo |= FactTypeInfo.DateType;
            }

            if (!updatedINfo.HasFlag(FactTypeInfo.PlaceType) && mergeFact.Place != null)
            {
                updatedINfo |= FactTypeInfo.PlaceType;
            }

            if (!updatedINfo.HasFlag(FactTypeInfo.TextType) && !string.IsNullOrEmpty(mergeFact.Text))
            {
                updatedINfo |= FactTypeInfo.TextType;
            }

            return updatedINfo;
        }

        /// <summary>
        /// Returns the existing place whose lowercased name text matches; otherwise creates a place
        /// and adds it to the cache.
        /// </summary>
        private IPlace CreatePlace(IPlaceName name)
        {
            IPlace place = null;
            PlaceID placeID;
            // Waits for LoadPlaceCache; once that thread has finished, Join returns immediately.
            _placeCacheThread.Join();
            if (_placeLookup.TryGetValue(name.ToString().ToLower(), out placeID))
            {
                return _dbManager.Places.Get(placeID);
            }

            place = _dbManager.Places.Create(name);
            _placeLookup.Add(place.Name.ToString().ToLower(), place.ID);

            return place;
        }

        #endregion Private Methods

        #region Internal Merge Methods

        /// <summary>
        /// True when at least one source media item has no valid PID, or has a PID not found in the
        /// database. False for a null container, or when every item is already present.
        /// </summary>
        public bool CanAttachMedia(IMediaContainer fromContainer, IMediaContainer toContainer)
        {
            bool canAttach = false;
            if (fromContainer != null && toContainer != null)
            {
                foreach (var fromMedia in fromContainer.Media.GetAll())
                {
                    // if recordMedia doesn't have PID or PID belongs to a media that's not in the database ... proceed with media merge
                    if (!fromMedia.PID.IsValid || (FindMedia(fromMedia.PID) == null))
                    {
                        canAttach = true;
                        break;
                    }
                }
            }
            return canAttach;
        }

        /// <summary>
        /// Copies each media item of fromContainer to toContainer. It reuses database media found
        /// by PID or created earlier in the session; otherwise it fetches the file into the tree's
        /// media folder and creates a media record. Items the target already holds under the same
        /// ID are skipped, and mergeWithoutPID clears the PID on created items.
        /// </summary>
        public void AttachMedia(IMediaContainer fromContainer, IMediaContainer toContainer, bool mergeWithoutPID = false)
        {
            if (fromContainer == null || toContainer == null)
                return;

            foreach (IMedia recordMedia in fromContainer.Media.GetAll())
            {
                IMedia mm = null;

                if (toContainer.Media.Get(recordMedia.ID) != null)
                {
                    continue;
                }

                if (recordMedia.PID.IsValid)
                {
                    //see if media exists in database first
                    mm = FindMedia(recordMedia.PID);
                }

                if (mm == null)
                {
                    if (_addedMedia.ContainsKey(recordMedia.ID))
                    {
                        mm = _dbManager.Media.Get(_addedMedia[recordMedia.ID]);
                    }
                }
                if (mm == null)
                {
                    //Get Media File
                    bool success = true;
                    //Copy media file to tree folder
                    if (!Directory.Exists(_dbManager.MediaDirectory))
                    {
                        Directory.CreateDirectory(_dbManager.MediaDirectory);
                    }

                    string mediaError;
                    // The file name is cleaned to at most 260 characters and given the next unused
                    // name in the media folder.
                    string tempFileName = Utils.CleanFileName2(recordMedia.Filename, 260, out mediaError);
                    string absoluteFilename = Utils.FindNextAvailableFileName(_dbManager.MediaDirectory, Path.GetFileNameWithoutExtension(tempFileName), Path.GetExtension(tempFileName));

                    // Download the image if the media belongs to a citation
                    if (fromContainer is ICitation)
                    {
                        // Citation images are streamed from the media service by PID. Any failure
                        // here falls back to copying the record's file path, including a PID that
                        // GetUrl cannot split, which leaves a null endpoint.
                        try
                        {
                            Endpoint downloadEp = GetUrl(recordMedia.PID.ToString());

                            var downloader = new DownloadMediaHelper() { ServiceProvider = this };
                            OnMergeStatusChanged(GlobalStrings.DownloadingImage);
                            downloader.ProgressChanged += new EventHandler<EventArgs<int>>(imageDownloader_ProgressChanged);
                            absoluteFilename = downloader.DownloadImage(downloadEp.Location, absoluteFilename);
                        }
                        catch
                        {
                            File.Copy(recordMedia.Filename, absoluteFilename);
                        }
                    }
                    else
                    {
                        OnMergeStatusChanged(GlobalStrings.DownloadingImage);

                        // Check to see if media is an mht and if so, download it and change the url to the mht file path
                        if (recordMedia.Filename.EndsWith("mht"))
                        {
                            // A failed archive save marks the item unsuccessful, so no media
                            // record is created for it.
                            MHTBuilder mht = new MHTBuilder();
                            try
                            {
                                recordMedia.Filename = mht.SavePageArchive(absoluteFilename, MHTBuilder.FileStorage.DiskTemporary, recordMedia.ID.ToString());
                            }
                            catch
                            {
                                success = false;
                            }
                        }
                        else
                        {
                            string tempImage = string.Empty;
                            try
                            {
                                // First tries the local web cache entry keyed by the media ID text
                                // and converts it to jpg. An empty result falls through to a
                                // download by the same text.
                                if (WinInetAPI.FindUrlCacheEntries(recordMedia.ID.ToString()).Count > 0)
                                {
                                    System.IO.File.Copy(WinInetAPI.GetUrlCacheEntryInfo(recordMedia.ID.ToString()).lpszLocalFileName, absoluteFilename);
                                    // convert Web Cache file to jpg only 
                                    tempImage = DownloadMediaHelper.ConvertImageToJpg(absoluteFilename);
                                }
                            }
                            catch
                            {
                                tempImage = string.Empty;
                            }

                            if (string.IsNullOrEmpty(tempImage))
                            {
                                DownloadMediaHelper downloader = new DownloadMediaHelper();
                                downloader.ProgressChanged += new EventHandler<EventArgs<int>>(imageDownloader_ProgressChanged);
                                tempImage = downloader.DownloadImage(recordMedia.ID.ToString(), absoluteFilename);
                            }
                            // The converted or downloaded path replaces the planned name only when
                            // it is non-empty.
                            if (!string.IsNullOrEmpty(tempImage))
                            {
                                absoluteFilename = tempImage;
                            }
                        }
                    }

                    if (success)
                    {
                        // There are times when the media citation used to display this person's mug shot in the pedigree does not exist in the database
                        // Create the record media & Download Photo only if does not exist
                        var newMediaData = new MediaData(recordMedia) { ID = 0 };

                        // reset the PID of the media.  Can't save more than one media with the same PID.
                        if (mergeWithoutPID)
                        {
                            newMediaData.PID = "";
                        }

                        IMedia mediaPhoto = toContainer.Media.Create(newMediaData);
                        mediaPhoto.Filename = absoluteFilename;
                        // Recorded so that later containers holding the same record media reuse
                        // this item.
                        _addedMedia.Add(recordMedia.ID, mediaPhoto.ID);
                    }
                }
                else if (toContainer.Media.Get(mm.ID) == null)
                {
                    // Known media is attached rather than copied, and only if the target does not
                    // already have it.
                    toContainer.Media.Attach(mm);
                }
            }
        }

        /// <summary>
        /// Explicit implementation, called through the provider interface by DownloadMediaHelper
        /// after AttachMedia sets this instance as its ServiceProvider.
        /// </summary>
        void DownloadMediaServiceProvider.FetchMediaAtURL(string url, Action<HttpWebResponse, Stream> action)
        {
            var provider = new WebServiceProxies.API3.ServiceProvider.GetMediaByURLProvider(url);
            provider.FetchMediaWithAction(action);
        }

        public event EventHandler<EventArgs<int>> ProgressCountChanged;

        private void OnProgressCountChanged(int percentage)
        {
            if (ProgressCountChanged != null)
                ProgressCountChanged(this, new EventArgs<int>(percentage));
        }

        /// <summary>
        /// Download progress goes out on ProgressCountChanged as well, so listeners see image
        /// percentages mixed with merge percentages.
        /// </summary>
        void imageDownloader_ProgressChanged(object sender, EventArgs<int> e)
        {
            OnProgressCountChanged(e.Data);
        }

        public event EventHandler<EventArgs<string>> MergeStatusChanged;
        public event EventHandler MergeComplete;

        /// <summary>
        /// Builds a stream endpoint from a comma-separated PID whose second part is namespace:id,
        /// appended to the API base URL in Utils. Example: "x,ns:42" ends in
        /// "/mediaservice/stream/namespaces/ns/media/42". Returns null when either split yields
        /// fewer than two parts.
        /// </summary>
        private Endpoint GetUrl(string mediaPid)
        {
            Endpoint e = null;
            string[] pidParts = mediaPid.Split(new char[] { ',' });

            if (pidParts.Length > 1)
            {
                string[] nsidparts = pidParts[1].Split(new char[] { ':' });

                if (nsidparts.Length > 1)
                {
                    string url = Utils.Ancestry_API_URL + "/mediaservice/stream/namespaces/" + nsidparts[0] + "/media/" + nsidparts[1];
                    e = new Endpoint(url, "GET", string.Empty, null);
                }
            }

            return e;
        }

        /// <summary>
        /// Returns the UTF-8 bytes of the PID string.
        /// </summary>
        private static byte[] EncodePid(string pid)
        {
            var encoder = new UTF8Encoding();
            return encoder.GetBytes(pid);
        }

        /// <summary>
        /// Inserts a counter before the last dot until the name is free: "a.jpg" becomes "a1.jpg",
        /// then "a2.jpg". The counter goes into the original name each time, so numbers do not pile
        /// up. A name with no dot makes Insert throw.
        /// </summary>
        public string GetUniqueFilename(string proposedFileName)
        {
            int fileExtra = 1;
            string tempFile = proposedFileName;
            while (File.Exists(tempFile))
            {
                //get unused file name for the sources URI
                tempFile = proposedFileName.Insert(proposedFileName.LastIndexOf('.'), fileExtra.ToString());
                fileExtra++;
            }

            return tempFile;
        }

        /// <summary>
        /// Returns the first database media whose PID equals the given value, or null.
        /// </summary>
        internal IMedia FindMedia(MediaID mediaID)
        {
            return _dbManager.Media.Find(tempMedia =>
            {
                if (tempMedia.PID == mediaID)
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Merges each note by type: an existing note of that type gets the record text appended as
        /// RTF, otherwise a copy with ID 0 is created. Both containers must be non-null.
        /// </summary>
        private void AttachNotes(INoteContainer fromContainer, INoteContainer toContainer)
        {
            foreach (INote recordNote in fromContainer.Notes.GetAll())
            {
                // Find note
                INote mergeNote = toContainer.Notes.Find(recordNote.Type);
                if (mergeNote != null)
                {
                    mergeNote.Text = Utils.RtfAppend(mergeNote.Text, recordNote.Text, true);
                }
                else
                {
                    //Create the record note if it does not exist
                    toContainer.Notes.Create(new NoteData(recordNote) { ID = 0 });
                }
            }
        }

        /// <summary>
        /// Attaches fromContainer's citations to toContainer, reusing or creating repositories,
        /// master sources and citations in the database. Plain citations are attached as they are;
        /// SourceCitationReference ones are resolved against the database and stamped with the
        /// record PID. It returns all source citations, or an empty list when either container is
        /// null. A failure on one citation moves on to the next.
        /// </summary>
        private List<ICitation> AttachCitations(ICitationContainer fromContainer, ICitationContainer toContainer)
        {
            // The repository and master source lists are loaded once, then grown in place as items
            // are created.
            if (repositories == null)
            {
                repositories = new List<IRepository>(_dbManager.Repositories.GetAll());
            }
            if (masterSources == null)
            {
                masterSources = new List<IMasterSource>(_dbManager.MasterSources.GetAll());
            }
            IList<ICitation> origCitations = new List<ICitation>();
            if (toContainer != null && fromContainer != null)
            {
                origCitations = fromContainer.Citations.GetAll();
                foreach (ICitation aCitation in origCitations)
                {
                    SourceCitationReference recordCitation;
                    if (!(aCitation is SourceCitationReference))
                    {
                        toContainer.Citations.Attach(aCitation);
                    }                        
                    else
                    {  
                        recordCitation = aCitation as SourceCitationReference;
                        try
                        {
                            // create new master source if doesn't exist based on the existence of a ID
                            IMasterSource masterS = null;
                            if (recordCitation.Master != null)
                            {
                                // A repository matches by name, and only when the record master
                                // has one.
                                IRepository repository = repositories.Find(r => recordCitation.Master.Repository != null ? r.Name == recordCitation.Master.Repository.Name : false);

                                if (repository == null && recordCitation.Master.Repository != null)
                                {
                                    var d = new RepositoryData(recordCitation.Master.Repository);
                                    d.ID = 0;
                                    repository = _dbManager.Repositories.Create(d);
                                    if (repository != null)
                                    {
                                        repositories.Add(repository);
                                    }
                                }

                                SourceID pid = recordCitation.Master.PID;
                                string title = recordCitation.Master.Title;
                                // A master source matches by PID when that is valid, otherwise by
                                // title ignoring case.
                                masterS = masterSources.Find(ms => pid.IsValid ? ms.PID == pid : string.Compare(ms.Title, title, true) == 0);

                                if (masterS == null)
                                {
                                    // This is a new master source.  Duplicates can be merged later with clean-up.
                                    var d = new MasterSourceData(recordCitation.Master);
                                    d.ID = 0;
                                    masterS = _dbManager.MasterSources.Create(d);

                                    if (masterS != null)
                                    {
                                        masterS.Repository = repository;
                                        masterSources.Add(masterS);
                                    }
                                }
                            }

                            ICitation ftmCitation = _dbManager.Citations.FindCitation(recordCitation.SourceCitation);
                            // An existing database citation is attached. If Attach yields null,
                            // the container's citation with that ID receives the PID instead.
                            if (ftmCitation != null)
                            {
                                (toContainer.Citations.Attach(ftmCitation) ?? toContainer.Citations.Get(ftmCitation.ID)).PID = recordCitation.PID;
                            }
                            else
                            {
                                // Create a new citation if it doesn't already exist in the database
                                var citationData = new CitationData(recordCitation.SourceCitation);
                                citationData.ID = 0;
                                citationData.MasterSourceID = (masterS == null) ? SourceID.None : masterS.ID;
                                ftmCitation = _dbManager.Citations.Create(citationData);

                                ftmCitation = toContainer.Citations.Attach(ftmCitation);
                                ftmCitation.PID = recordCitation.PID;
                            }
                            if (MergeMedia)
                            {
                                AttachMedia(recordCitation, ftmCitation as IMediaContainer);
                            }

                            // The first citation seen is kept; after that only citations with a
                            // valid PID replace it.
                            if (_lastCitationAdded == null || ftmCitation.PID.IsValid)
                            {
                                _lastCitationAdded = ftmCitation;
                            }
                        }
                        catch (Exception)
                        {
                            //Something is wrong go to the next citation
                        }
                    }
                }
            }

            return origCitations.ToList();
        }

        /// <summary>
        /// Returns the first citation in the list that matches testCitation, or null for a null
        /// test citation. With a valid PID, equal text and location, and masters that agree by text
        /// or PID, the answer is PID equality alone. Otherwise location must match, text must match
        /// unless both are empty, masters must both be absent or both present and equal as text,
        /// and URLs must match unless both are empty. Example: same location, null and empty text,
        /// no masters, URLs null and "" gives a match.
        /// </summary>
        public static ICitation FindCitation(ICitation testCitation, List<ICitation> citationsToSearch)
        {
            if (testCitation == null)
                return null;

            return citationsToSearch.Find(tempCitation =>
            {
                // Check if PID for both are the same
                if (testCitation.PID.IsValid 
                    && testCitation.CitationText == tempCitation.CitationText
                    && testCitation.Location == tempCitation.Location
                    && tempCitation.Master != null && testCitation.Master != null)
                {
                    if (testCitation.Master.ToString() == tempCitation.Master.ToString()
                        || testCitation.Master.PID == tempCitation.Master.PID)
                    {
                        // If Master PID's Match and Citation PID's Match, Citation objects are the same
                        return testCitation.PID == tempCitation.PID;
                    }
                }

                bool citationIsEqual = testCitation.Location == tempCitation.Location;
                if (string.IsNullOrEmpty(testCitation.CitationText) && string.IsNullOrEmpty(tempCitation.CitationText))
                {
                }
                else
                {
                    citationIsEqual &= testCitation.CitationText == tempCitation.CitationText;
                }
                if ((testCitation.Master == null && tempCitation.Master != null)
                    || (testCitation.Master != null && tempCitation.Master == null))
                {
                    citationIsEqual = false;
                }
                if (testCitation.Master != null && tempCitation.Master != null)
                {
                    citationIsEqual &= testCitation.Master.ToString() == tempCitation.Master.ToString();
                }
                if (string.IsNullOrEmpty(testCitation.Url) && string.IsNullOrEmpty(tempCitation.Url))
                {
                }
                else if (testCitation.Url != tempCitation.Url)
                {
                    citationIsEqual = false;
                }

                return citationIsEqual;
            });
        }

        #endregion Internal Merge Methods

        #region Kinship Merge Methods

        #region MergePeople

        /// <summary>
        /// Holds one WebMergePerson per record person. WebMergePerson is a struct, so each change
        /// reads a copy, edits it and writes it back under the same key.
        /// </summary>
        private class MergePeople
        {
            #region MergePeople
            /// <summary>
            /// Next index handed to New people without an existing relationship. It starts at 1
            /// because 0 means none.
            /// </summary>
            private int newRelationshipIdx = 1;
            private Dictionary<PersonID, WebMergePerson> _people = new Dictionary<PersonID, WebMergePerson>();

            public List<WebMergePerson> GetMergePeople()
            {
                return new List<WebMergePerson>(_people.Values);
            }

            /// <summary>
            /// Dictionary.Add throws on a repeated record person ID.
            /// </summary>
            public void AddMergePerson(PersonID RecordPersonID, MergePersonOption Action, PersonID FTMPersonID, RelationshipID FTMRelationshipID, int NewRelationshipID, List<MergeFact> MergeFacts)
            {
                WebMergePerson p = new WebMergePerson();
                p.RecordPersonID = RecordPersonID;
                p.Action = Action;
                p.FTMPersonID = FTMPersonID;
                p.FTMRelationshipID = FTMRelationshipID;
                p.NewRelationshipID = NewRelationshipID;
                p.MergeFacts = MergeFacts;
                _people.Add(p.RecordPersonID, p);
            }

            /// <summary>
            /// An existing relationship clears the index. Otherwise a non-zero caller index is
            /// kept, or the next counter value is taken. Example: with the counter at 1 and caller
            /// index 0 the person gets 1 and the counter moves to 2; a later call passing 1 puts
            /// that person in the same new relationship.
            /// </summary>
            public void MakePersonActionNew(PersonID RecordPersonID, RelationshipID FTMRelationshipID, int NewRelationshipID, List<MergeFact> MergeFacts)
            {
                WebMergePerson p = _people[RecordPersonID];
                p.FTMPersonID = default(PersonID);
                p.Action = MergePersonOption.New;
                p.FTMRelationshipID = FTMRelationshipID;
                if (FTMRelationshipID.IsValid)
                {
                    p.NewRelationshipID = 0;
                }
                else
                {
                    p.NewRelationshipID = (NewRelationshipID != 0) ? NewRelationshipID : newRelationshipIdx++;
                }
                p.MergeFacts = MergeFacts;
                _people[RecordPersonID] = p;
            }

            /// <summary>
            /// Merge clears both relationship fields, so the person drops out of
            /// GetFtmRelationships and GetNewRelationships.
            /// </summary>
            public void MakePersonActionMerge(PersonID RecordPersonID, PersonID FTMPersonID, List<MergeFact> MergeFacts)
            {
                WebMergePerson p = _people[RecordPersonID];
                p.FTMPersonID = FTMPersonID;
                p.Action = MergePersonOption.Merge;
                p.FTMRelationshipID = default(RelationshipID);
                p.NewRelationshipID = 0;
                p.MergeFacts = MergeFacts;
                _people[RecordPersonID] = p;
            }

            public void MakePersonActionIgnore(PersonID RecordPersonID)
            {
                WebMergePerson p = _people[RecordPersonID];
                p.FTMPersonID = default(PersonID);
                p.Action = MergePersonOption.Ignore;
                p.FTMRelationshipID = default(RelationshipID);
                p.NewRelationshipID = 0;
                p.MergeFacts = new List<MergeFact>();
                _people[RecordPersonID] = p;
            }
            #endregion

            /// <summary>
            /// Returns a default WebMergePerson, with null MergeFacts and default IDs, when the
            /// person is unknown.
            /// </summary>
            internal WebMergePerson GetMergePeople(PersonID mergePersonID)
            {
                WebMergePerson p;
                _people.TryGetValue(mergePersonID, out p);

                return p;
            }

            /// <summary>
            /// Replaces stored facts by matching fact ID. Incoming facts with no match are ignored,
            /// and an unknown person changes nothing. The list is edited in place.
            /// </summary>
            internal void UpdatePersonMergeFacts(PersonID personID, List<MergeFact> mergeFacts)
            {
                WebMergePerson p;
                if (_people.TryGetValue(personID, out p))
                {
                    List<MergeFact> origMergeFacts = p.MergeFacts;
                    foreach (MergeFact uMergeFact in mergeFacts)
                    {
                        for (int i = 0; i < origMergeFacts.Count; i++)
                        {
                            if (uMergeFact.fact.ID == origMergeFacts[i].fact.ID)
                            {
                                origMergeFacts[i] = uMergeFact;
                                // Ends the inner loop after the first match.
                                i = origMergeFacts.Count;
                            }
                        }
                    }
                    p.MergeFacts = origMergeFacts;
                    _people[personID] = p;
                }
            }

            /// <summary>
            /// Lists every entry with a valid FTMPersonID, which only Merge entries keep. Two
            /// record people merged into one database person yield that ID twice.
            /// </summary>
            internal List<PersonID> GetFtmPeoplsAssignedToMerge()
            {
                List<PersonID> ftmPeopleIDs = new List<PersonID>();
                foreach (WebMergePerson person in _people.Values)
                {
                    var personId = person.FTMPersonID;
                    if (personId.IsValid)
                    {
                        ftmPeopleIDs.Add(person.FTMPersonID);
                    }
                }
                return ftmPeopleIDs;
            }

            /// <summary>
            /// Only New entries keep a valid FTMRelationshipID, because Merge and Ignore reset it.
            /// </summary>
            internal Dictionary<PersonID, RelationshipID> GetFtmRelationships()
            {
                Dictionary<PersonID, RelationshipID> newRelationships = new Dictionary<PersonID, RelationshipID>();
                foreach (WebMergePerson person in _people.Values)
                {
                    RelationshipID ftmRelationshipID = person.FTMRelationshipID;
                    if (ftmRelationshipID.IsValid)
                    {
                        newRelationships.Add(person.RecordPersonID, person.FTMRelationshipID);
                    }
                }
                return newRelationships;
            }

            /// <summary>
            /// Maps New entries without an existing relationship to their index; several people
            /// sharing an index form one planned relationship.
            /// </summary>
            internal Dictionary<PersonID, int> GetNewRelationships()
            {
                Dictionary<PersonID, int> newRelationships = new Dictionary<PersonID, int>();
                foreach (WebMergePerson person in _people.Values)
                {
                    if (person.Action == MergePersonOption.New)
                    {
                        RelationshipID ftmRelationshipID = person.FTMRelationshipID;
                        if (!ftmRelationshipID.IsValid) 
                        {
                            newRelationships.Add(person.RecordPersonID, person.NewRelationshipID);
                        }
                    }
                }
                return newRelationships;
            }
        }

        #endregion MergePeople

        /// <summary>
        /// Value type, so copies returned by MergePeople do not update the store.
        /// </summary>
        internal struct WebMergePerson
        {
            internal PersonID RecordPersonID;
            internal MergePersonOption Action;
            internal PersonID FTMPersonID;
            internal RelationshipID FTMRelationshipID;
            internal int NewRelationshipID;
            internal List<MergeFact> MergeFacts;
        }

        /// <summary>
        /// Guesses which relationship a record person belongs in, drawing candidates from
        /// GetNewRelationships for the person's role. Parents follow the other parent's choice, and
        /// spouses take the current person's first relationship with a free slot. Children follow a
        /// chosen spouse, or failing that a chosen sibling. Returns null when no rule applies.
        /// </summary>
        internal IRelationship MostLikelyRelationship(IPerson mergePerson)
        {
            List<IRelationship> relationships = GetNewRelationships(mergePerson.ID, _mergeRecord.GetRole(mergePerson.ID));
            IRelationship mostLikelyRelationship = null;

            string role = _mergeRecord.GetRole(mergePerson.ID);
            if (KinshipRole.Match(role, KinshipRole.Parent))
            {
                // Looks for the opposite parent in the person's first clan; if none is found,
                // theOtherParent stays default.
                string parentRole = (KinshipRole.Match(role, KinshipRole.Father)) ? KinshipRole.Mother : KinshipRole.Father;
                // get the merge person of the other parent
                WebMergePerson theOtherParent = new WebMergePerson();
                foreach (ClanMember cm in _mergeRecord.GetClans(mergePerson.ID)[0].Members)
                {
                    if (KinshipRole.Match(cm.Role, parentRole))
                    {
                        theOtherParent = _mergePeople.GetMergePeople(cm.Person);
                        break;
                    }
                }

                switch (theOtherParent.Action)
                {
                    // For a merged other parent, picks their first relationship with a free slot
                    // that already lists the current person as a child.
                    case MergePersonOption.Merge:
                        foreach (IRelationship theOtherParents in _dbManager.People.Get(theOtherParent.FTMPersonID).GetRelationships()) 
                        {
                            if (theOtherParents.Primary == null || theOtherParents.Secondary == null) 
                            {
                                foreach (IChild theOtherParentChild in theOtherParents.GetChildren(true))
                                {
                                    if (EqualityComparer<IPerson>.Default.Equals(theOtherParentChild.Person, _dbManager.People.Get(_dbManager.CurrentPerson)))
                                    {
                                        mostLikelyRelationship = theOtherParents;
                                        break;
                                    }
                                }
                                if (mostLikelyRelationship != null)
                                    break;
                            }
                        }
                        break;
                    // For a New other parent, uses their existing relationship or the planned one
                    // with their index; the loop has no break, so the last match wins.
                    case MergePersonOption.New:
                        if (theOtherParent.FTMRelationshipID.IsValid)
                        {
                            mostLikelyRelationship = _dbManager.Relationships.Get(theOtherParent.FTMRelationshipID);
                        }
                        else
                        {
                            foreach (IRelationship rel in relationships) 
                            {
                                if (rel.ID == (RelationshipID)theOtherParent.NewRelationshipID)
                                {
                                    mostLikelyRelationship = rel;
                                }
                            }
                        }
                        break;
                    case MergePersonOption.Ignore:
                        // For an ignored other parent that has a record entry, uses the matcher's
                        // best database guess and its first relationship with a free slot.
                        if (theOtherParent.RecordPersonID.IsValid)
                        {
                            IPerson mostLikelyParent = MostLikelyPerson(_mergeRecord.People.Get(theOtherParent.RecordPersonID));
                            if (mostLikelyParent != null)
                            {
                                foreach (IRelationship mostLikelyParentSpouse in mostLikelyParent.GetRelationships()) 
                                {
                                    if (mostLikelyParentSpouse.Primary == null || mostLikelyParentSpouse.Secondary == null) 
                                    {
                                        mostLikelyRelationship = mostLikelyParentSpouse;
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            else if (KinshipRole.Match(role, KinshipRole.Spouse))
            {
                IPerson user = _dbManager.People.Get(_dbManager.CurrentPerson);
                foreach (IRelationship relationShip in user.GetRelationships()) 
                {
                    if (relationShip.Primary == null || relationShip.Secondary == null) 
                    {
                        mostLikelyRelationship = relationShip;
                        break;
                    }
                }
            }
            else if (KinshipRole.Match(role, KinshipRole.Child))
            {
                // parentOne is the first spouse member whose action is neither Ignore nor None,
                // and the loop stops there. parentTwo is the first active child member met before
                // that point.
                WebMergePerson parentOne = new WebMergePerson();
                WebMergePerson parentTwo = new WebMergePerson();
                foreach (ClanMember cm in _mergeRecord.GetClans(mergePerson.ID)[0].Members)
                {
                    if (KinshipRole.Match(cm.Role, KinshipRole.Spouse))
                    {
                        WebMergePerson temp = _mergePeople.GetMergePeople(cm.Person);

                        if (temp.Action != MergePersonOption.Ignore && temp.Action != MergePersonOption.None)
                        {
                            parentOne = _mergePeople.GetMergePeople(cm.Person);
                            break;
                        }
                    }
                    else if (KinshipRole.Match(cm.Role, KinshipRole.Child) && !parentTwo.RecordPersonID.IsValid)
                    {
                        WebMergePerson temp = _mergePeople.GetMergePeople(cm.Person);
                        if (temp.Action != MergePersonOption.Ignore && temp.Action != MergePersonOption.None)
                        {
                            parentTwo = temp;
                        }
                    }
                }

                switch (parentOne.Action)
                {
                    // For a merged spouse, picks their relationship that has the current person as
                    // a partner.
                    case MergePersonOption.Merge:
                        foreach (IRelationship rs in _dbManager.People.Get(parentOne.FTMPersonID).GetRelationships())
                        {
                            if (EqualityComparer<IPerson>.Default.Equals(rs.Primary, _dbManager.People.Get(_dbManager.CurrentPerson))
                               || EqualityComparer<IPerson>.Default.Equals(rs.Secondary, _dbManager.People.Get(_dbManager.CurrentPerson)))
                            {
                                mostLikelyRelationship = rs;
                                break;
                            }
                        }
                        break;

                    case MergePersonOption.New:
                        if (parentOne.FTMRelationshipID.IsValid)
                        {
                            mostLikelyRelationship = _dbManager.Relationships.Get(parentOne.FTMRelationshipID);
                        }
                        else if (parentOne.NewRelationshipID > 0)
                        {
                            foreach (IRelationship rel in relationships)
                            {
                                if (rel.ID == (RelationshipID)parentOne.NewRelationshipID)
                                {
                                    mostLikelyRelationship = rel;
                                    break;
                                }
                            }
                        }
                        break;
                }

                // Falls back to the chosen sibling: a merged sibling's parent relationship that
                // includes the current person, or a New sibling's chosen relationship.
                if (mostLikelyRelationship == null)
                {
                    switch (parentTwo.Action)
                    {
                        case MergePersonOption.Merge:
                            foreach (IRelationship rs in _dbManager.People.Get(parentTwo.FTMPersonID).GetParents())
                            {
                                if (EqualityComparer<IPerson>.Default.Equals(rs.Primary, _dbManager.People.Get(_dbManager.CurrentPerson))
                                   || EqualityComparer<IPerson>.Default.Equals(rs.Secondary, _dbManager.People.Get(_dbManager.CurrentPerson)))
                                {
                                    mostLikelyRelationship = rs;
                                    break;
                                }
                            }
                            break;

                        case MergePersonOption.New:
                            if (parentTwo.FTMRelationshipID.IsValid)
                            {
                                mostLikelyRelationship = _dbManager.Relationships.Get(parentTwo.FTMRelationshipID);
                            }
                            else
                            {
                                foreach (IRelationship rel in relationships)
                                {
                                    if (rel.ID == (RelationshipID)parentTwo.NewRelationshipID)
                                    {
                                        mostLikelyRelationship = rel;
                                        break;
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            return mostLikelyRelationship;
        }

        /// <summary>
        /// Maps each record person to its best database match. MatchPeople writes it on a
        /// background thread and MostLikelyPerson reads it; both lock the dictionary.
        /// </summary>
        private Dictionary<IPerson, IPerson> _mostLikelyPeople = new Dictionary<IPerson, IPerson>();

        /// <summary>
        /// For each record person, compares candidates of the same kind among the current person's
        /// relatives (children, parents or spouses) through MergeMatch. It keeps the highest
        /// strictly positive score, and ties keep the earlier candidate. Other roles, and people
        /// with no positive score, are stored with a null match. Example: scores 40, 70, 70 pick
        /// the second candidate.
        /// </summary>
        private void MatchPeople()
        {
            IPerson focusPerson = _dbManager.People.Get(_dbManager.CurrentPerson);
            foreach (IPerson recordPerson in _mergeRecord.People.GetAll())
            {
                int bestScore = 0;
                IPerson bestMatch = null;
                string role = _mergeRecord.GetRole(recordPerson.ID);
                if (KinshipRole.Match(role, KinshipRole.Child))
                {
                    foreach (IChild child in focusPerson.GetChildren())
                    {
                        int score = _mm.ComparePeople(child.Person.ID, recordPerson.ID);
                        if (score > bestScore)
                        {
                            bestScore = score;
                            bestMatch = child.Person;
                        }
                    }
                }
                else if (KinshipRole.Match(role, KinshipRole.Parent))
                {
                    foreach (IRelationship parents in focusPerson.GetParents())
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            IPerson parent = (i == 0) ? parents.Primary : parents.Secondary;
                            if (parent != null)
                            {
                                int score = _mm.ComparePeople(parent.ID, recordPerson.ID);
                                if (score > bestScore)
                                {
                                    bestMatch = parent;
                                    bestScore = score;
                                }
                            }
                        }
                    }
                }
                else if (KinshipRole.Match(role, KinshipRole.Spouse))
                {
                    foreach (IRelationship relationship in focusPerson.GetRelationships())
                    {
                        // The spouse is whichever partner is not the current person.
                        IPerson spouse = EqualityComparer<IPerson>.Default.Equals(relationship.Primary, focusPerson) ? relationship.Secondary : relationship.Primary;
                        if (spouse != null)
                        {
                            int score = _mm.ComparePeople(spouse.ID, recordPerson.ID);
                            if (score > bestScore)
                            {
                                bestMatch = spouse;
                                bestScore = score;
                            }
                        }
                    }
                }

                lock (_mostLikelyPeople)
                {
                    _mostLikelyPeople.Add(recordPerson, bestMatch);
                }
            }
        }

        /// <summary>
        /// Null when there is no match or MatchPeople has not yet stored this person.
        /// </summary>
        internal IPerson MostLikelyPerson(IPerson mergePerson)
        {
            IPerson mostLikelyPerson = null;
            lock (_mostLikelyPeople)
            {
                _mostLikelyPeople.TryGetValue(mergePerson, out mostLikelyPerson);
            }
            return mostLikelyPerson;
        }

        #endregion Kinship Merge Methods

        /// <summary>
        /// Set on the matcher thread before MatchPeople is started, so MatchPeople sees it set.
        /// </summary>
        private MergeMatch _mm;
        /// <summary>
        /// Last citation and last place attached during the merge, reported once at the end of
        /// PerformMerge.
        /// </summary>
        private ICitation _lastCitationAdded;
        private IPlace _lastPlaceAdded;

        private void InitMatcher()
        {
            _mm = new MergeMatch(_dbManager, _mergeRecord);
            (new Thread(MatchPeople) { IsBackground = true }).Start();
        }

        private Thread _placeCacheThread;

        /// <summary>
        /// Fills _placeLookup with the database places; for names that differ only in case, the
        /// first ID wins. A place whose name fails is skipped.
        /// </summary>
        private void LoadPlaceCache()
        {
            foreach (var place in _dbManager.Places.GetAll())
            {
                try
                {
                    if (!_placeLookup.ContainsKey(place.Name.ToString().ToLower()))
                    {
                        _placeLookup.Add(place.Name.ToString().ToLower(), place.ID);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Seeds the store. The record's focus person is planned as Merge against the current
        /// database person with its facts compared; everyone else is planned as Ignore with no
        /// facts.
        /// </summary>
        private void InitializeManager()
        {
            foreach (IPerson person in _mergeRecord.People.GetAll())
            {
                // If person is focus person, automatically mark as merge
                if (person.Equals(_mergeRecord.FocusPerson))
                {
                    _mergePeople.AddMergePerson(person.ID, MergePersonOption.Merge, _dbManager.CurrentPerson, default(RelationshipID), 0, InitializeMergeFacts(person, _dbManager.People.Get(_dbManager.CurrentPerson)));
                }
                else
                {
                    _mergePeople.AddMergePerson(person.ID, MergePersonOption.Ignore, default(PersonID), default(RelationshipID), 0, new List<MergeFact>());
                }
            }
        }

        /// <summary>
        /// Plans, in chronological order, how each record fact meets the database container. Gender
        /// is skipped when the record person's sex is undefined, and facts with empty text are
        /// skipped. A fact with a preferred database counterpart of its type gets a flag from
        /// MergeFact.SetMergeFlag using the MergeDefault setting. A fact without a counterpart,
        /// including when ftmContainer is null, is added as preferred, keeping its sources, media
        /// and notes.
        /// </summary>
        private List<MergeFact> InitializeMergeFacts(IFactContainer mergeContainer, IFactContainer ftmContainer)
        {
            List<MergeFact> mergeFacts = new List<MergeFact>();

            List<IFact> prefactList = new List<IFact>(mergeContainer.Facts.GetAll());
            prefactList.Sort(new ChronologicalFactComparer());
            bool defaultToReplace = Settings.Default.MergeDefault != 0;
            bool mergeUnknowns = false;
            foreach (IFact fact in prefactList)
            {
                IFactType type = fact.Type;

                if ((type.ID == FactTypeID.Gender) && (((mergeContainer as IPerson).Sex == Sex.Undefined)))
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(fact.ToString()))
                {
                    {
                        bool trashFact = false;
                        if (type.ID == FactTypeID.Name)
                        {
                            var name = fact as IPersonName;
                            if (name != null && string.IsNullOrEmpty(name.FamilyName + name.GivenName + name.NameSuffix))
                            {
                                trashFact = true;
                            }
                        }

                        // Unhandled types are mapped to a database type first. No match leaves
                        // type null, and the fact is then treated as having no counterpart.
                        if (type.ID >= FactTypeID.UnhandledMergeFactType)
                        {
                            type = mergeFactTypeToFtmFactType(_dbManager, fact.Type);
                        }

                        var mFact = new MergeFact();
                        mFact.fact = fact;

                        IFact useFact = (ftmContainer != null && type != null) ? ftmContainer.Facts.GetPreferred(type.ID) : null;
                        if (useFact != null)
                        {
                            // Gender replaces only when the database sex is undefined; a name with
                            // no family, given or suffix part is discarded.
                            if (type.ID == FactTypeID.Gender) 
                            {
                                if (((ftmContainer) as IPerson).Sex == Sex.Undefined)
                                {
                                    mFact.flag = MergeFlag.ReplaceButKeepAll;
                                }
                                else
                                {
                                    mFact.flag = MergeFlag.DiscardButKeepAll;
                                }
                            }
                            else
                            {
                                if (trashFact)
                                {
                                    mFact.flag = MergeFlag.Discard;
                                }
                                else
                                {
                                    mFact.flag = MergeFact.SetMergeFlag(fact, useFact, defaultToReplace, out mergeUnknowns);
                                }
                            }
                        }
                        else
                        {
                            mFact.flag = MergeFlag.Preferred | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
                        }
                        mergeFacts.Add(mFact);
                    }
                }
            }
            return mergeFacts;
        }

        /// <summary>
        /// Filled lazily by AttachCitations and reused for the rest of the session.
        /// </summary>
        private List<IRepository> repositories;
        private List<IMasterSource> masterSources;
        private List<ICitation> dbCitations;
    }
}
