/*
 * Drives a wizard that merges a second family tree (the merge data service) into the open tree
 * (the host data service). Assigning MergeDataService builds the matcher and the people filter
 * dialog. GetMatchedList or GetMatchedQuickList then pairs people on a background thread behind a
 * modal ProgressDialog2 and registers matched relationships with the MergeManager. The wizard asks
 * for fact and note controls for each merge person, comparing the merge facts with the host's
 * preferred facts. PerformMerge finally runs the MergeManager merge on a worker thread behind a
 * modal ProgressDialog. The progress dialogs, the shared mpValue counter and the _cancelMerge flag
 * are fields that the UI thread and these worker threads both read and write, so MergeDataService
 * must be set before any matching method runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FTM.Data;
using FTM.Resources;
using FTM.Shared;
using FTM.UI.Common;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.Utility;
using Microsoft.Practices.SmartClient.Library;
using Microsoft.Practices.SmartClient.Library.Services;
using Microsoft.Practices.SmartClient.Library.ViewModel;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using FamilyMatch;
using FTM.Data.NextDB;
using FTM.Data.NextDB.Managers;
using FTM.Database;
using FTM.Research.Views;
using EventArgs = FTM.Shared.EventArgs;
using FTM.Data.DB;

namespace FTM.Research
{
    /// <summary>
    /// Relies on the View for the owner form, the source file name and the list items, and on the
    /// WorkItem for services and for owning the filter dialog.
    /// </summary>
    public class MergeWizardPresenter : Presenter<IMergeWizard>
    {
        #region Fields

        /// <summary>
        /// The injected host tree, kept for the presenter's lifetime; several methods cast it to
        /// DataManager to reach its NextDB managers.
        /// </summary>
        private IDataService _ftmDataService;
        /// <summary>
        /// The tree being merged in; stays null until the MergeDataService setter assigns it.
        /// </summary>
        private IDataService _mergeDataService;
        /// <summary>
        /// Rebuilt on every MergeDataService assignment; its cached Matches let FindMatches skip a
        /// rerun when the selection has not changed.
        /// </summary>
        MergeMatch _matcher;
        /// <summary>
        /// Created once in the constructor; it holds the merge people, relationships and fact
        /// choices that are gathered during the wizard and applied by PerformMerge.
        /// </summary>
        MergeManager _mergeManager;
        /// <summary>
        /// Progress counter shared by both tick handlers; only PerformMerge resets it to zero, so
        /// matching ticks keep counting from wherever the last run left it.
        /// </summary>
        int mpValue;
        /// <summary>
        /// Owned by the WorkItem's Items collection and replaced whenever the merge data service
        /// changes.
        /// </summary>
        PeopleFilterDialog _pfd;
        /// <summary>
        /// Exists only once PerformMerge has run; the tick handlers check it for null because the
        /// MergeManager can raise events before then.
        /// </summary>
        private ProgressDialog progressDlg;
        /// <summary>
        /// Matching dialog with a top bar for overall percent and a bottom bar for the current
        /// step; each list request replaces it, and the worker threads drive it.
        /// </summary>
        private ProgressDialog2 progressDlg2;
        /// <summary>
        /// Set by the two list methods: true when the matching dialog closed without completing,
        /// false otherwise.
        /// </summary>
        private bool _cancelMerge;
        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Subscribes to the MergeManager events so that records, people, media and citations
        /// reported during the merge become progress ticks and global broker events.
        /// </summary>
        public MergeWizardPresenter([ServiceDependency] IDataService dataManager)
        {
            this._ftmDataService = dataManager;
            this._mergeManager = new MergeManager(this._ftmDataService);
            this._mergeManager.OnRecordProcessed += new EventHandler(_mergeManager_OnRecordProcessed);
            this._mergeManager.OnPersonAdded += this.OnPersonAdded;
            this._mergeManager.OnMediaAdded += this.OnMediaAdded;
            this._mergeManager.OnCitationAdded += this.OnSourceAdded;
        }

        /// <summary>
        /// Each record processed moves the merge progress bar forward by one.
        /// </summary>
        private void _mergeManager_OnRecordProcessed(object sender, System.EventArgs e)
        {
            mergeTickEvent();
        }

        #endregion Constructors and Destructors

        #region Public Events

        /// <summary>
        /// Published globally through the CAB event broker, so any subscriber to this topic hears
        /// about citations the merge creates.
        /// </summary>
        [EventPublication("SourceCitationAdded", PublicationScope.Global)]
        public event EventHandler<EventArgs<ICitation>> SourceAdded;

        /// <summary>
        /// Relays the MergeManager's citation notifications unchanged.
        /// </summary>
        private void OnSourceAdded(ICitation citation)
        {
            EventExtensions.Raise<EventArgs<ICitation>>(this.SourceAdded, this, new EventArgs<ICitation>(citation));
        }

        [EventPublication("MediaAdded", PublicationScope.Global)]
        public event EventHandler<MediaEventArgs> MediaAdded;

        /// <summary>
        /// Null media is dropped; anything else is wrapped into the list form that MediaEventArgs
        /// carries.
        /// </summary>
        private void OnMediaAdded(IMedia media)
        {
          if (media != null)
          {
            EventExtensions.Raise<MediaEventArgs>(this.MediaAdded, this, new MediaEventArgs(MediaEventArgs.MediaToList(media)));
          }
        }

        [EventPublication("PersonSelected", PublicationScope.Global)]
        public event EventHandler<EventArgs<Tuple<IPerson, bool>>> PersonSelected;

        /// <summary>
        /// A null person causes PersonSelected to be raised with the person stored in the root
        /// WorkItem state under "SelectedPerson" and a true flag; a non-null person raises nothing.
        /// Either way the call counts as one merge progress tick.
        /// </summary>
        private void OnPersonAdded(IPerson person)
        {
            if (person == null)
            {
              person = (IPerson) WorkItem.RootWorkItem.State["SelectedPerson"];
              EventExtensions.Raise<EventArgs<Tuple<IPerson, bool>>>(this.PersonSelected, this,
                                                          new EventArgs<Tuple<IPerson, bool>>(
                                                            Tuple.Create(person, true)));
            }

            mergeTickEvent();
        }
        #endregion Public Events
        /// <summary>
        /// Reflects only the last GetMatchedList or GetMatchedQuickList call.
        /// </summary>
        public bool CancelMerge
        {
            get { return this._cancelMerge; }
        }
        #region Public Properties

        /// <summary>
        /// Null until a non-null MergeDataService is assigned, and null again after it is cleared.
        /// </summary>
        public PeopleFilterDialog peopleFilterDialog
        {
            get { return this._pfd; }
        }

        public IDataService MergeDataService
        {
            get { return this._mergeDataService; }
            // Tears down the old matcher and filter dialog only when a previous service exists,
            // unhooking the tick handler before disposing the matcher. Reassigning the same
            // service rebuilds both, and assigning null leaves _matcher null, so the matching
            // methods require a non-null service.
            set
            {
                if (this._mergeDataService != null)
                {
                    this._matcher.MatchTickEvent -= _matcher_MatchTickEvent;
                    this._matcher.Dispose();
                    this._matcher = null;
                    this.WorkItem.Items.Remove(this._pfd);
                    this._pfd.Dispose();
                    this._pfd = null;
                }
                this._mergeDataService = value;
                if (this._mergeDataService != null)
                {
                    this._matcher = new MergeMatch(this._ftmDataService, value);
                    this._matcher.MatchTickEvent += _matcher_MatchTickEvent;
                    // AddNew both creates the dialog and registers it in the WorkItem; it is
                    // removed from there again on reassignment and in Dispose.
                    this._pfd = this.WorkItem.Items.AddNew<PeopleFilterDialog>();
                    this._pfd.DataManager = value;
                }
            }
        }

        internal MergeManager mergeManager
        {
            get { return this._mergeManager; }
        }

        /// <summary>
        /// Ticks from the matcher move the bottom bar of the matching dialog with a post-increment,
        /// so the positions run 0, 1, 2 and so on. When the counter reads 4 and a merge dialog also
        /// exists, that dialog's time estimate restarts.
        /// </summary>
        void _matcher_MatchTickEvent()
        {
            if (progressDlg2 != null)
            {
                if (mpValue == 4 && progressDlg != null)
                {
                    progressDlg.RestartEstimatedTime();
                }
                progressDlg2.BottomSetPosition(mpValue++);
            }
        }

        /// <summary>
        /// Pre-increment, so the first tick after PerformMerge resets the counter sets position 1,
        /// counting toward the totalPeople range.
        /// </summary>
        private void mergeTickEvent()
        {
            if (progressDlg != null)
            {
                progressDlg.SetPosition(++mpValue);
            }
        }
        #endregion Public Properties
        #region Public Methods and Operators

        /// <summary>
        /// The host tree's file name without its directory.
        /// </summary>
        public string FileName
        {
            get { return Path.GetFileName(this._ftmDataService.FileName); }
        }


        /// <summary>
        /// Opens the find-person dialog as a child work item of the active work item, seeded with
        /// the given person and the people to exclude. It reads back the controller's Person once
        /// Run returns, so the passed person comes back if the controller never replaces it. The
        /// child work item is then removed.
        /// </summary>
        public IPerson SelectHostPerson(IPerson ftmPerson, List<IPerson> excludeList)
        {
            //show find dialog
            var rootWorkItem = WorkItem.Services.Get<IWorkItemActivationService>(true) as WorkItemActivationService;
             var wi = rootWorkItem.ActiveWorkItem.WorkItems.AddNew<ControlledWorkItem<FindPersonDialogController>>();
              wi.Controller.Person = ftmPerson;
            wi.Controller.ExcludeList = excludeList;
            wi.Run();

           IPerson person = wi.Controller.Person;
          
            rootWorkItem.ActiveWorkItem.WorkItems.Remove(wi);

            return person;            
        }

        /// <summary>
        /// Builds one MergeNoteControl for each merge note flagged ShowToUser, in the order the
        /// MergeManager returns them; notes that are not shown are skipped.
        /// </summary>
        internal List<UserControl> CreateMergeNoteControls(PersonID mergePersonID)
        {
            List<MergeNote> mergeNotes = new List<MergeNote>(_mergeManager.GetMergePersonNotes(mergePersonID));

            List<UserControl> noteCtrls = new List<UserControl>();
            foreach (MergeNote mergeNote in mergeNotes)
            {
              if (mergeNote.ShowToUser)
              {
                MergeNoteControl noteCtrl = new MergeNoteControl(mergeNote);
                noteCtrls.Add(noteCtrl);
              }
            }

            return noteCtrls;
        }

        /// <summary>
        /// Gathers the person's own merge facts and the facts of every relationship of the merge
        /// person. relFacts remembers which merge relationship each relationship fact came from, so
        /// its matching host relationship can be found below.
        /// </summary>
        internal List<UserControl> CreateMergeFactControls(PersonID mergePersonID)
        {
            #region Person IFacts
            List<MergeFact> mergeFacts = new List<MergeFact>(this._mergeManager.GetMergePersonFacts(mergePersonID));
            #endregion Person IFacts

            #region Relationship IFacts
            Dictionary<MergeFact, RelationshipID> relFacts = new Dictionary<MergeFact, RelationshipID>();
            IPerson mergePerson = this._mergeDataService.People.Get(mergePersonID);
            foreach (IRelationship relationship in mergePerson.GetRelationships(false))
            {
                mergeFacts.AddRange(this._mergeManager.GetMergeRelationshipFacts(relationship.ID));
                foreach (MergeFact fact in this._mergeManager.GetMergeRelationshipFacts(relationship.ID))
                {
                    relFacts.Add(fact, relationship.ID);
                }
            }
            #endregion Relationship IFacts
            // The list is sorted with MergeFactComparer and then reversed, so the controls appear
            // in reverse comparer order.
            mergeFacts.Sort(new MergeFactComparer());

            List<UserControl> factCtrls = new List<UserControl>();
            if (mergeFacts.Count > 0)
            {
                // Passed by ref into the type mapping, so one list serves every fact in the loop.
                List<IFactType> factTypes = new List<IFactType>(_ftmDataService.FactTypes.GetAll());
                mergeFacts.Reverse();
                foreach (MergeFact mergeFact in mergeFacts)
                {
                    /*Get matching fact from host for matching IFact types*/
                    IFact hostFact = null;
                    // Relationship facts are compared with the host relationship matched to their
                    // source relationship; the other facts are compared with the host person
                    // matched to the merge person.
                    if ((mergeFact.fact.Type.Info & FactTypeInfo.Relationship) ==
                        FactTypeInfo.Relationship)
                    {
                        /*Relationship Fact*/
                        IRelationship relationship =
                            _ftmDataService.Relationships.Get(_mergeManager.GetMatchingHostRelationshipID(relFacts[mergeFact]));
                        if (relationship != null)
                        {
                          // Custom fact types (IDs at or above Custom) are translated into the
                          // host's matching type first; built-in type IDs are used as they are.
                          // When no host type comes back, hostFact stays null.
                          if (mergeFact.fact.Type.ID >= FactTypeID.Custom)
                          {
                            IFactType factType = MergeManager.mergeFactTypeToFtmFactType(_ftmDataService,
                                                                                         mergeFact.fact.Type, ref factTypes);
                            if (factType != null) hostFact = relationship.Facts.GetPreferred(factType.ID);
                          }
                          else
                          {
                            hostFact = relationship.Facts.GetPreferred(mergeFact.fact.Type.ID);
                          }
                        }
                    }
                    else if (mergeFact.fact.Type.ID != FactTypeID.SourceDescription)
                    {
                        IPerson hostPerson = _mergeManager.GetMatchingHostPerson(_mergeDataService.People.Get(mergePersonID));
                        if (hostPerson != null)
                        {
                            if (mergeFact.fact.Type.ID >= FactTypeID.Custom)
                            {
                                IFactType factType = MergeManager.mergeFactTypeToFtmFactType(_ftmDataService, mergeFact.fact.Type, ref factTypes);
                                if (factType != null) hostFact = hostPerson.Facts.GetPreferred(factType.ID);
                            }
                            else
                            {
                                hostFact = hostPerson.Facts.GetPreferred(mergeFact.fact.Type.ID);
                            }
                        }
                    }

                    // A fact with no host counterpart gets the single-sided control; otherwise the
                    // control shows the host and merge facts together.
                    if (hostFact == null)
                    {
                        /*OK, this is a NULL HOST Fact Type*/
                        FileMergeNullHostFactCtrl factCtrl = new FileMergeNullHostFactCtrl(mergeFact, mergePersonID, true);
                        factCtrls.Add(factCtrl);
                    }
                    else
                    {
                        FileMergeFactCtrl factCtrl = new FileMergeFactCtrl(hostFact, mergeFact, mergePersonID, true);
                        factCtrls.Add(factCtrl);
                    }

                }

            }

            return factCtrls;
        }

        /// <summary>
        /// Reuses the matcher's cached Matches when the selection has the same count and every
        /// selected person already has an entry. For example, 10 selected against 10 cached with
        /// one ID absent forces a rerun. A rerun resets PeopleToMatch and reports progress through
        /// progressDlg2.
        /// </summary>
        internal Dictionary<PersonID, MatchScore> FindMatches(IList<IPerson> selectedPeople, bool showProgress)
        {
            bool reGen = false;
            if (this._matcher.Matches == null)
            {
                reGen = true;
            }
            else
            {
                if (this._matcher.Matches != null && selectedPeople.Count != this._matcher.Matches.Count)
                {
                    reGen = true;
                }
                else
                {
                    foreach (IPerson person in selectedPeople)
                    {
                        MatchScore alreadyMatched = new MatchScore();
                        if (!this._matcher.Matches.TryGetValue(person.ID, out alreadyMatched))
                        {
                            reGen = true;
                            break;
                        }
                    }
                }
            }

            if (reGen)
            {
                this._matcher.PeopleToMatch = selectedPeople;
                this._matcher.FindMatches(progressDlg2);
            }
            return this._matcher.Matches;
        }

        private void Match_Canceled(object sender, System.EventArgs e)
        {

        }
        /// <summary>
        /// The worker thread is not started here but handed to the ProgressDialog. ShowDialog
        /// blocks until DoMerge sets DialogResult, and the method returns true only when the merge
        /// finished without an exception.
        /// </summary>
        internal bool PerformMerge(int totalPeople)
        {
          mpValue = 0;
          var thread = new Thread(this.DoMerge);
          // Copies the UI culture so that localized text resolved on the worker matches the UI
          // thread.
          thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
          progressDlg = new ProgressDialog(GlobalStrings.MergingFiles, false, totalPeople, thread);
          progressDlg.ShowInTaskbar = false;
          progressDlg.StartPosition = FormStartPosition.CenterParent;
          // The merge cannot be cancelled from the dialog once it starts.
          progressDlg.SetCancellable(false);
          progressDlg.ShowDialog(View.Form);
          return (progressDlg.DialogResult == DialogResult.OK);
        }

        /// <summary>
        /// Runs on the merge worker. It disables weak event cleanup for the duration of the merge
        /// and restores the previous setting in finally, even on failure. Exceptions are written
        /// only to debug output and reported to the caller as Cancel.
        /// </summary>
        private void DoMerge()
        {
          bool result = false;
          var stopwatch = new Stopwatch();
          stopwatch.Start();
          bool prevState = false;
          try
          {
            prevState = WeakEventManagerHelper.IsCleanupDisable;
            WeakEventManagerHelper.DisableCleanup(true);
            var personCount = _ftmDataService.People.Count;
            View.UsedThirdFile = false;
            // Requires the host service to be a DataManager; its NextDB is the merge target.
            _mergeManager.PerformMerge(this._mergeDataService, ((DataManager)_ftmDataService).NextDB);
            result = true;
          }
          catch (Exception ex)
          {
            Debug.WriteLine(ex);
          }
          finally
          {
            WeakEventManagerHelper.DisableCleanup(prevState);
            stopwatch.Stop();
            var m1_TimeNew = stopwatch.ElapsedTicks / (double)Stopwatch.Frequency;
            // Setting DialogResult on the modal dialog closes it, which releases ShowDialog in
            // PerformMerge.
            progressDlg.DialogResult = (result) ? (DialogResult.OK) : (DialogResult.Cancel);
          }
        }

        /// <summary>
        /// For each merge child, compares it with every child of the host father and keeps the
        /// highest positive score. For example, scores of 3, 7 and 5 store the 3, replace it with
        /// the 7 and ignore the 5. A child that never beats 0 gets an entry holding only its merge
        /// person with score 0.
        /// </summary>
        internal Dictionary<PersonID, MatchScore> MatchChildren(IList<IChild> MergeChildren, IPerson FTMFather)
        {
            Dictionary<PersonID, MatchScore> matches = new Dictionary<PersonID, MatchScore>();
            foreach (IChild mergeChild in MergeChildren)
            {
                MatchScore match = new MatchScore();
                match.Score = 0;
                foreach (IChild ftmChild in FTMFather.GetChildren())
                {
                    int Compare = _matcher.ComparePeople(ftmChild.Person.ID, mergeChild.Person.ID);
                    if (Compare > match.Score)
                    {
                        match.FTMPerson = ftmChild.Person;
                        match.MergePerson = mergeChild.Person;
                        match.Score = Compare;
                        if (matches.ContainsKey(mergeChild.Person.ID))
                        {
                            matches[mergeChild.Person.ID] = match;
                        }
                        else
                        {
                            matches.Add(mergeChild.Person.ID, match);
                        }
                        
                    }
                }
                if (match.Score == 0)
                {     
                    match.MergePerson = mergeChild.Person;
                    matches.Add(mergeChild.Person.ID, match);
                }
            }
           
            return matches;
        }

        /// <summary>
        /// Returns the merge person's preferred facts plus those of each of its relationships,
        /// paired with the host person or the matched host relationship. conflicts ends true if any
        /// group reported one. A null merge person gives an empty list with no conflicts.
        /// </summary>
        internal List<MergeFact> GetMergeFacts(IPerson hostPerson, IPerson mergePerson, out bool conflicts)
        {
            conflicts = false;
            List<MergeFact> mergeFacts = new List<MergeFact>();
            if (mergePerson == null)
            {
              return mergeFacts;
            }
            // The merge person's facts are read straight from the merge file's NextDB, so the ID
            // is cast to the database integer key.
            IDbDataObject dbPerson = ((DataManager)_mergeDataService).NextDB.DbPersonManager.Get((int)mergePerson.ID);
            IEnumerable<IDbFact> dbFacts = new List<IDbFact>(((DataManager)_mergeDataService).NextDB.DbFactManager.GetFacts(dbPerson));
            mergeFacts.AddRange(this.InitMergeFact(hostPerson, dbFacts, out conflicts));
            foreach (IRelationship relationship in mergePerson.GetRelationships(false))
            {
              bool flag = false;
                IDbRelationship dbRelationship = ((DataManager)_mergeDataService).NextDB.DbRelationshipManager.Get((int)relationship.ID);
                dbFacts = ((DataManager)_mergeDataService).NextDB.DbFactManager.GetFacts(dbRelationship);
                // When no host relationship comes back for this ID, InitMergeFact is given null
                // and assigns the default keep flags to every fact.
                RelationshipID hostPersonRelationshipID = mergeManager.GetMatchingHostRelationshipID(relationship.ID);
                IRelationship hostPersonRelationship = _ftmDataService.Relationships.Get(hostPersonRelationshipID);
                mergeFacts.AddRange(this.InitMergeFact(hostPersonRelationship,
                                                       dbFacts, out flag));
              if (flag)
              {
                conflicts = true;
              }
            }
            return mergeFacts;
        }

        /// <summary>
        /// Keeps only preferred, non-SourceDescription import facts that also resolve through the
        /// merge service. For each one it scans the host container for the first preferred fact of
        /// the same type, mapping custom types first. If one is found, SetMergeFlag chooses the
        /// flags and may report a conflict; otherwise, or with no host container, the fact gets
        /// Preferred, KeepSources, KeepMedia and KeepNotes.
        /// </summary>
        private IEnumerable<MergeFact> InitMergeFact(IFactContainer hostFC, IEnumerable<IDbFact> importFacts, out bool conflicts)
        {
          conflicts = false;
            List<MergeFact> fc_MergeFacts = new List<MergeFact>();
          List<IFactType> factTypes = new List<IFactType>(_ftmDataService.FactTypes.GetAll());
          // Any nonzero MergeDefault setting makes SetMergeFlag take the source-preferring path.
          var useSource = (Settings.Default.MergeDefault != 0);
          foreach (IDbFact f in importFacts)
          {
            if (f.FactTypeId != (int) FactTypeID.SourceDescription && f.IsPreferred && (_mergeDataService.Facts.Get((FactID) f.ID) != null))
            {
              if (hostFC != null)
              {
                MergeFact fc_MergeFact;
                fc_MergeFact = new MergeFact();
                fc_MergeFact.fact = _mergeDataService.Facts.Get((FactID) f.ID);
                IDbFact hostFact = null;
                // Custom types differ between files, so the host's type ID must come from the
                // mapping rather than from the merge fact.
                if (fc_MergeFact.fact.Type.ID >= FactTypeID.Custom)
                {
                  IFactType factType = MergeManager.mergeFactTypeToFtmFactType(_ftmDataService, fc_MergeFact.fact.Type, ref factTypes);
                  if (factType != null)
                  {
                    foreach (IFact fact in hostFC.Facts.GetAll())
                    {
                      IDbFact dbFact = ((DataManager)_ftmDataService).NextDB.DbFactManager.Get((int)fact.ID);
                      if (dbFact.FactTypeId == (int)factType.ID && dbFact.IsPreferred)
                      {
                        hostFact = dbFact;
                        break;
                      }
                    }
                  }
                }
                else
                {
                  foreach (IFact fact in hostFC.Facts.GetAll())
                  {
                    IDbFact dbFact = ((DataManager)_ftmDataService).NextDB.DbFactManager.Get((int) fact.ID);
                    if (dbFact.FactTypeId == (int) fc_MergeFact.fact.Type.ID && dbFact.IsPreferred)
                    {
                      hostFact = dbFact;
                      break;
                    }
                  }
                }
                if (hostFact != null)
                {
                  var h = _ftmDataService.Facts.Get((FactID) hostFact.ID);
                  var m = _mergeDataService.Facts.Get((FactID) f.ID);
                  bool factConflicts;
                  fc_MergeFact.flag = MergeFact.SetMergeFlag(
                    m, h, useSource, out factConflicts);
                  if (factConflicts) conflicts = true;
                }
                else
                {
                  fc_MergeFact.flag = MergeFlag.Preferred | MergeFlag.KeepSources |
                                      MergeFlag.KeepMedia | MergeFlag.KeepNotes;
                }
                fc_MergeFacts.Add(fc_MergeFact);
              }
              else
              {
                MergeFact fc_MergeFact = new MergeFact();
                fc_MergeFact.fact = _mergeDataService.Facts.Get((FactID) f.ID);
                fc_MergeFact.flag = MergeFlag.Preferred | MergeFlag.KeepSources |
                                    MergeFlag.KeepMedia | MergeFlag.KeepNotes;
                fc_MergeFacts.Add(fc_MergeFact);
              }
            }
          }
          return fc_MergeFacts;
        }

        /// <summary>
        /// Same flow as GetMatchedList but with the quick duplicate finder; it neither clears
        /// earlier merge people nor disables weak event cleanup.
        /// </summary>
        internal List<MatchScore> GetMatchedQuickList(List<IPerson> selectedPeople = null)
        {
          var thread = new Thread(this.GetQuickMatchedListThreaded);
          thread.IsBackground = true;
          thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
          thread.Name = "GetQuickMatchedListThreaded";
          this.progressDlg2 = new ProgressDialog2(GlobalStrings.Matching, 3, 0, GlobalStrings.TotalProgress, "",
                                                 thread);
          var args = new GetMatchedListArgs();
          args.SelectedPeople = selectedPeople;
          args.MatchScores = new List<MatchScore>();
          // The worker starts before the modal dialog opens and closes it with CloseDialog,
          // passing whether it finished; WorkCompleted is read after ShowDialog returns.
          thread.Start(args);
          // The top bar is a 0 to 100 percent scale; the relationship phase fills 50 to 75 and the
          // listing phase fills 75 to 100.
          this.progressDlg2.TopSetRange(0, 100);
          this.progressDlg2.TopSetText(GlobalStrings.TotalMatchProgress, ProgressBarStyle.Blocks);
          this.progressDlg2.ShowDialog(this.View.Form);
          if (!this.progressDlg2.WorkCompleted)
          {
            _cancelMerge = true;
            return new List<MatchScore>();
          }

          _cancelMerge = false;
          return args.MatchScores;
        }

        /// <summary>
        /// Clears the merge people from any earlier run before rematching, and keeps weak event
        /// cleanup disabled until the dialog closes, restoring the earlier setting in finally.
        /// </summary>
        internal List<MatchScore> GetMatchedList(List<IPerson> selectedPeople)
        {
          var initDisable = false;
          try
          {
            initDisable = WeakEventManagerHelper.IsCleanupDisable;
            WeakEventManagerHelper.DisableCleanup(true);
            this._mergeManager.ClearMergePeople();
            var thread = new Thread(this.GetMatchedListThreaded);
            thread.IsBackground = true;
            thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            thread.Name = "GetMatchedListThread";
            this.progressDlg2 = new ProgressDialog2(GlobalStrings.Matching, 3, 0, GlobalStrings.TotalProgress, "",
                                                    thread);
            var args = new GetMatchedListArgs();
            args.SelectedPeople = selectedPeople;
            args.MatchScores = new List<MatchScore>();
            thread.Start(args);
            this.progressDlg2.TopSetRange(0, 100);
            this.progressDlg2.TopSetText(GlobalStrings.TotalMatchProgress, ProgressBarStyle.Blocks);
            this.progressDlg2.ShowDialog(this.View.Form);
            if (!this.progressDlg2.WorkCompleted)
            {
              _cancelMerge = true;
              return new List<MatchScore>();
            }

            _cancelMerge = false;
            return args.MatchScores;
          }
          finally
          {
            WeakEventManagerHelper.DisableCleanup(initDisable);
          }
        }

        /// <summary>
        /// Worker for GetMatchedList: it finds matches, registers relationship pairs, then emits
        /// one MatchScore for each selected person in selection order, updating the view's list
        /// item for each.
        /// </summary>
        private void GetMatchedListThreaded(object objArgs)
        {
            GetMatchedListArgs args = objArgs as GetMatchedListArgs;
            Dictionary<PersonID, MatchScore> matchScore = FindMatches(args.SelectedPeople, true);
            AddRelationships(matchScore);
            this._matcher.PeopleToMatch = args.SelectedPeople;
            // With an empty match dictionary or after a cancel, nothing is added, so the caller
            // gets an empty list.
            if (matchScore.Count > 0 && !this.progressDlg2.IsCancelled)
            {
              progressDlg2.BottomSetText(GlobalStrings.Matching, ProgressBarStyle.Blocks);
              var fullCount = args.SelectedPeople.Count;
              progressDlg2.BottomSetRange(0, fullCount);
              var counter = 0;
              foreach (IPerson selectedPerson in args.SelectedPeople)
              {
                if (progressDlg2.IsCancelled)
                {
                  break;
                }
                progressDlg2.BottomSetPosition(counter++);
                // Decimal division avoids integer truncation. For example, the 10th of 40 people
                // gives 75 + 10/40*25 = 81.25, which Convert.ToInt32 rounds to 81.
                progressDlg2.TopSetPosition(Convert.ToInt32(75 + Convert.ToDecimal(counter) / Convert.ToDecimal(fullCount) * 25));
                MatchScore m = new MatchScore();
                matchScore.TryGetValue(selectedPerson.ID, out m);
                // A person with no usable match is listed as a score-0 entry built from that
                // person alone.
                if (m.MergePerson == null)
                {
                  m = new MatchScore(selectedPerson, null, 0);
                }
                this.View.SetupPersonListViewItem(m);
                args.MatchScores.Add(m);
              }
            }
            // The half-second pause keeps the final progress visible before the worker closes the
            // dialog as completed.
            progressDlg2.TopIncrementPosition();
            Thread.Sleep(500);
            progressDlg2.CloseDialog(true);
        }

        /// <summary>
        /// Worker for GetMatchedQuickList. It asks the host NextDB person manager for candidate
        /// duplicate pairs, scores each pair and keeps the best per merge person, then lists every
        /// selected person as GetMatchedListThreaded does. Any exception shows the tree-integrity
        /// message and closes the dialog as not completed, which the caller treats as cancelled.
        /// </summary>
        private void GetQuickMatchedListThreaded(object objArgs)
        {
          var args = objArgs as GetMatchedListArgs;
          bool completed = false;
          try
          {
            var personManager = ((DataManager)this._ftmDataService).NextDB.DbPersonManager;
            // A missing person manager becomes an exception, so it ends in the same integrity
            // message as any other failure.
            if (personManager == null)
              throw new ApplicationException("IExtendedDbPersonManager is not implemented");

            progressDlg2.BottomSetText(GlobalStrings.LoadingPeople, ProgressBarStyle.Marquee);
            var matchScore = new Dictionary<PersonID, MatchScore>();
            var scoreCalc = new QuickSearchDuplicatesComparisonScore(this._ftmDataService, this._mergeDataService);
            var counter = 0;

            var quickSearchParameters = new QuickSearchParameters();
            var findTask = personManager.QuickFindDuplicates(quickSearchParameters, (long person1ID, long person2ID) =>
              {
                MatchScore score = scoreCalc.CreateQuickScore(person1ID, person2ID);
                MatchScore kept;
                // Keeps the highest score per merge person. For example, 40 against one host
                // person and then 65 against another keeps the 65, and a later 50 is ignored; on
                // equal scores the first is kept.
                if (!matchScore.TryGetValue(score.MergePerson.ID, out kept) || kept.Score < score.Score)
                  matchScore[score.MergePerson.ID] = score;
                // The return value is !IsCancelled, so it turns false as soon as the user cancels.
                return !progressDlg2.IsCancelled;
              },
              View.SourceFileName, NextDbUtil.GetB(NextDbFlags.DISABLE_DB_WS_IDX));
            // Starts the search and blocks this worker until it ends, so matchScore is complete
            // before it is read below.
            findTask.Start();
            findTask.Wait();

            progressDlg2.BottomSetText(GlobalStrings.MatchingPeople, ProgressBarStyle.Blocks);
            // Range and position are both the match count, which shows the loading step as full.
            progressDlg2.BottomSetRange(0, matchScore.Count);
            progressDlg2.BottomSetPosition(matchScore.Count);
            _matcher.PeopleToMatch = args.SelectedPeople;
            if (!progressDlg2.IsCancelled)
            {
              progressDlg2.BottomSetText(GlobalStrings.Matching, ProgressBarStyle.Blocks);
              int fullCount = args.SelectedPeople.Count;
              progressDlg2.BottomSetRange(0, fullCount);
              counter = 0;
              foreach (IPerson person in args.SelectedPeople)
              {
                if (progressDlg2.IsCancelled)
                {
                  break;
                }
                progressDlg2.BottomSetPosition(counter++);
                progressDlg2.TopSetPosition(Convert.ToInt32(75 + Convert.ToDecimal(counter) / Convert.ToDecimal(fullCount) * 25));
                MatchScore m = new MatchScore();
                matchScore.TryGetValue(person.ID, out m);
                if (m.MergePerson == null)
                {
                  m = new MatchScore(person, null, 0);
                }
                View.SetupPersonListViewItem(m);
                args.MatchScores.Add(m);
              }
            }
            completed = true;
          }
          catch (Exception)
          {
            MessageBox.Show(string.Format(GlobalStrings.MergeTreeIntegrityProblem, Path.GetFileNameWithoutExtension(this.MergeDataService.FileName)),
              GlobalStrings.CannotMergeTrees, MessageBoxButtons.OK);
          }
          progressDlg2.TopIncrementPosition();
          progressDlg2.TopIncrementPosition();
          Thread.Sleep(500);
          progressDlg2.CloseDialog(completed);
        }

        /// <summary>
        /// For each matched merge person, it maps both sides of each of that person's relationships
        /// to their matched host people. It then looks through the matched host person's
        /// relationships for one with exactly those two people, and registers that pair with the
        /// MergeManager along with flags for each preferred merge fact. Cancelling stops both the
        /// outer loop and the inner host-relationship loop.
        /// </summary>
        public void AddRelationships(Dictionary<PersonID, MatchScore> matches)
        {
          progressDlg2.BottomSetText(GlobalStrings.MatchingRelationships, ProgressBarStyle.Blocks);
            int fullCount = matches.Keys.Count;
            progressDlg2.BottomSetRange(0, fullCount);
            var counter = 0;
            var useSource = (Settings.Default.MergeDefault != 0);
            foreach (var mergePersonID in matches.Keys)
            {
              if (progressDlg2.IsCancelled)
              {
                break;
              }
              progressDlg2.BottomSetPosition(++counter);
              // Fills 50 to 75 percent of the top bar; for example, 20 of 80 people gives 50 +
              // 0.25*25 = 56.25, which rounds to 56.
              progressDlg2.TopSetPosition(Convert.ToInt32(50 + Convert.ToDecimal(counter) / Convert.ToDecimal(fullCount) * 25));
              foreach (IRelationship mergeRelationship in matches[mergePersonID].MergePerson.GetRelationships(false))
                    {
                        IPerson primary = null;
                        IPerson secondary = null;
                      if (mergeRelationship.Primary != null)
                      {
                        MatchScore score = new MatchScore();
                        matches.TryGetValue(mergeRelationship.Primary.ID, out score);
                        primary = score.FTMPerson;
                      }
                      if (mergeRelationship.Secondary != null)
                      {
                        MatchScore score = new MatchScore();
                        matches.TryGetValue(mergeRelationship.Secondary.ID, out score);
                        secondary = score.FTMPerson;
                      }
                      // An unmatched side becomes a default PersonID, and a pair is registered
                      // only when both host-side IDs are valid and equal to these.
                      PersonID primaryID = (primary != null ? primary.ID : new PersonID());
                      PersonID secondaryID = (secondary != null ? secondary.ID : new PersonID());
                        if (matches[mergePersonID].FTMPerson != null)
                        {
                            foreach (IRelationship ftmRelationship in _ftmDataService.People.Get(matches[mergePersonID].FTMPerson.ID).GetRelationships(false))
                            {
                                if (progressDlg2.IsCancelled)
                                {
                                  break;
                                }
                                PersonID pMerge = (ftmRelationship.Primary != null ? ftmRelationship.Primary.ID : new PersonID());
                              PersonID sMerge = (ftmRelationship.Secondary != null ? ftmRelationship.Secondary.ID : new PersonID());
                                if (pMerge.IsValid && pMerge == primaryID &&
                                    sMerge.IsValid && sMerge == secondaryID)
                                {
                                    List<MergeFact> mfs = new List<MergeFact>();
                                    foreach (IFact fact in mergeRelationship.Facts.GetPreferred())
                                    {
                                        MergeFact mf;
                                        mf = new MergeFact();
                                        mf.fact = fact;
                                        bool conflicts = new bool();
                                        // The host fact is looked up by the merge fact's own type
                                        // ID; SetMergeFlag then picks the flags, and the conflict
                                        // result is not used here.
                                        IFact ftmFact = ftmRelationship.Facts.GetPreferred(fact.Type.ID);
                                            mf.flag = MergeFact.SetMergeFlag(fact, ftmFact, useSource, out conflicts);
                                        mfs.Add(mf);
                                    }
                                    _mergeManager.AddMergeRelationship(mergeRelationship.ID, ftmRelationship.ID, mfs);
                                }
                            }
                        }
                    }
                }
        }

        #endregion Public Methods and Operators

        /// <summary>
        /// Disposes the matcher, drops the MergeManager reference, and removes and disposes the
        /// filter dialog before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this._matcher != null)
            {
                this._matcher.Dispose();
            }
            this._mergeManager = null;
            if (this._pfd != null)
            {
                this.WorkItem.Items.Remove(this._pfd);
                this._pfd.Dispose();
                this._pfd = null;
            }

            base.Dispose(disposing);
        }

        #region Methods

        /// <summary>
        /// Applies one flag to the merge facts of every relationship of the given merge person.
        /// </summary>
        internal void SetAllMergeRelationshipOptions(PersonID personID, MergeFlag mFlag)
        {
            foreach (IRelationship relationship in _mergeDataService.People.Get(personID).GetRelationships(false))
            {
                _mergeManager.SetAllRelationshipMergeFactOptions(relationship.ID, mFlag);
            }
        }

        /// <summary>
        /// Delegates to the MergeManager; the presenter adds nothing here.
        /// </summary>
        internal List<MergeNote> GetMergeNotes(IPerson ftmPerson, IPerson mergePerson)
        {
            return this._mergeManager.GetMergeNotes(ftmPerson, mergePerson);
        }
        #endregion Methods

    }
}
