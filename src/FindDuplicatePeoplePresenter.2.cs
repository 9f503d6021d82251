/*
 * Lets the user find likely duplicate people, merge them, and save or reload the list of
 * duplicates. A search runs on a background thread while a modal progress dialog blocks the UI
 * thread. The worker always closes that dialog in its finally block, which lets the caller return
 * the results. A full search compares every person with MergeMatch, and the quick search asks the
 * database for candidate pairs. A merge moves the home person before it merges, then raises global
 * events. The duplicate list is stored as one string split across numbered settings.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.SmartClient.Library;
using FTM.Data;
using FTM.UI.Common;
using TaldaTor.Shared.Interfaces;
using FTM.Shared;
using EventArgs = FTM.Shared.EventArgs;
using FTM.Data.Commands.Person;
using FTM.Data.NextDB;
using FTM.Data.NextDB.Managers;
using FTM.UI.Common.ProgramSettingsInfoChanged;

namespace FTM.Research
{
	public class FindDuplicatePeoplePresenter : Presenter<IFindDuplicatePeople>
	{
        #region Events

        /// <summary>
        /// These global events are raised after a merge and by navigation, so that other views
        /// select or drop the people involved.
        /// </summary>
        [EventPublication("PersonSelected", PublicationScope.Global)]
        public event System.EventHandler<EventArgs<Tuple<IPerson, bool>>> PersonSelected;

        [EventPublication("PreviewPersonDeleted", PublicationScope.Global)]
        public event System.EventHandler<EventArgs<PersonData>> PreviewPersonDeleted;

        [EventPublication("PersonDeleted", PublicationScope.Global)]
        public event System.EventHandler<EventArgs<PersonData>> PersonDeleted;

        [EventPublication("HomePersonChanged", PublicationScope.Global)]
        public event System.EventHandler<EventArgs<IPerson>> HomePersonChanged;

        #endregion

        #region local variables
        /// <summary>
        /// Fetched from the WorkItem services on first use by FindDuplicates, GetPersonFromID,
        /// SaveDuplicateList and GetDuplicateList; the other methods expect one of those to have
        /// run first.
        /// </summary>
        private IDataService _dataManager = null;
        /// <summary>
        /// Replaced by each FindDuplicates call; ComparePeople gives a score of 0 while it is null.
        /// </summary>
        private MergeMatch _matcher;
        /// <summary>
        /// Shared by the UI thread, which shows it, and the worker thread, which reports progress
        /// and closes it.
        /// </summary>
        ProgressDialog2 progressDlg2;

        /// <summary>
        /// Counts matcher ticks for the current search and drives both progress bars.
        /// </summary>
        int _mpValue = 0;
        #endregion

        #region Event Subscriptions

        [EventSubscription("PersonDeleted", ThreadOption.UserInterface)]
        public void OnPersonDeleted(object sender, EventArgs<PersonData> e)
        {
            // Deletions this presenter published itself are skipped; only deletions from elsewhere
            // reach the view.
            if (sender != this)
            {
                this.View.PersonDeleted(e.Data.ID);
            }
        }

        [EventSubscription("ManyPersonsDeleted", ThreadOption.UserInterface)]
        public void OnManyPersonsDeleted(object sender, EventArgs<IList<PersonData>> e)
        {
            if (sender != this)
            {
                foreach (PersonData person in e.Data)
                {
                    this.View.PersonDeleted(person.ID);
                }
            }
        }

        [EventSubscription("ProgramSettingsChanged", ThreadOption.UserInterface)]
        public void OnProgramSettingsChanged(object sender, EventArgs<SettingsChanged> e)
        {
            // The setting flags can be combined, so only the AccessLevel bit is tested; the view
            // is enabled only while the file is writable.
            if ((e.Data & SettingsChanged.AccessLevel) == SettingsChanged.AccessLevel)
            {
                this.View.EnableView(!_dataManager.IsReadOnly);
            }
        }

        [EventSubscription("FtmDatabaseClosed", ThreadOption.UserInterface)]
        public void OnDatabaseClosed(object sender, System.EventArgs e)
        {
            this.View.CloseForm();
        }

        #endregion
		/// <summary>
		/// Blocks until the search ends and returns its scores, or an empty list if the user
		/// cancelled. The full search loads every person into the matcher; the quick search leaves
		/// PeopleToMatch unset and uses the database instead.
		/// </summary>
		public List<MatchScore> FindDuplicates(bool useLightSearch)
		{
			if (_dataManager == null)
				_dataManager = WorkItem.Services.Get<IDataService>();

			_matcher?.Dispose();
			_mpValue = 0;
			_matcher = new MergeMatch(_dataManager, _dataManager);
			if (!useLightSearch)
			    _matcher.PeopleToMatch = _dataManager.People.GetAll();
			// The tick handler belongs to the new matcher, so progress comes only from the current
			// search.
			_matcher.MatchTickEvent += _matcher_MatchTickEvent;
			return GetMatchedList(useLightSearch);
		}

        private List<MatchScore> GetMatchedList(bool useLightSearch)
        {
            Thread thread = useLightSearch ? new Thread(this.GetMatchedListThreadedLight) : new Thread(this.GetMatchedListThreaded);

            // As a background thread it does not keep the process alive if the application exits
            // during a search.
            thread.IsBackground = true;
            // Copies the UI culture so that resource strings on the worker thread use the user's
            // language.
            thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            thread.Name = useLightSearch ? "GetMatchedListThreadedLight" : "GetMatchedListThread";

            progressDlg2 = new ProgressDialog2(GlobalStrings.Matching, 1, 0, GlobalStrings.TotalProgress, "", thread) {StartPosition = FormStartPosition.CenterParent};

            var args = new GetMatchedListArgs {MatchScores = new List<MatchScore>()};

            // The thread starts before ShowDialog, so the modal dialog stays up until the worker
            // calls CloseDialog.
            thread.Start(args);
            progressDlg2.TopSetRange(0, 100);
            progressDlg2.TopSetText(FTM.Shared.GlobalStrings.TotalMatchProgress, ProgressBarStyle.Blocks);
            progressDlg2.ShowDialog(FTM.Shared.FTMApplicationContext.Instance.MainForm);

            // WorkCompleted is false when the search was interrupted; the view is closed too and
            // no results are returned.
            if (!progressDlg2.WorkCompleted)
            {
				//User interrupted the process -> lets close away rem form too in case he/she has some unmerged actions inside
                this.View.CloseForm();
                return new List<MatchScore>();
            }

            // Filled by the worker thread, which has finished by the time the dialog closes.
            return args.MatchScores;
        }

        /// <summary>
        /// Passed to the thread as an object, so the worker adds to the same list the caller reads
        /// afterwards.
        /// </summary>
        private class GetMatchedListArgs
        {
            public List<MatchScore> MatchScores { get; set; }
        }

        private void GetMatchedListThreaded(object objArgs)
        {
            bool retVal = false;
            bool completed = false;
            try
            {
                // Keeps the previous cleanup setting, turns cleanup off for the search and
                // restores it in finally.
                retVal = WeakEventManagerHelper.IsCleanupDisable;
                WeakEventManagerHelper.DisableCleanup(true);

                var getMatchedListData = objArgs as GetMatchedListArgs;
                // FindMatches reports to the progress dialog and raises MatchTickEvent for each
                // step.
                _matcher.FindMatches(progressDlg2);
                getMatchedListData.MatchScores.AddRange(_matcher.Matches.Values);
                progressDlg2.TopIncrementPosition();
                Thread.Sleep(500); //let user see the 100% complete & results
                completed = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                //To avoid link errors we force close of the progressDialog if the matching ends ok
                progressDlg2.CloseDialog(completed);
                // Restores the setting saved before the search, whatever happened.
                WeakEventManagerHelper.DisableCleanup(retVal);
            }
		}

        private void GetMatchedListThreadedLight(object objArgs)
        {
            bool retVal = false;
            try
            {
                retVal = WeakEventManagerHelper.IsCleanupDisable;
                WeakEventManagerHelper.DisableCleanup(true);

                var getMatchedListData = objArgs as GetMatchedListArgs;
                // If the data service is not a DataManager, the cast throws; the catch swallows
                // that and the dialog is still closed.
                var extDbPersonManager = ((DataManager)_dataManager).NextDB.DbPersonManager;

                if (extDbPersonManager == null)
                {
                    // Thrown inside the try, so the caller only sees an empty result.
                    throw new ApplicationException("IExtendedDbPersonManager is not implemented");
                }

                // A marquee style is used because the number of people is not known while they
                // load.
                progressDlg2.BottomSetText(GlobalStrings.LoadingPeople, ProgressBarStyle.Marquee);

                List<MatchScore> resultList = new List<MatchScore>();
                var scoreCalc = new QuickSearchDuplicatesComparisonScore(_dataManager, null);

                var qsParam = new FTM.Shared.QuickSearchParameters();

                // The callback runs once for each candidate pair, stores its quick score and
                // returns false once the user cancels, which tells the search to stop.
                var task = extDbPersonManager.QuickFindDuplicates(
                   qsParam,
                   (p1, p2) =>
                    {
                        var r = scoreCalc.CreateQuickScore(p1, p2);
                        resultList.Add(r);
                        return !progressDlg2.IsCancelled;
                    });

                // Waiting on this worker thread keeps the UI thread free to pump the progress
                // dialog.
                task.Start();
                task.Wait();

                if (resultList.Count > 0)
                {
                     getMatchedListData.MatchScores.AddRange(resultList);
                }

                progressDlg2.TopIncrementPosition();
                Thread.Sleep(500); //let user see the 100% complete & results
            }
            catch (Exception)
            {
            }
            finally
            {
                //To avoid link errors we force close of the progressDialog if the matching ends ok
                progressDlg2.CloseDialog(true);
                WeakEventManagerHelper.DisableCleanup(retVal);
            }
        }

        /// <summary>
        /// Returns true only when the user confirms the merge dialog. The source person's data is
        /// captured first because the merge removes that person.
        /// </summary>
        public bool LaunchMergeIndividualDialog(IPerson sourcePerson, IPerson destPerson)
        {
			var personData = new PersonData(sourcePerson);
			
			var mm = new MergeManager(_dataManager);
			using (IndividualMerge indivMergeDialog = new IndividualMerge(sourcePerson, destPerson, mm))
			{
			    if (indivMergeDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			    {
			        // The home person moves to the surviving person before the merge, so it never
			        // points at a removed person.
			        if (sourcePerson.ID == _dataManager.HomePerson)
			            SetHomePerson(destPerson);

			        using (new PublishBehavior(this, WorkItem, null))
			        {
			            mm.PerformMerge(sourcePerson, destPerson);
			        }

					// Order of events: other views first prepare for the deletion, then select the
					// surviving person, then drop the removed one.
					PreviewPersonDeleted?.Raise(this, new EventArgs<PersonData>(personData));
					PersonSelected?.Raise(this, new EventArgs<Tuple<IPerson, bool>>(new Tuple<IPerson, bool>(destPerson, false)));
					PersonDeleted?.Raise(this, new EventArgs<PersonData>(personData));

			        return true;
			    }
			   
			}
            return false;
        }

	    internal void SetHomePerson(IPerson person)
	    {
			// The change is made and announced inside the command's using block.
			using (new CommandSetHomePerson(person.ID, _dataManager))
			{
				_dataManager.SetHomePerson(person.ID);
				HomePersonChanged?.Raise(this, new EventArgs<IPerson>(person));
			}
		}

        private void mm_OnPersonAdded(IPerson person)
        {
            PersonSelected?.Raise(this, new EventArgs<Tuple<IPerson, bool>>(new Tuple<IPerson, bool>(person, true)));
        }

        /// <summary>
        /// The search must have run for a real score; MatchScore takes mergedPerson first, the
        /// reverse of the parameter order.
        /// </summary>
        internal MatchScore ComparePeople(IPerson otherPerson, IPerson mergedPerson)
        {
			int score = _matcher != null ? _matcher.ComparePeople(otherPerson.ID, mergedPerson.ID) : 0;
            return new MatchScore(mergedPerson, otherPerson, score);
		}

		#region Private Methods

        void _matcher_MatchTickEvent()
        {
            // The top bar spends 25 to 100 on matching. For example, with 50 ticks of a 200
            // maximum the fraction is 0.25, giving 0.25 * 75 + 25 = 43.75, which Convert.ToInt32
            // rounds to 44.
            var incStep = (double)(_mpValue) / (double)progressDlg2.BottomMaximum;
            var topValue = (incStep * (75.0)) + 25.0;
            progressDlg2.TopSetPosition(Convert.ToInt32(topValue));
            // The bottom bar gets the count before the increment.
            progressDlg2.BottomSetPosition(_mpValue++);
        }

	    internal void GoToPerson(IPerson p)
	    {
	        // The People view opens first so that it is present to receive the selection.
	        WorkItem.RootWorkItem.Commands["People_View"].Execute();
	        PersonSelected?.Raise(this, new EventArgs<Tuple<IPerson, bool>>(new Tuple<IPerson, bool>(p, false)));
	    }

	    /// <summary>
	    /// Rejects a merge target that is an ancestor or descendant of the source, the source
	    /// itself, or null; the checks run in that order.
	    /// </summary>
	    internal bool ValidateSelectedPerson(IPerson sourcePerson, IPerson destPerson)
	    {
            //Validate destPerson
            if (_dataManager.GetAncestors(destPerson).Contains(sourcePerson))	//is one of its ancestors in the list?
			{
                return false;
			}
            else if (_dataManager.GetDescendants(destPerson).Contains(sourcePerson)) //is one of its descendents?
			{
                return false;
			}
            else if (EqualityComparer<IPerson>.Default.Equals(sourcePerson, destPerson))  //is itself?
			{
                return false;
			}
            else if (destPerson == null)	//is there no other person?
			{
                return false;
			}
            return true;
		}

        internal IPerson GetPersonFromID(PersonID ID)
        {
            if (_dataManager == null)
                _dataManager = WorkItem.Services.Get<IDataService>();

            // Gives null if the stored object is not an IPerson.
            return _dataManager.People.Get(ID) as IPerson;
        }

        /// <summary>
        /// Existing chunks are blanked from index 0 up to the first empty one. The new string is
        /// then written in 1000-character chunks under DuplicatePeopleList0, 1, and so on.
        /// </summary>
        internal void SaveDuplicateList(List<string> list)
        {
            if (_dataManager == null)
                _dataManager = WorkItem.Services.Get<IDataService>();

            var ftmDM = _dataManager as DataManager;

            var converter = new FTM.Shared.ListConverter<string>();
            string temp = converter.ConvertToString(list);

            int i = 0;

            // With no DataManager the null-conditional chain gives null, so this loop is skipped.
            while (!string.IsNullOrEmpty(ftmDM?.NextDB.DbSettingsManager.Get("DuplicatePeopleList" + i).Value))
            {
                var setting = ftmDM.NextDB.DbSettingsManager.Get("DuplicatePeopleList" + i);
                setting.Value = "";
                setting.Save();
                i++;
            }

            // An empty or null string writes nothing, so the stored list reads back empty.
            if (temp?.Length > 0)
            {
                i = 0;

                // Leaves at most 1000 characters for the final write. For example, 2500 characters
                // give chunks 0 and 1 of 1000 and chunk 2 of 500, while exactly 2000 give chunk 0
                // here and chunk 1 below.
                while (temp.Length > 1000)
                {
                    var subStr = temp.Substring(0, 1000);
                    temp = temp.Remove(0, 1000);

                    if (ftmDM != null)
                    {
                        var setting = ftmDM.NextDB.DbSettingsManager.Get("DuplicatePeopleList" + i);
                        if (setting != null)
                        {
                            setting.Value = subStr;
                            setting.Save();
                        }
                    }
                    i++;
                }

                if (ftmDM == null) return;
                {
                    var setting = ftmDM.NextDB.DbSettingsManager.Get("DuplicatePeopleList" + i);
                    if (setting != null)
                    {
                        setting.Value = temp;
                        setting.Save();
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_matcher != null)
                {
                    _matcher.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Joins chunks from index 0 until the first empty value and converts the result back into
        /// a list. With nothing stored it returns an empty list.
        /// </summary>
        internal List<string> GetDuplicateList()
        {
            if (_dataManager == null)
                _dataManager = WorkItem.Services.Get<IDataService>();

            var ftmDM = _dataManager as DataManager;

            int i = 0;
            string temp = "";

            while (!string.IsNullOrEmpty(ftmDM.NextDB.DbSettingsManager.Get("DuplicatePeopleList" + i).Value))
            {
                temp += ftmDM.NextDB.DbSettingsManager.Get("DuplicatePeopleList" + i).Value;
                i++;
            }

            var converter = new FTM.Shared.ListConverter<string>();
            List<string> list = new List<string>();

            if (!string.IsNullOrEmpty(temp))
            {
                list = (List<string>)converter.ConvertFromString(temp);
            }
            return list;
        }
        #endregion
    }
}
