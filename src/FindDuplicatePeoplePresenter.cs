/*
 * Finds likely duplicate people and lets the user merge them. FindDuplicates starts a background
 * thread for a full or a quick search and then blocks the UI thread in a modal progress dialog.
 * The worker fills a shared result list and always closes the dialog, which ends the wait. The
 * presenter also updates the view when global deletion, read-only and database-closed events
 * arrive. It merges a chosen pair through a dialog and publishes the resulting events, and it
 * saves the duplicate list as one string in the database settings.
 */
using System;
using System.Collections.Generic;
using TaldaTor.Shared.Interfaces;
using Microsoft.Practices.SmartClient;
using Microsoft.Practices.SmartClient.Library;
using FTM.UI.Common;
using TaldaTor.Media;
using FTM.Data;
using Microsoft.Practices.CompositeUI.EventBroker;
using FTM.Data.Commands;
using System.Threading;
using System.Windows.Forms;
using FTM.UI.ExDuplicates;
using System.ComponentModel;
using FTM.Shared;
using TaldaTor.Shared.Data;
using FTM.Data.Commands.Person;
using FTM.Data.Commands.CommandCreators;
using FTM.Data.NextDB;
using FTM.Data.NextDB.FingerprintV2;
using TaldaTor.Shared;

using dg = FTM.Data.DataManager;

namespace FTM.Research
{
    public class FindDuplicatePeoplePresenter : Presenter<IFindDuplicatePeople>
    {
        /// <summary>
        /// Fetched from the WorkItem services on first use by FindDuplicates, GetPersonFromID or
        /// either duplicate-list method. BackupSelectedPerson, ValidateSelectedPerson,
        /// LaunchMergeIndividualDialog and OnProgramSettingsChanged do not fetch it, so one of
        /// those methods must run first.
        /// </summary>
        private IDataService _dataManager;
        /// <summary>
        /// Replaced on every search; ComparePeople gives a score of 0 until a search has created
        /// it.
        /// </summary>
        private MergeMatch _matcher;
        private PersonID _selectedPersonId;
        /// <summary>
        /// Read by both the UI thread and the worker thread, so it is published with Volatile.Write
        /// before the worker starts.
        /// </summary>
        private ProgressDialog2 progressDlg2;
        /// <summary>
        /// Tick count: each matcher tick moves the bottom bar to this value and then adds one.
        /// </summary>
        private int _mpValue;
        private volatile bool _searchFailed;

        [EventPublication("PersonSelected", PublicationScope.Global)]
        public event EventHandler<EventArgs<Tuple<IPerson, bool>>> PersonSelected;
        [EventPublication("PreviewPersonDeleted", PublicationScope.Global)]
        public event EventHandler<EventArgs<PersonData>> PreviewPersonDeleted;
        [EventPublication("PersonDeleted", PublicationScope.Global)]
        public event EventHandler<EventArgs<PersonData>> PersonDeleted;
        [EventPublication("HomePersonChanged", PublicationScope.Global)]
        public event EventHandler<EventArgs<IPerson>> HomePersonChanged;

        /// <summary>
        /// A full search loads every person into the matcher first; a quick search leaves
        /// PeopleToMatch unset and asks the database for candidate pairs instead.
        /// </summary>
        public List<MatchScore> FindDuplicates(bool useLightSearch)
        {
            if (_dataManager == null)
            {
                _dataManager = WorkItem.Services.Get<IDataService>();
            }

            if (_matcher != null)
            {
                _matcher.MatchTickEvent -= _matcher_MatchTickEvent;
                _matcher.Dispose();
            }
            _mpValue = 0;
            _matcher = new MergeMatch(_dataManager, _dataManager);
            if (useLightSearch == false)
            {
                _matcher.PeopleToMatch = _dataManager.People.GetAll();
            }
            _matcher.MatchTickEvent += _matcher_MatchTickEvent;
            return GetMatchedList(useLightSearch);

        }

        /// <summary>
        /// Skips deletions this presenter raised itself; deletions from any other sender remove the
        /// ID from the view.
        /// </summary>
        [EventSubscription("PersonDeleted", ThreadOption.UserInterface)]
        public void OnPersonDeleted(object sender, EventArgs<PersonData> e)
        {
            if (sender != this)
            {
                View.PersonDeleted(e.Data.ID);
            }
        }

        [EventSubscription("ManyPersonsDeleted", ThreadOption.UserInterface)]
        public void OnManyPersonsDeleted(object sender, EventArgs<IList<PersonData>> e)
        {
            if (sender != this)
            {
                foreach (var p in e.Data)
                {
                    View.PersonDeleted(p.ID);
                }
            }
        }

        [EventSubscription("ProgramSettingsChanged", ThreadOption.UserInterface)]
        public void OnProgramSettingsChanged(object sender, EventArgs<FTM.UI.Common.ProgramSettingsInfoChanged.SettingsChanged> e)
        {
            // Tests only the ToggledReadOnly bit of the flags value, so other setting changes
            // leave the view alone.
            if ((e.Data & FTM.UI.Common.ProgramSettingsInfoChanged.SettingsChanged.ToggledReadOnly) == FTM.UI.Common.ProgramSettingsInfoChanged.SettingsChanged.ToggledReadOnly)
            {
                View.EnableView(!_dataManager.IsReadOnly);
            }
        }

        [EventSubscription("FtmDatabaseClosed", ThreadOption.UserInterface)]
        public void OnDatabaseClosed(object sender, System.EventArgs e)
        {
            View.CloseForm();
        }

        internal MatchScore ComparePeople(IPerson otherPerson, IPerson mergedPerson)
        {
            // The merged person becomes the first member of the MatchScore and the other person
            // the second.
            int relMatchScore = _matcher != null ? _matcher.ComparePeople(otherPerson.ID, mergedPerson.ID) : 0;
            return new MatchScore(mergedPerson, otherPerson, relMatchScore);
        }

        private void _matcher_MatchTickEvent()
        {
            // The ratio of ticks to the bottom maximum is mapped onto 25–100 on the top bar: with
            // a maximum of 200 and 100 ticks, 0.5 becomes 62.5, which Convert.ToInt32 rounds to
            // even, giving 62.
            double d = (double)_mpValue / (double)progressDlg2.BottomMaximum;
            d = (d * 75) + 25;
            progressDlg2.TopSetPosition(Convert.ToInt32(d));
            progressDlg2.BottomSetPosition(_mpValue++);
        }

        internal void GoToPerson(IPerson p)
        {
            // Runs the People_View command before it publishes the selection.
            WorkItem.RootWorkItem.Commands["People_View"].Execute();
            PersonSelected.Raise(this, new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(p, false)));
        }

        internal void BackupSelectedPerson()
        {
            // Stores only the ID; RestoreSelectedPerson looks the person up again later.
            _selectedPersonId = _dataManager.CurrentPerson;
        }

        internal void RestoreSelectedPerson()
        {
            //restore the previously selected person
            IPerson p = GetPersonFromID(_selectedPersonId);
            // If the stored ID no longer resolves to a person, nothing is selected.
            if (p != null)
                GoToPerson(p);
        }

        internal bool ValidateSelectedPerson(IPerson sourcePerson, IPerson destPerson)
        {
            return _dataManager.ValidateSelectedPerson(sourcePerson, destPerson);
        }

        internal IPerson GetPersonFromID(PersonID ID)
        {
            if (_dataManager == null)
            {
                _dataManager = WorkItem.Services.Get<IDataService>();
            }
            return _dataManager.People.Get(ID);
        }

        internal void SaveDuplicateList(List<string> list)
        {
            if (_dataManager == null)
            {
                _dataManager = WorkItem.Services.Get<IDataService>();
            } 

            // The list is stored as a single string; if the data service is not a DataManager,
            // nothing is saved.
            TypeConverter tc = new ListConverter<string>();
            dg dm = _dataManager as dg;
            if (dm != null)
            {
                dm.NextDB.DbSettingsManager.DuplicatePeopleList = tc.ConvertToString((List<string>)list);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _matcher?.Dispose();
            }

            base.Dispose(disposing);
        }

        internal List<string> GetDuplicateList()
        {
            string l;

            if (_dataManager == null)
            {
                _dataManager = WorkItem.Services.Get<IDataService>();
            }

            dg dm = _dataManager as dg;
            // If the service is not a DataManager or no list is stored, the text is empty and an
            // empty list is returned.
            l = dm?.NextDB.DbSettingsManager.DuplicatePeopleList ?? string.Empty;

            // convert the strings to lists && return
            TypeConverter tc = new ListConverter<string>();
            List<string> duplicateList = new List<string>();
            if (string.IsNullOrEmpty(l) == false)
            {
                duplicateList = (List<string>)tc.ConvertFromString(l);
            }
            return duplicateList;
        }
        #region Found Duplicates
        private List<MatchScore> GetMatchedList(bool useLightSearch)
        {
            var mt = useLightSearch ? new Thread(GetMatchedListThreadedLight) : new Thread(GetMatchedListThreaded);
            // A background thread does not keep the process alive.
            mt.IsBackground = true;
            // Copies the UI culture so strings built on the worker thread use the user's language.
            mt.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            mt.Name = useLightSearch ? "GetMatchedListThreadedLight" : "GetMatchedListThread";
            // The dialog must exist before the thread starts, because both worker methods use it
            // at once.
            Volatile.Write<ProgressDialog2>(ref progressDlg2, new ProgressDialog2(GlobalStrings.Matching, 1, 0, GlobalStrings.TotalProgress, "", mt));
            progressDlg2.StartPosition = FormStartPosition.CenterParent;
            GetMatchedListArgs args = new GetMatchedListArgs();
            args.MatchScores = new List<MatchScore>();
            _searchFailed = false;
            // The worker fills args.MatchScores; the UI thread reads the list only after
            // ShowDialog returns.
            mt.Start(args);
            progressDlg2.TopSetRange(0, 100);
            progressDlg2.TopSetText(GlobalStrings.TotalMatchProgress);
            // Blocks until a worker calls CloseDialog(true) in its finally block.
            progressDlg2.ShowDialog(FTMApplicationContext.Instance.MainForm);
            bool workCompleted = progressDlg2.WorkCompleted && !_searchFailed;
            progressDlg2.Dispose();
            // If the dialog reports the work as not completed or the full search failed, the form
            // is closed and an empty list is returned.
            if (!workCompleted)
            {
                View.CloseForm();
                return new List<MatchScore>();
            }
            return args.MatchScores;
        }

        private void GetMatchedListThreaded(object objArgs)
        {
            try
            {
                GetMatchedListArgs args = objArgs as GetMatchedListArgs;
                _matcher.FindMatches(Volatile.Read<ProgressDialog2>(ref progressDlg2));
                // Takes every score the matcher collected during FindMatches.
                args.MatchScores.AddRange(_matcher.Matches.Values);

                progressDlg2.TopIncrementPosition();

                Thread.Sleep(500);
            }
            catch (System.Exception)
            {
                _searchFailed = true;
            }
            finally
            {
                progressDlg2.CloseDialog(true);
                // Runs only after a full search; the quick search does not call it.
                _dataManager.ForceCleanup();
            }
        }

        private void GetMatchedListThreadedLight(object objArgs)
        {
            try
            {
                GetMatchedListArgs args = objArgs as GetMatchedListArgs;
                var dm = (_dataManager as dg).NextDB.DbPersonManager;
                if (dm is null)
                {
                    throw new ApplicationException("IExtendedDbPersonManager is not implemented");
                }
                progressDlg2.BottomSetText(GlobalStrings.LoadingPeople, ProgressBarStyle.Marquee);
                List<MatchScore> resultList = new List<MatchScore>();
                var scoreCalc = new QuickSearchDuplicatesComparisonScore(_dataManager, null);
                var setting = new QuickSearchParameters();
                // Starts the returned task and waits for it on this worker thread. The callback
                // scores each pair reported by the database and returns false once the dialog
                // reports it was cancelled.
                var t = dm.QuickFindDuplicates(setting, providerCallback, null, null);
                t.Start();
                t.Wait();
                bool providerCallback(long Person1ID, long Person2ID)
                {
                    resultList.Add(scoreCalc.CreateQuickScore(Person1ID, Person2ID));
                    return !progressDlg2.IsCancelled;
                }
                // Results are added in one step after the task ends, so the shared list is written
                // only once.
                if (resultList.Count > 0)
                {
                    args.MatchScores.AddRange(resultList);
                }

                progressDlg2.TopIncrementPosition();

                Thread.Sleep(500);
            }
            catch (System.Exception)
            {
                // def background task; ignore error proceed;
            }
            finally
            {
                progressDlg2.CloseDialog(true);
            }
        }


        public bool LaunchMergeIndividualDialog(IPerson sourcePerson, IPerson destPerson)
        {
            // Copies the source person's data before the merge, so the deletion events can still
            // carry it afterwards.
            PersonData source = new PersonData(sourcePerson);
            MergeManager mm = new MergeManager(_dataManager);
            using (IndividualMerge indMergeForm = new IndividualMerge(sourcePerson, destPerson, mm))
            {
                if (indMergeForm.ShowDialog() == DialogResult.OK)
                {
                    // When the source is the home person, the home person moves to the destination
                    // before the merge.
                    if (sourcePerson.ID == _dataManager.HomePerson)
                        SetHomePerson(destPerson);

                    using (new PublishBehavior(this, WorkItem, null))
                    {
                        mm.PerformMerge(sourcePerson, destPerson);
                    }

                    // Events are raised in this order: preview deletion, then selection of the
                    // destination person, then the deletion itself.
                    this.PreviewPersonDeleted.Raise(this, new EventArgs<PersonData>(source));
                    this.PersonSelected.Raise(this, new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(destPerson, false)));
                    this.PersonDeleted.Raise(this, new EventArgs<PersonData>(source));
                    return true;
                }
            }
            return false;
        }

        internal void SetHomePerson(IPerson person)
        {
            // Creates a command with the person's name and ID and disposes it after the home
            // person is set and HomePersonChanged is raised.
            using (var editCommand = PersonCommandCreator.Create<CommandSetHomePerson>(
                person.ToString(),
                (int)person.ID
                ))
            {
                _dataManager.SetHomePerson(person.ID);
                this.HomePersonChanged.Raise(this, new EventArgs<IPerson>(person));
            }
        }

        void mm_OnPersonAdded(IPerson person)
        {
            PersonSelected.Raise(this, new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(person, true)));
        }

        #endregion
    }
}
