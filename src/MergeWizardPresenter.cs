/*
 * Merges a second family tree into the open one. The wizard first sets MergeDataService, which
 * builds the matcher and people filter for that file. GetMatchedList or GetMatchedListQuick then
 * run matching on a worker thread behind a modal ProgressDialog2. The full path scores people with
 * the matcher and pairs up relationships through AddRelationships. Both paths fill MatchScore rows
 * that the view shows. Fact and note controls are built from the MergeManager's state for each
 * person. PerformMerge then runs DoMerge on a thread owned by a ProgressDialog, and mpValue
 * carries progress ticks from the matcher and the MergeManager into whichever dialog is open.
 */
namespace FTM.Research
{
    using FTM.Data.DB;
    using FTM.UI.Common;
    using Microsoft.Practices.CompositeUI;
    using Microsoft.Practices.CompositeUI.EventBroker;
    using Microsoft.Practices.SmartClient.Library;
    using Microsoft.Practices.SmartClient.Library.MVP;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using TaldaTor.Shared;
    using TaldaTor.Shared.Interfaces;
    using Data.NextDB;
    using Data.DF.DataObjectProvider;
    using FTM.Data;
    using FTM.Data.NextDB.Managers;
    using FTM.Shared;
    using FTM.Shared.Controls;
    using global::Sync.JALTALOR;
    #region Class Definition
    /// <summary>
    /// Presenter whose state persists across wizard pages: the matcher, filter dialog and progress
    /// dialogs are replaced as the user moves between matching and merging.
    /// </summary>
    public class MergeWizardPresenter : Presenter<IMergeWizard>
    {
        /// <summary>
        /// Data service of the tree that is open and receives the merge.
        /// </summary>
        private IDataService _ftmDataService;
        /// <summary>
        /// Data service of the file being merged in; null until the wizard assigns
        /// MergeDataService.
        /// </summary>
        private IDataService _mergeDataService;
        /// <summary>
        /// Matcher built for the current merge file; it caches its last Matches and raises
        /// MatchTickEvent while working.
        /// </summary>
        private MergeMatch _matcher;
        private MergeManager _mergeManager;
        /// <summary>
        /// Shared progress counter. Match ticks and merge ticks both advance it, and PerformMerge
        /// resets it to 0.
        /// </summary>
        private int mpValue = 0;
        private PeopleFilterDialog _pfd;
        private ProgressDialog progressDlg;
        private ProgressDialog2 progressDlg2;
        /// <summary>
        /// True when the last matching run closed its progress dialog without completing.
        /// </summary>
        private bool _cancelMerge = false;

        /// <summary>
        /// The MergeManager is created once per presenter against the host tree, and its events are
        /// wired here so every record, person, media item and citation it handles during a merge
        /// moves the merge progress bar or reaches global subscribers.
        /// </summary>
        public MergeWizardPresenter([ServiceDependencyAttribute] IDataService dataManager)
        {
            _ftmDataService = dataManager;
            _mergeManager = new MergeManager(_ftmDataService);
            _mergeManager.OnRecordProcessed += new EventHandler(_mergeManager_OnRecordProcessed);
            _mergeManager.OnPersonAdded += new MergeManager.PersonAdded(OnPersonAdded);
            _mergeManager.OnMediaAdded += new MergeManager.MediaAdded(OnMediaAdded);
            _mergeManager.OnCitationAdded += new MergeManager.CitationAdded(OnSourceAdded);
        }

        /// <summary>
        /// Each processed record advances the merge dialog by one step.
        /// </summary>
        private void _mergeManager_OnRecordProcessed(object sender, EventArgs e)
        {
            mergeTickEvent();
        }
        #region Events

        [EventPublication("SourceCitationAdded", PublicationScope.Global)]
        public event EventHandler<EventArgs<ICitation>> SourceAdded;
        /// <summary>
        /// Republishes a citation added by the merge as the global SourceCitationAdded event.
        /// </summary>
        private void OnSourceAdded(ICitation citation)
        {
            if (SourceAdded != null)
            {
                SourceAdded(this, new EventArgs<ICitation>(citation));
            }
        }

        [EventPublication("MediaAdded", PublicationScope.Global)]
        public event EventHandler<MediaEventArgs> MediaAdded;
        /// <summary>
        /// Null media is dropped; otherwise the item is wrapped in a one-item list for
        /// MediaEventArgs.
        /// </summary>
        private void OnMediaAdded(IMedia media)
        {
            if (media != null)
            {
                if (MediaAdded != null)
                {
                    MediaAdded(this, new MediaEventArgs(MediaEventArgs.MediaToList(media)));
                }
            }
        }

        [EventPublication("PersonSelected", PublicationScope.Global)]
        public event EventHandler<EventArgs<Tuple<IPerson, bool>>> PersonSelected;
        /// <summary>
        /// Only a null person triggers publication: the root work item's "SelectedPerson" is then
        /// broadcast with the flag true. A non-null person is not published. Every call advances
        /// the merge progress.
        /// </summary>
        private void OnPersonAdded(IPerson person)
        {
            if (person == null)
            {
                person = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];
                if (PersonSelected != null)
                {
                    PersonSelected(this, new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(person, true)));
                }
            }
            mergeTickEvent();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set after each matching run, so it reflects only the most recent run.
        /// </summary>
        public bool CancelMerge
        {
            get { return _cancelMerge; }
        }

        public PeopleFilterDialog peopleFilterDialog
        {
            get { return _pfd; }
        }

        /// <summary>
        /// Replacing the merge service first unhooks and disposes the matcher and filter dialog
        /// built for the previous one. Then, if the new value is not null, it builds a fresh
        /// matcher pairing the host tree with the new file and a filter dialog bound to it.
        /// Assigning null just tears down.
        /// </summary>
        public IDataService MergeDataService
        {
            get { return _mergeDataService; }
            set
            {
                if (_mergeDataService != null)
                {
                    // Unsubscribing before Dispose keeps the old matcher from raising ticks into
                    // this presenter.
                    _matcher.MatchTickEvent -= new MergeMatch.MatchTick(_matcher_MatchTickEvent);
                    _matcher.Dispose();
                    _matcher = null;
                    this.WorkItem.Items.Remove(_pfd);
				    _pfd.Dispose();
                    _pfd = null;
                }

                _mergeDataService = value;
                if (_mergeDataService != null)
                {
                    _matcher = new MergeMatch(_ftmDataService, value);
                    _matcher.MatchTickEvent += new MergeMatch.MatchTick(_matcher_MatchTickEvent);
                    // The filter dialog is created inside the work item so it is removed again on
                    // the next assignment or in Dispose.
                    _pfd = WorkItem.Items.AddNew<PeopleFilterDialog>();
                    _pfd.DataManager = value;
                }
            }
        }

        internal MergeManager mergeManager
        {
            get { return _mergeManager; }
        }
        #endregion

        /// <summary>
        /// Match ticks are shown on the bottom bar of progressDlg2 using post-increment, so the
        /// first tick shows position 0.
        /// </summary>
        private void _matcher_MatchTickEvent()
        {
            if (progressDlg2 != null)
            {
                // When the shared counter reaches 4 the time estimate on progressDlg is restarted.
                if (mpValue == 4 && progressDlg != null)
                    progressDlg.RestartEstimatedTime();
                
                progressDlg2.BottomSetPosition(mpValue++);
            }
        }

        /// <summary>
        /// No-op until PerformMerge has created progressDlg; afterwards each tick pre-increments
        /// the counter, so the first tick shows position 1.
        /// </summary>
        private void mergeTickEvent()
        {
            if (progressDlg != null)
            {
                progressDlg.SetPosition(++mpValue);
            }
        }

        public string FileName
        {
            get { return Path.GetFileName(_ftmDataService.FileName); }
        }

        /// <summary>
        /// Opens the find-person dialog as a child of the active work item, seeded with ftmPerson
        /// and the people to exclude. It returns whatever Person the controller holds after Run
        /// finishes. The child work item is removed afterwards, so each call starts a fresh dialog.
        /// </summary>
        public IPerson SelectHostPerson(IPerson ftmPerson, List<IPerson> excludeList)
        {
            WorkItemActivationService activationService = WorkItem.Services.Get<IWorkItemActivationService>(true) as WorkItemActivationService;
            ControlledWorkItem<FindPersonDialogController> childWorkItem = activationService.ActiveWorkItem.WorkItems.AddNew<ControlledWorkItem<FindPersonDialogController>>();
            childWorkItem.Controller.Person = ftmPerson;
            childWorkItem.Controller.ExcludeList = excludeList;

            childWorkItem.Run();
            IPerson p = childWorkItem.Controller.Person;
            activationService.ActiveWorkItem.WorkItems.Remove(childWorkItem);
            return p;
        }

        /// <summary>
        /// Builds one MergeNoteControl per note of the merge person, skipping notes whose
        /// ShowToUser is false; an empty list means nothing to show.
        /// </summary>
        internal List<UserControl> CreateMergeNoteControls(PersonID mergePersonID)
        {
            List<MergeNote> ml = new List<MergeNote>(_mergeManager.GetMergePersonNotes(mergePersonID));
            List<UserControl> ucl = new List<UserControl>();
            foreach (MergeNote mergeFile in ml)
            {
                if (mergeFile.ShowToUser)
                {
                    Views.MergeNoteControl mn = new Views.MergeNoteControl(mergeFile);
                    ucl.Add(mn);
                }
            }

            return ucl;
        }

        /// <summary>
        /// Builds one comparison control per fact of the merge person and of that person's
        /// relationships. Each fact is paired with the preferred host fact of the same type, taken
        /// from the matched host person or the matched host relationship. A null host fact gives a
        /// control that shows the merge fact alone.
        /// </summary>
        internal List<UserControl> CreateMergeFactControls(PersonID mergePersonID)
        {
            List<MergeFact> ml = new List<MergeFact>(_mergeManager.GetMergePersonFacts(mergePersonID));
            // Noting the association between the mergefact and the mergerelationship
            Dictionary<MergeFact, RelationshipID> fdr = new Dictionary<MergeFact, RelationshipID>();
            // Relationship facts are added to the same list, and fdr remembers their relationship
            // so the matching host relationship can be found later.
            foreach (IRelationship r in _mergeDataService.People.Get(mergePersonID).GetRelationships(false))
            {
                ml.AddRange(_mergeManager.GetMergeRelationshipFacts(r.ID));
                foreach (MergeFact mf in _mergeManager.GetMergeRelationshipFacts(r.ID))
                {
                    fdr.Add(mf, r.ID);
                }
            }
            ml.Sort(new MergeFactComparer());
            List<UserControl> temp = new List<UserControl>();
            if (ml.Count > 0)
            {
                // Host fact types are loaded once and passed by ref to every custom-type mapping
                // call in the loop below.
                List<IFactType> ftollist = new List<IFactType>(_ftmDataService.FactTypes.GetAll());

                ml.Reverse(); // list is initially sorted oldest to newest. Need to go thru list and create controls newest to oldest.
                foreach (MergeFact mergeFile in ml)
                {
                    IFact hostFact = null;
                    // A fact type with the Relationship bit set is looked up on the host
                    // relationship matched to its source relationship. Any other fact type is
                    // looked up on the matched host person.
                    if ((mergeFile.fact.Type.Info & (int)FactTypeInfo.Relationship) == (int)FactTypeInfo.Relationship)
                    {
                            IRelationship hostRel = _ftmDataService.Relationships.Get(_mergeManager.GetMatchingHostRelationshipID(fdr[mergeFile]));
                        if (hostRel != null)
                        {
                            // Custom fact types have IDs at or above FirstCustomFactType and must
                            // be mapped to a host fact type first. If no mapping is found,
                            // hostFact stays null.
                            if (mergeFile.fact.Type.ID >= FactTypeID.FirstCustomFactType)
                            {
                                IFactType hostFactType = MergeManager.mergeFactTypeToFtmFactType(_ftmDataService, mergeFile.fact.Type, ref ftollist);
                                if (hostFactType != null)
                                    hostFact = hostRel.Facts.GetPreferred(hostFactType.ID);
                            }
                            else
                            {
                                hostFact = hostRel.Facts.GetPreferred(mergeFile.fact.Type.ID);
                            }
                        }
                    }
                    else if (mergeFile.fact.Type.ID != FactTypeID.Changed)
                    {
                        IPerson host = _mergeManager.GetMatchingHostPerson(_mergeDataService.People.Get(mergePersonID));
                        if (host != null)
                        {
                            if (mergeFile.fact.Type.ID >= FactTypeID.FirstCustomFactType)
                            {
                                IFactType hostFactType = MergeManager.mergeFactTypeToFtmFactType(_ftmDataService, mergeFile.fact.Type, ref ftollist);
                                if (hostFactType != null)
                                    hostFact = host.Facts.GetPreferred(hostFactType.ID);
                            }
                            else
                            {
                                hostFact = host.Facts.GetPreferred(mergeFile.fact.Type.ID);
                            }
                        }
                    }

                    if (hostFact == null)
                    {
                        Views.FileMergeNullHostFactCtrl fmcnull =
                            new Views.FileMergeNullHostFactCtrl(mergeFile, mergePersonID, true);
                        temp.Add(fmcnull);
                    }
                    else
                    {
                        Views.FileMergeFactCtrl fmc = new Views.FileMergeFactCtrl(hostFact, mergeFile, mergePersonID, true);
                        temp.Add(fmc);
                    }
                }
            }
            return temp;
        }

        /// <summary>
        /// Reuses the matcher's cached Matches when they cover exactly the selected people. For
        /// example, if three people are selected and the cache holds three entries that include all
        /// their IDs, no work is done. If one of those people is swapped for another, the count
        /// still matches but the lookup misses and everything is recomputed.
        /// </summary>
        internal Dictionary<PersonID, MatchScore> FindMatches(IList<IPerson> selectedPeople, bool showProgress)
        {
            bool needToLoadMatches = false;

            if (_matcher.Matches == null || (_matcher.Matches != null && selectedPeople.Count != _matcher.Matches.Count))
            {
                needToLoadMatches = true;
            }
            else
            {
                foreach (IPerson p in selectedPeople)
                {
                    MatchScore ms = new MatchScore();
                    // TryGetValue replaces the preset ms whether or not the key is found; only the
                    // return value is used here.
                    if (!_matcher.Matches.TryGetValue(p.ID, out ms))
                    {
                        needToLoadMatches = true; //selected people is not in the list.  recalc
                        break;
                    }
                }
            }

            if (needToLoadMatches)
            {
                _matcher.PeopleToMatch = selectedPeople;
                // Runs the full matcher, reporting through progressDlg2, which must already exist
                // (GetMatchedList creates it before starting the worker).
                _matcher.FindMatches(progressDlg2);
            }

            return _matcher.Matches;
        }

        private void Match_Canceled(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Compares the free space on the host file's drive with the merge file's size plus its
        /// media. For example, a 200 MB merge file with 300 MB of media needs at least 500 MB free.
        /// When free space cannot be read, the check passes.
        /// </summary>
        internal bool CheckFreeDiskSpace()
        {
            ulong? freeSpace = Utils.AvailableDiskSpace(_ftmDataService.FileName);
            long mergeDbSize = new FileInfo(_mergeDataService.FileName).Length; //FTM file size
            DirectoryInfo mergeMediaDir = new DirectoryInfo(_mergeDataService.MediaDirectory);
            ulong mergeMediaSize; //Size of FTM media dir
            // GetFiles without a search option sums only files directly in the media folder, not
            // its subfolders.
            if (mergeMediaDir.Exists)
                mergeMediaSize = (ulong)mergeMediaDir.GetFiles().Sum(f => f.Length);
            else
                mergeMediaSize = 0;

            ulong totalMergeFilesSize = (ulong)mergeDbSize + mergeMediaSize;

            if (freeSpace.HasValue)
            {
                return freeSpace >= totalMergeFilesSize;
            }
            else
                return true;
        }

        /// <summary>
        /// Runs DoMerge on a new thread that is handed to a modal, non-cancellable ProgressDialog
        /// sized to totalPeople steps. The result is true only when DoMerge set the dialog result
        /// to OK.
        /// </summary>
        internal bool PerformMerge(int totalPeople)
        {
            mpValue = 0;

            // The worker copies the UI culture so any strings it formats match the interface
            // language.
            Thread doMergeThread = new Thread(new ThreadStart(DoMerge));
            doMergeThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;

            progressDlg = new ProgressDialog(GlobalStrings.MergingFiles,
                false, totalPeople, false, null, doMergeThread,
                new string[] { Properties.Resources.MergeProgressLabelTemplate });

            progressDlg.ShowInTaskbar = false;
            progressDlg.StartPosition = FormStartPosition.CenterParent;
            progressDlg.SetCancellable(false);
            progressDlg.ShowDialog(View.Form);
            return (progressDlg.DialogResult == DialogResult.OK);
        }

        /// <summary>
        /// Runs the merge inside the host's data safe mode with autosave and cloud sync suspended.
        /// The finally block always resumes both and sets the dialog result, which closes the modal
        /// dialog: OK when MergeManager.PerformMerge returned normally, Cancel when it threw.
        /// </summary>
        private void DoMerge()
        {
            bool success = false;
            Stopwatch sw = new Stopwatch();
            sw.Start();

            using (_ftmDataService.EnableDataSafeMode())
            {
                IFileSyncJaltalorCloudService fileSync = WorkItem.Services.Get<IFileSyncJaltalorCloudService>();
                // Autosave is suspended before the try, so the finally block always pairs it with
                // a resume.
                _ftmDataService.SuspendAutoSaveAllChanges();
                try
                {
                    //We need to disables sync & autosave in the middle of bulk operations (such a merges) 
                    //to prevent (huge) peak usage of memory to store all the changes until the end of operation.
                    if (fileSync != null)
                    {
                        fileSync.SuspendSync();
                    }

                    int treeSize = _ftmDataService.People.Count;
                    View.UsedThirdFile = false;
                    // The host NextDB is handed to the manager by casting the data service to
                    // DataManager, so the host service must be that concrete type.
                    _mergeManager.PerformMerge(_mergeDataService, ((DataManager)_ftmDataService).NextDB);
                    success = true;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                }
                finally
                {
                    _ftmDataService.ResumeAutoSaveAllChanges();

                    sw.Stop();
                    double t = (double)sw.ElapsedTicks / (double)Stopwatch.Frequency;
                    progressDlg.DialogResult = success ? DialogResult.OK : DialogResult.Cancel;

                    //Restore sync
                    if (fileSync != null)
                    {
                        fileSync.ResumeSync();
                    }
                }
            }
        }

        /// <summary>
        /// For each merge child, keeps the host child of FTMFather with the highest ComparePeople
        /// score. Only a strictly higher score replaces the current best, so for scores 40, 70 and
        /// 70 the first child scoring 70 wins. A merge child with no positive score is still added,
        /// with only MergePerson set and Score 0.
        /// </summary>
        internal Dictionary<PersonID, MatchScore> MatchChildren(IList<IChild> MergeChildren, IPerson FTMFather)
        {
            Dictionary<PersonID, MatchScore> returnDic = new Dictionary<PersonID, MatchScore>();

            //loop thru all the children in the merge file
            foreach (IChild mergeFatherChild in MergeChildren)
            {
                MatchScore ms = new MatchScore();
                ms.Score = 0;
                //loop thru all the children of the host father
                foreach (IChild child in FTMFather.GetChildren())
                {
                    int score = _matcher.ComparePeople(child.Person.ID, mergeFatherChild.Person.ID);
                    if (score > ms.Score)
                    {
                        ms.FTMPerson = child.Person;
                        ms.MergePerson = mergeFatherChild.Person;
                        ms.Score = score;
                        // The entry is written again each time the best improves, so the
                        // dictionary always holds the latest best.
                        if (returnDic.ContainsKey(mergeFatherChild.Person.ID))
                        {
                            returnDic[mergeFatherChild.Person.ID] = ms;
                        }
                        else
                        {
                            returnDic.Add(mergeFatherChild.Person.ID, ms);
                        }
                    }
                }

                if (ms.Score == 0)
                {
                    ms.MergePerson = mergeFatherChild.Person;
                    returnDic.Add(mergeFatherChild.Person.ID, ms);
                }
            }

            return returnDic;
        }

        /// <summary>
        /// Collects mergeable facts of the merge person against hostPerson, then the facts of each
        /// merge relationship against its matched host relationship. conflicts comes back true if
        /// the person's facts or any relationship's facts report one. A null mergePerson gives an
        /// empty list.
        /// </summary>
        internal List<MergeFact> GetMergeFacts(IPerson hostPerson, IPerson mergePerson, out bool conflicts)
        {
            conflicts = false;
            List<MergeFact> mergeFacts = new List<MergeFact>();
            if (mergePerson == null)
            {
                return mergeFacts;
            }

            // Facts are read at the NextDB level, which exposes FactTypeId and IsPreferred; the
            // merge service must be a DataManager for this cast.
            IDbDataObject dbPerson = ((DataManager)_mergeDataService).NextDB.DbPersonManager.Get((int)mergePerson.ID);

            IEnumerable<IDbFact> importFacts = new List<IDbFact>(((DataManager)_mergeDataService).NextDB.DbFactManager.GetFacts(dbPerson));
            mergeFacts.AddRange(InitMergeFact(hostPerson, importFacts, out conflicts));

            foreach (IRelationship mergeRelationship in mergePerson.GetRelationships(false))
            {
                bool conflict = false;
                IDbRelationship dbr = ((DataManager)_mergeDataService).NextDB.DbRelationshipManager.Get((int)mergeRelationship.ID);
                importFacts = ((DataManager)_mergeDataService).NextDB.DbFactManager.GetFacts(dbr);
                RelationshipID hostRelationshipID = mergeManager.GetMatchingHostRelationshipID(mergeRelationship.ID);
                // An unmatched relationship yields a null host container here, which InitMergeFact
                // handles by keeping every merge fact.
                IRelationship hostRelationship = _ftmDataService.Relationships.Get(hostRelationshipID);
                mergeFacts.AddRange(InitMergeFact(hostRelationship, importFacts, out conflict));
                if (conflict)
                {
                    conflicts = true;
                }
            }

            return mergeFacts;
        }

        /// <summary>
        /// Turns the preferred, non-Changed import facts that still exist in the merge service into
        /// MergeFacts. Each one is compared with the preferred host fact of the same type in
        /// hostFC. When there is no host container or no host counterpart, the fact is marked to be
        /// preferred and to keep its sources, media and notes.
        /// </summary>
        private IEnumerable<MergeFact> InitMergeFact(IFactContainer hostFC, IEnumerable<IDbFact> importFacts, out bool conflicts)
        {
            conflicts = false;
            List<MergeFact> mergeFacts = new List<MergeFact>();
            List<IFactType> ftollist = new List<IFactType>(_ftmDataService.FactTypes.GetAll());
            // A non-zero MergeDefault setting makes SetMergeFlag favour the host's preferred fact.
            bool preferPreferred = Settings.Default.MergeDefault != 0;
            foreach (IDbFact fact in importFacts)
            {
                if (fact.FactTypeId != (int)FactTypeID.Changed && fact.IsPreferred == true && _mergeDataService.Facts.Get((FactID)fact.ID) != null)
                {
                    if (hostFC != null)
                    {
                        MergeFact mf = new MergeFact();
                        mf.fact = _mergeDataService.Facts.Get((FactID)fact.ID); //grab ftm fact 
                        IDbFact hostFact = null;
                        if (mf.fact.Type.ID >= FactTypeID.FirstCustomFactType)
                        {
                            // Custom types are first mapped to the host's type list; with no
                            // mapping, hostFact stays null and the fact falls to the
                            // keep-everything flag.
                            IFactType ft = MergeManager.mergeFactTypeToFtmFactType(_ftmDataService, mf.fact.Type, ref ftollist);
                            if (ft != null)
                            {
                                // Takes the first host fact that has the wanted type and is
                                // preferred at the database level.
                                foreach (IFact hostPerFact in hostFC.Facts.GetAll())
                                {
                                    IDbFact dbf = ((DataManager)_ftmDataService).NextDB.DbFactManager.Get((int)hostPerFact.ID);
                                    if (dbf.FactTypeId == (int)ft.ID && dbf.IsPreferred)
                                    {
                                        hostFact = dbf;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (IFact hostPerFact in hostFC.Facts.GetAll())
                            {
                                IDbFact dbf = ((DataManager)_ftmDataService).NextDB.DbFactManager.Get((int)hostPerFact.ID);
                                if (dbf.FactTypeId == (int)mf.fact.Type.ID && dbf.IsPreferred)
                                {
                                    hostFact = dbf;
                                    break;
                                }
                            }
                        }
                        
                        if (hostFact != null)
                        {
                            // add a merge flag to indicate if it should be preferred when merged.
                            IFact ff = _ftmDataService.Facts.Get((FactID)hostFact.ID);
                            IFact mff = _mergeDataService.Facts.Get((FactID)fact.ID);
                            // SetMergeFlag compares the merge fact with the host fact to choose
                            // the flag and reports whether they conflict.
                            bool factConflicts;
                            mf.flag = MergeFact.SetMergeFlag(mff, ff, preferPreferred, out factConflicts);
                            if (factConflicts) conflicts = true;
                        }
                        else
                        {
                            mf.flag = MergeFlag.Preferred | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
                        }

                        mergeFacts.Add(mf);
                    }
                    else
                    {
                        MergeFact mf;
                        mf = new MergeFact();
                        mf.fact = _mergeDataService.Facts.Get((FactID)fact.ID);
                        mf.flag = MergeFlag.Preferred | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
                        mergeFacts.Add(mf);
                    }
                }
            }
            return mergeFacts;
        }

        /// <summary>
        /// Quick-matching counterpart of GetMatchedList. It starts the worker and then blocks on
        /// the modal progress dialog, which the worker closes. If the dialog ends without
        /// WorkCompleted, CancelMerge is set and an empty list is returned; otherwise the worker's
        /// rows are returned.
        /// </summary>
        internal List<MatchScore> GetMatchedQuickList(List<IPerson> selectedPeople = null)
        {
            Thread doMatchThread = new Thread(new ParameterizedThreadStart(GetQuickMatchedListThreaded));
            doMatchThread.IsBackground = true;
            doMatchThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            doMatchThread.Name = "GetQuickMatchedListThreaded";
            // The dialog is created before the worker starts because the worker reports to
            // progressDlg2 straight away.
            progressDlg2 = new ProgressDialog2(GlobalStrings.Matching, 3, 0, GlobalStrings.TotalProgress, "",
                doMatchThread);
            GetMatchedListArgs wa = new GetMatchedListArgs();
            wa.SelectedPeople = selectedPeople;
            wa.MatchScores = new List<MatchScore>();
            doMatchThread.Start(wa);

            // The top bar runs 0–100 across the phases: relationship matching fills 50–75 and
            // building rows fills 75–100.
            progressDlg2.TopSetRange(0, 100);
            progressDlg2.TopSetText(GlobalStrings.TotalMatchProgress);

            progressDlg2.ShowDialog(View.Form);
            if (progressDlg2.WorkCompleted == false) {
                _cancelMerge = true;
                return new List<MatchScore>();
            }

            _cancelMerge = false;            
            return wa.MatchScores;
        }

        /// <summary>
        /// Full matching: runs GetMatchedListThreaded on a background thread behind a modal
        /// ProgressDialog2 and returns one MatchScore row per selected person, or an empty list
        /// when the run did not complete.
        /// </summary>
        internal List<MatchScore> GetMatchedList(List<IPerson> selectedPeople)
        {
            //this must be called here so theat the previous persons can be deselected
            _mergeManager.ClearMergePeople();

            Thread doMatchThread = new Thread(new ParameterizedThreadStart(GetMatchedListThreaded));
            doMatchThread.IsBackground = true;
            doMatchThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            doMatchThread.Name = "GetMatchedListThread";
            progressDlg2 = new ProgressDialog2(GlobalStrings.Matching, 3, 0, GlobalStrings.TotalProgress, "",
                doMatchThread);
            GetMatchedListArgs wa = new GetMatchedListArgs();
            wa.SelectedPeople = selectedPeople;
            wa.MatchScores = new List<MatchScore>();
            doMatchThread.Start(wa);

            progressDlg2.TopSetRange(0, 100);
            progressDlg2.TopSetText(GlobalStrings.TotalMatchProgress);

            progressDlg2.ShowDialog(View.Form);
            if (progressDlg2.WorkCompleted == false) {
                _cancelMerge = true;
                return new List<MatchScore>();
            }

            _cancelMerge = false;    
            return wa.MatchScores;
        }

        /// <summary>
        /// Worker for full matching. It finds matches, pairs relationships, then builds one row per
        /// selected person and adds it to the view. Any exception shows a disk-full message or a
        /// tree integrity message, and the dialog is then closed as not completed. The dialog is
        /// always closed at the end, which releases the waiting UI thread.
        /// </summary>
        private void GetMatchedListThreaded(object objArgs)
        {
            GetMatchedListArgs wa = objArgs as GetMatchedListArgs;
            bool ProgressDlgResult = false;
            try
            {
                Dictionary<PersonID, MatchScore> matchScore = FindMatches(wa.SelectedPeople, true);
                AddRelationships(matchScore);

                _matcher.PeopleToMatch = wa.SelectedPeople;

                if (matchScore.Count > 0 && !progressDlg2.IsCancelled)
                {
                    progressDlg2.BottomSetText(GlobalStrings.Matching);
                    int max = wa.SelectedPeople.Count;
                    progressDlg2.BottomSetRange(0, max);
                    int cnt = 0;

                    foreach (IPerson hostP in wa.SelectedPeople)
                    {
                        if (progressDlg2.IsCancelled)
                        {
                            break;
                        }
                        
                        progressDlg2.BottomSetPosition(cnt++);
                        // Maps progress onto 75–100 of the top bar; for example cnt 2 of max 8
                        // gives 75 + 0.25 × 25 = 81.25, which Convert.ToInt32 rounds to 81.
                        progressDlg2.TopSetPosition(Convert.ToInt32(75 + (Convert.ToDecimal(cnt) / Convert.ToDecimal(max) * 25)));
                        MatchScore msBestMatch = new MatchScore();
                        matchScore.TryGetValue(hostP.ID, out msBestMatch);
                        // A selected person with no match still gets a row, with no merge person
                        // and score 0.
                        if (msBestMatch.MergePerson == null)
                        {
                            msBestMatch = new MatchScore(hostP, null, 0);
                        }

                        View.SetupPersonListViewItem(msBestMatch);
                        wa.MatchScores.Add(msBestMatch);
                    }
                }

                ProgressDlgResult = true;
            }
            catch (Exception ex)
            {
                string errMsg;
                string caption;
                DataIsNotAvailableException convertedEx = ex as DataIsNotAvailableException;
                // A DataIsNotAvailableException is checked through its own IsDiskFullError; any
                // other exception goes through the extension method of the same name.
                if ((convertedEx != null && convertedEx.IsDiskFullError()) || (convertedEx == null && ex.IsDiskFullError()))
                {
                    errMsg = string.Format(GlobalStrings.NotEnoughSpaceToMerge, Path.GetPathRoot(MergeDataService.FileName));
                    caption = GlobalStrings.Merge;
                }
                else
                {
                    errMsg = string.Format(GlobalStrings.MergeTreeIntegrityProblem, Path.GetFileNameWithoutExtension(MergeDataService.FileName));
                    caption = GlobalStrings.CannotMergeTrees;
                }
                MessageBox.Show(errMsg, caption, MessageBoxButtons.OK);
            }
            progressDlg2.TopIncrementPosition();
            // Pauses half a second with the bar at its final position before the dialog closes.
            Thread.Sleep(500);
            progressDlg2.CloseDialog(ProgressDlgResult);
        }

        /// <summary>
        /// Worker for quick matching. The host NextDB's QuickFindDuplicates reports candidate pairs
        /// to a callback that scores each pair and stores it by merge person ID. Rows are then
        /// built per selected person as in the full path. An exception shows the tree integrity
        /// message, and the dialog is then closed as not completed.
        /// </summary>
        private void GetQuickMatchedListThreaded(object objArgs)
        {
            GetMatchedListArgs wa = objArgs as GetMatchedListArgs;
                
            bool ProgressDlgResult = false;
            try
            {
                IDbPersonManager mdm = ((DataManager)_ftmDataService).NextDB.DbPersonManager;

                if (mdm == null)
                {
                    throw new ApplicationException("IExtendedDbPersonManager is not implemented");
                }

                progressDlg2.BottomSetText(GlobalStrings.LoadingPeople, ProgressBarStyle.Marquee);

                Dictionary<PersonID, MatchScore> matchScore = new Dictionary<PersonID, MatchScore>();
                QuickSearchDuplicatesComparisonScore scoreCalc = new QuickSearchDuplicatesComparisonScore(_ftmDataService, _mergeDataService);
                int cnt = 0;
                QuickSearchParameters parameters = new QuickSearchParameters();

                // The callback returns false once the user cancels, which is how the search is told to
                // stop. A merge person reported with several tree people keeps the best-scoring pair.
                Task mergeTask = mdm.QuickFindDuplicates(parameters,
                    (Person1ID, Person2ID) => 
                    {
                        MatchScore ms = scoreCalc.CreateQuickScore(Person1ID, Person2ID);
                        MatchScore kept;
                        if (!matchScore.TryGetValue(ms.MergePerson.ID, out kept) || kept.Score < ms.Score)
                        {
                            matchScore[ms.MergePerson.ID] = ms;
                        }
                        return ! progressDlg2.IsCancelled;
                    }, _mergeDataService.FileName, NextDbUtil.GetB(7)); 

                // The returned task has not been started, so it is started here and then waited on
                // synchronously within this worker thread.
                mergeTask.Start();
                mergeTask.Wait();

                progressDlg2.BottomSetText(GlobalStrings.MatchingPeople, ProgressBarStyle.Blocks);
                progressDlg2.BottomSetRange(0, matchScore.Count);
                progressDlg2.BottomSetPosition(matchScore.Count);

                _matcher.PeopleToMatch = wa.SelectedPeople;

                if (!progressDlg2.IsCancelled)
                {
                    progressDlg2.BottomSetText(GlobalStrings.Matching);
                    int max = wa.SelectedPeople.Count;
                    progressDlg2.BottomSetRange(0, max);
                    cnt = 0;

                    foreach (IPerson hostP in wa.SelectedPeople)
                    {
                        if (progressDlg2.IsCancelled)
                        {
                            break;
                        }

                        progressDlg2.BottomSetPosition(cnt++);
                        progressDlg2.TopSetPosition(Convert.ToInt32(75 + (Convert.ToDecimal(cnt) / Convert.ToDecimal(max) * 25)));
                        MatchScore msBestMatch = new MatchScore();
                        matchScore.TryGetValue(hostP.ID, out msBestMatch);
                        if (msBestMatch.MergePerson == null)
                        {
                            msBestMatch = new MatchScore(hostP, null, 0);
                        }

                        View.SetupPersonListViewItem(msBestMatch);
                        wa.MatchScores.Add(msBestMatch);
                    }
                }

                ProgressDlgResult = true;
            }
            catch (Exception)
            {
                MessageBox.Show(string.Format(GlobalStrings.MergeTreeIntegrityProblem, Path.GetFileNameWithoutExtension(MergeDataService.FileName)),
                    GlobalStrings.CannotMergeTrees, MessageBoxButtons.OK);
            }

            // Two increments stand in for the top-bar steps that the full path's phases would
            // otherwise add.
            progressDlg2.TopIncrementPosition();
            progressDlg2.TopIncrementPosition();
            Thread.Sleep(500);
            progressDlg2.CloseDialog(ProgressDlgResult);
        }

        /// <summary>
        /// For each matched merge person, takes every merge relationship and translates both
        /// partners to their matched host people. It then looks for a relationship of the matched
        /// host person with exactly those two partners and registers each such pair with the
        /// MergeManager. Its preferred facts are registered along with it, each flagged by
        /// SetMergeFlag. A relationship missing either partner on either side is never paired.
        /// </summary>
        public void AddRelationships(Dictionary<PersonID, MatchScore> matches)
        {
            progressDlg2.BottomSetText(GlobalStrings.MatchingRelationships);
            int max = matches.Keys.Count;
            progressDlg2.BottomSetRange(0, max);
            int cnt = 0;

            bool preferOlderFacts = Settings.Default.MergeDefault != 0;

            foreach (PersonID mergeID in matches.Keys)
            {
                if (progressDlg2.IsCancelled)
                {
                    // Cancelling returns at once, leaving relationships registered so far in the
                    // MergeManager.
                    return;
                }
                progressDlg2.BottomSetPosition(++cnt);
                // Maps this phase onto 50–75 of the top bar; for example cnt 3 of max 4 gives 50 +
                // 0.75 × 25 = 68.75, rounded to 69.
                progressDlg2.TopSetPosition(Convert.ToInt32(50 + (Convert.ToDecimal(cnt) / Convert.ToDecimal(max) * 25)));
                // Check to see if there is a parent in the match that corresponds to a relationship in the merge file.
                // If the ftmPerson is not null, then check the corresponding relationships and add any new merge relationships.
                foreach (IRelationship mergeRel in matches[mergeID].MergePerson.GetRelationships(false))
                {
                    IPerson spouse1 = null;
                    IPerson spouse2 = null;

                    if (mergeRel.Primary != null)
                    {
                        MatchScore ms = new MatchScore();
                        // TryGetValue overwrites the preset ms, so an unmatched partner leaves its
                        // spouse value to whatever the lookup returns.
                        matches.TryGetValue(mergeRel.Primary.ID, out ms);
                        spouse1 = ms.FTMPerson;
                    }

                    if (mergeRel.Secondary != null)
                    {
                        MatchScore ms = new MatchScore();
                        matches.TryGetValue(mergeRel.Secondary.ID, out ms);
                        spouse2 = ms.FTMPerson;
                    }

                    // A default PersonID stands in for a missing partner; the IsValid checks below
                    // keep such keys from matching.
                    PersonID spouseKey1 = spouse1 != null ? spouse1.ID : new PersonID();
                    PersonID spouseKey2 = spouse2 != null ? spouse2.ID : new PersonID();

                    if (matches[mergeID].FTMPerson != null)
                    {
                        //loop thru each of the potential spouses of the merge person
                        foreach (IRelationship hostRel in _ftmDataService.People.Get(matches[mergeID].FTMPerson.ID).GetRelationships(false))
                        {
                            if (progressDlg2.IsCancelled)
                            {
                                break;
                            }
                            PersonID hostSpouse1 = hostRel.Primary != null ? hostRel.Primary.ID : new PersonID();
                            PersonID hostSpouse2 = hostRel.Secondary != null ? hostRel.Secondary.ID : new PersonID();

                            if (hostSpouse1.IsValid && hostSpouse1 == spouseKey1 && hostSpouse2.IsValid && hostSpouse2 == spouseKey2)
                            {
                                // spouses match so create a merge fact and add a merge relationship for the control to display.
                                List<MergeFact> mf = new List<MergeFact>();
                                foreach (IFact importFact in mergeRel.Facts.GetPreferred())
                                {
                                    MergeFact f = new MergeFact();
                                    f.fact = importFact;
                                    bool conflicts = false;
                                    IFact hFact = hostRel.Facts.GetPreferred(importFact.Type.ID);
                                    f.flag = MergeFact.SetMergeFlag(importFact, hFact, preferOlderFacts, out conflicts);
                                    mf.Add(f);
                                }
                                _mergeManager.AddMergeRelationship(mergeRel.ID, hostRel.ID, mf);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the matcher and removes the filter dialog from the work item before base
        /// disposal; the MergeManager reference is only dropped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_matcher != null)
            {
                _matcher.Dispose();
            }
            _mergeManager = null;

            if (_pfd != null) {
                this.WorkItem.Items.Remove(_pfd);
                _pfd.Dispose();
                _pfd = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Applies one merge flag to the facts of every relationship of the given merge person.
        /// </summary>
        internal void SetAllMergeRelationshipOptions(PersonID personID, MergeFlag mFlag)
        {
            foreach (IRelationship rel in _mergeDataService.People.Get(personID).GetRelationships(false))
            {
                _mergeManager.SetAllRelationshipMergeFactOptions(rel.ID, mFlag);
            }
        }

        /// <summary>
        /// Delegates to the MergeManager, which owns the per-person note state.
        /// </summary>
        internal List<MergeNote> GetMergeNotes(IPerson ftmPerson, IPerson mergePerson)
        {
            return _mergeManager.GetMergeNotes(ftmPerson, mergePerson);
        }
    }
    #endregion
}
