/*
 * Merges a person and their relatives from a downloaded record into the local tree and answers the
 * questions the merge pages ask along the way. The constructor marks the record's focus person to
 * merge into the current local person and every other incoming person as ignored. Background
 * threads score local relatives as likely matches and cache the local place names. The pages then
 * change each person's action (Merge, New or Ignore) and fact choices through the Page Methods,
 * which store everything in the nested MergePeople table. PerformMerge reads that table inside one
 * transaction to create people and relationships, merge facts, and copy sources, notes and media,
 * reporting progress and completion through events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using WebServiceProxies.API3;
using WebServiceProxies.API3.ServiceProvider;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using FTM.Data;
using FTM.Data.Commands;
using FTM.Data.Commands.Merge;
using FTM.Data.Commands.CommandCreators;
using FTM.Data.Commands.Person;
using TaldaTor.Shared.LocationConfiguration;
using TaldaTor.Shared.Properties;
using FTM.Shared;
using FTM.Shared.Commands;
using FTM.Shared.Controls.ImageProcessing;
using FTM.Services;
using FTM.Data.CommandDescription;



namespace FTM.Research
{
    /// <summary>
    /// Also serves as the media service provider that DownloadImageByPid hands to its downloader,
    /// so image requests go through FetchMediaAtURL below.
    /// </summary>
    public class WebMergeManager : DownloadMediaServiceProvider
    {
        /// <summary>
        /// Handler types for the two events that are raised once, after PerformMerge commits, with
        /// the last citation and place it touched.
        /// </summary>
        public delegate void CitationAdded(ICitation citation);
        public delegate void PlaceAdded(IPlace place);

        /// <summary>
        /// Both events may receive null when the merge added no place or citation.
        /// </summary>
        public event PlaceAdded OnPlaceAdded;
        public event CitationAdded OnCitationAdded;
        /// <summary>
        /// Status text goes to MergeStatusChanged and a 0 to 100 percentage goes to
        /// ProgressCountChanged; both carry their value in EventArgs&lt;T&gt;.Data.
        /// </summary>
        public event EventHandler<EventArgs<string>> MergeStatusChanged;
        public event EventHandler<EventArgs<int>> ProgressCountChanged;
        /// <summary>
        /// Raised with null event args at the end of PerformMerge and by DoComplete; it is not
        /// raised when PerformMerge throws.
        /// </summary>
        public event EventHandler MergeComplete;

        // Fact type values the merge treats specially
        private const int NameFactTypeValue = 92;
        /// <summary>
        /// Marks name facts whose family, given and suffix parts are all empty;
        /// InitializeMergeFacts drops them, and AddFactsToNewPerson does not create this type as a
        /// new fact.
        /// </summary>
        private const int PersonNameFactTypeValue = 1;
        /// <summary>
        /// Gender facts are skipped for people of unknown sex and are never created as separate
        /// facts on a new person.
        /// </summary>
        private const int GenderFactTypeValue = 48;
        /// <summary>
        /// Fact type IDs at or above this value are not looked up by ID. They are matched to a
        /// local type by label and scope through mergeFactTypeToFtmFactType, and
        /// CreateFactDataFromFact creates the type when no match exists.
        /// </summary>
        private const int FirstCustomFactTypeValue = 1000;

        /// <summary>
        /// Local tree. It is also cast to DataManager to reach NextDB for the transaction and for
        /// suspending update operations.
        /// </summary>
        private IDataService _dbManager;
        /// <summary>
        /// The incoming record. It supplies the people, their roles relative to its focus person,
        /// and their clans, whose first entry serves as the relationship that holds the
        /// relationship facts.
        /// </summary>
        private Record _mergeRecord;
        /// <summary>
        /// Every incoming person's chosen action, target and fact choices. PerformMerge walks it,
        /// and the page methods read and change it.
        /// </summary>
        private MergePeople _mergePeople = new MergePeople();
        private ILocatorService _locatorService;
        /// <summary>
        /// Created on a background thread by InitMatcher, and used only by MatchPeople, which that
        /// thread starts after the assignment.
        /// </summary>
        private MergeMatch _mm;
        /// <summary>
        /// Updated by AttachCitations: the first citation is kept until one with a valid PID
        /// replaces it. PerformMerge passes it to OnCitationAdded after the commit.
        /// </summary>
        private ICitation _lastCitationAdded;
        private IPlace _lastPlaceAdded;
        /// <summary>
        /// Forwards to OnCitationAdded when a handler is attached; the argument may be null.
        /// </summary>
        private void citationAdded(ICitation c)
        {
            if (OnCitationAdded != null) OnCitationAdded(c);
        }

        /// <summary>
        /// Counts every incoming person, ignored ones included, so PerformMerge's percentage
        /// reaches 100 only after the last person in the table.
        /// </summary>
        public int PeopleCount
        {
            get
            {
                return _mergePeople.GetMergePeople().Count;

            }
        }
        /// <summary>
        /// Forwards to OnPlaceAdded when a handler is attached.
        /// </summary>
        private void placeAdded(IPlace place)
        {
            if (OnPlaceAdded != null) OnPlaceAdded(place);
        }

        /// <summary>
        /// Runs LoadPlaceCache. CreatePlace waits for it to finish before using the names it
        /// has added.
        /// </summary>
        Thread _placeCacheThread;

        /// <summary>
        /// Read by PerformMerge for merged people and by AttachCitations for citation media. New
        /// people get their facts through AddFactsToNewPerson, which reads neither flag.
        /// </summary>
        public bool MergeNotes { get; set; }
        public bool MergeMedia { get; set; }

        /// <summary>
        /// Set from the constructor. When true, InitializeMergeFacts uses the merge default for
        /// every fact whatever the saved setting is.
        /// </summary>
        private bool _isStickyNoteMerge = false;

        /// <summary>
        /// Re-parses incoming date strings into local dates in CreateFactDataFromFact.
        /// </summary>
        TaldaTor.Shared.DateAuthority dateAuthority = new TaldaTor.Shared.DateAuthority();

        /// <summary>
        /// Sex.None until the setter is called or GetNewRelationships fills it from the local focus
        /// person and then from the record's focus person. It decides which side of a new couple or
        /// parent relationship the focus person takes.
        /// </summary>
        Sex _focusPersonSex = Sex.None;
        public Sex FocusPersonSex { set { _focusPersonSex = value; } }

        /// <summary>
        /// Parent relationships that have already received relationship facts during
        /// MergePersonFacts, so the next parent can see that the shared relationship was used.
        /// </summary>
        private List<RelationshipID> marriagesWithFactsMerged = new List<RelationshipID>();

        // this dictionary will map a Place Name to a placeID gathered from our DB. We will populate this dictionary
        // with the already-stored Places, then + any places we create "de novo" during this particular merge.  
        private Dictionary<string, PlaceID> _placeLookup = new Dictionary<string, PlaceID>();

        // This dictionary will map any mergeMedia that match a local one to the local guy.  This is used 
        // to keep from merging the same media more than once.
        private Dictionary<MediaID, MediaID> _addedMedia = new Dictionary<MediaID, MediaID>();

        // This dictionary maps an incoming merge person to a non=merge person already in FTM
        // (when the person isn't being merged)
        private Dictionary<IPerson, IPerson> _mostLikelyPeople = new Dictionary<IPerson, IPerson>();

        /// <summary>
        /// Records the services and the record, then starts the matcher thread, builds the merge
        /// table on the calling thread, and finally starts the place cache thread. The merge table
        /// is ready when the constructor returns; the matches and the place cache may not be.
        /// </summary>
        public WebMergeManager(IDataService dbManager, ILocatorService locatorService,
            Record mergeRecord, bool isSNMerge = false)
        {
            _locatorService = locatorService;
            _isStickyNoteMerge = isSNMerge;

            _dbManager = dbManager;
            _mergeRecord = mergeRecord;
            // The matcher runs in the background because MergeMatch is built and then every
            // incoming person is scored against local relatives.
            Thread t = new Thread(InitMatcher);
            t.IsBackground = true;
            t.Start();

            // Needs _dbManager and _mergeRecord, which are assigned above, and it reads the
            // current local person as the merge target for the focus person.
            InitializeManager();

            // Spin off a Thread to load the existing places outside of the 
            // constructor because the constructor is already synchronous.
            _placeCacheThread = new Thread(LoadPlaceCache);
            _placeCacheThread.IsBackground = true;
            _placeCacheThread.Start();
        }

        /// <summary>
        /// Builds the matcher first, then starts MatchPeople on yet another background thread,
        /// because MatchPeople reads _mm.
        /// </summary>
        private void InitMatcher()
        {

            // _mm is assigned before MatchPeople starts, so MatchPeople always sees it.
            _mm = new MergeMatch(_dbManager, _mergeRecord);
            Thread t = new Thread(MatchPeople);
            t.IsBackground = true;
            t.Start();
            
        }

        /// <summary>
        /// Load all the Places in the database into a dictionary which we'll use to look up existing Places during the merge.
        /// </summary>
        private void LoadPlaceCache()
        {
            // Keys are lowercased place names. The first place with a given name wins, and a place
            // whose name throws is skipped by the empty catch so that one bad row does not stop
            // the cache.
            foreach (IPlace availablePlace in _dbManager.Places.GetAll())
            {
                try
                {
                    // Lowercasing makes lookups case-insensitive: "Ohio" and "ohio" share one
                    // entry.
                    if (!_placeLookup.ContainsKey(availablePlace.Name.ToString().ToLower()))
                        _placeLookup.Add(availablePlace.Name.ToString().ToLower(), availablePlace.ID);
                }
                catch { }
            }
        }

        /// <summary>
        /// Only the record's focus person starts as Merge. Its target is the current local person,
        /// and its fact list compares against that person's facts. Everyone else starts as Ignore
        /// with no target and no facts until a page calls MakePersonActionNew or
        /// MakePersonActionMerge.
        /// </summary>
        private void InitializeManager()
        {

            foreach (IPerson mergePerson in _mergeRecord.People.GetAll())
            {
                // Compares with Equals, not with IDs, so the focus person must be the same person
                // object that the record returns from GetAll.
                if (mergePerson.Equals(_mergeRecord.FocusPerson))
                {
                    _mergePeople.AddMergePerson(mergePerson.ID, MergePersonOption.Merge, _dbManager.CurrentPerson, new RelationshipID(), 0, InitializeMergeFacts(mergePerson, _dbManager.People.Get(_dbManager.CurrentPerson)));
                }

                else
                {
                    // A default PersonID and RelationshipID, and a new relationship ID of 0, mean
                    // no target and no new relationship.
                    _mergePeople.AddMergePerson(mergePerson.ID, MergePersonOption.Ignore, new PersonID(), new RelationshipID(), 0,
                        new List<MergeFact>());
                }
            }
        }

        /// <summary>
        /// Builds one MergeFact per usable incoming fact, each with a flag that says what to do
        /// with it against ftmContainer, which is a local person, a relationship or null. With
        /// null, or when no local fact of the same type exists, the fact is marked Preferred with
        /// its sources (and for non-name types its media and notes) kept. Existing local facts get
        /// type-specific flags or the flag chosen by MergeFact.SetMergeFlag.
        /// </summary>
        private List<MergeFact> InitializeMergeFacts(IFactContainer mergeContainer, IFactContainer ftmContainer)
        {
            List<MergeFact> factList = new List<MergeFact>();

            // Get all the facts and put them in a list to be sorted 
            List<IFact> facts = new List<IFact>(mergeContainer.Facts.GetAll());

            // Reorder the lists and display
            // Ascending order
            IFact name = facts.Where(b => (int)b.Type.ID == NameFactTypeValue).ToList().FirstOrDefault();
            // Sorts by ChronologicalFactComparer, then moves the first name-type fact to the
            // front, so the result is the name followed by the remaining facts in chronological
            // order.
            facts.Sort(new ChronologicalFactComparer());
            if (name != null)
            {
                facts.Remove(name);
                facts.Insert(0, name); // Always put the name first
            }

            // SetMergeFlag receives true when this is a sticky note merge or the saved
            // MergeDefault setting is non-zero.
            bool bMergeDefault = _isStickyNoteMerge || FTM.Shared.Settings.Default.MergeDefault != 0;
            bool flip = false;

            foreach (IFact fact in facts)
            {
                IFactType ftmFactType = fact.Type;

                // Skip "Gender" facts for people of unknown sex
                if ((int)ftmFactType.ID == GenderFactTypeValue && (mergeContainer as IPerson).Sex == Sex.None)
                {
                    continue;
                }
                else
                {
                    // Facts that render as an empty string carry nothing to show or merge, so they
                    // are dropped.
                    if (string.IsNullOrEmpty(fact.ToString())) continue;
                    // Facts labelled with the FSID label are skipped unless their type is the name
                    // type.
                    if (ftmFactType.Label == Resources.FactLabel_FSID && (int)ftmFactType.ID != NameFactTypeValue) continue;
                    // A person name with empty family, given and suffix parts is dropped. The
                    // three parts are concatenated, so any one of them being non-empty keeps the
                    // fact.
                    if ((int)ftmFactType.ID == PersonNameFactTypeValue)
                    {
                        IPersonName pn = fact as IPersonName;
                        if (pn != null && string.IsNullOrEmpty(pn.FamilyName + pn.GivenName + pn.NameSuffix)) continue;
                    }
                    MergeFact mergeFact;

                    // Custom types are swapped for the matching local type so that GetPreferred
                    // below looks up the local ID. When nothing matches, ftmFactType becomes null
                    // and the fact is treated as having no local counterpart.
                    if ((int)ftmFactType.ID >= FirstCustomFactTypeValue)
                    {
                        ftmFactType = mergeFactTypeToFtmFactType(_dbManager, fact.Type);
                    }
                    mergeFact = new MergeFact();
                    mergeFact.fact = fact;

                    // The comparison is made only against the local preferred fact of the same
                    // type; alternates are not consulted.
                    IFact ftmFact = ftmContainer != null && ftmFactType != null ? ftmContainer.Facts.GetPreferred(ftmFactType.ID) : null;

                    if (ftmFact != null)
                    {
                        // For gender, a local person of unknown sex lets the incoming value
                        // replace the local one, while a known local sex is kept. In both cases
                        // the incoming sources, notes and media are kept.
                        if ((int)ftmFactType.ID == GenderFactTypeValue)
                        {
                            if ((ftmContainer as IPerson).Sex == Sex.None)
                            {
                                mergeFact.flag = MergeFlag.ReplaceButKeepAll;
                            }
                            else
                            {
                                mergeFact.flag = MergeFlag.DiscardButKeepAll;
                            }
                        }
                        else if ((int)ftmFactType.ID == NameFactTypeValue)
                        {
                            // The name type always replaces the local preferred name when one
                            // exists.
                            mergeFact.flag = MergeFlag.Replace;
                        }
                        else
                        {
                            // For other types the choice comes from MergeFact.SetMergeFlag with
                            // the default computed above. Its flip output is not used here.
                            mergeFact.flag = MergeFact.SetMergeFlag(fact, ftmFact, bMergeDefault, out flip);
                        }
                    }
                    else
                    {
                        // ftmFactType can be null here when a custom type had no local match, so
                        // it is checked before its ID is compared.
                        if (ftmFactType != null && (int)ftmFactType.ID == NameFactTypeValue)
                        {
                            mergeFact.flag = MergeFlag.Preferred | MergeFlag.KeepSources;
                        }
                        else
                        {
                            // With nothing local to compare against, the fact becomes the
                            // preferred one and brings its sources, media and notes. The name type
                            // above keeps only its sources.
                            mergeFact.flag = MergeFlag.Preferred | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
                        }
                    }

                    factList.Add(mergeFact);
                }
            }

            return factList;
        }

        /// <summary>
        /// Local people touched by the merge, each with the citations attached to them, with at
        /// most one entry per source PID. PerformMerge creates it the first time it runs and keeps
        /// adding to it.
        /// </summary>
        public Dictionary<IPerson, IList<ICitation>> ChangedPeople { get; private set; }

        /// <summary>
        /// Merges into an existing entry by source PID. For example, a person who already has
        /// citations with PIDs A and B and receives A and C ends up with A, B and C. A new person's
        /// list is stored as passed in.
        /// </summary>
        private void AddPersonToChangedPeople(IPerson person, IList<ICitation> citations)
        {
            if (ChangedPeople.ContainsKey(person))
            {
                IList<ICitation> allCitations = ChangedPeople[person];
                foreach(ICitation citation in citations)
                {
                    SourceID id = citation.PID;
                    // Compares by PID rather than by reference, so two citation objects from the
                    // same source count as one.
                    if (allCitations.Where(c => c.PID == id).Count() == 0) allCitations.Add(citation);
                }
                ChangedPeople[person] = allCitations;
            }
            else
            {
                ChangedPeople.Add(person, citations);
            }
        }

        /// <summary>
        /// Raises MergeStatusChanged only when a handler is attached.
        /// </summary>
        private void OnMergeStatusChanged(string message)
        {
            if (MergeStatusChanged != null)
            {
                MergeStatusChanged(this, new EventArgs<string>(message));
            }
        }

        /// <summary>
        /// Applies every stored choice. New people are created, given their facts and connected to
        /// relationships; Merge people get their fact choices applied and, if enabled, their notes
        /// and media. Ignore people are only counted for progress. Everything runs in one NextDB
        /// transaction that is committed after the last person. The events for the last citation,
        /// the last place and completion follow only when no exception escaped.
        /// </summary>
        public void PerformMerge()
        {
            // Not read again in this method.
            Dictionary<PersonID, PersonID> oldRecordIDtoNewFtmID = new Dictionary<PersonID, PersonID>();

            // Relationships created for new people, keyed by the new relationship ID chosen for them,
            // and the new children that wait to be connected to each of those relationships.
            Dictionary<int, IRelationship> newPersonsForNewRelationships = new Dictionary<int, IRelationship>();
            // New children that are waiting for the relationship with the same new ID, filled and
            // drained by ConnectNewPerson.
            Dictionary<int, List<IPerson>> tidToNewPeople = new Dictionary<int, List<IPerson>>();
                
            int personIdx = 0;
            // Created lazily and never reset, so a second PerformMerge on the same manager keeps
            // adding to the same map.
            if (ChangedPeople == null) ChangedPeople = new Dictionary<IPerson, IList<ICitation>>();
            bool fireMerge = false;
            // Reuses an open CommandWebMerge from the command stack when there is one. Only when
            // this method creates it does it also own the suspend and resume of update operations
            // and the disposal of the command in the finally block.
            IMergeCommandPostUpdate initRelsCmd = CommandBoundary.FindLastOfInStack<CommandWebMerge>();
            if(initRelsCmd == null)
            {
                initRelsCmd = MergeCommandCreator.Create<CommandWebMerge>();
                // Remembers ownership so the finally block disposes only the command created here.
                fireMerge = true;
                // create large data command
                (_dbManager as FTM.Data.DataManager)?.NextDB.SuspendUpdateOperations();
            }
            try
            {

                // The transaction needs the concrete DataManager; any other IDataService makes
                // this cast throw before any person is processed.
                using (FTM.Data.DF.Utils.IDQTransaction transaction = ((DataManager)_dbManager).NextDB.BeginTransaction())
                {
                    // Works on a copy of the table, in the order the dictionary enumerates its
                    // values, so the order in which people are created is not guaranteed to follow
                    // the record.
                    foreach (WebMergePerson wmPerson in _mergePeople.GetMergePeople())
                    {
                        IList<ICitation> attachedCitations = new List<ICitation>();
                        // Ignore and any other action fall through without changes but still count
                        // toward progress.
                        switch (wmPerson.Action)
                        {
                            // Creates the local person from the incoming one, describes the step
                            // in its own merge command, copies all facts, records the citations,
                            // fixes a spouse's unknown sex and links the person into a
                            // relationship.
                            case MergePersonOption.New:
                                {
                                    attachedCitations = new List<ICitation>();
                                    IPerson mergePerson = _mergeRecord.People.Get(wmPerson.RecordPersonID);
                                    using (IMergeCommandPostUpdate mergeNewCmd = MergeCommandCreator.Create<CommandMergePerson>())
                                    {
                                        // create the new person in FTM
                                        PersonData personData = new PersonData(mergePerson);
                                        // The ID is cleared so the copy is not created with the
                                        // incoming record's ID.
                                        personData.ID = 0;
                                        IPerson ftmPerson = _dbManager.People.Create(personData);

                                        if (ftmPerson != null)
                                        {
                                            mergeNewCmd.UpdateCommand(ftmPerson?.ID, ftmPerson?.ToString(), mergePerson?.ToString());

                                            // When the focus person itself is new, the outer web
                                            // merge command is described with this person as well.
                                            if (_mergeRecord.FocusPerson.ID == wmPerson.RecordPersonID)
                                            {
                                                initRelsCmd.UpdateCommand(ftmPerson?.ID, ftmPerson?.ToString(), mergePerson?.ToString());
                                            }

                                            OnMergeStatusChanged(string.Format("Adding {0}", mergePerson));

                                            AddFactsToNewPerson(mergePerson, ftmPerson, attachedCitations);

                                            if (attachedCitations.Count > 0)
                                            {
                                                AddPersonToChangedPeople(ftmPerson, attachedCitations);
                                            }

                                            // The role relative to the record's focus person
                                            // decides where ConnectNewPerson places the new
                                            // person.
                                            string role = _mergeRecord.GetRole(mergePerson.ID);

                                            // a spouse of unknown sex gets the sex opposite to the focus person
                                            if (role.Equals(KinshipRole.Spouses) && mergePerson.Sex == Sex.None && _focusPersonSex != Sex.None)
                                            {
                                                // Example: with a female focus person, an incoming
                                                // spouse of unknown sex is stored as male. A known
                                                // incoming sex, or an unknown focus person sex, is
                                                // left as it is.
                                                ftmPerson.Sex = _focusPersonSex == Sex.Male ? Sex.Female : Sex.Male;
                                            }

                                            // The two maps passed in carry state from one new
                                            // person to the next, so a later parent, spouse or
                                            // child can join a relationship created for an earlier
                                            // one.
                                            ConnectNewPerson(wmPerson, mergePerson, ftmPerson, role, newPersonsForNewRelationships, tidToNewPeople);
                                        }
                                    }

                                    break;
                                }
                            // Applies the stored fact choices to the chosen local person, then
                            // copies notes and media when those options are on, and describes the
                            // step in its own merge command.
                            case MergePersonOption.Merge:
                                {
                                    using (IMergeCommandPostUpdate mergeCmd = MergeCommandCreator.Create<CommandMergePerson>())
                                    {
                                        IPerson ftmPerson = _dbManager.People.Get(wmPerson.FTMPersonID);
                                        IPerson mergePerson = _mergeRecord.People.Get(wmPerson.RecordPersonID);

                                        // First merge the facts of a person
                                        MergePersonFacts(wmPerson, out attachedCitations);

                                        if(attachedCitations.Count > 0)
                                        {
                                            AddPersonToChangedPeople(ftmPerson, attachedCitations);
                                        }

                                        // then if specified, merge media and notes

                                        OnMergeStatusChanged(string.Format("Merging {0}", ftmPerson));
                                        // Notes of matching type are appended to the local note
                                        // rather than added as a second note.
                                        if (MergeNotes)
                                        {
                                            AttachNotes(mergePerson as INoteContainer, ftmPerson as INoteContainer);
                                        }

                                        if (MergeMedia)
                                        {
                                            AttachMedia(mergePerson as IMediaContainer, ftmPerson as IMediaContainer);
                                        }

                                        // The command is described after the changes have been
                                        // made.
                                        mergeCmd.UpdateCommand(ftmPerson?.ID, ftmPerson?.ToString(), mergePerson?.ToString());

                                        // When the focus person is merged, the outer web merge
                                        // command takes this person's description.
                                        if (_mergeRecord.FocusPerson.ID == wmPerson.RecordPersonID)
                                        {
                                            initRelsCmd.UpdateCommand(ftmPerson?.ID, ftmPerson?.ToString(), mergePerson?.ToString());
                                        }
                                        break;
                                    }
                                }
                        }

                        personIdx++;
                        // Integer percentage of people handled so far. For example, after the
                        // third of four people it is (int)(0.75 * 100) = 75.
                        int percentage = (int)((personIdx / (double)PeopleCount) * 100.0);
                        OnProgressCountChanged(percentage);
                    }

                    // Commits only after every person has been handled. An exception before this
                    // point leaves the using block without a commit.
                    transaction.Commit();

                }

                // Completion text is sent before the citation and place events, and MergeComplete
                // comes last, after the finally block has run.
                OnMergeStatusChanged(GlobalStrings.MergeComplete);

                // Fire the citationAdded event so reviewform knows to update the status bar
                citationAdded(_lastCitationAdded);
                // Only the last place recorded by HandleFact is reported. Places created for new
                // people are not recorded there.
                placeAdded(_lastPlaceAdded);

            }
            finally
            {
                // close large data command
                if(fireMerge)
                {
                    // Fire CommandWebMerge being closed 
                    initRelsCmd?.Dispose();
                    (_dbManager as FTM.Data.DataManager)?.NextDB.ResumeUpdateOperations();
                }
            }

            // Reached only when no exception escaped the try block; the finally block has already
            // resumed update operations.
            if (MergeComplete != null)
            {
                MergeComplete(this, null);
            }
        }

        /// <summary>
        /// Copies the facts of an incoming person to the newly created local person and collects
        /// the citations that were attached on the way.
        /// </summary>
        private void AddFactsToNewPerson(IPerson mergePerson, IPerson ftmPerson, IList<ICitation> attachedCitations)
        {
            // Each fact is handled on its own, and any failure is swallowed by the empty catch, so
            // one bad fact leaves the rest of the person intact.
            foreach (IFact mergeFact in mergePerson.Facts.GetAll())
            {
                List<ICitation> factCitations = new List<ICitation>();
                try
                {
                    // Name and gender facts are not created again, presumably because the person
                    // created from PersonData already holds them. Only their citations are copied
                    // onto the local preferred fact of that type.
                    int typeValue = (int)mergeFact.Type.ID;
                    if (typeValue != PersonNameFactTypeValue && typeValue != GenderFactTypeValue)
                    {
                        if (mergeFact.Place != null)
                        {
                            // The incoming place is swapped for a local place with the same name,
                            // found or created through CreatePlace, before the fact is built.
                            mergeFact.Place = CreatePlace(mergeFact.Place.Name);
                        }
                        // CreateFactDataFromFact also maps custom types and re-parses the date.
                        // The new fact's type then gains the datable, locatable or valued flags
                        // the incoming fact needs.
                        IFact newFact = ftmPerson.Facts.Create(CreateFactDataFromFact(mergeFact));
                        // The updated type info is stored on the local fact type of the newly
                        // created fact.
                        newFact.Type.Info = UpdateFactTypeInfo(mergeFact, newFact);
                        factCitations = AttachCitations(mergeFact as ICitationContainer, newFact as ICitationContainer);
                    }
                    else
                    {
                        // Relies on the created person already having a preferred fact of this
                        // type. Without one, AttachCitations receives a null target and attaches
                        // nothing.
                        IFact existingFact = ftmPerson.Facts.GetPreferred(mergeFact.Type.ID);
                        factCitations = AttachCitations(mergeFact as ICitationContainer, existingFact as ICitationContainer);
                    }
                }
                catch
                {
                }

                // Keeps one citation per valid source PID across all the person's facts; citations
                // without a valid PID are not reported.
                foreach (ICitation citation in factCitations)
                {
                    if (citation.PID.IsValid)
                    {
                        SourceID pid = citation.PID;
                        if (attachedCitations.Where(c => c.PID == pid).Count() == 0)
                        {
                            attachedCitations.Add(citation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Connects a newly created person to the selected existing relationship, to a relationship
        /// already created during this merge, or to a new relationship.
        /// </summary>
        private void ConnectNewPerson(WebMergePerson wmPerson, IPerson mergePerson, IPerson ftmPerson, string role,
            Dictionary<int, IRelationship> newPersonsForNewRelationships, Dictionary<int, List<IPerson>> tidToNewPeople)
        {
            // Handles three cases in order: an existing local relationship picked on the page, a
            // relationship already created earlier in this merge for the same new ID, or a brand
            // new relationship built around the focus person.
            IRelationship ftmRelationship = null;
            // A valid FTMRelationshipID means the page attached this person to a relationship that
            // already exists locally.
            RelationshipID rid = wmPerson.FTMRelationshipID;

            // the user selected an existing FTM relationship
            if (rid.IsValid)
            {
                // A child is simply added to the chosen relationship, with no relationship facts
                // and no parent slots.
                ftmRelationship = _dbManager.Relationships.Get(wmPerson.FTMRelationshipID);

                if (KinshipRole.Match(role, KinshipRole.Child))
                {
                    ftmRelationship.AddChild(ftmPerson);
                    return;
                }

                // Relationship facts are taken from the person's first clan in the record and
                // compared with the chosen local relationship, so each one gets the usual Replace,
                // Discard or Preferred flag before HandleFact applies it.
                foreach (MergeFact mFact in InitializeMergeFacts(_mergeRecord.GetClans(mergePerson.ID)[0], ftmRelationship))
                {
                    if ((mFact.fact.Type.Info & FactTypeInfo.InRelationship) != 0)
                    {
                        IList<ICitation> relationshipCitations;
                        HandleFact(ftmRelationship, mFact, out relationshipCitations);
                    }
                }

                // A father takes Primary and a mother takes Secondary, replacing whoever held that
                // slot. A spouse only fills an empty slot, Primary first.
                if (KinshipRole.Match(role, KinshipRole.Father))
                {
                    ftmRelationship.Primary = ftmPerson;
                }
                else if (KinshipRole.Match(role, KinshipRole.Mother))
                {
                    ftmRelationship.Secondary = ftmPerson;
                }
                else if (KinshipRole.Match(role, KinshipRole.Spouses))
                {
                    if (ftmRelationship.Primary == null)
                    {
                        ftmRelationship.Primary = ftmPerson;
                    }
                    else if (ftmRelationship.Secondary == null)
                    {
                        ftmRelationship.Secondary = ftmPerson;
                    }
                }
                return;
            }

            // a relationship for this new relationship ID was already created during this merge
            if (newPersonsForNewRelationships.TryGetValue(wmPerson.NewRelationshipID, out ftmRelationship))
            {
                // A parent joining a relationship made earlier in this merge also gets the
                // matching sex, male for Primary and female for Secondary. Relationship facts are
                // not added again here.
                if (KinshipRole.Match(role, KinshipRole.Father))
                {
                    ftmRelationship.Primary = ftmPerson;
                    ftmPerson.Sex = Sex.Male;
                }
                else if (KinshipRole.Match(role, KinshipRole.Mother))
                {
                    ftmRelationship.Secondary = ftmPerson;
                    ftmPerson.Sex = Sex.Female;
                }
                else if (KinshipRole.Match(role, KinshipRole.Spouses))
                {
                    if (ftmRelationship.Primary == null)
                    {
                        ftmRelationship.Primary = ftmPerson;
                    }
                    else if (ftmRelationship.Secondary == null)
                    {
                        ftmRelationship.Secondary = ftmPerson;
                    }
                }
                else if (KinshipRole.Match(role, KinshipRole.Child))
                {
                    ftmRelationship.AddChild(ftmPerson);
                }
                return;
            }

            // We're going to put new people where we think they need to go
            IPerson primaryPerson = null, secondaryPerson = null;
            // From here on the new relationship is built. Father and mother fill their own slot
            // and get their sex, while a spouse is paired with the focus person on the side its
            // sex selects.
            if (KinshipRole.Match(role, KinshipRole.Father))
            {
                ftmPerson.Sex = Sex.Male;
                primaryPerson = ftmPerson;
            }
            else if (KinshipRole.Match(role, KinshipRole.Mother))
            {
                ftmPerson.Sex = Sex.Female;
                secondaryPerson = ftmPerson;
            }
            else if (KinshipRole.Match(role, KinshipRole.Spouses))
            {
                // A male focus person takes Primary. Female or unknown takes Secondary, so the new
                // spouse takes the other side.
                if (_focusPersonSex == Sex.Male)
                {
                    primaryPerson = GetFocusPersonWithSex();
                    secondaryPerson = ftmPerson;
                }
                else
                {
                    secondaryPerson = GetFocusPersonWithSex();
                    primaryPerson = ftmPerson;
                }
            }
            else if (KinshipRole.Match(role, KinshipRole.Child))
            {
                // Later children with the same new ID only join the waiting list, and with both
                // slots empty they reach the early return below. Only the first such child starts
                // a relationship with the focus person as its single parent.
                if (tidToNewPeople.ContainsKey(wmPerson.NewRelationshipID))
                {
                    tidToNewPeople[wmPerson.NewRelationshipID].Add(ftmPerson);
                }
                else
                {
                    List<IPerson> tempList = new List<IPerson>();
                    tempList.Add(ftmPerson);
                    // The focus person's side follows _focusPersonSex in the same way as for
                    // spouses; GetFocusPersonWithSex also fills in an unknown local sex.
                    if (_focusPersonSex == Sex.Male)
                    {
                        primaryPerson = GetFocusPersonWithSex();
                    }
                    else
                    {
                        secondaryPerson = GetFocusPersonWithSex();
                    }
                    tidToNewPeople.Add(wmPerson.NewRelationshipID, tempList);
                }
            }

            // No slot was filled, either because the role matched none of the cases or because the
            // child joined an existing waiting list, so no relationship is created.
            if (primaryPerson == null && secondaryPerson == null)
            {
                return;
            }

            // Only one side is known here; the other slot stays null until a later new person with
            // the same new ID fills it through the second branch.
            ftmRelationship = _dbManager.Relationships.Create(new RelationshipData()
            {
                Primary = primaryPerson,
                Secondary = secondaryPerson
            });

            // a new parent gets the focus person as a child
            if (KinshipRole.Match(role, KinshipRole.Families))
            {
                // The focus person becomes a child of the new parent relationship, and it also
                // becomes their preferred parents when no preferred parents with at least one
                // parent exist.
                IPerson focusPerson = _dbManager.People.Get(_dbManager.CurrentPerson);
                ftmRelationship.AddChild(focusPerson);
                IRelationship preferredParents = focusPerson.GetPreferredParents();
                if (preferredParents == null || (preferredParents.Primary == null && preferredParents.Secondary == null))
                {
                    focusPerson.SetPreferredParents(ftmRelationship);
                }
            }

            // Registers the relationship under its new ID so later people with the same ID go
            // through the second branch. A new ID of 0 is used as a key like any other.
            newPersonsForNewRelationships.Add(wmPerson.NewRelationshipID, ftmRelationship);

            // Relationship facts are copied once, when a parent or spouse first creates the
            // relationship. A child starting the relationship copies none.
            if (!KinshipRole.Match(role, KinshipRole.Child))
            {
                // Because the relationship was just created it has no facts, so every relationship
                // fact from the clan is created as a new fact with a local place and its
                // citations. Failures are swallowed one fact at a time.
                foreach (MergeFact mFact in InitializeMergeFacts(_mergeRecord.GetClans(mergePerson.ID)[0], ftmRelationship))
                {
                    if ((mFact.fact.Type.Info & FactTypeInfo.InRelationship) != 0)
                    {
                        try
                        {
                            if (mFact.fact.Place != null)
                            {
                                mFact.fact.Place = CreatePlace(mFact.fact.Place.Name);
                            }
                            IFact newFact = ftmRelationship.Facts.Create(CreateFactDataFromFact(mFact.fact));
                            newFact.Type.Info = UpdateFactTypeInfo(mFact.fact, newFact);
                            AttachCitations(mFact.fact as ICitationContainer, newFact as ICitationContainer);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // connect the new children that were waiting for this relationship
            List<IPerson> waitingChildren;
            // This also picks up the child that created the relationship, since it was placed in
            // the waiting list before the relationship was built.
            if (tidToNewPeople.TryGetValue(wmPerson.NewRelationshipID, out waitingChildren))
            {
                foreach (IPerson child in waitingChildren)
                {
                    ftmRelationship.AddChild(child);
                }
            }
        }

        /// <summary>
        /// Returns the current local person, first giving it _focusPersonSex when its own sex is
        /// unknown, so the focus person ends up on the same side its relationships were built for.
        /// </summary>
        private IPerson GetFocusPersonWithSex()
        {
            IPerson focusPerson = _dbManager.People.Get(_dbManager.CurrentPerson);
            if (focusPerson.Sex == Sex.None) focusPerson.Sex = _focusPersonSex;
            return focusPerson;
        }

        /// <summary>
        /// Reports 100 percent and completion without merging anything.
        /// </summary>
        public void DoComplete()
        {
            OnProgressCountChanged(100);
            OnMergeStatusChanged(GlobalStrings.MergeComplete);

            if (MergeComplete != null)
            {
                MergeComplete(this, null);
            }
        }

        /// <summary>
        /// Builds the data for a new local fact from an incoming one. The fact type is resolved
        /// locally, the date is re-parsed into a local date, and the text and place are copied as
        /// they are. The returned data still refers to the incoming place, so callers replace it
        /// through CreatePlace.
        /// </summary>
        private FactData CreateFactDataFromFact(IFact fact)
        {
            IFactType factType = null;

            // Custom types are found by label and scope, or created with the incoming label and
            // info when none match. Lower IDs are taken from the local fact type table by the same
            // ID.
            if ((int)fact.Type.ID >= FirstCustomFactTypeValue)
            {
                factType = mergeFactTypeToFtmFactType(_dbManager, fact.Type);
                if (factType == null)
                {
                    // We want to make sure we maintain the proper label for facts and facttype
                    factType = _dbManager.FactTypes.Create(fact.Type.Info, fact.Type.Label);
                }
            }
            else
            {
                factType = _dbManager.FactTypes.Get(fact.Type.ID);
            }

            IDate dt = null;
            // The date is parsed again from its text; when parsing throws, the incoming date
            // object is used unchanged.
            if (fact.Date != null)
            {
                try
                {
                    dt = dateAuthority.ParseDate(fact.Date.ToString());
                }
                catch
                {
                    dt = fact.Date;
                }
            }

            // ID is cleared so the new fact does not carry the incoming record's ID.
            return new FactData(new FactTypeData(factType))
            {
                Date = dt,
                Text = new TaldaTor.Shared.Text(fact.Text),
                Place = fact.Place,
				ID = 0
			};
        }

        /// <summary>
        /// Takes a fact type from a merge record and finds the corresponding fact type in the
        /// FTM database.  This is important because we cannot reuse IFactType objects in our
        /// database - the only way we can successfully associate a generic fact type with a fact
        /// is if it exists in the database.  We must therefore find an existing IFactType that
        /// has the same label and the same person or relationship scope as the passed in IFactType.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="factType"></param>
        /// <returns></returns>
        public static IFactType mergeFactTypeToFtmFactType(IDataService dbManager, IFactType factType)
        {

            // Returns the first local type whose label matches case-insensitively and that shares
            // the person-only scope or the relationship scope with the incoming type, or null when
            // none does. For example, a relationship-scoped type with a matching label is not
            // matched to a person-only local type.
            IFactType ftmFactType = dbManager.FactTypes.Find(delegate (IFactType ft)
            {
                // Initial Condition - set result to false
                bool result = false;
                // First, see if the labels match
                if (string.Compare(ft.Label, factType.Label, true) == 0)
                {
                    // Both sides must carry the whole flag value; having only some of its bits set
                    // is not enough.
                    if ((ft.Info & FactTypeInfo.InPersonOnly) == FactTypeInfo.InPersonOnly && (factType.Info & FactTypeInfo.InPersonOnly) == FactTypeInfo.InPersonOnly ||
                        (ft.Info & FactTypeInfo.InRelationship) == FactTypeInfo.InRelationship && (factType.Info & FactTypeInfo.InRelationship) == FactTypeInfo.InRelationship)
                    {
                        result = true;
                    }
                }

                return result;
            });

            return ftmFactType;
        }


        /// <summary>
        /// Applies each stored MergeFact of a Merge person. Person facts go to the local person.
        /// Relationship facts that are not discarded go to a relationship chosen by the person's
        /// role and are dropped when none is found. Each fact is wrapped in its own try block, and
        /// the citations reported are unique by valid source PID.
        /// </summary>
        private void MergePersonFacts(WebMergePerson wmPerson, out IList<ICitation> attachedCitations)
        {
            attachedCitations = new List<ICitation>();
            IPerson ftmPerson = _dbManager.People.Get(wmPerson.FTMPersonID);
            // Not used below; the relationship is looked up per fact instead.
            IRelationship ftmRelationship = _dbManager.Relationships.Get(wmPerson.FTMRelationshipID);
            foreach (MergeFact mFact in wmPerson.MergeFacts)
            {
                IList<ICitation> tempAttachedCitations = new List<ICitation>();
                try
                {
                    // The Discard bit is tested on the stored flag. Discarded relationship facts
                    // fall through to the person branch, where HandleFact resolves the action
                    // again.
                    if (((mFact.fact.Type.Info & FactTypeInfo.InRelationship) != 0) && ((mFact.flag & MergeFlag.Discard) != MergeFlag.Discard))
                    {
                        IRelationship mergeRelationship = null;
                        // a spouse: use the relationship with the focus person
                        if (KinshipRole.Match(_mergeRecord.GetRole(wmPerson.RecordPersonID), KinshipRole.Spouses))
                        {
                            // A spouse's facts go to the local person's first relationship that
                            // has the focus person on either side.
                            foreach (IRelationship r in ftmPerson.GetRelationships(false))
                            {
                                if (EqualityComparer<IPerson>.Default.Equals(r.Primary, _dbManager.People.Get(_dbManager.CurrentPerson)) || EqualityComparer<IPerson>.Default.Equals(r.Secondary, _dbManager.People.Get(_dbManager.CurrentPerson)))
                                {
                                    mergeRelationship = r;
                                    break;
                                }
                            }
                            
                        }
                        // a parent: use the relationship that has the focus person as a child
                        else if (KinshipRole.Match(_mergeRecord.GetRole(wmPerson.RecordPersonID), KinshipRole.Families))
                        {
                            // A parent's facts go to the local person's first relationship that
                            // lists the focus person as a child, and that relationship is recorded
                            // in marriagesWithFactsMerged.
                            foreach (IRelationship r in ftmPerson.GetRelationships(false))
                            {
                                if (marriagesWithFactsMerged.Contains(r.ID))
                                {
                                    // skip the relationship, we already added to it.
                                    break;
                                }

                                // Children are requested with true, the same argument used
                                // wherever this class scans children.
                                foreach (IChild c in r.GetChildren(true))
                                {
                                    if (c.Person.ID == _dbManager.CurrentPerson)
                                    {
                                        mergeRelationship = r;
                                        marriagesWithFactsMerged.Add(r.ID);
                                        break;
                                    }
                                }

                                if (mergeRelationship != null)
                                {
                                    break;
                                }
                            }
                        
                        }
                        // With no suitable relationship the fact is skipped silently and adds no
                        // citations.
                        if (mergeRelationship != null)
                        {
                            HandleFact(mergeRelationship, mFact, out tempAttachedCitations);
                        }
                    }
                    else
                    {
                        // Person facts go to the local person with the stored flag.
                        HandleFact(ftmPerson, mFact, out tempAttachedCitations);
                    }

                    // Linear de-duplication by PID. For example, citations with PIDs A, A and B
                    // from two facts add only A and B.
                    foreach (ICitation c in tempAttachedCitations)
                    {
                        if (c.PID.IsValid)
                        {
                            bool doesContainP = true;   // initial condition to true
                            foreach (ICitation c_2 in attachedCitations)
                            {
                                // if the id's match, go ahead and set flag to false
                                if (c_2.PID == c.PID)
                                {
                                    doesContainP = false;
                                }
                            }
                            if (doesContainP) attachedCitations.Add(c);
                        }
                    }

                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// HandleFact takes the user's choice for a merge fact and persists it to the DB.
        /// </summary>
        /// <param name="container">The local person or relationship that receives the fact</param>
        /// <param name="mFact">The merge fact with the user's selection</param>
        /// <param name="attachedCitations">The citations attached to the resulting fact</param>
        private void HandleFact(IFactContainer container, MergeFact mFact, out IList<ICitation> attachedCitations)
        {
            attachedCitations = new List<ICitation>();
            IFact newFact = null, oldFact = null;
            try
            {

                // Reduces the stored flags to the single action to perform; the Keep bits are
                // tested separately further down.
                MergeFlag mFlag = MergeFact.GetMergeAction(mFact.flag);

                FactData factData = CreateFactDataFromFact(mFact.fact);

                switch (mFlag)
                {
                    // Alternate adds the incoming fact as a non-preferred local fact. Its sources,
                    // notes and media come from the incoming fact.
                    case MergeFlag.Alternate:
                        if (factData.Place != null)
                        {
                            factData.Place = CreatePlace(factData.Place.Name);
                        }
                        newFact = container.Facts.Create(factData);
                        oldFact = mFact.fact;
                        break;

                    // Preferred adds the incoming fact and makes it the preferred fact of its
                    // type, leaving the old preferred fact as an alternate.
                    case MergeFlag.Preferred:
                        if (factData.Place != null)
                        {
                            factData.Place = CreatePlace(factData.Place.Name);
                        }
                        newFact = container.Facts.Create(factData);
                        // The type ID is taken from the created fact, so a custom type resolved in
                        // CreateFactDataFromFact is used.
                        container.Facts.SetPreferred(newFact.Type.ID, newFact);

                        oldFact = mFact.fact;
                        break;

                    // Replace makes the new fact preferred and deletes the old preferred one.
                    // Incoming citations are attached at once, so the Keep bits below copy from
                    // the old local fact instead, carrying its sources, notes and media over to
                    // the new fact before the delete.
                    case MergeFlag.Replace:
                        if (factData.Place != null)
                        {
                            factData.Place = CreatePlace(factData.Place.Name);
                        }
                        newFact = container.Facts.Create(factData);
                        // Read before SetPreferred so it still points at the previous preferred
                        // fact.
                        oldFact = container.Facts.GetPreferred(newFact.Type.ID);
                        container.Facts.SetPreferred(newFact.Type.ID, newFact);
                        AttachCitations(mFact.fact as ICitationContainer, newFact as ICitationContainer);

                        // The old fact's media IDs are entered into _addedMedia mapped to
                        // themselves, so AttachMedia can find those media again once the old fact
                        // is gone.
                        foreach(IMedia m in ((oldFact as IMediaContainer).Media.GetAll()))
                        {
                            if(!_addedMedia.ContainsKey(m.ID))
                            {
                                _addedMedia.Add(m.ID, m.ID);
                            }
                        }

                        // Avoid orphaned Places in the DB when the replaced Fact held a Place
                        // that nothing else refers to.
                        IPlace oldPlace = null;
                        // A place referenced only by the fact being replaced is deleted so it does
                        // not remain unused.
                        if (oldFact.Place != null && _dbManager.Places.GetReferenceCount(oldFact.Place) == 1)
                        {
                            oldPlace = oldFact.Place;
                        }
                        
                        if (oldPlace != null)
                            _dbManager.Places.Delete(oldPlace);

                        break;
                    // Discard keeps the local preferred fact. Because oldFact is the incoming
                    // fact, the Keep bits copy the incoming sources, notes and media onto the
                    // local fact.
                    case MergeFlag.Discard:
                        newFact = container.Facts.GetPreferred(factData.Type.ID);
                        oldFact = mFact.fact;

                        break;
                }


                // No fact exists when the action was none of these cases, or when Discard found no
                // local preferred fact; then nothing else is done.
                if (newFact != null)
                {
                    newFact.Type.Info = UpdateFactTypeInfo(mFact.fact, newFact);
                    if ((newFact as IFact).Place != null)
                    {
                        _lastPlaceAdded = (newFact as IFact).Place;
                    }
                    // Only this path reports citations back to the caller. The citations attached
                    // directly in the Replace case are not reported.
                    if((mFact.flag & MergeFlag.KeepSources) == MergeFlag.KeepSources)
                        attachedCitations = AttachCitations(oldFact as ICitationContainer, newFact as ICitationContainer);

                    if ((mFact.flag & MergeFlag.KeepNotes) == MergeFlag.KeepNotes)
                        AttachNotes(oldFact as INoteContainer, newFact as INoteContainer);

                    if ((mFact.flag & MergeFlag.KeepMedia) == MergeFlag.KeepMedia)
                        AttachMedia(oldFact as IMediaContainer, newFact as IMediaContainer);

                    // Replace removes the old preferred fact.
                    if (mFlag == MergeFlag.Replace)
                    {
                        // The old fact is deleted last, after its sources, notes and media have
                        // been copied to the new fact.
                        container.Facts.Delete(oldFact);
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// This function will determine whether the merge fact carries a Place, Text or Date,
        /// and update the FactTypeInfo field of the new fact's type accordingly.  
        /// </summary>
        /// <param name="mergeFact"></param>
        /// <param name="newFact"></param>
        /// <returns></returns>
        private static FactTypeInfo UpdateFactTypeInfo(IFact mergeFact, IFact newFact)
        {
            // Starts from the local type's info and only adds flags. For example, a type without
            // IsDatable gains it when the incoming fact has a date; flags are never removed.
            FactTypeInfo updatedInfo = newFact.Type.Info;
            
            if (!updatedInfo.HasFlag(FactTypeInfo.IsDatable) && mergeFact.Date != null)
            {
                updatedInfo |= FactTypeInfo.IsDatable;
            }

            if (!updatedInfo.HasFlag(FactTypeInfo.IsLocatable) && mergeFact.Place != null)
            {
                updatedInfo |= FactTypeInfo.IsLocatable;
            }

            if (!updatedInfo.HasFlag(FactTypeInfo.IsValued) && !string.IsNullOrEmpty(mergeFact.Text))
            {
                updatedInfo |= FactTypeInfo.IsValued;
            }

            return updatedInfo;
        }

        /// <summary>
        /// Returns the local place with this name, ignoring case, or creates one and adds it to the
        /// cache so later facts in the same merge reuse it.
        /// </summary>
        private IPlace CreatePlace(IPlaceName name)
        {
            IPlace newPlace = null;

            // see if the place we want to create already exists in the db. If we can find it, return it so we don't create a duplicate.

            PlaceID lookupPlaceID = new PlaceID();
            // Depends on LoadPlaceCache having loaded the existing names, so it is waited for
            // first; a name it did not add leads to a new place.
            _placeCacheThread.Join();
            if (_placeLookup.TryGetValue(name.ToString().ToLower(), out lookupPlaceID))
            {
                return _dbManager.Places.Get(lookupPlaceID);
            }
            else
            {
                // The cache key comes from the created place's own name, which may be formatted
                // differently from the name that was passed in.
                newPlace = _dbManager.Places.Create(name);
                _placeLookup.Add(newPlace.Name.ToString().ToLower(), newPlace.ID);
                return newPlace;
            }
        }

        /// <summary>
        /// Check to see if there are any new media objects that we can attach.
        /// </summary>
        /// <param name="fromContainer"></param>
        /// <param name="toContainer"></param>
        /// <returns></returns>
        public bool CanAttachMedia(IMediaContainer fromContainer, IMediaContainer toContainer)
        {
            bool bCanAttach = false;

            if (fromContainer != null & toContainer != null)
            {
                foreach (IMedia originalMedia in fromContainer.Media.GetAll())
                {
                    // True as soon as one media item has no valid PID or no local media with that
                    // PID; false for null containers or when every item is already local.
                    if (!originalMedia.PID.IsValid || FindMedia(originalMedia.PID) == null)
                    {
                        bCanAttach = true;
                        break;
                    }
                }
            }

            return bCanAttach;
        }


        /// <summary>
        /// Attaches the media of one container to another, creating local media objects and
        /// fetching their images when no matching local media exists.
        /// </summary>
        /// <param name="fromContainer"></param>
        /// <param name="toContainer"></param>
        public void AttachMedia(IMediaContainer fromContainer, IMediaContainer toContainer, bool mergeWithoutPID = false)
        {
            // Copies each media item of fromContainer to toContainer. A local match is attached,
            // with its image downloaded again when the file is missing. Otherwise a new local
            // media object is created with a file in the media directory: downloaded by PID for
            // citations, saved as a page archive for mht files, or taken from the internet cache
            // or downloaded by ID. The mergeWithoutPID option clears the PID on media created
            // here.
            if (fromContainer == null || toContainer == null)
                return;

            foreach (IMedia mMedia in fromContainer.Media.GetAll())
            {
                // matchingMedia is the local media object that matches the incoming media object
                IMedia matchingMedia = null;

                if (toContainer.Media.Get(((IIdentifiable<MediaID>)mMedia).ID) != null)
                {
                    continue;
                }

                // look up the PID in our local FTM database.
                if (mMedia.PID.IsValid)
                {
                    // A local media object with the same PID counts as the same media.
                    matchingMedia = FindMedia(mMedia.PID);
                }

                // Falls back to media already created, or recorded by a Replace, earlier in this
                // merge.
                if (matchingMedia == null && _addedMedia.ContainsKey(mMedia.ID))
                {
                    matchingMedia = _dbManager.Media.Get(_addedMedia[mMedia.ID]);
                }


                // if there is no existing Media object that is the same, then create one
                if (matchingMedia == null)
                {
                    bool bSaveImage = true;

                    // The media directory is created on demand before a file name is chosen in it.
                    if (!Directory.Exists(_dbManager.MediaDirectory))
                    {
                        Directory.CreateDirectory(_dbManager.MediaDirectory);
                    }

                    string newFile;
                    // Cleans the incoming file name to at most 260 characters, then picks a free
                    // name in the media directory, using "_" as the separator for the suffix that
                    // makes it unique.
                    string newFilePath = Utils.CleanFileName2(mMedia.Filename, 260, out newFile, false);
                    newFilePath = Utils.FindNextAvailableFileName(_dbManager.MediaDirectory, Path.GetFileNameWithoutExtension(newFilePath),
                        Path.GetExtension(newFilePath), "_", null, false, null);

                    // Citation media are fetched by PID. When that throws, the incoming file path
                    // is copied instead.
                    if(fromContainer is ICitation)
                    {
                        try
                        {
                            // Try and download the picture by its PID
                            newFilePath = DownloadImageByPid(mMedia, newFilePath);
                            

                        }
                        catch
                        {
                            File.Copy(mMedia.Filename, newFilePath);
                        }


                    }
                    else
                    {


                        OnMergeStatusChanged(GlobalStrings.DownloadingImage);

                        // Web archives are saved as page archives, everything else is taken from the
                        // internet cache or downloaded.
                        if (mMedia.Filename.EndsWith("mht"))
                        {
                            // A page archive replaces the incoming media's Filename with the saved
                            // archive. If saving throws, bSaveImage is cleared and no local media
                            // is created.
                            MHTBuilder mhtBuilder = new MHTBuilder();
                            try
                            {
                                mMedia.Filename = mhtBuilder.SavePageArchive(newFilePath, MHTBuilder.FileStorage.DiskTemporary, mMedia.ID.ToString());
                            }
                            catch
                            {
                                bSaveImage = false;
                            }
                        }
                        else
                        {
                            string url = string.Empty;
                            try
                            {
                                // figure out if the image is cached
                                if (WinInetAPI.FindUrlCacheEntries(mMedia.ID.ToString()).Count() > 0)
                                {
                                    // A cached copy is taken from the internet cache by the media
                                    // ID and converted to JPEG; the converted path becomes the
                                    // file path. Any failure clears the path so the download below
                                    // runs.
                                    File.Copy(WinInetAPI.GetUrlCacheEntryInfo(mMedia.ID.ToString()).lpszLocalFileName, newFilePath);
                                    url = ImageUtils.ConvertImageToJpg(newFilePath);
                                }
                            }
                            catch
                            {
                                url = string.Empty;
                            }
                            // Without a cached copy the image is downloaded by the media ID, and
                            // its progress is forwarded through ProgressCountChanged.
                            if (string.IsNullOrEmpty(url))
                            {
                                DownloadMediaHelper downloader = new DownloadMediaHelper();

                                downloader.ProgressChanged += imageDownloader_ProgressChanged;

                                url = downloader.DownloadImage(mMedia.ID.ToString(), newFilePath);
                            }

                            // An empty result leaves newFilePath as the planned path in the media
                            // directory.
                            if (!string.IsNullOrEmpty(url))
                            {
                                newFilePath = url;
                            }
                        }
                    }
                    // Only a failed page archive prevents the media object from being created.
                    if (bSaveImage)
                    {
                        MediaData mData = new MediaData(mMedia) { ID = 0 };
                        // Clears the PID so the created media cannot be matched by PID later.
                        if(mergeWithoutPID)
                        {
                            mData.PID = "";
                        }
                        // Media IDs in _addedMedia map the incoming ID to the new local ID. Add
                        // throws if that incoming ID is already a key, which the lookup above
                        // prevents for media that were found there.
                        matchingMedia = toContainer.Media.Create(mData);
                        // when setting the filename in the MediaData constructor, it wouldn't correctly 
                        // persist to the database for some reason, so we're going to call on it here
                        matchingMedia.Filename = newFilePath;
                        
                        // Add this matchingMedia to our list of added media so we don't merge it again
                        _addedMedia.Add(mMedia.ID, matchingMedia.ID);
                    }
                }
                else
                {
                    // The local media object exists but its file is missing, so try to
                    // download the image again.
                    if (!File.Exists(matchingMedia.Filename))
                    {
                        // Download failures are swallowed, leaving the local media attached
                        // without its file.
                        try
                        {
                            if (!Directory.Exists(_dbManager.MediaDirectory))
                            {
                                Directory.CreateDirectory(_dbManager.MediaDirectory);
                            }
                            // Downloads to the existing file name, so the local media record needs
                            // no update.
                            DownloadImageByPid(matchingMedia, matchingMedia.Filename);
                        }
                        catch { }
                    }

                    // Attaches the local media only if the target does not already hold it.
                    if (toContainer.Media.Get(matchingMedia.ID) == null)
                    {
                        toContainer.Media.Attach(matchingMedia);
                    }

                }


            }
        }

        /// <summary>
        /// Downloads the image behind the media's PID to newFilePath and returns what DownloadImage
        /// returns. Callers use that value as the file path or wrap the call in a try block.
        /// </summary>
        private string DownloadImageByPid(IMedia m, string newFilePath)
        {
            // The endpoint is null when the PID does not split into the expected parts (see
            // GetUrl), so callers wrap this call in a try block.
            Endpoint url = GetUrl(m.PID.ToString());

            DownloadMediaHelper downloader = new DownloadMediaHelper();

            // Makes the downloader fetch through FetchMediaAtURL on this object.
            downloader.ServiceProvider = this;

            OnMergeStatusChanged(GlobalStrings.DownloadingImage);


            downloader.ProgressChanged += imageDownloader_ProgressChanged;


            // Download progress is reported through ProgressCountChanged, so the bar shows the
            // image's progress until the next person's percentage.
            return downloader.DownloadImage(url.Location, newFilePath);
        }

        /// <summary>
        /// Fetches the URL with GetMediaByURLProvider and hands the response and stream to the
        /// downloader's action.
        /// </summary>
        void DownloadMediaServiceProvider.FetchMediaAtURL(string url, Action<System.Net.HttpWebResponse, Stream> action)
        {
            new WebServiceProxies.API3.ServiceProvider.GetMediaByURLProvider(url).FetchMediaWithAction(action);
        }

        /// <summary>
        /// Raises ProgressCountChanged only when a handler is attached.
        /// </summary>
        private void OnProgressCountChanged(int percentage)
        {
            if (ProgressCountChanged != null)
            {
                ProgressCountChanged(this, new EventArgs<int>(percentage));
            }
        }

        /// <summary>
        /// Passes a downloader's percentage straight through, so image progress and person progress
        /// share one event.
        /// </summary>
        private void imageDownloader_ProgressChanged(object sender, EventArgs<int> e)
        {
            OnProgressCountChanged(e.Data);
        }


        /// <summary>
        /// Splits the PID at commas and the second part at colons, then asks the current location
        /// set for the media URL from the first two colon parts. For example, "x,a:b" passes "a"
        /// and "b". Anything shorter returns null.
        /// </summary>
        private Endpoint GetUrl(string mediaPid)
        {
            Endpoint url = null;

            string[] tokens = mediaPid.Split(',');

            if (tokens.Length > 1)
            {
                string[] tokens2 = tokens[1].Split(':');

                if (tokens2.Length > 1)
                {
                    url = new Endpoint(((ILocationSet)LocationProvider.Current).GetGetMediaURL(tokens2[0], tokens2[1]).AbsoluteUri);
                }
            }

            return url;

        }


        private static byte[] EncodePid (string pid)
        {
            return new System.Text.UTF8Encoding().GetBytes(pid);
        }

        /// <summary>
        /// Inserts an increasing number before the last dot until no file exists. For example, if
        /// "photo.jpg" and "photo1.jpg" both exist, the result is "photo2.jpg".
        /// </summary>
        public string GetUniqueFilename(string proposedFileName)
        {
            int fileCount = 1;
            string nextFileName = proposedFileName;

            while (File.Exists(nextFileName))
            {
                // Always inserts into the original name, so numbers replace each other instead of
                // piling up.
                nextFileName = proposedFileName.Insert(proposedFileName.LastIndexOf('.'), System.Convert.ToString(fileCount));
                fileCount++;
            }

            return nextFileName;

        }



        /// <summary>
        /// Looks up local media by ID through the media table.
        /// </summary>
        internal IMedia FindMedia(MediaID mediaID)
        {
            return _dbManager.Media.FindMedia(mediaID);
        }

        /// <summary>
        /// Append note objects from the fromContainer to the toContainer.
        /// </summary>
        /// <param name="fromContainer"></param>
        /// <param name="toContainer"></param>
        private void AttachNotes(INoteContainer fromContainer, INoteContainer toContainer)
        {
            // Each incoming note is appended to the target's note of the same type as RTF, or
            // copied as a new note when the target has none of that type.
            foreach (INote mNote in fromContainer.Notes.GetAll())
            {
                INote matchingNote = toContainer.Notes.Find(mNote.Type);

                if (matchingNote != null)
                {
                    matchingNote.Text = Utils.RtfAppend(matchingNote.Text, mNote.Text, true);
                    continue;
                }

                // The copy's ID is cleared so a new note is created.
                toContainer.Notes.Create(new NoteData(mNote) { ID = 0 });
            }
        }

        /// <summary>
        /// Caches of local repositories and master sources, loaded on the first AttachCitations
        /// call and grown as records are created, so each lookup avoids a database query.
        /// </summary>
        List<IRepository> repositories;
        List<IMasterSource> masterSources;
        /// <summary>
        /// Not used by the code shown here.
        /// </summary>
        List<ICitation> dbCitations;

        /// <summary>
        /// Attaches the citations of one container to another and returns the citations of the source container
        /// </summary>
        /// <param name="fromContainer"></param>
        /// <param name="toContainer"></param>
        /// <returns></returns>
        private List<ICitation> AttachCitations(ICitationContainer fromContainer, ICitationContainer toContainer)
        {
            
            // load the existing repositories
            if(repositories == null)
            {
                // The first call fills the caches; later calls reuse them for the rest of the
                // merge.
                repositories = new List<IRepository>(_dbManager.Repositories.GetAll());
            }
            if(masterSources == null)
            {
                masterSources = new List<IMasterSource>(_dbManager.MasterSources.GetAll());
            }

            // create an IList that has the citations that we want to attach
            IList<ICitation> ctList = new List<ICitation>();

            // With either container null nothing is attached and an empty list is returned.
            if (toContainer != null && fromContainer != null)
            {
                // The returned list is this full set of incoming citations, including those that
                // are not record citations.
                ctList = fromContainer.Citations.GetAll();
                foreach (ICitation c in ctList)
                {
                    // Citations that don't come from a record are attached as they are
                    if (!(c is TaldaTor.Shared.Data.SourceCitationReference))
                    {
                        toContainer.Citations.Attach(c);
                        continue;
                    }

                    // For a record citation, the repository and master source are found locally or
                    // created, then a matching local citation is used or a new one is created. The
                    // result is attached to the target and stamped with the incoming PID. Any
                    // exception skips just that citation.
                    SourceCitationReference recordCitation = (c as SourceCitationReference);
                    
                    // for each record citation, add any records that don't exist in this database, attach the master to the citation, and attach the citation to the container,
                    try
                    {
                        // We need to first attempt to find the master source (if the citation data is there)
                        // and then create the database record so it can be associated with the citation we might create
                        IMasterSource ms = null;
                        if (recordCitation.Master != null)
                        {
                            // Repositories are matched by exact name. A master without a
                            // repository leaves repo null, and nothing is created for it.
                            IRepository repo = repositories.Find(delegate (IRepository r)
                            {
                                return recordCitation.Master.Repository != null ? r.Name == recordCitation.Master.Repository.Name : false;
                            });
                            if (repo == null && recordCitation.Master.Repository != null)
                            {
                                RepositoryData repoData = new RepositoryData(recordCitation.Master.Repository);
                                repoData.ID = 0;
                                repo = _dbManager.Repositories.Create(repoData);
                                if (repo != null)
                                    repositories.Add(repo);
                            }


                            // A master source is matched by PID when its PID is valid, otherwise
                            // by title ignoring case under the current culture. A new master
                            // source gets the repository found above.
                            SourceID pid = recordCitation.Master.PID;
                            string title = recordCitation.Master.Title;
                            ms = masterSources.Find((source) => {
                                return pid.IsValid ? source.PID == pid : string.Compare(source.Title, title, StringComparison.CurrentCultureIgnoreCase) == 0;
                                });

                            if (ms == null)
                            {
                                MasterSourceData msData = new MasterSourceData(recordCitation.Master);
                                msData.ID = 0;
                                ms = _dbManager.MasterSources.Create(msData);
                                if(ms != null)
                                {
                                    ms.Repository = repo;
                                    masterSources.Add(ms);
                                }
                            }
                        }

                        // Make sure we're searching the local database for a valid
                        // match before we attempt to merge in the incoming citation.
                        ICitation matchedCitation = _dbManager.Citations.FindCitation(recordCitation.SourceCitation);

                        
                        // For an existing local citation, when Attach returns null the citation is
                        // looked up in the target by ID, so the PID is stamped either way.
                        if(matchedCitation != null)
                        {
                            (toContainer.Citations.Attach(matchedCitation) ?? toContainer.Citations.Get(matchedCitation.ID)).PID = recordCitation.PID;

                            if(MergeMedia)
                                AttachMedia(recordCitation, matchedCitation as IMediaContainer);

                            
                        } else
                        {
                            // A new citation takes the master source ID, or SourceID.None when no
                            // master source was found or created.
                            CitationData cData = new CitationData(recordCitation.SourceCitation);
                            cData.ID = 0;
                            cData.MasterSourceID = ms == null ? SourceID.None : ms.ID;
                            
                            // Creates the citation inside a citation title scope for this data and
                            // master source.
                            using (DefaultCommandOwnerTitleScope.OpenCitationScope(cData, ms, true))
                            {
                                matchedCitation = _dbManager.Citations.Create(cData);
                            }

                            // The attached citation returned by Attach is the one whose PID is set
                            // and whose media are copied.
                            matchedCitation = toContainer.Citations.Attach(matchedCitation);
                            matchedCitation.PID = recordCitation.PID;

                            if (MergeMedia)
                                AttachMedia(recordCitation, matchedCitation as IMediaContainer);
                        }

                        // The first citation is always recorded; after that only citations with a
                        // valid PID replace it.
                        if(_lastCitationAdded == null || matchedCitation.PID.IsValid)
                        {
                            _lastCitationAdded = matchedCitation;
                        }

                    } catch(Exception)
                    {

                    }
                }
            }

            return ctList.ToList();
        }

        /// <summary>
        /// Finds the first citation in the list that matches testCitation, or returns null for a
        /// null citation. The first rule applies when testCitation has a valid PID, both have
        /// masters and the text and location agree: if the masters agree by text or PID, the PIDs
        /// alone decide. Otherwise location, text (two empty texts count as equal), master
        /// presence, master text and URL (two empty URLs count as equal) must all agree.
        /// </summary>
        public static ICitation FindCitation(ICitation testCitation, List<ICitation> citationsToSearch)
        {
            if (testCitation == null)
            {
                return null;
            }

            Predicate<ICitation> findPredicate = (ICitation tempCitation) =>
            {
                // When this rule applies and the PIDs differ, the candidate is rejected outright
                // instead of falling back to the field comparison.
                if (testCitation.PID.IsValid && testCitation.CitationText == tempCitation.CitationText
                && testCitation.Location == tempCitation.Location && tempCitation.Master != null
                && testCitation.Master != null)
                {
                    if (testCitation.Master.ToString() == tempCitation.Master.ToString() || testCitation.Master.PID == tempCitation.Master.PID)
                    {
                        return testCitation.PID == tempCitation.PID;
                    }
                }

                // Two empty texts count as equal even if one is null and the other is empty.
                bool toReturn = testCitation.Location == tempCitation.Location;
                if (String.IsNullOrEmpty(testCitation.CitationText) && String.IsNullOrEmpty(tempCitation.CitationText))
                {
                    toReturn &= true;
                }
                else
                {
                    toReturn &= testCitation.CitationText == tempCitation.CitationText;
                }
                
                // A master on only one side always rules the candidate out.
                if ((testCitation.Master == null && tempCitation.Master != null) ||
                    (testCitation.Master != null && tempCitation.Master == null))
                {
                    toReturn = false;
                }

                if(testCitation.Master != null && tempCitation.Master != null)
                {
                    toReturn &= testCitation.Master.ToString() == tempCitation.Master.ToString();
                }
                // Two empty URLs count as equal. Otherwise the URLs must be identical.
                if (String.IsNullOrEmpty(testCitation.Url) && String.IsNullOrEmpty(tempCitation.Url))
                {
                    toReturn &= true;
                }
                else if (testCitation.Url != tempCitation.Url)
                {
                    toReturn = false;
                }

                return toReturn;
            };

            return citationsToSearch.Find(findPredicate);

        }

        #region Page Methods

        /// <summary>
        /// Returns the stored list itself, so callers edit the stored choices in place, or a new
        /// empty list when the person has none.
        /// </summary>
        internal List<MergeFact> GetMergeFacts(PersonID mergePersonID)
        {
            WebMergePerson wmPerson = _mergePeople.GetMergePeople(mergePersonID);

            if (wmPerson.MergeFacts != null)
            {
                return wmPerson.MergeFacts;
            }
            else
            {
                return new List<MergeFact>();
            }
        }

        /// <summary>
        /// Returns the local person chosen for this incoming person; an unknown person yields a
        /// default target ID.
        /// </summary>
        internal IPerson GetMatchingHostPerson(PersonID mergePersonID)
        {
            WebMergePerson wmPerson = _mergePeople.GetMergePeople(mergePersonID);

            return _dbManager.People.Get(wmPerson.FTMPersonID);
        }

        /// <summary>
        /// Stores the user's choices for the merge facts of a merge person.
        /// </summary>
        /// <param name="personID">The merge person</param>
        /// <param name="mergeFacts">The updated merge facts</param>
        internal void UpdatePersonMergeFacts(PersonID personID, List<MergeFact> mergeFacts)
        {
            _mergePeople.UpdatePersonMergeFacts(personID, mergeFacts);
        }

        /// <summary>
        /// An unknown person yields the default action of an empty WebMergePerson.
        /// </summary>
        internal MergePersonOption GetMergeOption(PersonID mergePersonID)
        {
            return _mergePeople.GetMergePeople(mergePersonID).Action;
        }

        /// <summary>
        /// Gets a list of PersonID from the local/hosting instance of FTM that are assigned (not necessarily matching) to an incoming merge person.
        /// </summary>
        /// <returns></returns>
        internal List<PersonID> GetFtmPeopleAssignedToMerge()
        {
            // Lists every valid local target ID, including the current local person while the
            // focus person is still set to Merge. New and Ignore entries have their target ID
            // reset.
            return _mergePeople.GetFtmPeoplsAssignedToMerge();
        }

        /// <summary>
        /// Lists the existing local relationships already picked by other incoming people, without
        /// duplicates. For a child role these are the relationships picked by fathers and mothers;
        /// for any other role, those picked by people whose role matches the given one.
        /// </summary>
        internal List<IRelationship> GetInverseFtmRelationships(PersonID mergePersonID, string role)
        {
            List<IRelationship> relList = new List<IRelationship>();
            Dictionary<PersonID, RelationshipID> personToRelationship = _mergePeople.GetFtmRelationships();
            // The person asking is left out so its own earlier pick does not appear.
            if (KinshipRole.Match(role, KinshipRole.Child) == false)
            {
                foreach (PersonID mpID in personToRelationship.Keys)
                {
                    if (mpID != mergePersonID && KinshipRole.Match(_mergeRecord.GetRole(mpID), role)
                        && relList.Contains(_dbManager.Relationships.Get(personToRelationship[mpID])) == false)
                    {
                        relList.Add((_dbManager.Relationships.Get(personToRelationship[mpID])));
                    }
                }

            }
            else
            {
                // Only parents' picks are offered to a child, since a child joins a parent
                // relationship.
                foreach (PersonID mpID in personToRelationship.Keys)
                {
                    // return all the parent/guardian relationships
                    if (mpID != mergePersonID && (KinshipRole.Match(_mergeRecord.GetRole(mpID), KinshipRole.Father)
                        || KinshipRole.Match(_mergeRecord.GetRole(mpID), KinshipRole.Mother)))
                    {
                        if (relList.Contains(_dbManager.Relationships.Get(personToRelationship[mpID])) == false)
                        {
                            relList.Add((_dbManager.Relationships.Get(personToRelationship[mpID])));
                        }
                    }

                }

            }

            return relList;
        }

        /// <summary>
        /// 0 means the person has no new relationship.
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
        /// Builds in-memory relationships that show how New people without an existing relationship
        /// will be grouped by their new ID, keeps those that suit the given person and role, and
        /// adds one empty placeholder with ID 0 when none already contains that person. Nothing is
        /// written to the database.
        /// </summary>
        internal List<IRelationship> GetNewRelationships(PersonID personID, string role)
        {
            // Fills _focusPersonSex once, first from the local focus person and then from the
            // record's focus person, and keeps it for ConnectNewPerson and the other callers.
            if (_focusPersonSex == Sex.None)
            {
                _focusPersonSex = _dbManager.People.Get(_dbManager.CurrentPerson).Sex;
                if (_focusPersonSex == Sex.None)
                {
                    _focusPersonSex = _mergeRecord.FocusPerson.Sex;
                }
            }
            // Get all the relationship IDs
            Dictionary<int, IRelationship> relationships = new Dictionary<int, IRelationship>();
            // loop through them as keys to get the merge partners and reassociate
            Dictionary<PersonID, int> newRelationships = _mergePeople.GetNewRelationships();
            // Groups the New people by new ID. The first person seen with an ID creates the
            // relationship around the focus person, and later ones fill the remaining slot or join
            // as children.
            foreach (PersonID mpID in newRelationships.Keys)
            {
                // determine if the person is a parent, spouse, or child of the id that
                // we're looking for
                string pRole = _mergeRecord.GetRole(mpID);
                IRelationship r = null;
                // For an existing group, a spouse takes Secondary first and then Primary, the
                // opposite of ConnectNewPerson's order.
                if (relationships.TryGetValue(newRelationships[mpID], out r))
                {
                    if (KinshipRole.Match(pRole, KinshipRole.Father))
                    {
                        // merge person is likely the primary
                        r.Primary = _mergeRecord.People.Get(mpID);
                    }
                    else if (KinshipRole.Match(pRole, KinshipRole.Mother))
                    {
                        // merge person is likely the secondary
                        r.Secondary = _mergeRecord.People.Get(mpID);
                    }
                    else if (KinshipRole.Match(pRole, KinshipRole.Spouses))
                    {
                        // merge person is a spouse
                        if (r.Secondary == null)
                        {
                            r.Secondary = _mergeRecord.People.Get(mpID);
                        }
                        else
                        {
                            r.Primary = _mergeRecord.People.Get(mpID);
                        }
                    }
                    else if (KinshipRole.Match(pRole, KinshipRole.Child))
                    {
                        // merge person is a child
                        r.AddChild(_mergeRecord.People.Get(mpID));
                    }

                    relationships[newRelationships[mpID]] = r;
                }
                // otherwise create a new relationship and add it
                else
                {
                    // lets not create new entity objects
                    r = new TaldaTor.Shared.Data.Relationship(newRelationships[mpID], null, null, new List<IChild>());
                    // A first parent creates a relationship with the record's focus person as its
                    // child. A first spouse or child pairs with the focus person on the side
                    // _focusPersonSex selects, male meaning Primary.
                    if (KinshipRole.Match(pRole, KinshipRole.Father))
                    {
                        r.Primary = _mergeRecord.People.Get(mpID);
                        r.AddChild(_mergeRecord.FocusPerson);
                    }
                    else if (KinshipRole.Match(pRole, KinshipRole.Mother))
                    {
                        r.Secondary = _mergeRecord.People.Get(mpID);
                        r.AddChild(_mergeRecord.FocusPerson);
                    }
                    else if (KinshipRole.Match(pRole, KinshipRole.Spouses))
                    {
                        if (_focusPersonSex == Sex.Male)
                        {
                            r.Primary = _mergeRecord.FocusPerson;
                            r.Secondary = _mergeRecord.People.Get(mpID);
                        }
                        else
                        {
                            r.Primary = _mergeRecord.People.Get(mpID);
                            r.Secondary = _mergeRecord.FocusPerson;
                        }
                    }
                    else if (KinshipRole.Match(pRole, KinshipRole.Child))
                    {
                        // For the focus person, at this point,
                        // the mergePerson would be the child
                        if (_focusPersonSex == Sex.Male)
                        {
                            r.Primary = _mergeRecord.FocusPerson;
                        }
                        else
                        {
                            r.Secondary = _mergeRecord.FocusPerson;
                        }
                        r.AddChild(_mergeRecord.People.Get(mpID));
                    }
                    // The key is the relationship's ID, which was set to the new ID above.
                    relationships.Add((int)r.ID, r);
                }
            }

            // The filter removes from returnList while scanning a separate copy, so removals do
            // not disturb the loop.
            List<IRelationship> returnList = new List<IRelationship>(relationships.Values);

            List<IRelationship> removeList = new List<IRelationship>(relationships.Values);

            // clean up the returnList to make sure that it doesn't have anyone in it
            // that is a conflicting parent
            bool addNewRelationship = true;
            // A relationship counts as a parent relationship when its Primary has a Father role or
            // its Secondary has a Mother role in the record.
            for (int i = 0; i < removeList.Count; i++)
            {
                IRelationship rel = removeList[i];
                bool isParentRel = false;
                if (rel.Primary != null && KinshipRole.Match(_mergeRecord.GetRole(rel.Primary.ID), KinshipRole.Father))
                {
                    isParentRel = true;
                }
                if (rel.Secondary != null && KinshipRole.Match(_mergeRecord.GetRole(rel.Secondary.ID), KinshipRole.Mother))
                {
                    isParentRel = true;
                }

                // A father keeps parent relationships whose Primary is empty or is himself, and
                // drops all others. Finding himself already in place means no placeholder is
                // needed; a mother is handled the same way with Secondary.
                if (KinshipRole.Match(role, KinshipRole.Father))
                {
                    if (isParentRel)
                    {
                        if (rel.Primary != null && !EqualityComparer<IPerson>.Default.Equals(rel.Primary, _mergeRecord.People.Get(personID)))
                        {
                            returnList.Remove(rel);
                        }
                        else if (EqualityComparer<IPerson>.Default.Equals(rel.Primary, _mergeRecord.People.Get(personID)))
                        {
                            // focus person is the primary, we already have the relationship that we want
                            addNewRelationship = false;
                        }
                    }
                    else
                    {
                        returnList.Remove(rel);
                    }
                }
                else if (KinshipRole.Match(role, KinshipRole.Mother))
                {
                    if (isParentRel)
                    {
                        if (rel.Secondary != null && !EqualityComparer<IPerson>.Default.Equals(rel.Secondary, _mergeRecord.People.Get(personID)))
                        {
                            returnList.Remove(rel);
                        }
                        else if (EqualityComparer<IPerson>.Default.Equals(rel.Secondary, _mergeRecord.People.Get(personID)))
                        {
                            // focus person is the secondary, we already have the relationship that we want
                            addNewRelationship = false;
                        }
                    }
                    else
                    {
                        returnList.Remove(rel);
                    }

                }
                else if (KinshipRole.Match(role, KinshipRole.Spouses))
                {
                    // A spouse drops parent relationships and full couples without them, and keeps
                    // half-filled couples. Being in a full couple already means no placeholder is
                    // needed.
                    if (isParentRel)
                    {
                        returnList.Remove(rel);
                    }
                    else if (rel.Primary != null && rel.Secondary != null)
                    {
                        if (rel.Primary.ID != personID && rel.Secondary.ID != personID)
                        {
                            returnList.Remove(rel);
                        }
                        else
                        {
                            // focus person is already in relationship
                            addNewRelationship = false;
                        }
                    }

                }
                else if (KinshipRole.Match(role, KinshipRole.Child))
                {
                    // A child drops parent relationships, and a relationship that already lists it
                    // as a child means no placeholder is needed.
                    if (isParentRel)
                    {
                        returnList.Remove(rel);
                    }
                    foreach (var c in rel.GetChildren(true))
                    {
                        if (c.Person != null && c.Person.ID == personID)
                        {
                            // we already have this child
                            addNewRelationship = false;
                            break;
                        }
                    }
                }
            }

            // now see if we need to add 1 new relationship with the focus person
            // if we didn't find one with a new person
            if (addNewRelationship)
            {
                MergePersonOption action = _mergePeople.GetMergePeople(personID).Action;
                // create the new relationship

                TaldaTor.Shared.Data.Relationship r = new TaldaTor.Shared.Data.Relationship(0, null, null, new List<IChild>());

                // The placeholder has ID 0. For a role matching Families it holds the focus person
                // as a child, and for a spouse or child the focus person sits on the side
                // _focusPersonSex selects.
                if (KinshipRole.Match(role, KinshipRole.Families))
                {
                    r.AddChild(_mergeRecord.FocusPerson);
                }
                else if (KinshipRole.Match(role, KinshipRole.Spouses))
                {
                    // just pass in the focus person
                    if (_focusPersonSex == Sex.Male)
                    {
                        r.Primary = _mergeRecord.FocusPerson;
                    }
                    else
                    {
                        r.Secondary = _mergeRecord.FocusPerson;
                    }
                }
                else if (KinshipRole.Match(role, KinshipRole.Child))
                {
                    if (_focusPersonSex == Sex.Male)
                    {
                        r.Primary = _mergeRecord.FocusPerson;
                    }
                    else
                    {
                        r.Secondary = _mergeRecord.FocusPerson;
                    }
                }
                returnList.Add(r);
            }

            return returnList;
        }

        /// <summary>
        /// Same lookup as GetMatchingHostPerson.
        /// </summary>
        internal IPerson GetSelectedFtmPerson(PersonID personID)
        {
            WebMergePerson wmPerson = _mergePeople.GetMergePeople(personID);
            return _dbManager.People.Get(wmPerson.FTMPersonID);
        }

        /// <summary>
        /// Clears the person's target, relationships and fact list.
        /// </summary>
        internal void IgnoreMergePerson(PersonID mergePersonID)
        {
            _mergePeople.MakePersonActionIgnore(mergePersonID);
        }
        /// <summary>
        /// Rebuilds the fact choices against the chosen local person and stores the person as
        /// Merge. Spouses and people whose role matches Families also get their first clan's
        /// relationship facts, compared with the matching local relationship. Any earlier fact
        /// choices are discarded.
        /// </summary>
        internal void MakePersonActionMerge(PersonID mergePersonID, PersonID ftmPersonID)
        {
            // Start out getting a list of the FTM facts and only the merge facts that can be merged
            List<MergeFact> tempList = InitializeMergeFacts(_mergeRecord.People.Get(mergePersonID), _dbManager.People.Get(ftmPersonID));

            // but we also want to include relationships facts for spouses and parents
            if (KinshipRole.Match(_mergeRecord.GetRole(mergePersonID), KinshipRole.Spouses) || KinshipRole.Match(_mergeRecord.GetRole(mergePersonID), KinshipRole.Families))
            {
                // For a role matching Families, the comparison uses the local person's preferred
                // relationship.
                IRelationship ftmRelationship = _dbManager.People.Get(ftmPersonID).GetPreferredRelationship();

                if (KinshipRole.Match(_mergeRecord.GetRole(mergePersonID), KinshipRole.Spouses))
                {

                    // We need to reset the ftmRelationship to null so we don't get the Marriage events from the wrong
                    // family - We need to find the appropriate spouse
                    ftmRelationship = null;
                    // A spouse's relationship facts are compared with the current local person's
                    // relationship that includes the chosen local person. When none exists,
                    // ftmRelationship stays null and every relationship fact is marked as new.
                    IPerson ftmPersonObject = _dbManager.People.Get(ftmPersonID);
                    foreach (IRelationship r in _dbManager.People.Get(_dbManager.CurrentPerson).GetRelationships(false))
                    {
                        if (EqualityComparer<IPerson>.Default.Equals(r.Primary, ftmPersonObject) || EqualityComparer<IPerson>.Default.Equals(r.Secondary, ftmPersonObject))
                        {
                            ftmRelationship = r;
                            break;
                        }
                    }


                }
                tempList.AddRange(InitializeMergeFacts(_mergeRecord.GetClans(mergePersonID)[0], ftmRelationship));
            }

            _mergePeople.MakePersonActionMerge(mergePersonID, ftmPersonID, tempList);
        }

        /// <summary>
        /// Rebuilds the fact choices with no local person, so every fact is flagged as new, and
        /// stores the person as New with the given existing relationship or new ID.
        /// </summary>
        internal void MakePersonActionNew(PersonID mergePersonID, RelationshipID ftmRelationshipID, int newRelationshipID)
        {
            // Start out getting a list of merge facts to create this new person
            // There will never be an existing FTM Person.
            List<MergeFact> tempList = InitializeMergeFacts(_mergeRecord.People.Get(mergePersonID), null);

            // Spouse and parent relationship facts are compared with the selected existing
            // relationship. An invalid ID is passed straight to Relationships.Get.
            if (KinshipRole.Match(_mergeRecord.GetRole(mergePersonID), KinshipRole.Spouses) || KinshipRole.Match(_mergeRecord.GetRole(mergePersonID), KinshipRole.Families))
            {
                tempList.AddRange(InitializeMergeFacts(_mergeRecord.GetClans(mergePersonID)[0], _dbManager.Relationships.Get(ftmRelationshipID)));
            }

            _mergePeople.MakePersonActionNew(mergePersonID, ftmRelationshipID, newRelationshipID, tempList);
        }



        /// <summary>
        /// Returns a copy of the table's entries; the structs are copies, so changing them does not
        /// alter stored choices.
        /// </summary>
        internal List<WebMergePerson> GetMergeList()
        {
            return _mergePeople.GetMergePeople();
        }

        /// <summary>
        /// Finds the relationship an incoming person most likely belongs to, based on the choices
        /// made for the other members of the person's first clan.
        /// </summary>
        /// <param name="mergePerson">The incoming person</param>
        /// <returns></returns>
        internal IRelationship MostLikelyRelationship(IPerson mergePerson)
        {
            // Calls GetNewRelationships to get the in-memory groups, which also fills
            // _focusPersonSex when it is still unknown.
            List<IRelationship> relationships = GetNewRelationships(mergePerson.ID, _mergeRecord.GetRole(mergePerson.ID));
            IRelationship mlRel = null;

            string role = _mergeRecord.GetRole(mergePerson.ID);
            // A parent looks at what was chosen for the other parent in its first clan. A merged
            // other parent suggests the local relationship that has the focus person as a child
            // and a free slot. A new one suggests its chosen or new relationship. An ignored one
            // suggests a half-filled relationship of their most likely local match.
            if (KinshipRole.Match(role, KinshipRole.Families))
            {
                // A role matching Families that is not Father is treated as Mother, and the other
                // parent is sought in the opposite role.
                string counterRole = KinshipRole.Match(role, KinshipRole.Father) ? KinshipRole.Mother : KinshipRole.Father;

                // Stays empty when no other parent is in the clan, and an empty entry has a
                // default action, so nothing is suggested.
                WebMergePerson mergeWMPerson = new WebMergePerson();
                // look for the other parent
                foreach (var m in _mergeRecord.GetClans(mergePerson.ID)[0].Members)
                {
                    if (KinshipRole.Match(m.Role, counterRole))
                    {
                        mergeWMPerson = _mergePeople.GetMergePeople(m.Person);
                        break;
                    }
                }

                switch (mergeWMPerson.Action)
                {
                    case MergePersonOption.Merge:
                        // merged? Pull up the relationships of that person that have the focus person as a child.
                        foreach (IRelationship r in _dbManager.People.Get(mergeWMPerson.FTMPersonID).GetRelationships(false))
                        {
                            // Only half-filled relationships are considered, since the incoming
                            // parent needs a free slot.
                            if (r.Primary == null || r.Secondary == null)
                            {
                                foreach (var c in r.GetChildren(true))
                                {
                                    if (EqualityComparer<IPerson>.Default.Equals(c.Person, _dbManager.People.Get(_dbManager.CurrentPerson)))
                                    {
                                        mlRel = r;
                                    }
                                    if (mlRel != null) break;
                                }
                            }

                            if (mlRel != null) break;

                        }
                        break;
                    case MergePersonOption.New:
                        if (mergeWMPerson.FTMRelationshipID.IsValid)
                        {
                            mlRel = _dbManager.Relationships.Get(mergeWMPerson.FTMRelationshipID);
                        }
                        else
                        {
                            foreach (IRelationship r in relationships)
                            {
                                // find the role it's stored in
                                if (r.ID == mergeWMPerson.NewRelationshipID)
                                {
                                    mlRel = r;
                                }
                            }
                        }
                        break;
                    case MergePersonOption.Ignore:
                        // Only use this person if they've resolved to someone
                        if (!mergeWMPerson.RecordPersonID.IsValid)
                            break;

                        // Depends on MatchPeople having run; before that, or with no scored match,
                        // nothing is suggested.
                        IPerson mlPerson = MostLikelyPerson(_mergeRecord.People.Get(mergeWMPerson.RecordPersonID));
                        if (mlPerson == null)
                            break;
                            
                        foreach (IRelationship r in mlPerson.GetRelationships(false))
                        {
                            if (r.Primary == null || r.Secondary == null)
                            {
                                mlRel = r;
                                break;
                            }
                        }
                        break;
                }
            }
            else if (KinshipRole.Match(role, KinshipRole.Spouses))
            {
                // look in the FTM Relationships of the focus person for one with a free place
                foreach (IRelationship r in _dbManager.People.Get(_dbManager.CurrentPerson).GetRelationships(false))
                {
                    // A spouse is offered the current local person's first relationship that has a
                    // free slot.
                    if (r.Primary == null || r.Secondary == null)
                    {
                        mlRel = r;
                        break;
                    }
                }
            }
            else if (KinshipRole.Match(role, KinshipRole.Child))
            {
                // get the merge person for the chosen parent that we'll actually merge against
                WebMergePerson mergeWMPerson = new WebMergePerson();
                // A child looks first at the first clan spouse that is not Ignore or None, and
                // then falls back to the first clan child with such an action (a sibling).
                WebMergePerson mergeWMPerson2 = new WebMergePerson();
                foreach (var m in _mergeRecord.GetClans(mergePerson.ID)[0].Members)
                {
                    if (KinshipRole.Match(m.Role, KinshipRole.Spouses))
                    {
                        WebMergePerson wmPerson = _mergePeople.GetMergePeople(m.Person);
                        if (wmPerson.Action == MergePersonOption.Ignore || wmPerson.Action == MergePersonOption.None)
                        {
                            continue;
                        }
                        mergeWMPerson = _mergePeople.GetMergePeople(m.Person);
                        break;
                    }
                    else if (KinshipRole.Match(m.Role, KinshipRole.Child))
                    {
                        // Only the first sibling with a usable action is kept.
                        if (mergeWMPerson2.RecordPersonID.IsValid == false)
                        {
                            WebMergePerson wmPerson = _mergePeople.GetMergePeople(m.Person);
                            if (wmPerson.Action == MergePersonOption.Ignore || wmPerson.Action == MergePersonOption.None)
                            {
                                continue;
                            }
                            mergeWMPerson2 = wmPerson;
                        }
                    }
                }
                // A merged spouse suggests its local relationship with the current local person. A
                // new spouse suggests its chosen existing relationship or its in-memory group.
                switch (mergeWMPerson.Action)
                {
                    case MergePersonOption.Merge:
                        foreach (IRelationship r in _dbManager.People.Get(mergeWMPerson.FTMPersonID).GetRelationships(false))
                        {
                            if (EqualityComparer<IPerson>.Default.Equals(r.Primary, _dbManager.People.Get(_dbManager.CurrentPerson)) || EqualityComparer<IPerson>.Default.Equals(r.Secondary, _dbManager.People.Get(_dbManager.CurrentPerson)))
                            {
                                mlRel = r;
                                break;
                            }
                        }
                        break;
                    case MergePersonOption.New:
                        if (mergeWMPerson.FTMRelationshipID.IsValid)
                        {
                            mlRel = _dbManager.Relationships.Get(mergeWMPerson.FTMRelationshipID);
                        }
                        else if (mergeWMPerson.NewRelationshipID > 0)
                        {
                            foreach (IRelationship r in relationships)
                            {
                                // find the role it's stored in
                                if (r.ID == mergeWMPerson.NewRelationshipID)
                                {
                                    mlRel = r;
                                    break;
                                }
                            }
                        }
                        break;

                }

                if (mlRel == null)
                {
                    // fall back to look at a sibling
                    switch (mergeWMPerson2.Action)
                    {
                        // A merged sibling suggests its parent relationship that includes the
                        // current local person; a new sibling suggests its chosen or in-memory
                        // relationship.
                        case MergePersonOption.Merge:
                            // merged? Pull up the parent relationships of that person.
                            foreach (IRelationship r in _dbManager.People.Get(mergeWMPerson2.FTMPersonID).GetParents())
                            {
                                if (EqualityComparer<IPerson>.Default.Equals(r.Primary, _dbManager.People.Get(_dbManager.CurrentPerson)) || EqualityComparer<IPerson>.Default.Equals(r.Secondary, _dbManager.People.Get(_dbManager.CurrentPerson)))
                                {
                                    mlRel = r;
                                    break;
                                }
                            }
                            break;
                        case MergePersonOption.New:
                            if (mergeWMPerson2.FTMRelationshipID.IsValid)
                            {
                                mlRel = _dbManager.Relationships.Get(mergeWMPerson2.FTMRelationshipID);
                            }
                            else
                            {
                                foreach (IRelationship r in relationships)
                                {
                                    // find the role it's stored in
                                    if (r.ID == mergeWMPerson2.NewRelationshipID)
                                    {
                                        mlRel = r;
                                        break;
                                    }
                                }
                            }
                            break;


                    }
                }
            }
            return mlRel;
        }

        /// <summary>
        /// For every incoming person, finds the relative of the focus person in the same role
        /// that compares best and remembers it.
        /// </summary>
        private void MatchPeople()
        {
            // For each incoming person, scores the current local person's children, parents or
            // spouses, depending on the person's role, and stores the highest scoring one. Other
            // roles store null.
            IPerson focusPerson = _dbManager.People.Get(_dbManager.CurrentPerson);
            foreach (IPerson mergePerson in _mergeRecord.People.GetAll())
            {
                // Only scores above 0 count, and a later candidate must score strictly higher, so
                // ties keep the first one found. With no positive score the stored match is null.
                int bestScore = 0;
                IPerson bestMatch = null;
                string role = _mergeRecord.GetRole(mergePerson.ID);

                if (KinshipRole.Match(role, KinshipRole.Child))
                {
                    foreach (IChild child in focusPerson.GetChildren())
                    {
                        int score = _mm.ComparePeople(child.Person.ID, mergePerson.ID);
                        if (score > bestScore)
                        {
                            bestScore = score;
                            bestMatch = child.Person;
                        }
                    }
                }
                else if (KinshipRole.Match(role, KinshipRole.Families))
                {
                    // Both sides of every parent relationship of the focus person are scored,
                    // skipping empty slots.
                    foreach (IRelationship parents in focusPerson.GetParents())
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            IPerson parent = i == 0 ? parents.Primary : parents.Secondary;
                            if (parent != null)
                            {
                                int score = _mm.ComparePeople(parent.ID, mergePerson.ID);
                                if (score > bestScore)
                                {
                                    bestMatch = parent;
                                    bestScore = score;
                                }
                            }
                        }
                    }
                }
                else if (KinshipRole.Match(role, KinshipRole.Spouses))
                {
                    foreach (IRelationship r in focusPerson.GetRelationships(false))
                    {
                        // The spouse is whichever side of the relationship is not the focus
                        // person.
                        IPerson spouse = EqualityComparer<IPerson>.Default.Equals(r.Primary, focusPerson) ? r.Secondary : r.Primary;
                        if (spouse != null)
                        {
                            int score = _mm.ComparePeople(spouse.ID, mergePerson.ID);
                            if (score > bestScore)
                            {
                                bestMatch = spouse;
                                bestScore = score;
                            }
                        }
                    }
                }

                // Keyed by the incoming person object. Add throws if the same object appears
                // twice.
                lock (_mostLikelyPeople)
                {
                    _mostLikelyPeople.Add(mergePerson, bestMatch);
                }
            }
        }

        /// <summary>
        /// Returns null until MatchPeople has stored the person, since matching runs on a
        /// background thread.
        /// </summary>
        internal IPerson MostLikelyPerson(IPerson mergePerson)
        {
            IPerson mostLikely = null;
            lock (_mostLikelyPeople)
            {
                _mostLikelyPeople.TryGetValue(mergePerson, out mostLikely);
            }
            return mostLikely;
        }

    #endregion

        /// <summary>
        /// Table of WebMergePerson entries keyed by record person ID. Because the entries are
        /// structs, every change reads an entry, changes the copy and writes it back.
        /// </summary>
        private class MergePeople
        {
            /// <summary>
            /// One entry per incoming person, added once by AddMergePerson; Add throws on a
            /// duplicate ID.
            /// </summary>
            private Dictionary<PersonID, WebMergePerson> _people = new Dictionary<PersonID, WebMergePerson>();

            /// <summary>
            /// Return all the merge people
            /// </summary>
            /// <returns></returns>
            public List<WebMergePerson> GetMergePeople()
            {
                // Returns copies of the entries in a new list.
                return new List<WebMergePerson>(_people.Values);
            }

            /// <summary>
            /// Add a merge person with all the needed information
            /// </summary>
            /// <param name="RecordPersonID"></param>
            /// <param name="Action"></param>
            /// <param name="FTMPersonID"></param>
            /// <param name="FTMRelationshipID"></param>
            /// <param name="NewRelationshipID"></param>
            /// <param name="MergeFacts"></param>
            public void AddMergePerson(PersonID RecordPersonID, MergePersonOption Action, PersonID FTMPersonID, RelationshipID FTMRelationshipID, int NewRelationshipID, List<MergeFact> MergeFacts)
            {
                WebMergePerson wmPerson = new WebMergePerson();
                wmPerson.RecordPersonID = RecordPersonID;
                wmPerson.Action = Action;
                wmPerson.FTMPersonID = FTMPersonID;
                wmPerson.FTMRelationshipID = FTMRelationshipID;
                wmPerson.NewRelationshipID = NewRelationshipID;
                wmPerson.MergeFacts = MergeFacts;
                // Stores a new entry; each record person can be added only once.
                _people.Add(wmPerson.RecordPersonID, wmPerson);
            }


            /// <summary>
            /// Source of new relationship IDs. It starts at 1 so that 0 can mean none; for example
            /// the first two requests without an ID get 1 and then 2.
            /// </summary>
            private int newRelationshipIdx = 1;
            /// <summary>
            /// Change a merge person to the new information
            /// </summary>
            /// <param name="RecordPersonID"></param>
            /// <param name="FTMRelationshipID"></param>
            /// <param name="MergeFacts"></param>
            public void MakePersonActionNew(PersonID RecordPersonID, RelationshipID FTMRelationshipID, int NewRelationshipID, List<MergeFact> MergeFacts)
            {
                // Throws KeyNotFoundException for a person that was never added.
                WebMergePerson wmPerson = _people[RecordPersonID];
                wmPerson.FTMPersonID = new PersonID();
                wmPerson.Action = MergePersonOption.New;
                wmPerson.FTMRelationshipID = FTMRelationshipID;
                // An existing relationship makes a new ID unnecessary, so it is reset to 0.
                // Otherwise the given ID is reused, letting several people share one group, or a
                // fresh one is issued.
                if (FTMRelationshipID.IsValid)
                {
                    wmPerson.NewRelationshipID = 0;
                }
                else
                {
                    wmPerson.NewRelationshipID = NewRelationshipID != 0 ? NewRelationshipID : newRelationshipIdx++;
                }
                wmPerson.MergeFacts = MergeFacts;
                _people[RecordPersonID] = wmPerson;
            }

            /// <summary>
            /// Change a merge person to the new information
            /// </summary>
            /// <param name="RecordPersonID"></param>
            /// <param name="FTMPersonID"></param>
            /// <param name="MergeFacts"></param>
            public void MakePersonActionMerge(PersonID RecordPersonID, PersonID FTMPersonID, List<MergeFact> MergeFacts)
            {
                // Clears both relationship fields so GetFtmRelationships and GetNewRelationships
                // no longer count this person.
                WebMergePerson wmPerson = _people[RecordPersonID];
                wmPerson.FTMPersonID = FTMPersonID;
                wmPerson.Action = MergePersonOption.Merge;
                wmPerson.FTMRelationshipID = new RelationshipID();
                wmPerson.NewRelationshipID = 0;
                wmPerson.MergeFacts = MergeFacts;
                _people[RecordPersonID] = wmPerson;
            }

            /// <summary>
            /// Change a merge person to the ignored person
            /// </summary>
            /// <param name="RecordPersonID"></param>
            public void MakePersonActionIgnore(PersonID RecordPersonID)
            {
                // Resets everything but the record ID and gives the person an empty fact list.
                WebMergePerson wmPerson = _people[RecordPersonID];
                wmPerson.FTMPersonID = new PersonID();
                wmPerson.Action = MergePersonOption.Ignore;
                wmPerson.FTMRelationshipID = new RelationshipID();
                wmPerson.NewRelationshipID = 0;
                wmPerson.MergeFacts = new List<MergeFact>();
                _people[RecordPersonID] = wmPerson;
            }

            internal WebMergePerson GetMergePeople(PersonID mergePersonID)
            {
                // An unknown ID leaves a default entry: invalid IDs, a default action and a null
                // fact list.
                WebMergePerson wmPerson = new WebMergePerson();
                _people.TryGetValue(mergePersonID, out wmPerson);
                return wmPerson;
            }

            /// <summary>
            /// Replaces stored facts whose fact ID matches an incoming one; incoming facts with no
            /// fact or no match are ignored, and an unknown person is a no-op.
            /// </summary>
            internal void UpdatePersonMergeFacts(PersonID personID, List<MergeFact> mergeFacts)
            {
                WebMergePerson wmPerson = new WebMergePerson();

                if (_people.TryGetValue(personID, out wmPerson))
                {
                    // WebMergePerson is a struct, so it won't save the data unless we replace it in the 
                    // dictionary when we're done with it.
                    List<MergeFact> currFacts = wmPerson.MergeFacts;

                    foreach (MergeFact mFact in mergeFacts)
                    {
                        // ignore this fact if we don't care anymore
                        if(mFact.fact != null)
                        {
                            // find the fact in our InitializeMergeFacts structure that corresponds to our
                            // MergeFacts.fact object and update the reference
                            for (int i = 0; i < currFacts.Count; i++)
                            {
                                // Matching uses the fact ID, so each incoming MergeFact replaces
                                // the first stored one that carries the same fact.
                                if (mFact.fact.ID == currFacts[i].fact.ID)
                                {
                                    currFacts[i] = mFact;
                                    // Setting i to the count ends the search after the first
                                    // match.
                                    i = currFacts.Count;
                                }
                            }
                        }
                    }

                    // currFacts is the same list the entry already holds, so writing the entry
                    // back mainly keeps the struct copy in step.
                    wmPerson.MergeFacts = currFacts;

                    _people[personID] = wmPerson;
                }
            }

            /// <summary>
            /// Includes every entry with a valid target ID; duplicates are kept when two people
            /// point to the same local person.
            /// </summary>
            internal List<PersonID> GetFtmPeoplsAssignedToMerge()
            {
                List<PersonID> returnList = new List<PersonID>();

                foreach(WebMergePerson p in _people.Values)
                {
                    PersonID ftmID = p.FTMPersonID;
                    
                    if(ftmID.IsValid)
                    {
                        returnList.Add(p.FTMPersonID);
                    }
                }

                return returnList;
            }

            /// <summary>
            /// Maps each person who picked an existing local relationship to it.
            /// </summary>
            internal Dictionary<PersonID, RelationshipID> GetFtmRelationships()
            {
                Dictionary<PersonID, RelationshipID> returnList = new Dictionary<PersonID, RelationshipID>();

                foreach (WebMergePerson p in _people.Values)
                {
                    RelationshipID rid = p.FTMRelationshipID;
                    if (rid.IsValid)
                    {
                        returnList.Add(p.RecordPersonID, p.FTMRelationshipID);
                    }
                }

                return returnList;
            }

            /// <summary>
            /// Maps each New person without an existing relationship to its new ID.
            /// </summary>
            internal Dictionary<PersonID, int> GetNewRelationships()
            {
                Dictionary<PersonID, int> returnList = new Dictionary<PersonID, int>();
                foreach (WebMergePerson p in _people.Values)
                {
                    if (p.Action == MergePersonOption.New)
                    {
                        RelationshipID rid = p.FTMRelationshipID;
                        if (rid.IsValid == false)
                        {
                            returnList.Add(p.RecordPersonID, p.NewRelationshipID);
                        }
                    }
                }

                return returnList;
            }
        }

        /// <summary>
        /// Value type: copies made by the table or its callers do not share changes. Only the
        /// MergeFacts list is shared, because it is a reference.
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
    }
}
