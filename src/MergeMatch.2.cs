/*
 * Scores and pairs up people who appear to be the same individual. The people are either from two
 * data services, or from one file compared against itself, or from the database against an
 * in-memory record. Each constructor builds a record-linkage ComponentManager from an XML config
 * in which partition 1 reads from the main data service and partition 2 reads from the source.
 * FindMatches runs BruteForceMatch, which sorts people by sex and name and scores candidate pairs
 * through ComparePeople. ComparePeople shares the ConsolidationTable and the gender caches, which
 * ClearCache empties between sex groups. The highest scores are then assigned greedily, one
 * partner per person, into Matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using FTM.Data;
using FTM.Data.NextDB;
using FTM.Data.NextDB.Managers;
using FTM.Data.NextDB.Managers.Extended;
using FTM.Shared;
using FTM.Shared.GlobalCachingProvider;
using FTM.UI.Common;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using RecordLinkingFramework;
using RecordLinkingFramework.Cache;

namespace FTM.Research
{
    public class MergeMatch : IDisposable
    {
        /// <summary>
        /// Built from the config string; supplies the PersonManager whose partitions are wired to
        /// data services and the ComparisonEngine that ComparePeople calls.
        /// </summary>
        private ComponentManager _cm;
        /// <summary>
        /// Lookup table from which ComparePeople fetches linkage persons by source record key;
        /// ClearCache and Dispose empty it.
        /// </summary>
        private ConsolidationTable _ct;

        private IDataService _ftmDBManager;
        private IList<IPerson> _peopleToMatch;
        /// <summary>
        /// Null until BruteForceMatch runs; keyed by the person ID on the partition 2 side of each
        /// match.
        /// </summary>
        private Dictionary<PersonID, MatchScore> _matches = null;

        /// <summary>
        /// True only when the second constructor receives the same data service instance twice,
        /// which switches BruteForceMatch to the single-file pairwise loop.
        /// </summary>
        private bool _matchPeopleInSameFile = false;

        #region Constructors

        public MergeMatch(IDataService dbManager, Record mergeRecord)
        {
            _ftmDBManager = dbManager;
            // The placeholder token inside the record config is replaced by the person elements
            // from RecordToXml, so partition 2 becomes an in-memory person manager built from the
            // record. RecordToXml also fills _nonIntIdTranslator, which ComparePeople then relies
            // on.
            _configString = _configStringMergeRecord.Replace("MEMORYPERSONMANAGERXML", RecordToXml(mergeRecord));

            _cm = new ComponentManager(new WeightsCachingProvider(), new StringReader(_configString));
            // The composite person manager's partition 1 is pointed at dbManager; the as-cast
            // yields a non-null value only because the config names MergeCompositePersonManager as
            // the outer person manager.
            _ct = new ConsolidationTable(_cm);
            (_cm.PersonManager as MergeCompositePersonManager).ftmPersonManager(1).DataService = dbManager;
        }


        /// <summary>
        /// Returns false when sourcePerson is an ancestor or a descendant of destPerson, or equals
        /// it, or when destPerson is null; otherwise the pair may be offered as a match.
        /// </summary>
        private bool ValidateSelectedPerson(IPerson sourcePerson, IPerson destPerson, IDataService dataManager)
        {
            if (dataManager.GetAncestors(destPerson).Contains(sourcePerson))
                return false;

            if (dataManager.GetDescendants(destPerson).Contains(sourcePerson))
                return false;

            if (EqualityComparer<IPerson>.Default.Equals(sourcePerson, destPerson))
                return false;

            if (destPerson == null)
                return false;

            return true;
        }

        public MergeMatch(IDataService ftmDBManager, IDataService sourceDBManager)
        {
            // Reference equality of the two services decides self-matching mode; two distinct
            // services over the same data would still be treated as two files.
            if (ftmDBManager == sourceDBManager)
                _matchPeopleInSameFile = true;

            _ftmDBManager = ftmDBManager;
            // A minIndividualScore.txt in the working directory overrides the default of "100";
            // its trimmed text is inserted verbatim as the {0} value in the comparison engine
            // options.
            if (File.Exists("minIndividualScore.txt"))
                _minIndividualScore = File.ReadAllText("minIndividualScore.txt").Trim();

            _configString = String.Format(_configStringMergeFile, _minIndividualScore);

            _cm = new ComponentManager(new WeightsCachingProvider(), new StringReader(_configString));
            // Partition 1 reads from ftmDBManager and partition 2 from sourceDBManager, matching
            // the dbs attributes in the merge-file config.
            _ct = new ConsolidationTable(_cm);
            (_cm.PersonManager as MergeCompositePersonManager).ftmPersonManager(1).DataService = ftmDBManager;
            (_cm.PersonManager as MergeCompositePersonManager).ftmPersonManager(2).DataService = sourceDBManager;
        }

        #endregion


        #region Properties
        public IList<IPerson> PeopleToMatch
        {
            set { _peopleToMatch = value; }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy; it stays null until FindMatches has run with
        /// PeopleToMatch set.
        /// </summary>
        public Dictionary<PersonID, MatchScore> Matches
        {
            get { return _matches; }
        }
        #endregion


        #region Events

        public delegate void MatchTick();
        /// <summary>
        /// Raised once per outer person in both matching branches; null entries in PeopleToMatch
        /// and cancelled iterations raise nothing.
        /// </summary>
        public event MatchTick MatchTickEvent;
        #endregion

        #region Methods
        /// <summary>
        /// Does nothing when PeopleToMatch was never set, leaving Matches null.
        /// </summary>
        public void FindMatches(ProgressDialog2 progressDlg)
        {
            if (_peopleToMatch != null)
                BruteForceMatch(_peopleToMatch, progressDlg);
        }
        #endregion

        private string _configString = "";
        /// <summary>
        /// Default minimum individual score, used only by the two-service constructor.
        /// </summary>
        private string _minIndividualScore = "100";
        // This is where we can change the weights (partition 900, comparison 900)
        // dbs=1 is ftm, 2 is the merge file
        private string _configStringMergeRecord = "<config>" +
                                     "<recordLinker class='RecordLinker'>" +
                                        "<option name='partitionScoreThreshold' value='900' />" +
                                        "<option name='comparisonScoreThreshold' value='900' />" +
                                        "<option name='maxPartitionSize' value='20' />" +
                                      "</recordLinker>" +
                                      "<normalizer class='" + typeof(MatchNormalizer).AssemblyQualifiedName.ToString() + "' ></normalizer>" +
                                     "<personManager class='" + typeof(MergeCompositePersonManager).AssemblyQualifiedName.ToString() + "'>" +
                                         "<personManager class='" + typeof(MergeFTMPersonManager).AssemblyQualifiedName.ToString() + "' dbs='1'></personManager>" +
                                           "<personManager class='MemoryPersonManager' dbs='2'>" +
                                               "MEMORYPERSONMANAGERXML" +
                                           "</personManager>" +
                                     "</personManager>" +
                                     "<comparisonEngine class='ProbabilisticComparisonEngine' >" +
                                       "<option name='weightTableLocation' value='WeightTables' />" +
                                       "<option name='compareRelatives' value='true' />" +
                                     "</comparisonEngine>" +
                                     "<cleaner class='SimpleCleaner' ></cleaner>" +
                                     "</config>";

        // Weights weren't giving us an option to use a different min person score for merge files.  
        // For example, trying to match a person with birth record (birth 1900) 
        // was not finding males with different birthdates.  Father, Husband, and Brother should 
        // all match (800, 1600, 800), but means the min person score of 800 (weights2.csv) has to be 
        // lowered. But then won't match non merge file people.  
        // So the minIndividualScore option was added.
        private string _configStringMergeFile = "<config>" +
                                                  "<recordLinker class='RecordLinker'>" +
                                                       "<option name='partitionScoreThreshold' value='900' />" +
                                                       "<option name='comparisonScoreThreshold' value='900' />" +
                                                       "<option name='maxPartitionSize' value='20' />" +
                                                   "</recordLinker>" +
                                                 "<normalizer class='" + typeof(MatchNormalizer).AssemblyQualifiedName.ToString() + "' ></normalizer>" +
                                                "<personManager class='" + typeof(MergeCompositePersonManager).AssemblyQualifiedName.ToString() + "'>" +
                                                      "<personManager class='" + typeof(MergeFTMPersonManager).AssemblyQualifiedName.ToString() + "' dbs='1'></personManager>" +
                                                      "<personManager class='" + typeof(MergeFTMPersonManager).AssemblyQualifiedName.ToString() + "' dbs='2'></personManager>" +
                                                "</personManager>" +
                                                "<comparisonEngine class='ProbabilisticComparisonEngine' >" +
                                                  "<option name='weightTableLocation' value='WeightTables' />" +
                                                  "<option name='compareRelatives' value='true' />" +
                                                  "<option name='minIndividualScore' value='{0}' />" +
                                                "</comparisonEngine>" +
                                                "<cleaner class='SimpleCleaner' ></cleaner>" +
                                                "</config>";

        // to avoid evaluating a known gender mis-match, keep track of known genders so mismatches can be discarded quickly
        Dictionary<string, Gender> _ftmGenders = new Dictionary<string, Gender>();
        /// <summary>
        /// Both gender caches are keyed by PersonID.ToString(). ComparePeople fills them the first
        /// time each person is actually scored, and ClearCache empties them.
        /// </summary>
        Dictionary<string, Gender> _mergeGenders = new Dictionary<string, Gender>();

        // translator between int and non-int PersonIDs
        List<PersonID> _nonIntIdTranslator = new List<PersonID>();

        /// <summary>
        /// Orders scores from highest to lowest so the greedy pass in BruteForceMatch takes the
        /// strongest pairs first. Equal scores compare as 0, and List.Sort is unstable, so the
        /// order among ties is not fixed.
        /// </summary>
        internal class MatchScoreComparer : IComparer<MatchScore>
        {
            #region IComparer<MatchScore> Members

            public int Compare(MatchScore x, MatchScore y)
            {
                if (x.Score > y.Score)
                    return -1;
                else if (x.Score == y.Score)
                    return 0;
                else
                    return 1;
            }

            #endregion
        }

        /// <summary>
        /// Both branches first load every person of the main data service, sorted so that people of
        /// the same sex are adjacent. They then collect candidate scores in tempMatches, sort those
        /// scores and assign them one-to-one.
        /// </summary>
        private void BruteForceMatch(IList<IPerson> PeopleToMatch, ProgressDialog2 progressDlg2)
        {
            IExtendedDbPersonManager edpm = ((DataManager)_ftmDBManager).NextDB.DbPersonManager as IExtendedDbPersonManager;
            if (edpm == null)
                throw new ApplicationException("IExtendedDbPersonManager is not implemented");

            // Returns (person ID, family name) pairs for the main data service, ordered by sex as
            // Other, Male, Female and then by family and person name. The same-file loop depends
            // on this grouping for its early break.
            IList<Tuple<int, string>> mergepeople = edpm.GetSortedListIDAndFamNamesByCustomSexOrder(new List<string>() { System.Convert.ToString((int)Sex.Other), System.Convert.ToString((int)Sex.Male), System.Convert.ToString((int)Sex.Female) }, new Tuple<PersonSortOrder, bool, PersonFormatInfo>[]  { (new Tuple<PersonSortOrder, bool, PersonFormatInfo>(PersonSortOrder.FamilyNameAndPersonName, true, null)) });

            // The larger of the two counts serves only as the initial capacity for the result
            // collections.
            int count = Math.Max(PeopleToMatch.Count, mergepeople.Count);
            _matches = new Dictionary<PersonID, MatchScore>(count);
            var tempMatches = new List<MatchScore>(count);
            var mergeMatched = new List<PersonID>(count);
            var ftmMatched = new List<PersonID>(count);

            var progressStep = 0;
            // Keyed by position in mergepeople, not by person ID; each entry holds the
            // four-character soundex of the family name and the person's sex.
            var genders = new Dictionary<long, Tuple<String, Sex>>();

            progressDlg2.BottomSetText(GlobalStrings.LoadingPeople, ProgressBarStyle.Blocks);
            var range = mergepeople.Count;
            progressDlg2.BottomSetRange(0, range);

            IPerson tempPerson = PeopleToMatch.FirstOrDefault();

            var factors = new Dictionary<int, IPerson>();
            for (int i = 0; i < mergepeople.Count; i++)
            {
                if (progressDlg2.IsCancelled)
                    break;
                var p = _ftmDBManager.People.Get(mergepeople[i].Item1);
                factors.Add(mergepeople[i].Item1, p);

                var soundex = FTM.UI.Common.SoundexCalculatorDialog.Compute(mergepeople[i].Item2, 4);  // first four characters of soundex name
                var gender = p.Sex;

                genders[i] = new Tuple<String, Sex>(soundex, gender);

                progressDlg2.BottomSetPosition(++progressStep);
                // Fills the top bar from 0 to 25 percent during loading. For example, step 50 of a
                // range of 200 gives 0.25 × 25 = 6.25, which Convert.ToInt32 turns into 6.
                progressDlg2.TopSetPosition(Convert.ToInt32((Convert.ToDecimal(progressStep) / Convert.ToDecimal(range)) * 25M));                                   //           25%
            }

            var mergepeopleIDs = mergepeople.Select(tupleVal => tupleVal.Item1).ToList();

            progressDlg2.BottomSetText(GlobalStrings.MatchingPeople, ProgressBarStyle.Blocks);
            range = PeopleToMatch.Count;
            progressDlg2.BottomSetRange(0, PeopleToMatch.Count);
            progressStep = 0;
            // Tracks the sex group currently being processed, starting from the first person's
            // sex, or Other when the list is empty.
            var gender1 = mergepeopleIDs.Count > 0 ? _ftmDBManager.People.Get(mergepeopleIDs[0]).Sex : Sex.Other;

            if (_matchPeopleInSameFile)               // compare the people of a single file against itself
            {
                var ftmMatchedFilePerson = new List<int>(count);

                // Each unordered pair is visited once with index1 < index2, so n people give at
                // most n(n-1)/2 comparisons.
                for (var indexFilePerson1 = 0; indexFilePerson1 < mergepeopleIDs.Count - 1; indexFilePerson1++)
                {
                    if (progressDlg2.IsCancelled)
                        break;

                    var p1 = factors[mergepeopleIDs[indexFilePerson1]];

                    // A person of unknown sex skips the sex check below, so the scan continues
                    // through the Male and Female groups.
                    bool isUnknownSexPerson1 = (genders[indexFilePerson1].Item2 == Sex.Other);
                    for (var indexFilePerson2 = indexFilePerson1 + 1; indexFilePerson2 < mergepeopleIDs.Count; indexFilePerson2++)
                    {
                        if (progressDlg2.IsCancelled)
                            break;

                        var p2 = factors[mergepeopleIDs[indexFilePerson2]];

                        // The first time the outer person's sex differs from the current group,
                        // the caches are cleared. This keeps the ConsolidationTable and the gender
                        // dictionaries limited to one sex group at a time.
                        if (gender1 != genders[indexFilePerson1].Item2)
                        {
                            ClearCache();
                            gender1 = genders[indexFilePerson1].Item2;
                        }

                        // Pairs whose family names have different four-character soundex codes are
                        // never scored.
                        if (genders[indexFilePerson2].Item1 != genders[indexFilePerson1].Item1)                     // to match, the soundex of the names must be equiv
                        {
                            continue;
                        }

                        // Because of the Other, Male, Female order, the first person of a
                        // different sex after a known-sex p1 means every later person differs too,
                        // so the inner loop ends.
                        if (!isUnknownSexPerson1)
                            if (genders[indexFilePerson2].Item2 != genders[indexFilePerson1].Item2)                //Only check for OTHER (male/female) equality if required
                                break;                                                                             // the person names are sorted by gender, so if p1 and p2 don't match, no point in continuing

                        // Holds IDs that were already taken by a perfect 1000 match for an earlier
                        // outer person; these are not paired again.
                        if (ftmMatchedFilePerson.Contains((int)p2.ID))                                             // check to make sure the person being compared to is already not matched               
                            continue;

                        // p2 is looked up through partition 1 and p1 through partition 2; in this
                        // mode both partitions read the same data service.
                        var rank = ComparePeople(p2.ID, p1.ID);                                                    // compare A to B
                        // Only scores of 400 or more are kept in this mode, unlike the two-file
                        // branch, which keeps any positive score.
                        if (rank > 399)
                        {
                            // A 1000 score between names that differ case-insensitively drops to
                            // 990. Exact-name perfect matches then sort ahead, and only they stop
                            // the scan below.
                            if (rank == 1000 && String.Compare(p2.Name.ToString(), p1.Name.ToString(), true) != 0)
                                rank -= 10;

                            // Rejects pairing a person with one of their own ancestors or
                            // descendants, or with themselves.
                            if (ValidateSelectedPerson(p2, p1, _ftmDBManager))
                            {
                                // p1 takes the first MatchScore position, the same position
                                // mergePerson takes in the two-file branch.
                                tempMatches.Add(new MatchScore(p1, p2, rank));

                                // A perfect match ends the search for p1 and records p2 as taken
                                // for later outer people.
                                if (rank == 1000)
                                { ftmMatchedFilePerson.Add((int)p2.ID); break; }
                            }

                        }

                    }

                    if (MatchTickEvent != null)
                        MatchTickEvent();
                }
            }
            else                                        // compare the people of two files
            {
                foreach (IPerson mergePerson in PeopleToMatch)
                {

                    if (progressDlg2.IsCancelled)
                        break;

                    if (mergePerson != null)
                    {
                        progressDlg2.BottomSetPosition(++progressStep);
                        // The second phase moves the top bar from 25 to 50 percent; for example,
                        // step 10 of 40 gives 25 + 6.25, which becomes 31.
                        progressDlg2.TopSetPosition(Convert.ToInt32(25M + Convert.ToDecimal(progressStep) / Convert.ToDecimal(range) * 25M));    // 25% - 50%

                        // Every non-null source person first gets a placeholder entry with no
                        // partner and a score of 0, so unmatched people still appear in Matches. A
                        // duplicate ID in PeopleToMatch makes Dictionary.Add throw.
                        _matches.Add(mergePerson.ID, new MatchScore(mergePerson, null, 0));
                        var rank = 0;

                        var ftmPerson = _ftmDBManager.People.Get(mergePerson.ID);
                        // A person with the same ID and the same PID in the main data service is
                        // taken as a perfect match without calling the comparison engine.
                        if (ftmPerson != null && mergePerson.PID == ftmPerson.PID)
                        {
                            rank = 1000;
                        }

                        if (rank == 1000)
                        {
                            tempMatches.Add(new MatchScore(mergePerson, _ftmDBManager.People.Get(mergePerson.ID), rank));
                            // Removing the ID prevents any later source person from being scored
                            // against an already matched person.
                            mergepeopleIDs.Remove((int)mergePerson.ID);
                        }
                        else
                        {
                            // Iterates over a copy because a perfect match removes pID from
                            // mergepeopleIDs inside the loop.
                            foreach (int pID in mergepeopleIDs.ToList())
                            {
                                if (progressDlg2.IsCancelled)
                                    break;

                                var ftmPerson2 = _ftmDBManager.People.Get(pID);

                                // Skips the pair only when both sexes are known and differ; Other
                                // on either side still gets compared.
                                if (ftmPerson2.Sex != Sex.Other && mergePerson.Sex != Sex.Other && ftmPerson2.Sex != mergePerson.Sex)
                                    continue;

                                rank = ComparePeople(ftmPerson2.ID, mergePerson.ID);
                                if (rank > 0)
                                {
                                    // Same 990 demotion as in the single-file branch, so an
                                    // exact-name 1000 match wins ties with a differently named
                                    // one.
                                    if (rank == 1000 && String.Compare(ftmPerson2.Name.ToString(), mergePerson.Name.ToString(), true) != 0)
                                        rank -= 10;

                                    tempMatches.Add(new MatchScore(mergePerson, ftmPerson2, rank));

                                    if (rank == 1000)
                                    {
                                        // A perfect match removes the candidate from the shared
                                        // list and stops scanning for this source person.
                                        mergepeopleIDs.Remove(pID);
                                        break;
                                    }
                                }
                            }
                        }

                        if (MatchTickEvent != null)
                            MatchTickEvent();
                    }
                }
            }
            tempMatches.Sort(new MatchScoreComparer());

            foreach (MatchScore matchScore in tempMatches)
            {
                if (progressDlg2.IsCancelled)
                    break;

                // Greedy one-to-one assignment. With scores A–X 1000, B–X 900 and A–Y 800, A takes
                // X, and both B–X and A–Y are skipped because X and A are already used. B keeps
                // its placeholder.
                if (!ftmMatched.Contains(matchScore.FTMPerson.ID) && !mergeMatched.Contains(matchScore.MergePerson.ID))
                {
                    ftmMatched.Add(matchScore.FTMPerson.ID);
                    mergeMatched.Add(matchScore.MergePerson.ID);
                    _matches[matchScore.MergePerson.ID] = matchScore;
                }

            }
            ClearCache();

            // Keeps the factors dictionary reachable until this point in the method.
            GC.KeepAlive(factors); // don't garbage collect as it will slow things down
        }

        /// <summary>
        /// Must run whenever the sex group changes and after matching, so cached linkage persons
        /// and genders do not carry over between groups or runs.
        /// </summary>
        private void ClearCache()
        {
            _ct.Clear();
            _ftmGenders.Clear();
            _mergeGenders.Clear();
        }

        /// <summary>
        /// Returns the comparison engine's score for the pair. It returns 0 when cached genders
        /// conflict or when the partition 1 person has no attributes, marriages or parents.
        /// </summary>
        public int ComparePeople(PersonID ftmPerson, PersonID sourcePerson)
        {
            // The translator is non-empty only in record mode, where partition 2 people were
            // written with their list index as ID. List.IndexOf gives -1 for an ID that is not
            // present.
            if (_nonIntIdTranslator.Count > 0)
                sourcePerson = (PersonID)_nonIntIdTranslator.IndexOf(sourcePerson);

            // genders were assumed equal, now verify to avoid comparison of known genders mis-match
            if (_ftmGenders.ContainsKey(ftmPerson.ToString()) && _mergeGenders.ContainsKey(sourcePerson.ToString()))
            {
                Gender ftmGender = _ftmGenders[ftmPerson.ToString()];
                Gender mergeGender = _mergeGenders[sourcePerson.ToString()];
                // Uses genders cached by earlier calls; the pair is rejected without scoring only
                // when both are known and differ.
                if (ftmGender != mergeGender && ftmGender != Gender.Unknown && mergeGender != Gender.Unknown)
                {
                    return 0;
                }
            }

            // Keys take the form "id:partition"; for example, ID 57 becomes "57:1" for the main
            // side and "57:2" for the source side, which selects the dbs 1 or dbs 2 person
            // manager.
            SourceRecord sR1 = new SourceRecord(String.Format("{0}:1", ftmPerson.ToString()));
            SourceRecord sR2 = new SourceRecord(String.Format("{0}:2", sourcePerson.ToString()));

            Person p1 = _ct.GetPerson(sR1);
            int rank = 0;

            // A partition 1 person with no attributes, marriages or parents is not scored; the
            // rank stays 0 and neither gender is cached.
            if (p1.Attributes.Count != 0 || p1.Marriages.Count != 0 || p1.Parents.Count != 0)
            {
                Person p2 = _ct.GetPerson(sR2);
                // add it to both update genders-known dictionaries
                if (!_ftmGenders.ContainsKey(ftmPerson.ToString()))
                {
                    // Genders are stored only on first sight, so later calls for the same IDs
                    // reuse the cached values until ClearCache runs.
                    _ftmGenders.Add(ftmPerson.ToString(), p1.Gender);
                }
                if (!_mergeGenders.ContainsKey(sourcePerson.ToString()))
                {
                    _mergeGenders.Add(sourcePerson.ToString(), p2.Gender);
                }

                rank = _cm.ComparisonEngine.ComparePeople(_ct, p1, p2);
            }

            return rank;
        }

        /// <summary>
        /// Serialises the record's people into person elements for the in-memory person manager,
        /// with name, gender, date and place children.
        /// </summary>
        private string RecordToXml(Record mergeRecord)
        {
            XmlDocument xdoc = new XmlDocument();

            xdoc.AppendChild(xdoc.CreateProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\""));

            XmlElement root = xdoc.CreateElement("root");
            int sourceID = 0;
            // Every generated person ID ends in ":2" so that the elements belong to partition 2 of
            // the record config.
            string partition = "2";

            // people
            sourceID = 0;
            foreach (IPerson mergePerson in mergeRecord.People.GetAll())
            {
                _nonIntIdTranslator.Add(mergePerson.ID);   // translator between int and non-int PersonIDs
                XmlElement xp = xdoc.CreateElement("person");
                // The ID is the person's index in _nonIntIdTranslator; for example, the third
                // person added gets "2:2", which ComparePeople reproduces through IndexOf.
                xp.SetAttribute("id", (_nonIntIdTranslator.Count - 1).ToString() + ":" + partition.ToString());

                #region facts

                foreach (IFact fact in mergePerson.Facts.GetAll())
                {
                    switch (Convert.ToInt32(fact.Type.ID))
                    {
                        // Each such fact writes the person's primary given and family name rather
                        // than a value taken from the fact itself.
                        case 1: { // name
                            XmlElement name = xdoc.CreateElement("name");
                            name.SetAttribute("q", "800");
                            name.SetAttribute("g", mergePerson.Name.GivenName);
                            name.SetAttribute("s", mergePerson.Name.FamilyName);
                            xp.AppendChild(name);
                        }
                            break;
                        case 48: // gender
                            {
                                // A person of unknown sex gets no gender element; otherwise the g
                                // attribute is "m" for male and "f" for every other known sex.
                                if (mergePerson.Sex != Sex.Other)
                                {
                                    XmlElement gender = xdoc.CreateElement("gender");
                                    gender.SetAttribute("q", "800");
                                    gender.SetAttribute("g", ((mergePerson.Sex == Sex.Male)? "m" : "f"));
                                    xp.AppendChild(gender);
                                }
                            }
                            break;
                        default:
                            // Only fact types that xmlAttributeType maps to a code (Birth, Death,
                            // Marriage, TitleOfNobility) produce date and place elements; all
                            // other facts are dropped.
                            if (xmlAttributeType(fact.Type.ID) != "")
                            {
                                if (fact.Date != null)
                                {
                                    XmlElement date = xdoc.CreateElement("date");
                                    date.SetAttribute("q", "800");
                                    date.SetAttribute("t", xmlAttributeType(fact.Type.ID));
                                    // The fact's year, month and day are passed through
                                    // NormalizedDate and written as its string form in the n
                                    // attribute.
                                    date.SetAttribute("n", (new NormalizedDate(Convert.ToInt32(fact.Date.Year), Convert.ToInt32(fact.Date.Month), Convert.ToInt32(fact.Date.Day))).ToString());
                                    xp.AppendChild(date);
                                }

                                if (fact.Place != null)
                                {
                                    XmlElement place = xdoc.CreateElement("place");
                                    place.SetAttribute("q", "800");
                                    place.SetAttribute("t", xmlAttributeType(fact.Type.ID));
                                    place.SetAttribute("v", fact.Place.ToString());
                                    xp.AppendChild(place);
                                }
                            }
                            break;
                    }
                }
                #endregion facts

                root.AppendChild(xp);
                sourceID++;
            }

            xdoc.AppendChild(root);

            // Returns only the children of root, without the XML declaration or the root element,
            // so they can be spliced into the config placeholder.
            return xdoc.SelectSingleNode("/root").InnerXml;
        }

        /// <summary>
        /// Maps a fact type to the single-letter t code used in the XML and returns an empty string
        /// for unsupported types, which RecordToXml treats as a skip.
        /// </summary>
        private String xmlAttributeType(FactTypeID factTypeID)
        {
            string attributeType = "";
            switch (factTypeID)
            {
                case FactTypeID.Birth:
                    attributeType = "b"; break;
                case FactTypeID.Death:
                    attributeType = "d"; break;
                case FactTypeID.Marriage:
                    attributeType = "m"; break;
                case FactTypeID.TitleOfNobility:
                    attributeType = "r"; break;
                default:
                    attributeType = ""; break;
            }
            return attributeType;
        }




        #region IDisposable Members

        /// <summary>
        /// Releases the component manager, then empties and nulls every collection. After this
        /// call, FindMatches and ComparePeople can no longer be used on the instance.
        /// </summary>
        public void Dispose()
        {
            if (_cm != null)
                _cm.Dispose();
            _cm = null;
            if (_ct != null)
                _ct.Clear();
            _ct = null;

            _ftmDBManager = null;
            if (_matches != null)
                _matches.Clear();
            _matches = null;
            if (_ftmGenders != null)
                _ftmGenders.Clear();
            _ftmGenders = null;
            if (_mergeGenders != null)
                _mergeGenders.Clear();
            _mergeGenders = null;
            if (_nonIntIdTranslator != null)
                _nonIntIdTranslator.Clear();
            _nonIntIdTranslator = null;

            _peopleToMatch = null; ;

            _configString = "";
            // Also calls the static ClearDateHash on DateExtensions, so the effect reaches beyond
            // this instance.
            FTM.Data.DB.DateExtensions.ClearDateHash();
        }

        #endregion

    }
}
