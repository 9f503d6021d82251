/*
 * Pairs people from a family-tree data service with people from a second data service, from the
 * same service, or from a single in-memory record, using a probabilistic record-linking engine.
 * The constructors build an XML configuration that wires the engine's person managers to the data
 * services or to the record's generated XML. BruteForceMatch loads a sorted person list and
 * filters candidate pairs by sex and, in same-file mode, by family-name Soundex. It scores each
 * surviving pair through ComparePeople, then keeps a greedy one-to-one set of the best scores in
 * Matches. ComparePeople shares a consolidation table and per-person gender caches, and ClearCache
 * resets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using FTM.Shared.GlobalCachingProvider;
using FTM.Utilities;
using FTM.Shared;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Data;
using FTM.Data.NextDB;
using FTM.Data.NextDB.Managers;
using FTM.Data.NextDB.Managers.Extended;
using DbTableHint = FTM.Data.NextDB.Managers.DbTableHint;
using FTM.UI.Common;
using DateSortOrder = FTM.Data.NextDB.Managers.DateSortOrder;
using PersonSortOrder = FTM.Data.NextDB.Managers.PersonSortOrder;
using RecordLinkingFramework;
using RecordLinkingFramework.Cache;

namespace FTM.Research
{
    public class MergeMatch : IDisposable
    {
        /// <summary>
        /// Built from the configuration string; it supplies the person managers and the comparison
        /// engine, and is disposed in Dispose.
        /// </summary>
        private ComponentManager _cm;
        /// <summary>
        /// Consolidation table that loads and holds engine persons for ComparePeople; ClearCache
        /// and Dispose empty it.
        /// </summary>
        private ConsolidationTable _ct;
        private IDataService _ftmDBManager;

        private IList<IPerson> _peopleToMatch;

        /// <summary>
        /// Result of BruteForceMatch keyed by the merge-side person ID; null until matching has
        /// run.
        /// </summary>
        private Dictionary<PersonID, MatchScore> _matches;

        /// <summary>
        /// True when both constructor arguments are the same service object; it selects the
        /// pairwise loop and makes ComparePeople look up both people in person manager 1.
        /// </summary>
        private bool _matchPeopleInSameFile;

        #region Properties

        public IList<IPerson> PeopleToMatch
        {
            set { _peopleToMatch = value; }
        }
        #endregion

        #region Config Strings

        private string _configString = "";

        /// <summary>
        /// Substituted for {0} in _configStringMergeFile, and replaced by the trimmed contents of
        /// minIndividualScore.txt when that file exists in the working directory.
        /// </summary>
        private string _minIndividualScore = "100";

        /// <summary>
        /// Record mode: the MEMORYPERSONMANAGERXML token is replaced by the XML from RecordToXml,
        /// so database 2 is an in-memory manager holding the record's people.
        /// </summary>
        private string _configStringMergeRecord = @"<config>"
+ @"<recordLinker class='RecordLinker'>"
+ @"<option name='partitionScoreThreshold' value='900' />"
+ @"<option name='comparisonScoreThreshold' value='900' />"
+ @"<option name='maxPartitionSize' value='20' />"
+ @"</recordLinker>"
+ @"<normalizer class='" + typeof(MatchNormalizer).AssemblyQualifiedName.ToString() + @"' >"
+ @"</normalizer>"
+ @"<personManager class='" + typeof(MergeCompositePersonManager).AssemblyQualifiedName.ToString() + @"'>"
+ @"<personManager class='" + typeof(MergeFTMPersonManager).AssemblyQualifiedName.ToString() + @"' dbs='1'>"
+ @"</personManager>"
+ @"<personManager class='MemoryPersonManager' dbs='2'>"
+ @"MEMORYPERSONMANAGERXML"
+ @"</personManager>"
+ @"</personManager>"
+ @"<comparisonEngine class='ProbabilisticComparisonEngine' >"
+ @"<option name='weightTableLocation' value='WeightTables' />"
+ @"<option name='compareRelatives' value='true' />"
+ @"</comparisonEngine>"
+ @"<cleaner class='SimpleCleaner' ></cleaner>"
+ @"</config>";

        /// <summary>
        /// File mode: both databases use MergeFTMPersonManager, and string.Format fills {0} with
        /// the minimum individual score; any other brace added to this text would break that call.
        /// </summary>
        private string _configStringMergeFile = @"<config>"
+ @"<recordLinker class='RecordLinker'>"
+ @"<option name='partitionScoreThreshold' value='900' />"
+ @"<option name='comparisonScoreThreshold' value='900' />"
+ @"<option name='maxPartitionSize' value='20' />"
+ @"</recordLinker>"
+ @"<normalizer class='" + typeof(MatchNormalizer).AssemblyQualifiedName.ToString() + @"' >"
+ @"</normalizer>"
+ @"<personManager class='" + typeof(MergeCompositePersonManager).AssemblyQualifiedName.ToString() + @"'>"
+ @"<personManager class='" + typeof(MergeFTMPersonManager).AssemblyQualifiedName.ToString() + @"' dbs='1'>"
+ @"</personManager>"
+ @"<personManager class='" + typeof(MergeFTMPersonManager).AssemblyQualifiedName.ToString() + @"' dbs='2'>"
+ @"</personManager>"
+ @"</personManager>"
+ @"<comparisonEngine class='ProbabilisticComparisonEngine' >"
+ @"<option name='weightTableLocation' value='WeightTables' />"
+ @"<option name='compareRelatives' value='true' />"
+ @"<option name='minIndividualScore' value='{0}' />"
+ @"</comparisonEngine>"
+ @"<cleaner class='SimpleCleaner' ></cleaner>"
+ @"</config>";

        #endregion

        /// <summary>
        /// Gender of each person side, filled the first time ComparePeople loads that person so
        /// later pairs with clashing known genders can return 0 without loading either person.
        /// </summary>
        private Dictionary<PersonID, Gender> _ftmGenders = new Dictionary<PersonID, Gender>();
        private Dictionary<PersonID, Gender> _mergeGenders = new Dictionary<PersonID, Gender>();

        public Dictionary<PersonID, MatchScore> Matches
        {
            get { return _matches; }
        }

        /// <summary>
        /// Index to original ID map for record people: RecordToXml gives person n the engine ID
        /// "n:2", and ComparePeople turns a record person's ID back into n with IndexOf.
        /// </summary>
        private List<PersonID> _nonIntIdTranslator = new List<PersonID>();

        #region Public Functions

        /// <summary>
        /// Record mode; RecordToXml must run first because its output is embedded in the
        /// configuration and it also fills _nonIntIdTranslator.
        /// </summary>
        public MergeMatch(IDataService dbManager, Record mergeRecord)
        {
            _ftmDBManager = dbManager;
            _configString = _configStringMergeRecord.Replace("MEMORYPERSONMANAGERXML", RecordToXml(mergeRecord));

            _cm = new ComponentManager(new WeightsCachingProvider(), new StringReader(_configString));
            _ct = new ConsolidationTable(_cm);

            var cPM = _cm.PersonManager as MergeCompositePersonManager;
            cPM.ftmPersonManager(1).DataService = dbManager;
        }

        /// <summary>
        /// File mode; reference equality of the two services switches on same-file matching.
        /// </summary>
        public MergeMatch(IDataService ftmDBManager, IDataService sourceDBManager)
        {
            if (ftmDBManager == sourceDBManager)
            {
                _matchPeopleInSameFile = true;
            }
            _ftmDBManager = ftmDBManager;

            if (File.Exists("minIndividualScore.txt"))
            {
                _minIndividualScore = File.ReadAllText("minIndividualScore.txt").Trim();
            }

            _configString = string.Format(_configStringMergeFile, _minIndividualScore);


            _cm = new ComponentManager(new WeightsCachingProvider(), new StringReader(_configString));
            _ct = new ConsolidationTable(_cm);

            var cPM = _cm.PersonManager as MergeCompositePersonManager;
            cPM.ftmPersonManager(1).DataService = ftmDBManager;
            cPM.ftmPersonManager(2).DataService = sourceDBManager;
        }

        /// <summary>
        /// Does nothing when PeopleToMatch was never set, so Matches stays null.
        /// </summary>
        public void FindMatches(ProgressDialog2 progressDlg)
        {
            if (_peopleToMatch != null)
            {
                BruteForceMatch(_peopleToMatch, progressDlg);
            }
        }


        /// <summary>
        /// Raised once for each outer person processed, in both matching modes.
        /// </summary>
        public delegate void MatchTick();
        public event MatchTick MatchTickEvent;

        /// <summary>
        /// Three phases: load every person into a cache with Soundex and sex, score candidate pairs
        /// into scoreTable, then sort and keep the highest-scoring pair for each unused person on
        /// both sides.
        /// </summary>
        private void BruteForceMatch(IList<IPerson> PeopleToMatch, ProgressDialog2 progressDlg2)
        {
            // Throws ApplicationException when the person manager lacks the extended interface
            // needed for the sorted load.
            var dm = ((IDbManagersProvider)((FTM.Data.DataManager)_ftmDBManager).NextDB).DbPersonManager as IExtendedDbPersonManager;
            if (dm == null) { throw new ApplicationException("IExtendedDbPersonManager is not implemented"); }
            // Rows are (id, family name, given name, sex), sorted by the custom sex order Unknown,
            // Male, Female and then by family-tree name, so each sex forms one contiguous run.
            var sdb = dm
                .GetSortedListIDFamNamesAndSexByCustomSexOrder(
                new List<string>() { Convert.ToString((int)(Sex.Unknown)), Convert.ToString((int)(Sex.Male)), Convert.ToString((int)(Sex.Female)) },
                new Tuple<PersonSortOrder, bool, PersonFormatInfo>(FTM.Data.NextDB.Managers.PersonSortOrder.FamTreeName, true, null));
    
            int capacity = Math.Max(PeopleToMatch.Count, sdb.Count);

            _matches = new Dictionary<PersonID, MatchScore>(capacity);


            var scoreTable = new List<MatchScoreLight>(capacity);
            var excludeFTMPerson = new List<PersonID>(capacity);
            var excludeMergePerson = new List<PersonID>(capacity);



            int progress = 0;

            Dictionary<PersonID,Tuple<string,Sex>> derivitiveValues = new Dictionary<PersonID, Tuple<string, Sex>>();

            progressDlg2.BottomSetText(GlobalStrings.LoadingPeople);
            int divisor = sdb.Count;
            progressDlg2.BottomSetRange(0, divisor);
            // Keyed by person ID; a person ID repeated in sdb would make Add throw.
            Dictionary<long, MatchPersonData> cache = new Dictionary<long, MatchPersonData>();
            for (int i = 0; i < sdb.Count; i++)
            {
                if (progressDlg2.IsCancelled)
                {
                    break;
                }
                //id,famname,givname,sex
                var p = new MatchPersonData(sdb[i]);
                cache.Add((int)p.PersonID, p);
                string sundex = FTM.UI.Common.SoundexCalculatorDialog.Compute(p.PersonFamilyName, 4);
                Sex sex = p.PersonSex;
                // Keyed by the row position i cast to PersonID, not by the person's own ID, so the
                // same-file loop reads it with row indexes i and j.
                derivitiveValues[(PersonID)i] = new Tuple<string, Sex>(sundex, sex);
                progressDlg2.BottomSetPosition(++progress);
                // The loading phase fills the top bar from 0 to 25; for example 50 of 200 rows
                // gives 50 / 200 * 25 = 6.25, which converts to 6.
                progressDlg2.TopSetPosition(Convert.ToInt32((Convert.ToDecimal(progress) / Convert.ToDecimal(divisor)) * 25));
            }

            // Candidate IDs for file mode, from which perfectly matched people are removed;
            // same-file mode uses only its Count as the inner loop bound.
            var keysList = cache.Keys.ToList();



            progressDlg2.BottomSetText(GlobalStrings.MatchingPeople);
            divisor = PeopleToMatch.Count;
            progressDlg2.BottomSetRange(0, PeopleToMatch.Count);
            progress = 0;

            // Sex of the first sorted row; the engine caches are cleared whenever the outer
            // person's sex moves to a new run.
            var currentGender = sdb.Count > 0 ? cache[sdb[0].Item1].PersonSex : Sex.Unknown;
            if (_matchPeopleInSameFile)
            {
                var visited = new List<long>(capacity);
                var containsPlaceholder = new List<bool>(capacity);

                // The outer index stops one short of the end because the inner index starts at i +
                // 1, so each unordered pair of rows is visited once.
                for (int i = 0; i < sdb.Count - 1; i++)
                {
                    if (progressDlg2.IsCancelled)
                    {
                        break;
                    }
                    var mergePerson = cache[sdb[i].Item1];
                    bool currentPersonIsUnknown = derivitiveValues[(PersonID)i].Item2 == Sex.Unknown;

                    // Placeholder flags are appended lazily in row order; the Count check adds
                    // each row's flag exactly once.
                    if (containsPlaceholder.Count == i)
                    {
                        containsPlaceholder.Add(ContainsPlaceHolder(mergePerson.PersonFullName));
                    }

                    for (int j = i + 1; j < keysList.Count; j++)
                    {
                        if (progressDlg2.IsCancelled)
                        {
                            break;
                        }
                        var ftmPerson = cache[sdb[j].Item1];

                        if (containsPlaceholder.Count == j)
                        {
                            containsPlaceholder.Add(ContainsPlaceHolder(ftmPerson.PersonFullName));
                        }

                        // Depends only on i, so it fires on the first inner pass after the outer
                        // loop crosses into the next sex run, dropping cached engine persons and
                        // genders from the previous run.
                        if (currentGender != derivitiveValues[(PersonID)i].Item2)
                        {
                            ClearCache();
                            currentGender = derivitiveValues[(PersonID)i].Item2;
                        }

                        // Pairs are scored only if the family-name Soundex codes agree or either
                        // full name holds an underscore placeholder.
                        if (derivitiveValues[(PersonID)j].Item1 == derivitiveValues[(PersonID)i].Item1 || containsPlaceholder[i] || containsPlaceholder[j])
                        {
                            // Either sex may be Unknown; otherwise the two sexes must be equal.
                            if (currentPersonIsUnknown || derivitiveValues[(PersonID)j].Item2 == Sex.Unknown || derivitiveValues[(PersonID)j].Item2 == derivitiveValues[(PersonID)i].Item2)
                            {
                                // A person who already scored 1000 as a candidate is skipped for
                                // every later outer person.
                                if (!visited.Contains((int)ftmPerson.PersonID))
                                {
                                    int score = ComparePeople(ftmPerson.PersonID, mergePerson.PersonID);
                                    // Same-file mode keeps scores of 400 and above.
                                    if (score > 399)
                                    {
                                        // A perfect engine score with full names that differ
                                        // ignoring case drops to 990, so pairs with identical
                                        // names sort ahead of it.
                                        if (score == 1000 && string.Compare(ftmPerson.PersonFullName, mergePerson.PersonFullName, true) != 0)
                                        {
                                            score -= 10;
                                        }
                                        // Only pairs accepted by the data service's
                                        // ValidateSelectedPerson are recorded.
                                        if (_ftmDBManager.ValidateSelectedPerson(ftmPerson.PersonID, mergePerson.PersonID))
                                        {
                                            // The outer row is the merge side and the inner row
                                            // the tree side; both resolve to full people through
                                            // the same People.Get.
                                            scoreTable.Add(new MatchScoreLight(mergePerson, ftmPerson, score, _ftmDBManager.People.Get, _ftmDBManager.People.Get));
                                            if (score == 1000)
                                            {
                                                visited.Add((int)ftmPerson.PersonID);
                                                // A perfect match ends the search for this outer
                                                // person.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    this.MatchTickEvent?.Invoke();
                }
            }
            else
            {
                foreach (IPerson mergePerson in PeopleToMatch)
                {
                    if (progressDlg2.IsCancelled)
                    {
                        break;
                    }
                    if (mergePerson == null)
                    {
                        continue;
                    }
                    progressDlg2.BottomSetPosition(++progress);
                    progressDlg2.TopSetPosition(Convert.ToInt32(25 + (Convert.ToDecimal(progress) / Convert.ToDecimal(divisor)) * 25));
                    // Seeds a zero-score entry so every merge person appears in Matches even if no
                    // pair survives the selection below.
                    _matches[mergePerson.ID] = new MatchScore(mergePerson, null, 0);

                    int score = 0;
                    var IPerson = _ftmDBManager.People.Get(mergePerson.ID);
                    // The same ID in the tree service with an equal PID counts as a perfect match
                    // without running the engine.
                    if (IPerson != null && mergePerson.PID == IPerson.PID)
                    {
                        score = 1000;
                    }
                    if (score == 1000)
                    {
                        MatchPersonData ftmPerson = new MatchPersonData(
                            (mergePerson.ID, mergePerson.Name.ToString("nf"), mergePerson.Name.ToString(), mergePerson.Sex));
                        var mergePersonV = cache[(int)mergePerson.ID];
                        // The merge person's cached row is placed in the tree-side slot here, and
                        // the lambda always returns mergePerson whatever ID it is given.
                        scoreTable.Add(new MatchScoreLight(ftmPerson, mergePersonV, score, _ => mergePerson, _ftmDBManager.People.Get));
                        // Removes the matched ID so no later merge person is compared with it.
                        keysList.Remove((int)mergePerson.ID);
                    }
                    else
                    {
                        foreach (var key in keysList)
                        {
                            if (progressDlg2.IsCancelled)
                            {
                                break;
                            }
                            var ftmPerson = cache[key];
                            // File mode has no Soundex filter: every remaining candidate with a
                            // compatible sex is scored.
                            if (ftmPerson.PersonSex == Sex.Unknown || mergePerson.Sex == Sex.Unknown || ftmPerson.PersonSex == mergePerson.Sex)
                            {
                                score = ComparePeople(ftmPerson.PersonID, mergePerson.ID);
                                // File mode keeps any positive score.
                                if (score > 0)
                                {
                                    if (score == 1000 && String.Compare(ftmPerson.PersonFullName, mergePerson.Name.ToString(), true) != 0)
                                    {
                                        score -= 10;
                                    }

                                    MatchPersonData mergeData = new MatchPersonData(
                                        (mergePerson.ID, mergePerson.Name.ToString("nf"), mergePerson.Name.ToString(), mergePerson.Sex));
                                   
                                    scoreTable.Add(new MatchScoreLight(mergeData, ftmPerson, score, _ => mergePerson, _ftmDBManager.People.Get));
                                   
                                    if (score == 1000)
                                    {
                                        // The break right after Remove keeps the foreach
                                        // enumerator from moving on over the changed list.
                                        keysList.Remove(key);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    this.MatchTickEvent?.Invoke();
                }
            }
            // Sorted by descending score, then ascending merge ID, then ascending tree ID.
            scoreTable.Sort(new MatchScoreComparer());

            foreach (var ms in scoreTable)
            {
                if (progressDlg2.IsCancelled)
                {
                    break;
                }
                // Greedy one-to-one choice: for example (A,X,990), (A,Y,980), (B,X,970) keeps A–X,
                // drops A–Y because A is used and drops B–X because X is used, so B keeps its
                // zero-score entry in file mode.
                if (!excludeFTMPerson.Contains(ms.FTMPersonData.PersonID) && !excludeMergePerson.Contains(ms.MergePersonData.PersonID))
                {
                    excludeFTMPerson.Add(ms.FTMPersonData.PersonID);
                    excludeMergePerson.Add(ms.MergePersonData.PersonID);
                    PersonID key = ms.MergePersonData.PersonID;
                    // Overwrites the zero-score seed for this merge person.
                    _matches[key] = (MatchScore)ms;
                }
            }

            ClearCache();
            // Keeps the cache dictionary reachable until this point.
            GC.KeepAlive(cache);
        }

        /// <summary>
        /// Null gives false.
        /// </summary>
        private static bool ContainsPlaceHolder(string str)
        {
            return str?.Contains("_")??false;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Must run whenever the sex run changes in same-file mode, because the consolidation table
        /// and gender caches belong to the current run.
        /// </summary>
        private void ClearCache()
        {
            _ct.Clear();
            _ftmGenders.Clear();
            _mergeGenders.Clear();
        }

        /// <summary>
        /// Returns 0 when cached genders are both known and differ, or when the tree person has no
        /// attributes, marriages or parents; otherwise returns the comparison engine's score.
        /// </summary>
        public int ComparePeople(PersonID ftmPerson, PersonID sourcePerson)
        {
            if (_nonIntIdTranslator.Count > 0)
            {
                // In record mode the incoming ID is replaced by its index; an ID not in the list
                // becomes -1.
                sourcePerson = (PersonID)_nonIntIdTranslator.IndexOf(sourcePerson);
            }

            if (_ftmGenders.ContainsKey(ftmPerson) && _mergeGenders.ContainsKey(sourcePerson))
            {
                Gender ftmGender = _ftmGenders[ftmPerson];
                Gender mergeGender = _mergeGenders[sourcePerson];

                //return 0 if genders don't match and neither is Unknown
                if (ftmGender != mergeGender)
                {
                    if ((ftmGender != Gender.Unknown) && (mergeGender != Gender.Unknown))
                    {
                        return 0;
                    }
                }
            }

            // The ":1" suffix selects person manager 1, the tree database.
            var sr1 = new SourceRecord(string.Format("{0}:1", ftmPerson.ToString()));
            // Same-file mode looks up the source person in database 1 too; otherwise database 2,
            // which is the second service or the in-memory record.
            var sr2 = new SourceRecord(sourcePerson.ToString() + ":" + (_matchPeopleInSameFile ? "1" : "2"));

            var p1 = _ct.GetPerson(sr1);
            int score = 0;

            if (p1.Attributes.Count > 0 || p1.Marriages.Count > 0 || p1.Parents.Count > 0)
            {
                var p2 = _ct.GetPerson(sr2);

                // Genders are recorded only after a person has been loaded, so the early exit
                // above helps only on later comparisons.
                if (_ftmGenders.ContainsKey(ftmPerson) == false)
                {
                    _ftmGenders.Add(ftmPerson, p1.Gender);
                }
                if (_mergeGenders.ContainsKey(sourcePerson) == false)
                {
                    _mergeGenders.Add(sourcePerson, p2.Gender);
                }

                // The engine scores the two persons held in the shared consolidation table.
                score = _cm.ComparisonEngine.ComparePeople(_ct, p1, p2);
            }
            return score;
        }

        /// <summary>
        /// Builds one person element per record person with name, known gender, and date and place
        /// for the fact types that xmlAttributeType maps; it returns the root's inner XML so the
        /// elements can be placed inside the personManager element.
        /// </summary>
        private string RecordToXml(Record mergeRecord)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.AppendChild(xDoc.CreateProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\""));

            XmlElement xEl_Root = xDoc.CreateElement("root");

            int personID = 0;

            string recordPersonDerivative = "2"; //For indirect match runs FTM is 1 and merge record is 2, for a direct match run both db's are 1.
            foreach (IPerson thisPerson in mergeRecord.People.GetAll())
            {
                // Appending before setting the id makes Count - 1 this person's index, matching
                // what ComparePeople finds with IndexOf.
                _nonIntIdTranslator.Add(thisPerson.ID);
                XmlElement xEl = xDoc.CreateElement("person");
                xEl.SetAttribute("id", string.Format("{0}:{1}", _nonIntIdTranslator.Count - 1, recordPersonDerivative)); //Source id 

                foreach (IFact fact in thisPerson.Facts.GetAll())
                {
                    switch ((int)fact.Type.ID)
                    {
                        case (int)FactTypeID.Name:
                            XmlElement xEl_name = xDoc.CreateElement("name");
                            xEl_name.SetAttribute("q", "800");
                            // Given and family names come from the person's Name, not from the
                            // Name fact itself.
                            xEl_name.SetAttribute("g", thisPerson.Name.GivenName);
                            xEl_name.SetAttribute("s", thisPerson.Name.FamilyName);
                            xEl.AppendChild(xEl_name);
                            break;
                        case (int)FactTypeID.Sex:
                            // Unknown sex produces no gender element.
                            if (thisPerson.Sex != Sex.Unknown)
                            {
                                XmlElement xEl_gender = xDoc.CreateElement("gender");
                                xEl_gender.SetAttribute("q", "800");
                                xEl_gender.SetAttribute("g", thisPerson.Sex == Sex.Male ? "m" : "f");
                                xEl.AppendChild(xEl_gender);
                            }
                            break;
                        default:
                            // Fact types that map to an empty code are left out of the XML.
                            if (xmlAttributeType(fact.Type.ID) != "")
                            {
                                if (fact.Date != null)
                                {
                                    XmlElement xEl_date = xDoc.CreateElement("date");

                                    xEl_date.SetAttribute("q", "800");
                                    xEl_date.SetAttribute("t", xmlAttributeType(fact.Type.ID));
                                    // Built from the fact date's year, month and day converted to
                                    // integers.
                                    xEl_date.SetAttribute("n", new NormalizedDate(Convert.ToInt32(fact.Date.Year), Convert.ToInt32(fact.Date.Month), Convert.ToInt32(fact.Date.Day)).ToString());

                                    xEl.AppendChild(xEl_date);
                                }
                                if (fact.Place != null)
                                {
                                    XmlElement xEl_place = xDoc.CreateElement("place");

                                    xEl_place.SetAttribute("q", "800");
                                    xEl_place.SetAttribute("t", xmlAttributeType(fact.Type.ID));
                                    xEl_place.SetAttribute("v", fact.Place.ToString());

                                    xEl.AppendChild(xEl_place);
                                }
                            }
                            break;
                    }
                }
                xEl_Root.AppendChild(xEl);

                personID++;
            }

            xDoc.AppendChild(xEl_Root);

            return xDoc.SelectSingleNode("/root").InnerXml;
        }

        /// <summary>
        /// Maps Birth, Death, Marriage and Anniversary to the single-letter type codes b, d, m and
        /// r; every other type gives an empty string.
        /// </summary>
        private string xmlAttributeType(FactTypeID factTypeID)
        {
            string ret = "";
            switch ((int)factTypeID)
            {
                case (int)FactTypeID.Birth:
                    ret = "b";
                    break;
                case (int)FactTypeID.Death:
                    ret = "d";
                    break;
                case (int)FactTypeID.Marriage:
                    ret = "m";
                    break;
                case (int)FactTypeID.Anniversary:
                    ret = "r";
                    break;
                default:
                    ret = "";
                    break;
            }
            return ret;
        }


        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the engine and clears every cache, including the static date hash shared by the
        /// data layer; the instance can't be used for matching again.
        /// </summary>
        public void Dispose()
        {
            _cm?.Dispose();
            _cm = null;
            _ct?.Clear();
            _ct = null;
            _ftmDBManager = null;
            _matches?.Clear();
            _matches = null;

            _ftmGenders?.Clear();
            _ftmGenders = null;
            _mergeGenders?.Clear();
            _mergeGenders = null;
            _nonIntIdTranslator?.Clear();
            _nonIntIdTranslator = null;
            _peopleToMatch = null;
            _configString = "";
            FTM.Data.DB.DateExtensions.ClearDateHash();
        }


        #endregion

        internal class MatchScoreComparer : IComparer<MatchScoreLight>
        {
            #region IComparer<MatchScore> Members

            /// <summary>
            /// Orders higher scores first; ties go by lower merge ID, then lower tree ID, and 0 is
            /// returned only when score and both IDs are equal.
            /// </summary>
            public int Compare(MatchScoreLight x, MatchScoreLight y)
            {
                if (x.Score > y.Score)
                {
                    return -1;
                }
                if (x.Score == y.Score)
                {
                    if ((int)x.MergePersonData.PersonID < (int)y.MergePersonData.PersonID)
                    {
                        return -1;
                    }

                    if (x.MergePersonData.PersonID == y.MergePersonData.PersonID)
                    {
                        if ((int)x.FTMPersonData.PersonID < (int)y.FTMPersonData.PersonID)
                        {
                            return -1;
                        }
                        if (x.FTMPersonData.PersonID == y.FTMPersonData.PersonID)
                        {
                            return 0;
                        }
                    }
                }
                return 1;
            }

            #endregion
        }
    }
}
