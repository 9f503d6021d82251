/*
 * Runs a two-page wizard that merges or appends people from a second tree into the open one. The
 * review list is a virtual ListView whose rows are group header rows mixed in with people. The
 * options page sets append or merge mode, all or filtered people, and the match threshold.
 * Entering the review page asks the presenter for matches, and each match becomes a ListViewItem,
 * is filed into a group and is registered with the presenter's merge manager. Three structures
 * must stay in step: _peopleList (people sorted by group, then name), virtualItems (PersonID to
 * item) and headers (group to header row), and SortPeopleList rebuilds headers and the list size
 * after every group change. ListView indexes count header rows, so they pass through RemoveOffset
 * before indexing _peopleList, and AddOffset maps back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using FTM.Shared;
using FtmData = FTM.Data;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using RLFLib;
using FtmSharedControls = FTM.Shared.Controls;
using FtmResearchProperties = FTM.Research.Properties;

namespace FTM.Research.Views
{
    [ToolboxItem(false)]
    [Microsoft.Practices.CompositeUI.SmartParts.SmartPart]
    public class MergeWizard : Form, IMergeWizard
    {
        private const int MAGIC_LOW_SCORE = 500;

        #region MergeWizard Enums
        /// <summary>
        /// The numeric values are used three ways: as the sort key for groups, as the ImageList
        /// index of each row's icon, and as the cast target when a row's ImageIndex is read back as
        /// a group. Their order, Flagged 0, Resolved 1, Merged 2, New 3, is therefore the order of
        /// groups down the list. The constructor loads the icons in this same order.
        /// </summary>
        internal enum ListViewMergePeopleGroup
        {
            /// <summary>
            /// Indicates an invalid state
            /// </summary>
            Invalid = -1,
            /// <summary>
            /// A flagged difference.  Needs user intervention
            /// </summary>
            Flagged = 0,
            /// <summary>
            /// A flagged difference.  The user has handled this intervention
            /// </summary>
            Resolved = 1,
            /// <summary>
            /// A merged person. Auto-merged. No manual user intervention
            /// </summary>
            Merged = 2,
            /// <summary>
            /// A new person.  Nothing to merge.  Load directly
            /// </summary>
            New = 3
        }
        #endregion MergeWizard Enums

        #region MergeWizard Private Variables
        /// <summary>
        /// Holds the result of PerformMerge and is exposed through Completed. It stays false when
        /// the wizard is cancelled or closed without merging.
        /// </summary>
        bool _mergeCompleted = false;
        bool _usedThirdFile = false;
        /// <summary>
        /// Name format used both to sort and to label rows. comboBox1 switches it between "R"
        /// (index 0) and "G" (index 1), and every re-sort rewrites the row texts with it.
        /// </summary>
        String _formatString = "R";
        ImageList smallImageList = new ImageList();
        /// <summary>
        /// Selection state shared by the fact panel, the pedigree view and the flag timer. It is
        /// reset to an empty MatchScore when nothing valid is selected or the wizard is cancelled.
        /// </summary>
        MatchScore _currentMergePerson; //person to merge is always in index 0 of word wheel search results
        /// <summary>
        /// Cached match threshold read by SetupPersonListViewItem. A score at or above it counts as
        /// a match; a lower score puts the person in New. Both slider handlers keep it in step, and
        /// it starts at the designer value of 400.
        /// </summary>
        int trackBarValue;
        /// <summary>
        /// Every person in the review list, in display order without header rows. Each entry also
        /// stores the person's group so sorting needs no further lookups. The list is recreated on
        /// each visit to the review page.
        /// </summary>
        List<PeopleListItem> _peopleList;
        String _sourceFileName = String.Empty;
        bool _useQuickSearchDuplicates;  //show only Quick Search matches
        Timer _flaggedPersonNameTimer = new Timer();  //turns flag off after a while
        bool _flagUserMadeChoice;  //Used to force a confirmation when using Accept All options
        bool _buttonEventsEnabled; //prevents the many, many calls to user-made code that may not be necessary
        /// <summary>
        /// Keys are merge-file person IDs, so each merge person can have only one row.
        /// Dictionary.Add throws if the same ID is added twice.
        /// </summary>
        Dictionary<PersonID, ListViewItem> virtualItems; //used to get ListViewItem from PersonID  //facilitates virtual mode.  Passed to Presenter
        MergeWizardPresenter _presenter;
        #endregion MergeWizard Private Variables


        /// <summary>
        /// Maps each group that has people to the virtual row index of its header. Groups with no
        /// people have no entry. SortPeopleList adds entries in ascending row order, and
        /// RemoveOffset, AddOffset, GetGroupItems and RetrieveVirtualItem all walk the keys
        /// expecting that order.
        /// </summary>
        Dictionary<ListViewMergePeopleGroup, int> headers = new Dictionary<ListViewMergePeopleGroup, int>();  //used to track group header placement.

        /// <summary>
        /// Bold font shared by all group header rows. It is created on first use and disposed
        /// with the form.
        /// </summary>
        Font _headerFont;

        /// <summary>
        /// Structure to hold both the person object and it's group id.  Allows the Sort method to avoid costly Person manager lookups
        /// </summary>
        internal struct PeopleListItem
        {
            internal IPerson person;
            internal ListViewMergePeopleGroup group;
        }
        /// <summary>
        /// Compare PeopleListItems by group in order to sort according to groups
        /// </summary>
        internal class PeopleListGroupComparer : IComparer<PeopleListItem>
        {
            /// <summary>
            /// Orders entries only by their group's numeric value, so all Flagged people come
            /// before Resolved, then Merged, then New. Entries in the same group compare equal here
            /// and are left for the name comparer to order.
            /// </summary>
            public int Compare(PeopleListItem x, PeopleListItem y)
            {
                int cmpX = (int)x.group;
                int cmpY = (int)y.group;

                if (cmpX > cmpY)
                {
                    return 1;
                }
                
                if(cmpX == cmpY)
                {
                    return 0;
                }
                
                return -1;
            }
        }
        
        /// <summary>
        /// Compare PeopleListItems by name in order to sort according to names
        /// </summary>
        internal class PeopleListPersonNameComparer : IComparer<PeopleListItem>
        {
            PersonNameComparer p;

            public PeopleListPersonNameComparer(String format)
            {
                p = new PersonNameComparer(format);
            }
            public PeopleListPersonNameComparer(String format, bool reverse)
            {
                p = new PersonNameComparer(format, reverse);
            }

            /// <summary>
            /// Compares only the two persons' names, in the format given at construction. The group
            /// stored in each item plays no part here.
            /// </summary>
            public int Compare(PeopleListItem x, PeopleListItem y)
            {
                return p.Compare(x.person, y.person);
            }
        }

        public MergeWizard()
        {
            InitializeComponent();

            // The timer starts whenever a person with a merge record is selected. Its single tick,
            // 3 seconds later, removes the bold that marks a flagged row as unreviewed.
            _flaggedPersonNameTimer.Interval = 3000;  //3 seconds
            _flaggedPersonNameTimer.Tick += new EventHandler(_flaggedPersonNameTimer_Tick);

            // The selection is set before the handler is attached. Otherwise SortPeopleList would
            // run here, before _peopleList exists.
            comboBox1.SelectedItem = comboBox1.Items[0];
            comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);

            comboBoxGlobalMergeOptions.SelectedIndex = 0;
            comboBoxRecordMergeOptions.SelectedIndex = 0;
			
			// Images must be added in ListViewMergePeopleGroup order (warning, resolved, merge,
			// individual), so that a row's ImageIndex and its group number are the same value.
			smallImageList.Images.Add(GlobalResources.warning);
            smallImageList.Images.Add(GlobalResources.merge_resolved);
            smallImageList.Images.Add(GlobalResources.merge);
            smallImageList.Images.Add(GlobalResources.individual_generic);
            listViewMergePeople.SmallImageList = smallImageList;
            this.columnHeader1.Width = this.listViewMergePeople.Width - SystemInformation.VerticalScrollBarWidth - 4; //temporary fix for hidden horizontal scroll bar

            UpdateNavButtons();
            
            miniPed.OnPersonSelected += new MergeWizardMiniNav.PersonSelected(miniPed_OnPersonSelected);

            helpProvider.HelpNamespace = Utils.GetHelpFilePath();

            // Seeds the threshold from the designer value, because ValueChanged has not fired yet.
            trackBarValue = trackBar1.Value;
            // Disposing the form also disposes the presenter, through the Disposed handler.
            this.Disposed += new EventHandler(MergeWizard_Disposed);
            Load += new EventHandler(MergeWizard_Load);
        }

        public bool Completed
        {
            get
            {
                return _mergeCompleted;
            }
        }

        public bool UsedThirdFile
        {
            get
            {
                return _usedThirdFile;
            }
            set
            {
                _usedThirdFile = value;
            }
        }

        #region MergeWizard Form Event Handling Methods
        private void MergeWizard_Load(object sender, EventArgs e)
        {
        }

        private void MergeWizard_Disposed(object sender, EventArgs e)
        {
            // The null check stops a second dispose after btnCancel_Click, which has already
            // disposed and cleared the presenter before disposing the form.
            if (_presenter != null)
            {
                _presenter.Dispose();
                _presenter = null;
            }
        }

        /// <summary>
        /// Removes the unreviewed mark from the current person's row once it has been shown for the
        /// timer's interval, provided the row is still flagged and bold. btnMerge_Click warns about
        /// any row that is still bold. The timer is started only after _currentMergePerson has
        /// received a non-null MergePerson, so the lookup key exists.
        /// </summary>
        void _flaggedPersonNameTimer_Tick(object sender, EventArgs e)
        {
            ListViewItem item_next = virtualItems[_currentMergePerson.MergePerson.ID];

            if (item_next.ImageIndex == ((int)ListViewMergePeopleGroup.Flagged) && item_next.Font.Bold)
            {
                item_next.Font = new Font(item_next.Font, FontStyle.Regular);
                virtualItems[_currentMergePerson.MergePerson.ID] = item_next;
                listViewMergePeople.RedrawItems(listViewMergePeople.SelectedIndices[0], listViewMergePeople.SelectedIndices[0], false);
            }

            _flaggedPersonNameTimer.Stop();
        }

        /// <summary>
        /// For calling F1 contextual help window
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // The base is called first so that normal shortcut handling still runs. F1 is then
            // reported as handled, after opening context help.
            bool result = base.ProcessCmdKey(ref msg, keyData);            
            if (keyData == Keys.F1)
            {
                btnHelp_Click(null, null);
                result = true;
            }
            return result;
        }
        #endregion MergeWizard Form Event Handling Methods

        #region MergeWizard Properties and Methods
        public Form Form
        {
            get
            {
                return this;
            }
        }

        void miniPed_OnPersonSelected(IPerson p)
        {
            // Rows are named by the merge person's ID, so this finds the pedigree person's row
            // only if that ID is present. The row is selected only when its tag's MergePerson
            // equals the clicked person. If no row has that name, the user is told the person is
            // not in the displayed list.
            if (listViewMergePeople.Items.ContainsKey(p.ID.ToString()))
            {
                IPerson ip = ((MatchScore)listViewMergePeople.Items[p.ID.ToString()].Tag).MergePerson;
                if(ip!=null && p.Equals(ip))
                {
                    listViewMergePeople.Items[p.ID.ToString()].Selected = true;
                    listViewMergePeople.Items[p.ID.ToString()].EnsureVisible();
                }
            }
            else
            {
                MessageBox.Show(GlobalStrings.ThisIsAPersonInYourHostFile + Environment.NewLine + GlobalStrings.HeSheIsNotInTheDisplayedList);
            }
        }

        /// <summary>
        /// ObjectBuilder creates a new presenter and injects it through this setter. MergeFile
        /// needs it, and returns without doing anything if the presenter has not been set yet.
        /// </summary>
        [Microsoft.Practices.ObjectBuilder.CreateNew]
        public MergeWizardPresenter Presenter
        {
            set
            {
                _presenter = value;
                _presenter.View = this;

                lblHostFileName.Text = _presenter.FileName;
            }
        }

        public IDataService MergeFile
        {
            set
            {
                if (_presenter == null)
                {
                    return;
                }

                _presenter.MergeDataService = value;
                if (value != null)
                {
                    // Uses the extended sort order whenever any one of the AKA, title or
                    // married-name options is on; otherwise it sorts by last name, first name and
                    // birth/christening.
                    FtmData.FtmPersonSortOrder sortOrder = Settings.Default.NameOptionsUseAKA || Settings.Default.NameOptionsUseTitle || Settings.Default.NameOptionsUseMarriedName ?
                                                                   FtmData.FtmPersonSortOrder.LastFirstTitleMAkaMarBirthChr :
                                                                    FtmData.FtmPersonSortOrder.LastFirstBirthChr;

                    FtmData.FtmPersonManager personManager = (FtmData.FtmPersonManager)_presenter.MergeDataService.People;
                    // Both sorted lists come from identical calls. The first feeds the filter view
                    // and the second the complete list, as the two arguments of SetPersonListTask.
                    var task1 = personManager.GetSortedBySortOrder(sortOrder, FtmData.FtmRelativeSortOrder.DisplayOrder, PersonFormatInfo.Default);  //filter list   //empty person format info will default to FTg Name order first
                    var task2 = personManager.GetSortedBySortOrder(sortOrder, FtmData.FtmRelativeSortOrder.DisplayOrder, PersonFormatInfo.Default);   //complete list
                    _presenter.peopleFilterDialog.SetPersonListTask(task1, task2);                     

                    // By default the filter holds every person ID in the merge file, so "all
                    // people" and an untouched filter mean the same set.
                    _presenter.peopleFilterDialog.FilterList = ((FtmData.DataManager)_presenter.MergeDataService).NextDB.DbPersonManager.GetAllIDs();

                    // The saved-list view model is built from the filter list. A null list falls
                    // back to an empty list with a count of 0.
                    _presenter.peopleFilterDialog.ViewModel = new FTM.UI.Common.PeopleCollection.Views.PeopleCollectionListView.ChangedFilterItem(FTM.Shared.GlobalStrings.SavedList, _presenter.peopleFilterDialog.FilterList?.ToList() ?? new List<int>(), _presenter.peopleFilterDialog.FilterList?.Count ?? 0);

                }
            }
        }

        public bool UseQuickSearchDuplicates
        {
            get
            {
                return _useQuickSearchDuplicates;
            }
            internal set
            {
                _useQuickSearchDuplicates = value;
            }
        }

        /// <summary>
        /// Besides the label, this name is passed to the merge command creator when the merge runs.
        /// </summary>
        public string SourceFileName
        {
            get
            {
                return _sourceFileName;
            }
            set
            {
                _sourceFileName = value;
                lblSourceFileName.Text = value;
            }
        }

        //called when a MergeDisplayItem user control dispatches a 'change' event, when the flag (the drop down choice) has changed on one or more of the facts for the current person
        void m_mergeOptionChangedEvent(MergeDisplayItem mergeFact)
        {
            // Rebuilds the whole merge record for the current person from the panel's present
            // controls, so the manager always holds every fact and note choice, not just the one
            // that changed. Setting the combo boxes back to 0 re-enters their handlers, which
            // return early at index 0. The flag makes a later Accept All ask before it overwrites
            // these hand-made choices.
            _presenter.mergeManager.AddMergePerson(_currentMergePerson.MergePerson, _currentMergePerson.FTMPerson, GetCurrentMergeFacts(), GetCurrentMergeNotes());
            comboBoxRecordMergeOptions.SelectedIndex = 0;  //Set back to default because this option is shared with the record which just change
            comboBoxGlobalMergeOptions.SelectedIndex = 0;  //Set back to default because we may not have chosen the global option (quick fix we should look into further)

            _flagUserMadeChoice = true; //Clicking on the radio buttons in MergePerson will trip an "Accept all" warning.  We need to elvelate that warning when user interaction is confirmed
            SetupRadioButtons();
        }

        //all clicks on the merge button come through here and we check different states
        private void btnMerge_Click(object sender, EventArgs e)
        {
            // Stops before any merge state changes when the presenter reports too little free disk
            // space. The message names the root of the merge file's path.
            if (_presenter.CheckFreeDiskSpace() == false)
            {
                MessageBox.Show(String.Format(GlobalStrings.NotEnoughSpaceToMerge, Path.GetPathRoot(_presenter.MergeDataService.FileName)), GlobalStrings.Merge, MessageBoxButtons.OK);
                return;
            }
            if (virtualItems != null)
            {
                // Rows stay bold until a flagged person has been viewed long enough for the timer
                // to tick, so any bold row means unreviewed conflicts. The user can choose not to
                // continue.
                if (virtualItems.Any(listViewItem => listViewItem.Value.Font.Bold)) //do any sharing candidates (flagged people) need attention?
                {
                    if (MessageBox.Show(GlobalStrings.AreYouSureYouWantToMergeBeforeReviewingAllOfTheRecordsMarkedForReview, GlobalStrings.Merge, MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        return;
                    }
                }
            }
            
            // The manager learns the person scope and the mode from the options page before the
            // merge runs.
            _presenter.mergeManager.MergingEntireFile = rbIncludeAllPeople.Checked;
            _presenter.mergeManager.AppendingFile = rbAppend.Checked;

            // The whole merge runs inside one merge command created for the source file name. It
            // is disposed when the block ends, whether the merge succeeded or not.
            using (FtmData.Commands.CommandCreators.MergeCommandCreator.Create<FtmData.Commands.Person.CommandMerge>(SourceFileName))
            {
                if (rbAppend.Checked)
                {
                    //add in all of the facts for the filter list of people
                    foreach (int i in _presenter.peopleFilterDialog.FilterList)
                    {
                        // Append mode skips matching. Every filtered person is added with no host
                        // person, and all of their facts are kept, each as Preferred or Alternate
                        // according to its own IsPreferred.
                        IPerson person = _presenter.MergeDataService.People.Get(i);
                        var relationshipFacts = person.Facts.GetAll().Select(fact => new MergeFact { fact = fact, flag = MergeFlag.KeepAll | (fact.IsPreferred ? MergeFlag.Preferred : MergeFlag.Alternate) }).ToList();
                        _presenter.mergeManager.AddMergePerson(person, null, relationshipFacts, new List<MergeNote>());
                    }

                    // The count passed is the number of filtered people, since append mode never
                    // builds the review list.
                    _mergeCompleted = _presenter.PerformMerge(_presenter.peopleFilterDialog.FilterList.Count);   //do the actual merge
                }
                else
                {
                    // In merge mode the count comes from the review list, whose records were
                    // registered as each row was built.
                    _mergeCompleted = _presenter.PerformMerge(listViewMergePeople.Items.Count);
                }
            }

            // DialogResult is set to OK only when the manager reports success. The form closes in
            // every case.
            if (_presenter.mergeManager.MergeResult == true)
            {
                this.DialogResult = DialogResult.OK;
            }

            Close();
        }

        /// <summary>
        /// Handles both radio buttons of the pair, because checking one unchecks the other and
        /// raises this event.
        /// </summary>
        private void rbIncludeSelectedPeople_CheckedChanged(object sender, EventArgs e)
        {
            btnLaunchPeopleFilter.Enabled = rbIncludeSelectedPeople.Checked;
            if(rbIncludeSelectedPeople.Checked)
            {
                //The filter list must be wiped between merge requests because it is a local variable and the user may merge to different files in this same instance of the application.
                _presenter.peopleFilterDialog.FilterList = null;        //clear the filter list.  This listens to the manager DidChange event and if there is an existing filter, it is unapplied.
                // When "selected people" is chosen, the filter is cleared and the dialog is opened
                // straight away.
                if (_presenter.peopleFilterDialog.ShowDialog() == DialogResult.OK)   //don't bother to show dialog until we try for the first time.
                {
                    // Confirming an empty filter switches back to all people. That re-enters this
                    // handler with the box unchecked, which restores every ID. For example, OK
                    // with 0 people ends with FilterList holding all merge-file IDs.
                    if (_presenter.peopleFilterDialog.FilterList.Count <= 0)
                    {
                        rbIncludeAllPeople.Checked = true;
                    }
                }
                else
                {
                    // On cancel, every ID is restored and the selection reverts to all people, so
                    // no half-set filter remains.
                    _presenter.peopleFilterDialog.FilterList = ((FtmData.DataManager)_presenter.MergeDataService).NextDB.DbPersonManager.GetAllIDs();
                    rbIncludeAllPeople.Checked = true;
                }
            }
            else
            {
                // Reached when "all people" is chosen. The filter is reset to every person ID in
                // the merge file.
                _presenter.peopleFilterDialog.FilterList = ((FtmData.DataManager)_presenter.MergeDataService).NextDB.DbPersonManager.GetAllIDs();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The empty MatchScore marks that this instance no longer has a valid current person,
            // in case its handlers run again.
            _currentMergePerson = new MatchScore();   //FIX so we can tell this instance of This form no longer has a valid currentMergePerson
            _presenter.Dispose();
            _presenter = null;
            this.Close(); 
            this.Dispose(true); 

        }

        /// <summary>
        /// Turns a virtual row index, which counts header rows, into an index in _peopleList by
        /// subtracting the headers above it. With headers {Flagged:0, Merged:3, New:6}, row 4
        /// passes two headers and becomes index 2. A header row itself stops the count, so row 3
        /// also gives 2, the first person under that header.
        /// </summary>
        private int RemoveOffset(int selectedIndex)
        {
            int offset = 0;
            foreach (ListViewMergePeopleGroup group in headers.Keys)
            {
                if (headers[group] == selectedIndex)
                {
                    break;
                }

                if (headers[group] < selectedIndex)
                {
                    offset++;
                }
            }

            selectedIndex -= offset;
            return selectedIndex;
        }

        private void listViewMergePeople_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The timer restarts for each newly selected person, so only a row viewed for its full
            // interval loses its bold.
            _flaggedPersonNameTimer.Stop();

            if (listViewMergePeople.SelectedIndices.Count != 0)
            {                
                // Selection indexes are virtual, so header rows are removed before _peopleList is
                // used. Selecting a header therefore shows the first person of that group.
                int SelectedIndex = RemoveOffset(listViewMergePeople.SelectedIndices[0]);

                MatchScore mScore = GetMatchScoreFromIndex(SelectedIndex);
                if (mScore.MergePerson != null)
                {
                    // The fact panel is rebuilt before _currentMergePerson changes, so anything
                    // ShowPerson does while rebuilding does not yet see the new person.
                    ShowPerson(mScore.MergePerson.ID);
                
                    _currentMergePerson = mScore;
                    UpdatePedigree(mScore);
                    _flaggedPersonNameTimer.Start();
                }
                else
                {
                    // A tag without a merge person clears the fact panel and the current person,
                    // so later actions do not act on a stale person.
                    factPanel1.Controls.Clear();
                    _currentMergePerson = new MatchScore();
                }
            }
        }

        private void trackBar1_ValueChanged(object sender, EventArgs e)
        {
            // The two handlers set each other's control. The exchange stops after one round
            // because setting a control to the value it already holds raises no further change.
            // Both controls allow 200 to 1000.
            numericUpDown1.Value = trackBar1.Value;
            trackBarValue = trackBar1.Value;
        }

        private void numericUpDown1_ValueChanged(object sender, EventArgs e)
        {
            trackBar1.Value = (int)numericUpDown1.Value;
            trackBarValue = trackBar1.Value;
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            if (CanGoForward)
            {
                tabControl1.SelectTab(tabControl1.SelectedIndex + 1);
            }
        }

        bool CanGoForward
        {
            get
            {
                // The Controls of a TabControl are its pages. Next can move on from any page
                // except the last; here that means from the options page (0) to the review page
                // (1).
                return (tabControl1.SelectedIndex < tabControl1.Controls.Count - 1);
            }
        }
        
        bool CanGoBack
        {
            get
            {
                return tabControl1.SelectedIndex > 0;
            }
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            if (CanGoBack)
            {
                tabControl1.SelectTab(tabControl1.SelectedIndex - 1);
            }
        }

        /// <summary>
        /// Lists the _peopleList indexes of one group. The group's own header gives the start, and
        /// the next header gives an exclusive end, after both are mapped through RemoveOffset. With
        /// headers {Flagged:0, Merged:3}, Flagged yields low 0 and high 2, so indexes 0 and 1. The
        /// last group runs to the end of _peopleList, and a group with no header gives an empty
        /// list.
        /// </summary>
        private List<int> GetGroupItems(ListViewMergePeopleGroup group)
        {
            List<int> result = new List<int>();
            int lowBound = -1;
            int highBound = -1;
            foreach (ListViewMergePeopleGroup g in headers.Keys)
            {
                if (g == group)
                {
                    lowBound = headers[g];
                }
                else if (lowBound >= 0)
                {
                    highBound = headers[g];
                    break;
                }
            }

            if (highBound < 0)
            {
                highBound = _peopleList.Count;
            }
            else
            {
                highBound = RemoveOffset(highBound);
            }

            if (lowBound >= 0)
            {
                lowBound = RemoveOffset(lowBound);
                for (int i = lowBound; i < highBound; i++)
                {
                    result.Add(i);
                }
            }
            return result;
        }

        /// <summary>
        /// On the review page Merge replaces Next and the name-sort controls are shown. On the
        /// options page the reverse applies.
        /// </summary>
        void UpdateNavButtons()
        {
            btnBack.Enabled = CanGoBack;
            btnNext.Enabled = CanGoForward;

            ShowSortUI(false);

            if (tabControl1.SelectedTab == tabPage1)
            {
                btnMerge.Visible = btnMerge.Enabled = true;
                btnNext.Visible = false;
                ShowSortUI(true);
            }
            else
            {
                btnNext.Visible = true;
                btnMerge.Visible = false;
            }
        }

        void ShowSortUI(bool show)
        {
            this.label9.Visible = show;
            this.comboBox1.Visible = show;
        }
                
        private void btnMergeToOther_Click(object sender, EventArgs e)
        {
            if (listViewMergePeople.SelectedIndices.Count > 0)
            {
                // The row is found through its _peopleList index, and its tag holds the current
                // pairing of merge person and host person.
                int selectedIndex = RemoveOffset(listViewMergePeople.SelectedIndices[0]);

                ListViewItem SelectedItem = GetListViewItemFromIndex(selectedIndex);
                MatchScore oldHost = (MatchScore)SelectedItem.Tag;

                List<IPerson> listFtmPeople = new List<IPerson>();
                // Offers every host person that some other row is already paired with. A host
                // shared by several rows appears once for each of them.
                foreach (ListViewItem item in virtualItems.Values)
                {
                    MatchScore mScore = (MatchScore)item.Tag;
                    if (mScore.FTMPerson != null)
                    {
                        if (oldHost.FTMPerson != mScore.FTMPerson)
                        {
                            listFtmPeople.Add(mScore.FTMPerson);
                        }
                    }
                }

                IPerson newHost = _presenter.SelectHostPerson(oldHost.FTMPerson, listFtmPeople);
                if (newHost != null)
                {
                    // Nothing changes when the user picks no one, or picks the same host again.
                    if (!EqualityComparer<IPerson>.Default.Equals(newHost, oldHost.FTMPerson))
                    {
                        oldHost.FTMPerson = newHost;
                        // The tag is stored back so that later reads of this row see the new host.
                        SelectedItem.Tag = oldHost;

                        bool hadConflicts = false;
                        // The merge record is recomputed against the new host. Conflicting facts
                        // flag the row for review; otherwise it is filed as Merged.
                        _presenter.mergeManager.AddMergePerson(oldHost.MergePerson, oldHost.FTMPerson, _presenter.GetMergeFacts(oldHost.FTMPerson, oldHost.MergePerson, out hadConflicts), new List<MergeNote>());
                        // PeopleListItem is a struct, so the changed copy has to be written back
                        // into the list.
                        var listItem = _peopleList[selectedIndex];
                        listItem.group = hadConflicts ? ListViewMergePeopleGroup.Flagged : ListViewMergePeopleGroup.Merged;
                        _peopleList[selectedIndex] = listItem;
                        SelectedItem.ImageIndex = (int)listItem.group;
                        ShowPerson(oldHost.MergePerson.ID);
                    }
                }
                // The group may have changed, so the list is re-sorted to move the row under its
                // new header and to rebuild the header positions.
                SortPeopleList(_formatString);
                UpdateNavButtons();
                listViewMergePeople.Invalidate();
            }
        }

        private void btnDetachSourcePerson_Click(object sender, EventArgs e)
        {
            if (listViewMergePeople.SelectedIndices.Count > 0)
            {
                int selectedIndex = RemoveOffset(listViewMergePeople.SelectedIndices[0]);
                ListViewItem SelectedItem = GetListViewItemFromIndex(selectedIndex);

                // Clearing the host and the score turns the row into a plain new person. The tag
                // and the _peopleList entry are both updated so the icon and the sort agree.
                MatchScore detachedHost = (MatchScore)SelectedItem.Tag;
                detachedHost.FTMPerson = null;
                detachedHost.Score = 0;
                SelectedItem.Tag = detachedHost;

                SelectedItem.ImageIndex = (int)ListViewMergePeopleGroup.New;
                var listItem = _peopleList[selectedIndex];
                listItem.group = ListViewMergePeopleGroup.New;
                _peopleList[selectedIndex] = listItem;

                
                bool hadConflicts;
                // The merge record is re-registered with no host, using facts computed against
                // nothing.
                _presenter.mergeManager.AddMergePerson(_currentMergePerson.MergePerson, null, _presenter.GetMergeFacts(null, _currentMergePerson.MergePerson, out hadConflicts), new List<MergeNote>());

                SortPeopleList(_formatString);
                UpdateNavButtons();
                listViewMergePeople.Invalidate();
                SelectedItem.EnsureVisible();
            }
        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            // Right-clicking with nothing selected opens no menu. New rows can be paired with a
            // host person; matched rows can be detached instead. Remove is offered for both.
            if (listViewMergePeople.SelectedIndices.Count > 0)
            {
                int selectedIndex = RemoveOffset(listViewMergePeople.SelectedIndices[0]);

                if (GetListViewItemFromIndex(selectedIndex).ImageIndex == (int)ListViewMergePeopleGroup.New)
                {
                    this.mergeWithPersonFromHoToolStripMenuItem.Visible = true;
                    this.removePersonFromMergeToolStripMenuItem.Visible = true;
                    this.detachSourcePersonToolStripMenuItem.Visible = false;
                }
                else
                {
                    this.mergeWithPersonFromHoToolStripMenuItem.Visible = false;
                    this.removePersonFromMergeToolStripMenuItem.Visible = true;
                    this.detachSourcePersonToolStripMenuItem.Visible = true;
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void sourcePersonOnlyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            btnDetachSourcePerson_Click(sender, e);
        }

        private void removePersonFromMergeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listViewMergePeople.SelectedIndices.Count > 0)
            {
                int index = RemoveOffset(listViewMergePeople.SelectedIndices[0]);
                MatchScore mScore = GetMatchScoreFromIndex(index);
                // The row's entry, its list entry and one virtual slot are taken away, and the
                // person's record is removed from the merge manager, so the person is not merged.
                virtualItems.Remove(mScore.MergePerson.ID);
                _peopleList.RemoveAt(index);
                this.listViewMergePeople.VirtualListSize--;
                listViewMergePeople.Invalidate();

                _presenter.mergeManager.RemoveMergePerson(_currentMergePerson.MergePerson.ID);
                SortPeopleList(_formatString);
            }
        }

        private void mergeWithPersonFromHoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            btnMergeToOther_Click(sender, e);
        }

        private void rbDiffsAsAlt_CheckedChanged(object sender, EventArgs e)
        {
            MergeFlag mFlag = MergeFlag.KeepAll;
            SetPersonMergeFactOptions(mFlag);
        }

        private void rbDiscardDifferences_CheckedChanged(object sender, EventArgs e)
        {
            MergeFlag mFlag = MergeFlag.KeepAll;
            SetPersonMergeFactOptions(mFlag);
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 uses the "R" name format and index 1 uses "G". Re-sorting also rewrites
            // every row's text in the new format.
            switch (comboBox1.SelectedIndex)
            {
                case 0:
                    _formatString = "R";
                    break;
                case 1:
                    _formatString = "G";
                    break;
            }
            SortPeopleList(_formatString);
        }

        public void ShowPerson(PersonID mergePersonID)
        {
            // The list's selection handler is detached while the panel is rebuilt, so selection
            // changes made during the rebuild do not start a nested ShowPerson.
            EnableButtonEvents(false);

            // Each old control is unhooked and disposed. Disposing a child also removes it from
            // the panel, so Controls[0] keeps moving forward until the panel is empty.
            while (factPanel1.Controls.Count > 0)
            {
                Control factCtrl = factPanel1.Controls[0];
                if (factCtrl is MergeDisplayItem)
                {
                    (factCtrl as MergeDisplayItem).mergeOptionChangedEvent -= m_mergeOptionChangedEvent;
                }
                else if (factCtrl is MergeNoteControl)
                {
                    (factCtrl as MergeNoteControl).MergeNoteModified -= noteCtrl_MergeNoteModified;
                }
                factCtrl.Dispose();  //the panel stores these usercontrols in a weak reference so they need to be disposed manually.
            }
            factPanel1.Controls.Clear();

            List<UserControl> uctrls = _presenter.CreateMergeFactControls(mergePersonID);
            // Every control returned here is cast to MergeDisplayItem, so any other control type
            // would throw. Each control is hooked so that a changed choice updates the merge
            // manager.
            foreach (MergeDisplayItem dispItem in uctrls)
            {
                dispItem.mergeOptionChangedEvent += m_mergeOptionChangedEvent;
                dispItem.Width = factPanel1.Width - 18;
                dispItem.Dock = DockStyle.Top;
            }

            List<UserControl> notectrls = _presenter.CreateMergeNoteControls(mergePersonID);
            foreach (MergeNoteControl noteCtrl in notectrls)
            {
                noteCtrl.MergeNoteModified += noteCtrl_MergeNoteModified;
                noteCtrl.Width = factPanel1.Width - 18;
                noteCtrl.Dock = DockStyle.Top;
            }

            // The right padding reserves room for the vertical scroll bar while the controls are
            // added, and is taken away again afterwards.
            int width = SystemInformation.VerticalScrollBarWidth;   //temporary fix for hidden horizontal scroll bar
            factPanel1.Padding = new Padding(0, 0, width, 0);

            factPanel1.Controls.AddRange(notectrls.ToArray());
            factPanel1.Controls.AddRange(uctrls.ToArray());   //if we do add note(s) 'after' facts UI, we'll want to make sure those notes are scooted to the top of the panel.
            factPanel1.Padding = new Padding(0, 0, 0, 0);

            if(listViewMergePeople.SelectedIndices.Count != 0)
            {
                int selectedIndex = RemoveOffset(listViewMergePeople.SelectedIndices[0]);

                btnDetachSourcePerson.Visible = true;
                // Detach makes sense only for a person matched to a host, so the button is hidden
                // for rows in the New group.
                if (GetListViewItemFromIndex(selectedIndex).ImageIndex == (int)ListViewMergePeopleGroup.New)
                {
                    btnDetachSourcePerson.Visible = false;
                }
            }
            
            SetupRadioButtons();

            // The handler is reattached only once the panel is complete.
            EnableButtonEvents(true);
        }

        //we need to do a full refresh when the note is edited.  It is possible that a host field that previously had value is being blown away and now it has data or vice versa
        void noteCtrl_MergeNoteModified(object sender, FTM.Shared.EventArgs<MergeNote> e)
        {
            // Rebuilds the merge record from all of the panel's facts and notes, as fact changes
            // do. Unlike fact changes, it does not set the flag that makes Accept All ask for
            // confirmation.
            _presenter.mergeManager.AddMergePerson(_currentMergePerson.MergePerson, _currentMergePerson.FTMPerson, GetCurrentMergeFacts(), GetCurrentMergeNotes());
            comboBoxRecordMergeOptions.SelectedIndex = 0;  //Set back to default because this option is shared with the record which just change
            comboBoxGlobalMergeOptions.SelectedIndex = 0;  //Set back to default because we may not have chosen the global option (quick fix we should look into further)

            SetupRadioButtons();
        }

        /// <summary>
        /// Looks only at fact controls that have a host fact. It takes the flag of the first such
        /// fact and then checks whether every later one carries that same flag.
        /// </summary>
        private void SetupRadioButtons()  //not applicable when there is no host fact to compare with
        {
            MergeFlag mergeFlag = MergeFlag.Invalid;
            bool allSame = true;

            foreach (Control control in factPanel1.Controls)
            {
                FileMergeFactCtrl fact = control as FileMergeFactCtrl;
                if (fact != null)
                {
                    if(fact.HostFact != null)
                    {
                        // The XOR is 0 only while mergeFlag is still Invalid, which means no fact
                        // with a host fact has been seen yet. With flags A, A, B, mergeFlag
                        // becomes A and allSame turns false at the third fact.
                        if ((mergeFlag ^ MergeFlag.Invalid) == 0)
                        {
                            mergeFlag = fact.ResultFact.flag;
                        }
                        else
                        {
                            if (allSame == true)
                            {
                                if (mergeFlag != fact.ResultFact.flag)
                                {
                                    allSame = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The flag prevents a second subscription. A handler attached twice would run ShowPerson
        /// twice for each selection.
        /// </summary>
        private void EnableButtonEvents(bool enable)
        {
            if (enable)
            {
                if(_buttonEventsEnabled == false)
                {
                    listViewMergePeople.SelectedIndexChanged += listViewMergePeople_SelectedIndexChanged;
                    _buttonEventsEnabled = true;
                }
            }
            else
            {
                // Removing a handler that is not attached does nothing, so disabling needs no
                // check.
                listViewMergePeople.SelectedIndexChanged -= listViewMergePeople_SelectedIndexChanged;
                _buttonEventsEnabled = false;
            }
        }

        /// <summary>
        /// The radio texts show which side's differences are saved or discarded. The opposite label
        /// is used: Import when the host side is kept.
        /// </summary>
        private void AcceptAll(bool host)
        {
            rbSaveDifferences.Text = string.Format(GlobalStrings.SaveDifferencesAsAlternateFacts, host ? GlobalStrings.Import : GlobalStrings.Host);
            rbDiscardDifferences.Text = string.Format(GlobalStrings.DiscardDifferences, host ? GlobalStrings.Import : GlobalStrings.Host);

            rbSaveDifferences.Checked = true;
            panelGlobalOptions.Visible = true;
            // The handler is called directly because setting Checked to true when it is already
            // true raises no CheckedChanged.
            rbSaveDifferences_CheckedChanged(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Applies one flag to every fact and relationship of the selected person in the merge
        /// manager, then makes the fact panel show the result.
        /// </summary>
        private void SetPersonMergeFactOptions(MergeFlag mFlag)
        {
            if (listViewMergePeople.SelectedIndices.Count > 0)
            {
                int selectedIndex = RemoveOffset(listViewMergePeople.SelectedIndices[0]);
                ListViewItem SelectedItem = GetListViewItemFromIndex(selectedIndex);
                MatchScore person = (MatchScore)SelectedItem.Tag;
                // Deselecting and then reselecting raises SelectedIndexChanged again, which runs
                // ShowPerson so the panel shows the new flags.
                SelectedItem.Selected = false;
                _presenter.mergeManager.SetAllMergeFactOptions(person.MergePerson.ID, mFlag);
                _presenter.SetAllMergeRelationshipOptions(person.MergePerson.ID, mFlag);
                if (selectedIndex >= 0)
                {
                    SelectedItem.Selected = true;
                }
            }
        }

        /// <summary>
        /// Builds one review row and records it in virtualItems and _peopleList. Both must already
        /// exist, as they do once UpdatePeopleList or UpdatePeopleListUseQuickSearch has created
        /// them just before asking the presenter for matches. The merge record is registered with
        /// the merge manager here, so every listed person has a record before any row is viewed.
        /// The caller still has to call SortPeopleList afterwards to build the header rows.
        /// </summary>
        public ListViewItem SetupPersonListViewItem(MatchScore mScore)
        {
            ListViewItem item = new ListViewItem();
            item.Text = mScore.MergePerson.Name.ToString(_formatString);
            item.Tag = mScore;
            item.Name = mScore.MergePerson.ID.ToString();

            bool hadConflicts = false;

            // Compares against the cached threshold, where a score equal to it counts as a match.
            // With a threshold of 400, a score of 400 is a match and 399 is not. A matched person
            // with conflicting facts is flagged; otherwise the person is filed as merged.
            if (!(mScore.Score < trackBarValue))  //there is a candidate of significance
            {
                List<MergeNote> basicNoteList = _presenter.GetMergeNotes(mScore.FTMPerson, mScore.MergePerson);
                List<MergeFact> factList = _presenter.GetMergeFacts(mScore.FTMPerson, mScore.MergePerson, out hadConflicts);
                _presenter.mergeManager.AddMergePerson(mScore.MergePerson, mScore.FTMPerson, factList, basicNoteList);                

                item.ImageIndex = hadConflicts ? (int)ListViewMergePeopleGroup.Flagged : (int)ListViewMergePeopleGroup.Merged;
            }
            else if ((mScore.Score < trackBarValue))  //add merge persons as best as we can in this case.  This will go in 'New' group
            {
                // Below the threshold the host candidate is dropped. Facts and notes are computed
                // against no host, and the person goes in the New group.
                item.ImageIndex = (int)ListViewMergePeopleGroup.New;

                List<MergeNote> basicNoteList = _presenter.GetMergeNotes(null, mScore.MergePerson);
                _presenter.mergeManager.AddMergePerson(mScore.MergePerson, null, _presenter.GetMergeFacts(null, mScore.MergePerson, out hadConflicts), basicNoteList);

                // The tag is replaced by a fresh MatchScore holding only the merge person with
                // score 0, so the weak candidate is no longer attached to the row.
                IPerson p = mScore.MergePerson;
                mScore = new MatchScore();
                mScore.FTMPerson = null;
                mScore.MergePerson = p;
                mScore.Score = 0;
                item.Tag = mScore;
            }
            // Image index 0 is Flagged. Bold marks the row as not yet reviewed until the flag
            // timer clears it.
            if (item.ImageIndex == 0)
            {
                item.Font = new Font(item.Font, FontStyle.Bold);
            }
            
            virtualItems.Add(mScore.MergePerson.ID, item);

            //Note: structure needed to store data without additional lookups to speed up sort
            PeopleListItem peopleItem;
            // The group is read back from ImageIndex, which works because image indexes and group
            // values are the same numbers.
            peopleItem.person = mScore.MergePerson;
            peopleItem.group = (ListViewMergePeopleGroup)item.ImageIndex;
            _peopleList.Add(peopleItem);

            return item;
        }

        private void UpdatePeopleListUseQuickSearch(List<IPerson> people)
        {
            // All row state is recreated so that rows from an earlier visit to this page are not
            // kept. The presenter then fills it through SetupPersonListViewItem, and the sort adds
            // the header rows.
            virtualItems = new Dictionary<PersonID, ListViewItem>();
            _peopleList = new List<PeopleListItem>();
            _presenter.GetMatchedQuickList(people);
            
            SortPeopleList(_formatString);
        
            EnableButtonEvents(true);
            UpdateNavButtons();
        }

        private void UpdatePeopleList(List<IPerson> people)
        {
            // Same flow as the quick-search variant, but the full matching call is used.
            virtualItems = new Dictionary<PersonID, ListViewItem>();
            _peopleList = new List<PeopleListItem>();
            _presenter.GetMatchedList(people);
            SortPeopleList(_formatString);

            EnableButtonEvents(true);
            UpdateNavButtons();
        }

        //Sort the people based on the group they are in and by the name
        private void SortPeopleList(string format)
        {
            // The selected merge person is remembered before sorting, because sorting moves rows
            // and changes indexes.
            IPerson selectedMPerson = _currentMergePerson.MergePerson;
            List<IComparer<PeopleListItem>> comparers = new List<IComparer<PeopleListItem>>();

            PeopleListGroupComparer groupComparer = new PeopleListGroupComparer();

            comparers.Add(new PeopleListPersonNameComparer(format));

            // The group comparer is passed first and the name comparer after it, giving group
            // order first and name order within each group.
            CompoundComparer<PeopleListItem> cmp = new CompoundComparer<PeopleListItem>(groupComparer, comparers.ToArray());
            _peopleList.Sort(cmp);

            // Header rows are inserted wherever the group changes, and each insertion pushes later
            // rows down by one. Groups [F,F,M,M,N] give F at row 0, M at 2+1=3 and N at 4+2=6, for
            // 8 virtual rows in all.
            headers.Clear();
            ListViewMergePeopleGroup previous = ListViewMergePeopleGroup.Invalid;
            int Offset = 0;
            for (int i = 0; i < _peopleList.Count; i++)
            {
                if (previous == ListViewMergePeopleGroup.Invalid || _peopleList[i].group != previous)
                {
                    previous = _peopleList[i].group;
                    headers.Add(previous, i + Offset);
                    Offset++;
                }                
            }

            // Every row's text is rewritten so that a change of name format shows up even for rows
            // whose position did not change.
            foreach (PeopleListItem peopleItem in _peopleList)
            {
                ListViewItem item = virtualItems[peopleItem.person.ID];
                MatchScore mScore = (MatchScore)item.Tag;
                item.Text = mScore.MergePerson.Name.ToString(format);
                virtualItems[peopleItem.person.ID] = item;
            }

            // The virtual size counts people plus one row per header. RetrieveVirtualItem tells
            // the two kinds of row apart.
            listViewMergePeople.VirtualListSize = _peopleList.Count + headers.Count;   //allow virtual spots for the groups headers            
            listViewMergePeople.Invalidate();
            
            if (selectedMPerson != null)
            {
                try
                {
                    // Clearing and then adding the index moves the selection to the person's new
                    // row after the sort. Any exception is ignored, leaving the list without a
                    // selection.
                    listViewMergePeople.SelectedIndices.Clear();  //this is the only way to get focus to move or stay
                    int Index = GetIndexFromPersonID(selectedMPerson.ID);
                    listViewMergePeople.SelectedIndices.Add(Index);
                    listViewMergePeople.EnsureVisible(Index);

                }
                catch { /*some strange edge case occurs.. who cares.. Just move on*/ }
            }
        }

        /// <summary>
        /// Collects the current choice from each fact control, in panel order.
        /// m_mergeOptionChangedEvent rebuilds the merge record from this list.
        /// </summary>
        private List<MergeFact> GetCurrentMergeFacts()
        {
            List<MergeFact> result = new List<MergeFact>();

            foreach (Control control in factPanel1.Controls)
            {
                MergeDisplayItem mdi = control as MergeDisplayItem;
                if (mdi != null)
                {
                    result.Add(mdi.ResultFact);
                }
            }
            return result;
        }

        /// <summary>
        /// Collects the note results from the panel, just as the fact collector does for facts.
        /// </summary>
        private List<MergeNote> GetCurrentMergeNotes()
        {
            List<MergeNote> result = new List<MergeNote>();

            foreach (Control control in factPanel1.Controls)
            {
                MergeNoteControl mnc = control as MergeNoteControl;
                if (mnc != null)
                {
                    result.Add(mnc.ResultNote);
                }
            }
            return result;
        }

        private void UpdatePedigree(MatchScore mScore)
        {
            // A person without a host match can only be shown from the import side, so both radios
            // are disabled and import is forced.
            if (mScore.FTMPerson == null)
            {
                rbPedigreeImport.Enabled = false;
                rbPedigreeHost.Enabled = false;
                rbPedigreeImport.Checked = true;
            }
            else
            {
                rbPedigreeImport.Enabled = true;
                rbPedigreeHost.Enabled = true;
            }

            if (rbPedigreeHost.Checked)
            {
                if (mScore.FTMPerson == null)
                {
                    rbPedigreeImport.Checked = true;
                    UpdatePedigree(mScore);
                    return;
                }
                SubSelectPersonInfo sspi = new SubSelectPersonInfo();
                sspi.Person = mScore.FTMPerson;
                sspi.DisplayedFather = mScore.FTMPerson.Father;
                sspi.DisplayedMother = mScore.FTMPerson.Mother;

                // Only the first child is shown. The loop exits after reading it, and a person
                // with no children leaves DisplayedChild unset.
                foreach (IChild child in mScore.FTMPerson.GetChildren())
                {
                    sspi.DisplayedChild = child.Person;
                    break;
                }

                miniPed.SelectedPersonInfo(sspi);
            }
            else
            {
                // The import side shows the merge person, with parents and first child, when there
                // is one.
                if (mScore.MergePerson != null)
                {
                    SubSelectPersonInfo sspi = new SubSelectPersonInfo();
                    sspi.Person = mScore.MergePerson;
                    sspi.DisplayedFather = mScore.MergePerson.Father;
                    sspi.DisplayedMother = mScore.MergePerson.Mother;

                    foreach (IChild child in mScore.MergePerson.GetChildren())
                    {
                        sspi.DisplayedChild = child.Person;
                        break;
                    }

                    miniPed.SelectedPersonInfo(sspi);
                }
            }
        }

        private void btnLaunchPeopleFilter_Click(object sender, EventArgs e)
        {
            // A copy of the filter is kept so that cancelling the dialog puts the earlier
            // selection back. Confirming an empty filter switches back to all people.
            List<int> backup = new List<int>(_presenter.peopleFilterDialog.FilterList);
            if (_presenter.peopleFilterDialog.ShowDialog() == DialogResult.OK)
            {
                if (_presenter.peopleFilterDialog.FilterList.Count <= 0)
                {
                    rbIncludeAllPeople.Checked = true;
                }
            }
            else
            {
                _presenter.peopleFilterDialog.FilterList = backup;
            }
        }

        private void rbAppend_CheckedChanged(object sender, EventArgs e)
        {
            // Append mode does no review step. Merge becomes Finish and is usable at once, Next is
            // hidden, and the threshold controls are disabled because no matching is done.
            if (rbAppend.Checked)
            {
                btnMerge.Text = GlobalStrings.Finish;
            }
            else
            {
                btnMerge.Text = GlobalStrings.Merge;
            }
            btnMerge.Visible = btnMerge.Enabled = rbAppend.Checked;
            btnNext.Visible = btnNext.Enabled = !rbAppend.Checked;
            this.buttonAdvanced.Enabled = !rbAppend.Checked;
            this.groupBoxAdvanced.Enabled = !rbAppend.Checked;
            this.label7.Enabled = !rbAppend.Checked;
            this.label10.Enabled = !rbAppend.Checked;
            this.numericUpDown1.Enabled = !rbAppend.Checked;
            this.trackBar1.Enabled = !rbAppend.Checked;
        }

        private void cbTogglePedigree_CheckedChanged(object sender, EventArgs e)
        {
            rbPedigreeHost.Visible = rbPedigreeImport.Visible = miniPed.Visible = cbTogglePedigree.Checked;

            cbTogglePedigree.Text = cbTogglePedigree.Checked ? GlobalStrings.HidePEdigree : GlobalStrings.ViewPEdigree;
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab == tabPage1)
            {
                EnableButtonEvents(true);
                listViewMergePeople.SelectedIndices.Clear();
                // Row 0 is always a header, so row 1 is the first person. More than one row means
                // at least one header and one person exist.
                if (listViewMergePeople.Items.Count > 1)
                {
                    listViewMergePeople.SelectedIndices.Add(1);
                }
            }
            UpdateNavButtons();
        }

        private void tabControl1_Selecting(object sender, TabControlCancelEventArgs e)
        {
            if (e.TabPage == tabPage1)
            {
                try
                {
                    // Runs before the review page is shown. The list is built from the filter IDs,
                    // each resolved to a merge-file person, using quick-search matches when that
                    // option is set and full matching otherwise. Any exception is ignored, so the
                    // page can still open.
                    if (_useQuickSearchDuplicates)
                    {
                        UpdatePeopleListUseQuickSearch(_presenter.peopleFilterDialog.FilterList.ToList().ConvertAll<IPerson>(id => _presenter.MergeDataService.People.Get(id)));
                    }
                    else
                    {
                        UpdatePeopleList(_presenter.peopleFilterDialog.FilterList.ToList().ConvertAll<IPerson>(id => _presenter.MergeDataService.People.Get(id)));
                    }

                }
                catch { }

                // If the user cancelled the matching, the page switch is cancelled, the options
                // page is selected again and a message is shown.
                if (_presenter.CancelMerge)
                {
                    e.Cancel = true;
                    tabControl1.SelectedTab = tabPage2;
                    UpdateNavButtons();
                    MessageBox.Show(GlobalStrings.PeopleMatchCanceled, GlobalStrings.Cancel);
                }
            }
        }
        #endregion MergeWizard Properties and Methods

        #region MergeWizard Form Event Handling Methods
        private void btnHelp_Click(object sender, EventArgs e)
        {
            HelpUtility.ShowHelp(helpProvider.HelpNamespace,
                helpProvider.GetHelpNavigator(this),
                helpProvider.GetHelpKeyword(this));
        }
        #endregion MergeWizard Form Event Handling Methods

        #region MergeWizard Private Methods
        private void buttonAdvanced_Click(object sender, EventArgs e)
        {
            // Tag starts as the string "0" from the designer and is then replaced by the ints 1
            // and 0. Comparing through ToString works for both kinds of value. The group box is
            // enabled and opened to 100 pixels, or disabled and collapsed to 10.
            if (buttonAdvanced.Tag.ToString() == "0")
            {
                buttonAdvanced.Tag = 1;
                buttonAdvanced.Image = GlobalResources.advanced_up;
                groupBoxAdvanced.Enabled = true;
                groupBoxAdvanced.Height = 100;
            }
            else
            {
                buttonAdvanced.Tag = 0;
                buttonAdvanced.Image = GlobalResources.advanced_down;
                groupBoxAdvanced.Enabled = false;
                groupBoxAdvanced.Height = 10;
            }
        }

        private void listViewMergePeople_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            // The ListView asks for each visible row by virtual index. Out-of-range requests and
            // an empty people list fall through to a blank item.
            if (e.ItemIndex >= 0 && e.ItemIndex < listViewMergePeople.VirtualListSize && _peopleList.Count > 0)
            {
                int offset = 0;
                // A header row gets a bold item with the group's title and the configured colours.
                // Any other row counts the headers above it, so that the right _peopleList index
                // can be found.
                foreach (ListViewMergePeopleGroup group in headers.Keys)  //find if this is a group index or not
                {
                    if (headers[group] == e.ItemIndex)
                    {
                        e.Item = new ListViewItem(FormatGroupString(group));
                        e.Item.BackColor = Settings.Default.ControlColor;
                        e.Item.ForeColor = Settings.Default.ControlTextColor;
                        if (_headerFont == null)
                        {
                            _headerFont = new Font(e.Item.Font, FontStyle.Bold);
                        }
                        e.Item.Font = _headerFont;
                        break;  //message computed
                    }
                    else if (headers[group] < e.ItemIndex)
                    {
                        offset++;
                    }
                }

                // For example, with headers {Flagged:0, Merged:3}, row 4 has offset 2 and shows
                // _peopleList[2].
                if (e.Item == null)
                {
                    e.Item = GetListViewItemFromIndex(e.ItemIndex - offset);
                }
            }

            // The ListView must always receive an item, so a blank one fills any row that could
            // not be resolved.
            if (e.Item == null)
            {
                e.Item = new ListViewItem(String.Empty);
            }
        }

        private string FormatGroupString(ListViewMergePeopleGroup g)
        {
            switch (g)
            {
                case ListViewMergePeopleGroup.Flagged:
                    return FtmResearchProperties.Resources.MergeStatusFlagged;
                case ListViewMergePeopleGroup.Merged:
                    return FtmResearchProperties.Resources.MergeStatusMerged;
                case ListViewMergePeopleGroup.New:
                    return FtmResearchProperties.Resources.MergeStatusNew;
                case ListViewMergePeopleGroup.Resolved: 
                    return FtmResearchProperties.Resources.MergeStatusResolved;
            }

            // Invalid has no localized title, so it falls back to its enum name.
            return g.ToString();
        }

        private MatchScore GetMatchScoreFromIndex(int index)
        {
            // The index must already be a _peopleList index, not a virtual one. When the tag is
            // null an empty MatchScore is returned, and callers check its MergePerson for null.
            object tag = virtualItems[_peopleList[index].person.ID].Tag;
            if (tag != null)
            {
                return (MatchScore)tag;
            }

            return new MatchScore();
        }

        private ListViewItem GetListViewItemFromIndex(int index)
        {
            ListViewItem lvi;

            // Returns null when the person's entry has been removed from virtualItems, for example
            // after "remove person from merge".
            virtualItems.TryGetValue(_peopleList[index].person.ID, out lvi);

            return lvi;
        }

        /// <summary>
        /// Searches _peopleList from the start and converts the position to a virtual row. A person
        /// who is not found gives position 0, so the first person's row.
        /// </summary>
        private int GetIndexFromPersonID(PersonID pID)
        {
            int result = 0;

            for (int i = 0; i < _peopleList.Count; i++)
            {
                if (_peopleList[i].person.ID == pID)
                {
                    result = i;
                    break;
                }
            }

            return AddOffset(result);
        }

        /// <summary>
        /// Adds one for every header at or above the running row, moving down past each header in
        /// turn. Index 2 with headers {Flagged:0, Merged:3, New:6} passes Flagged (3), then Merged
        /// (4), and stops at New, giving row 4. This is the inverse of RemoveOffset.
        /// </summary>
        private int AddOffset(int index)
        {
            foreach (ListViewMergePeopleGroup group in headers.Keys)  //find if this is a group index or not
            {
                if (headers[group] <= index)
                {
                    index++;
                }
                else if (headers[group] > index)
                {
                    break;
                }
            }

            return index;
        }
        #endregion MergeWizard Private Methods

        /// <summary>
        /// Both pedigree radios share one handler, and one switch raises two CheckedChanged events
        /// (one unchecking, one checking). The flag makes the first event do the work and the
        /// second only reset the flag, so UpdatePedigree runs once per switch.
        /// </summary>
        bool _pedChanging;
        private void rbPedigree_CheckedChanged(object sender, EventArgs e)
        {
            if (!_pedChanging)
            {
                _pedChanging = true;
                // The pedigree view can be clicked only when it shows the import side.
                if (rbPedigreeImport.Checked)
                {
                    miniPed.Enabled = true;
                }
                else
                {
                    miniPed.Enabled = false;
                }
                UpdatePedigree(_currentMergePerson);
            }
            else
            {
                _pedChanging = false;
            }
        }

        private void comboBoxGlobalMergeOptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 means no global choice: the options panel is hidden and nothing else
            // happens. Index 1 keeps the host side and index 2 keeps the import side.
            panelGlobalOptions.Visible = false;
            if (comboBoxGlobalMergeOptions.SelectedIndex == 0)
            {
                return;
            }

            bool useHost = false;
            switch (comboBoxGlobalMergeOptions.SelectedIndex)
            {
                case 1:
                    useHost = true;
                    break;
                case 2:
                    useHost = false;
                    break;
            }

            // After any hand-made fact choice, the user must confirm before Accept All overwrites
            // it. Confirming clears the flag so the next global change does not ask again.
            if (_flagUserMadeChoice)
            {
                if (MessageBox.Show(string.Format(GlobalStrings.AcceptingAllDataWillCauseSomeOfYourPreviousChoicesToBeDiscarded, useHost ? GlobalStrings.Host : GlobalStrings.Import, useHost ? GlobalStrings.Import : GlobalStrings.Host), GlobalStrings.Warning, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    AcceptAll(useHost);
                    _flagUserMadeChoice = false;
                }
                else
                {
                    // Declining puts the combo back to index 0, which re-enters this handler and
                    // returns at the first check.
                    comboBoxGlobalMergeOptions.SelectedIndex = 0;
                }
            }
            else
            {
                AcceptAll(useHost);
            }
        }

        private void comboBoxRecordMergeOptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBoxRecordMergeOptions.SelectedIndex == 0)
            {
                return;
            }

            MergeFlag mFlag = MergeFlag.KeepAll;
            // The meaning of entries 1 and 2 depends on the MergeDefault setting. When it is 1
            // they add Alternate or Preferred to KeepAll; otherwise they add Discard or Replace.
            // Index 0 applies nothing.
            if (Settings.Default.MergeDefault == 1)
            {
                switch (comboBoxRecordMergeOptions.SelectedIndex)
                {
                    case 1:
                        mFlag |= MergeFlag.Alternate;
                        break;
                    case 2:
                        mFlag |= MergeFlag.Preferred;
                        break;
                }
            }
            else
            {
                switch (comboBoxRecordMergeOptions.SelectedIndex)
                {
                    case 1:
                        mFlag |= MergeFlag.Discard;
                        break;
                    case 2:
                        mFlag |= MergeFlag.Replace;
                        break;
                }
            }
            SetPersonMergeFactOptions(mFlag);
        }

        private void MergeWizard_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops the flag timer so it cannot tick against a form that is closing.
            _flaggedPersonNameTimer.Stop();
        }

        /// <summary>
        /// Also runs when rbDiscardDifferences is chosen, because that unchecks this button and
        /// raises this event.
        /// </summary>
        private void rbSaveDifferences_CheckedChanged(object sender, EventArgs e)
        {
            // The selection is taken as a _peopleList position before the re-sort moves rows, and
            // the fact panel is refreshed for whoever is at that position afterwards.
            int mScoreSelectedListViewItemIndex = -1;
            if (listViewMergePeople.SelectedIndices.Count > 0)
            {
                mScoreSelectedListViewItemIndex = RemoveOffset(listViewMergePeople.SelectedIndices[0]);
            }
            // Saving differences keeps all facts. They are kept as Preferred when global option 2
            // is chosen and as Alternate otherwise, and the flag goes to every person in the merge
            // manager.
            if (rbSaveDifferences.Checked)
            {
                MergeFlag mFlag = comboBoxGlobalMergeOptions.SelectedIndex == 2 ? (MergeFlag.Preferred | MergeFlag.KeepAll) : (MergeFlag.Alternate | MergeFlag.KeepAll);
                _presenter.mergeManager.SetAllMergeFactOptions(mFlag);
            }
            else
            {
                // Discarding uses Discard with global option 1 and Replace otherwise, each
                // combined with KeepAll.
                MergeFlag mFlag = comboBoxGlobalMergeOptions.SelectedIndex == 1 ? (MergeFlag.Discard | MergeFlag.KeepAll) : (MergeFlag.Replace | MergeFlag.KeepAll);
                _presenter.mergeManager.SetAllMergeFactOptions(mFlag);
            }

            // A global choice settles every conflict, so every Flagged row becomes Resolved in
            // both its icon and its _peopleList entry. The _peopleList entry is a struct copy that
            // has to be written back.
            List<int> indexList = GetGroupItems(ListViewMergePeopleGroup.Flagged);
            while (indexList.Count > 0)
            {
                GetListViewItemFromIndex(indexList[0]).ImageIndex = (int)ListViewMergePeopleGroup.Resolved;
                var item = _peopleList[indexList[0]];
                item.group = ListViewMergePeopleGroup.Resolved;
                _peopleList[indexList[0]] = item;
                indexList.RemoveAt(0);
            }

            // The changed groups move the rows, so the headers and the virtual size are rebuilt.
            SortPeopleList(_formatString);
            UpdateNavButtons();

            if (mScoreSelectedListViewItemIndex >= 0)
            {
                MatchScore selectedMatchScore = GetMatchScoreFromIndex(mScoreSelectedListViewItemIndex);
                ShowPerson(selectedMatchScore.MergePerson.ID);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && _headerFont != null)
            {
                _headerFont.Dispose();
                _headerFont = null;
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnMerge;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel factPanel1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbIncludeSelectedPeople;
        private System.Windows.Forms.RadioButton rbIncludeAllPeople;
        private System.Windows.Forms.Label lblSourceFileName;
        private System.Windows.Forms.Label lblHostFileName;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.RadioButton rbAppend;
        private System.Windows.Forms.RadioButton rbMerge;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ListView listViewMergePeople;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.TrackBar trackBar1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem mergeWithPersonFromHoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem detachSourcePersonToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sourcePersonOnlyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sourcePersonAndAllAncestorsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sourcePersonAndAllDeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removePersonFromMergeToolStripMenuItem;
        private MergeWizardMiniNav miniPed;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnDetachSourcePerson;
        private System.Windows.Forms.Button btnMergeToOther;
        private System.Windows.Forms.Button btnLaunchPeopleFilter;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.CheckBox cbTogglePedigree;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.HelpProvider helpProvider;
        private System.Windows.Forms.ToolTip toolTipNextButton;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.GroupBox groupBoxAdvanced;
        private System.Windows.Forms.Button buttonAdvanced;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.RadioButton rbPedigreeHost;
        private System.Windows.Forms.RadioButton rbPedigreeImport;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBoxRecordMergeOptions;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.ComboBox comboBoxGlobalMergeOptions;
        private System.Windows.Forms.Panel panelGlobalOptions;
        private System.Windows.Forms.RadioButton rbDiscardDifferences;
        private System.Windows.Forms.RadioButton rbSaveDifferences;

        /// <summary>
        /// Builds the layout. tabPage2 is added before tabPage1, so the options page is tab 0 and
        /// the review list is tab 1, which CanGoForward, UpdateNavButtons and the tab handlers
        /// depend on. The people list runs in virtual mode, with one column and no header, and gets
        /// its rows from RetrieveVirtualItem. The threshold slider and the spin box share the range
        /// 200 to 1000 and start at 400.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MergeWizard));
            this.btnMerge = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.buttonAdvanced = new System.Windows.Forms.Button();
            this.groupBoxAdvanced = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            this.label10 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rbMerge = new System.Windows.Forms.RadioButton();
            this.rbAppend = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label8 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnLaunchPeopleFilter = new System.Windows.Forms.Button();
            this.rbIncludeAllPeople = new System.Windows.Forms.RadioButton();
            this.rbIncludeSelectedPeople = new System.Windows.Forms.RadioButton();
            this.lblSourceFileName = new System.Windows.Forms.Label();
            this.lblHostFileName = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.panelGlobalOptions = new System.Windows.Forms.Panel();
            this.rbDiscardDifferences = new System.Windows.Forms.RadioButton();
            this.rbSaveDifferences = new System.Windows.Forms.RadioButton();
            this.comboBoxRecordMergeOptions = new System.Windows.Forms.ComboBox();
            this.label13 = new System.Windows.Forms.Label();
            this.btnMergeToOther = new System.Windows.Forms.Button();
            this.btnDetachSourcePerson = new System.Windows.Forms.Button();
            this.cbTogglePedigree = new System.Windows.Forms.CheckBox();
            this.comboBoxGlobalMergeOptions = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.factPanel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.panel5 = new System.Windows.Forms.Panel();
            this.rbPedigreeImport = new System.Windows.Forms.RadioButton();
            this.rbPedigreeHost = new System.Windows.Forms.RadioButton();
            this.miniPed = new MergeWizardMiniNav();
            this.label11 = new System.Windows.Forms.Label();
            this.listViewMergePeople = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.label9 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mergeWithPersonFromHoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.detachSourcePersonToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sourcePersonOnlyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sourcePersonAndAllAncestorsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sourcePersonAndAllDeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removePersonFromMergeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.helpProvider = new System.Windows.Forms.HelpProvider();
            this.toolTipNextButton = new System.Windows.Forms.ToolTip(this.components);
            this.tabControl1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.groupBoxAdvanced.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.panelGlobalOptions.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.panel5.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnMerge
            // 
            resources.ApplyResources(this.btnMerge, "btnMerge");
            this.helpProvider.SetHelpKeyword(this.btnMerge, resources.GetString("btnMerge.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.btnMerge, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("btnMerge.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.btnMerge, resources.GetString("btnMerge.HelpString"));
            this.btnMerge.Name = "btnMerge";
            this.helpProvider.SetShowHelp(this.btnMerge, ((bool)(resources.GetObject("btnMerge.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.btnMerge, resources.GetString("btnMerge.ToolTip"));
            this.btnMerge.UseVisualStyleBackColor = true;
            this.btnMerge.Click += new System.EventHandler(this.btnMerge_Click);
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage1);
            this.helpProvider.SetHelpKeyword(this.tabControl1, resources.GetString("tabControl1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.tabControl1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tabControl1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.tabControl1, resources.GetString("tabControl1.HelpString"));
            this.tabControl1.Multiline = true;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.helpProvider.SetShowHelp(this.tabControl1, ((bool)(resources.GetObject("tabControl1.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.tabControl1, resources.GetString("tabControl1.ToolTip"));
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            this.tabControl1.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabControl1_Selecting);
            // 
            // tabPage2
            // 
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage2.Controls.Add(this.buttonAdvanced);
            this.tabPage2.Controls.Add(this.groupBoxAdvanced);
            this.tabPage2.Controls.Add(this.label12);
            this.tabPage2.Controls.Add(this.groupBox2);
            this.tabPage2.Controls.Add(this.panel1);
            this.tabPage2.Controls.Add(this.groupBox1);
            this.tabPage2.Controls.Add(this.lblSourceFileName);
            this.tabPage2.Controls.Add(this.lblHostFileName);
            this.tabPage2.Controls.Add(this.label6);
            this.tabPage2.Controls.Add(this.label5);
            this.helpProvider.SetHelpKeyword(this.tabPage2, resources.GetString("tabPage2.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.tabPage2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tabPage2.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.tabPage2, resources.GetString("tabPage2.HelpString"));
            this.tabPage2.Name = "tabPage2";
            this.helpProvider.SetShowHelp(this.tabPage2, ((bool)(resources.GetObject("tabPage2.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.tabPage2, resources.GetString("tabPage2.ToolTip"));
            // 
            // buttonAdvanced
            // 
            resources.ApplyResources(this.buttonAdvanced, "buttonAdvanced");
            this.buttonAdvanced.FlatAppearance.BorderSize = 0;
            this.buttonAdvanced.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.buttonAdvanced.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.helpProvider.SetHelpKeyword(this.buttonAdvanced, resources.GetString("buttonAdvanced.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonAdvanced, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("buttonAdvanced.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.buttonAdvanced, resources.GetString("buttonAdvanced.HelpString"));
            this.buttonAdvanced.Image = FtmResearchProperties.Resources.advanced_down;
            this.buttonAdvanced.Name = "buttonAdvanced";
            this.helpProvider.SetShowHelp(this.buttonAdvanced, ((bool)(resources.GetObject("buttonAdvanced.ShowHelp"))));
            this.buttonAdvanced.Tag = "0";
            this.toolTipNextButton.SetToolTip(this.buttonAdvanced, resources.GetString("buttonAdvanced.ToolTip"));
            this.buttonAdvanced.UseVisualStyleBackColor = true;
            this.buttonAdvanced.Click += new System.EventHandler(this.buttonAdvanced_Click);
            // 
            // groupBoxAdvanced
            // 
            resources.ApplyResources(this.groupBoxAdvanced, "groupBoxAdvanced");
            this.groupBoxAdvanced.Controls.Add(this.label7);
            this.groupBoxAdvanced.Controls.Add(this.numericUpDown1);
            this.groupBoxAdvanced.Controls.Add(this.trackBar1);
            this.groupBoxAdvanced.Controls.Add(this.label10);
            this.helpProvider.SetHelpKeyword(this.groupBoxAdvanced, resources.GetString("groupBoxAdvanced.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.groupBoxAdvanced, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("groupBoxAdvanced.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.groupBoxAdvanced, resources.GetString("groupBoxAdvanced.HelpString"));
            this.groupBoxAdvanced.Name = "groupBoxAdvanced";
            this.helpProvider.SetShowHelp(this.groupBoxAdvanced, ((bool)(resources.GetObject("groupBoxAdvanced.ShowHelp"))));
            this.groupBoxAdvanced.TabStop = false;
            this.toolTipNextButton.SetToolTip(this.groupBoxAdvanced, resources.GetString("groupBoxAdvanced.ToolTip"));
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.helpProvider.SetHelpKeyword(this.label7, resources.GetString("label7.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label7, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label7.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label7, resources.GetString("label7.HelpString"));
            this.label7.Name = "label7";
            this.helpProvider.SetShowHelp(this.label7, ((bool)(resources.GetObject("label7.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.label7, resources.GetString("label7.ToolTip"));
            // 
            // numericUpDown1
            // 
            resources.ApplyResources(this.numericUpDown1, "numericUpDown1");
            this.helpProvider.SetHelpKeyword(this.numericUpDown1, resources.GetString("numericUpDown1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.numericUpDown1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("numericUpDown1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.numericUpDown1, resources.GetString("numericUpDown1.HelpString"));
            this.numericUpDown1.Increment = new decimal(new int[] { 25, 0, 0, 0 });
            this.numericUpDown1.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.numericUpDown1.Minimum = new decimal(new int[] { 200, 0, 0, 0 });
            this.numericUpDown1.Name = "numericUpDown1";
            this.helpProvider.SetShowHelp(this.numericUpDown1, ((bool)(resources.GetObject("numericUpDown1.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.numericUpDown1, resources.GetString("numericUpDown1.ToolTip"));
            this.numericUpDown1.Value = new decimal(new int[] { 400, 0, 0, 0 });
            this.numericUpDown1.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
            // 
            // trackBar1
            // 
            resources.ApplyResources(this.trackBar1, "trackBar1");
            this.helpProvider.SetHelpKeyword(this.trackBar1, resources.GetString("trackBar1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.trackBar1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("trackBar1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.trackBar1, resources.GetString("trackBar1.HelpString"));
            this.trackBar1.LargeChange = 100;
            this.trackBar1.Maximum = 1000;
            this.trackBar1.Minimum = 200;
            this.trackBar1.Name = "trackBar1";
            this.helpProvider.SetShowHelp(this.trackBar1, ((bool)(resources.GetObject("trackBar1.ShowHelp"))));
            this.trackBar1.SmallChange = 25;
            this.trackBar1.TickFrequency = 50;
            this.toolTipNextButton.SetToolTip(this.trackBar1, resources.GetString("trackBar1.ToolTip"));
            this.trackBar1.Value = 400;
            this.trackBar1.ValueChanged += new System.EventHandler(this.trackBar1_ValueChanged);
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.helpProvider.SetHelpKeyword(this.label10, resources.GetString("label10.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label10, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label10.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label10, resources.GetString("label10.HelpString"));
            this.label10.Name = "label10";
            this.helpProvider.SetShowHelp(this.label10, ((bool)(resources.GetObject("label10.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.label10, resources.GetString("label10.ToolTip"));
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.helpProvider.SetHelpKeyword(this.label12, resources.GetString("label12.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label12, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label12.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label12, resources.GetString("label12.HelpString"));
            this.label12.Name = "label12";
            this.helpProvider.SetShowHelp(this.label12, ((bool)(resources.GetObject("label12.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.label12, resources.GetString("label12.ToolTip"));
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.rbMerge);
            this.groupBox2.Controls.Add(this.rbAppend);
            this.helpProvider.SetHelpKeyword(this.groupBox2, resources.GetString("groupBox2.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.groupBox2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("groupBox2.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.groupBox2, resources.GetString("groupBox2.HelpString"));
            this.groupBox2.Name = "groupBox2";
            this.helpProvider.SetShowHelp(this.groupBox2, ((bool)(resources.GetObject("groupBox2.ShowHelp"))));
            this.groupBox2.TabStop = false;
            this.toolTipNextButton.SetToolTip(this.groupBox2, resources.GetString("groupBox2.ToolTip"));
            // 
            // rbMerge
            // 
            resources.ApplyResources(this.rbMerge, "rbMerge");
            this.rbMerge.Checked = true;
            this.helpProvider.SetHelpKeyword(this.rbMerge, resources.GetString("rbMerge.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.rbMerge, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("rbMerge.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.rbMerge, resources.GetString("rbMerge.HelpString"));
            this.rbMerge.Name = "rbMerge";
            this.helpProvider.SetShowHelp(this.rbMerge, ((bool)(resources.GetObject("rbMerge.ShowHelp"))));
            this.rbMerge.TabStop = true;
            this.toolTipNextButton.SetToolTip(this.rbMerge, resources.GetString("rbMerge.ToolTip"));
            this.rbMerge.UseVisualStyleBackColor = true;
            // 
            // rbAppend
            // 
            resources.ApplyResources(this.rbAppend, "rbAppend");
            this.helpProvider.SetHelpKeyword(this.rbAppend, resources.GetString("rbAppend.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.rbAppend, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("rbAppend.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.rbAppend, resources.GetString("rbAppend.HelpString"));
            this.rbAppend.Name = "rbAppend";
            this.helpProvider.SetShowHelp(this.rbAppend, ((bool)(resources.GetObject("rbAppend.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.rbAppend, resources.GetString("rbAppend.ToolTip"));
            this.rbAppend.UseVisualStyleBackColor = true;
            this.rbAppend.CheckedChanged += new System.EventHandler(this.rbAppend_CheckedChanged);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.SystemColors.Window;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.label8);
            this.helpProvider.SetHelpKeyword(this.panel1, resources.GetString("panel1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.panel1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.panel1, resources.GetString("panel1.HelpString"));
            this.panel1.Name = "panel1";
            this.helpProvider.SetShowHelp(this.panel1, ((bool)(resources.GetObject("panel1.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.panel1, resources.GetString("panel1.ToolTip"));
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.helpProvider.SetHelpKeyword(this.pictureBox1, resources.GetString("pictureBox1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.pictureBox1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("pictureBox1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.pictureBox1, resources.GetString("pictureBox1.HelpString"));
            this.pictureBox1.Image = FtmResearchProperties.Resources.merge_wizard;
            this.pictureBox1.Name = "pictureBox1";
            this.helpProvider.SetShowHelp(this.pictureBox1, ((bool)(resources.GetObject("pictureBox1.ShowHelp"))));
            this.pictureBox1.TabStop = false;
            this.toolTipNextButton.SetToolTip(this.pictureBox1, resources.GetString("pictureBox1.ToolTip"));
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.helpProvider.SetHelpKeyword(this.label8, resources.GetString("label8.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label8, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label8.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label8, resources.GetString("label8.HelpString"));
            this.label8.Name = "label8";
            this.helpProvider.SetShowHelp(this.label8, ((bool)(resources.GetObject("label8.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.label8, resources.GetString("label8.ToolTip"));
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.btnLaunchPeopleFilter);
            this.groupBox1.Controls.Add(this.rbIncludeAllPeople);
            this.groupBox1.Controls.Add(this.rbIncludeSelectedPeople);
            this.helpProvider.SetHelpKeyword(this.groupBox1, resources.GetString("groupBox1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.groupBox1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("groupBox1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.groupBox1, resources.GetString("groupBox1.HelpString"));
            this.groupBox1.Name = "groupBox1";
            this.helpProvider.SetShowHelp(this.groupBox1, ((bool)(resources.GetObject("groupBox1.ShowHelp"))));
            this.groupBox1.TabStop = false;
            this.toolTipNextButton.SetToolTip(this.groupBox1, resources.GetString("groupBox1.ToolTip"));
            // 
            // btnLaunchPeopleFilter
            // 
            resources.ApplyResources(this.btnLaunchPeopleFilter, "btnLaunchPeopleFilter");
            this.helpProvider.SetHelpKeyword(this.btnLaunchPeopleFilter, resources.GetString("btnLaunchPeopleFilter.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.btnLaunchPeopleFilter, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("btnLaunchPeopleFilter.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.btnLaunchPeopleFilter, resources.GetString("btnLaunchPeopleFilter.HelpString"));
            this.btnLaunchPeopleFilter.Name = "btnLaunchPeopleFilter";
            this.helpProvider.SetShowHelp(this.btnLaunchPeopleFilter, ((bool)(resources.GetObject("btnLaunchPeopleFilter.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.btnLaunchPeopleFilter, resources.GetString("btnLaunchPeopleFilter.ToolTip"));
            this.btnLaunchPeopleFilter.UseVisualStyleBackColor = true;
            this.btnLaunchPeopleFilter.Click += new System.EventHandler(this.btnLaunchPeopleFilter_Click);
            // 
            // rbIncludeAllPeople
            // 
            resources.ApplyResources(this.rbIncludeAllPeople, "rbIncludeAllPeople");
            this.rbIncludeAllPeople.Checked = true;
            this.helpProvider.SetHelpKeyword(this.rbIncludeAllPeople, resources.GetString("rbIncludeAllPeople.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.rbIncludeAllPeople, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("rbIncludeAllPeople.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.rbIncludeAllPeople, resources.GetString("rbIncludeAllPeople.HelpString"));
            this.rbIncludeAllPeople.Name = "rbIncludeAllPeople";
            this.helpProvider.SetShowHelp(this.rbIncludeAllPeople, ((bool)(resources.GetObject("rbIncludeAllPeople.ShowHelp"))));
            this.rbIncludeAllPeople.TabStop = true;
            this.toolTipNextButton.SetToolTip(this.rbIncludeAllPeople, resources.GetString("rbIncludeAllPeople.ToolTip"));
            this.rbIncludeAllPeople.UseVisualStyleBackColor = true;
            // 
            // rbIncludeSelectedPeople
            // 
            resources.ApplyResources(this.rbIncludeSelectedPeople, "rbIncludeSelectedPeople");
            this.helpProvider.SetHelpKeyword(this.rbIncludeSelectedPeople, resources.GetString("rbIncludeSelectedPeople.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.rbIncludeSelectedPeople, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("rbIncludeSelectedPeople.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.rbIncludeSelectedPeople, resources.GetString("rbIncludeSelectedPeople.HelpString"));
            this.rbIncludeSelectedPeople.Name = "rbIncludeSelectedPeople";
            this.helpProvider.SetShowHelp(this.rbIncludeSelectedPeople, ((bool)(resources.GetObject("rbIncludeSelectedPeople.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.rbIncludeSelectedPeople, resources.GetString("rbIncludeSelectedPeople.ToolTip"));
            this.rbIncludeSelectedPeople.UseVisualStyleBackColor = true;
            this.rbIncludeSelectedPeople.CheckedChanged += new System.EventHandler(this.rbIncludeSelectedPeople_CheckedChanged);
            // 
            // lblSourceFileName
            // 
            resources.ApplyResources(this.lblSourceFileName, "lblSourceFileName");
            this.helpProvider.SetHelpKeyword(this.lblSourceFileName, resources.GetString("lblSourceFileName.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.lblSourceFileName, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("lblSourceFileName.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.lblSourceFileName, resources.GetString("lblSourceFileName.HelpString"));
            this.lblSourceFileName.Name = "lblSourceFileName";
            this.helpProvider.SetShowHelp(this.lblSourceFileName, ((bool)(resources.GetObject("lblSourceFileName.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.lblSourceFileName, resources.GetString("lblSourceFileName.ToolTip"));
            this.lblSourceFileName.UseMnemonic = false;
            // 
            // lblHostFileName
            // 
            resources.ApplyResources(this.lblHostFileName, "lblHostFileName");
            this.helpProvider.SetHelpKeyword(this.lblHostFileName, resources.GetString("lblHostFileName.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.lblHostFileName, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("lblHostFileName.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.lblHostFileName, resources.GetString("lblHostFileName.HelpString"));
            this.lblHostFileName.Name = "lblHostFileName";
            this.helpProvider.SetShowHelp(this.lblHostFileName, ((bool)(resources.GetObject("lblHostFileName.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.lblHostFileName, resources.GetString("lblHostFileName.ToolTip"));
            this.lblHostFileName.UseMnemonic = false;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.helpProvider.SetHelpKeyword(this.label6, resources.GetString("label6.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label6, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label6.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label6, resources.GetString("label6.HelpString"));
            this.label6.Name = "label6";
            this.helpProvider.SetShowHelp(this.label6, ((bool)(resources.GetObject("label6.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.label6, resources.GetString("label6.ToolTip"));
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.helpProvider.SetHelpKeyword(this.label5, resources.GetString("label5.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label5, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label5.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label5, resources.GetString("label5.HelpString"));
            this.label5.Name = "label5";
            this.helpProvider.SetShowHelp(this.label5, ((bool)(resources.GetObject("label5.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.label5, resources.GetString("label5.ToolTip"));
            // 
            // tabPage1
            // 
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage1.Controls.Add(this.panelGlobalOptions);
            this.tabPage1.Controls.Add(this.comboBoxRecordMergeOptions);
            this.tabPage1.Controls.Add(this.label13);
            this.tabPage1.Controls.Add(this.btnMergeToOther);
            this.tabPage1.Controls.Add(this.btnDetachSourcePerson);
            this.tabPage1.Controls.Add(this.cbTogglePedigree);
            this.tabPage1.Controls.Add(this.comboBoxGlobalMergeOptions);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.tableLayoutPanel3);
            this.tabPage1.Controls.Add(this.listViewMergePeople);
            this.helpProvider.SetHelpKeyword(this.tabPage1, resources.GetString("tabPage1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.tabPage1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tabPage1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.tabPage1, resources.GetString("tabPage1.HelpString"));
            this.tabPage1.Name = "tabPage1";
            this.helpProvider.SetShowHelp(this.tabPage1, ((bool)(resources.GetObject("tabPage1.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.tabPage1, resources.GetString("tabPage1.ToolTip"));
            // 
            // panelGlobalOptions
            // 
            resources.ApplyResources(this.panelGlobalOptions, "panelGlobalOptions");
            this.panelGlobalOptions.Controls.Add(this.rbDiscardDifferences);
            this.panelGlobalOptions.Controls.Add(this.rbSaveDifferences);
            this.helpProvider.SetHelpKeyword(this.panelGlobalOptions, resources.GetString("panelGlobalOptions.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.panelGlobalOptions, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panelGlobalOptions.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.panelGlobalOptions, resources.GetString("panelGlobalOptions.HelpString"));
            this.panelGlobalOptions.Name = "panelGlobalOptions";
            this.helpProvider.SetShowHelp(this.panelGlobalOptions, ((bool)(resources.GetObject("panelGlobalOptions.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.panelGlobalOptions, resources.GetString("panelGlobalOptions.ToolTip"));
            // 
            // rbDiscardDifferences
            // 
            resources.ApplyResources(this.rbDiscardDifferences, "rbDiscardDifferences");
            this.helpProvider.SetHelpKeyword(this.rbDiscardDifferences, resources.GetString("rbDiscardDifferences.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.rbDiscardDifferences, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("rbDiscardDifferences.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.rbDiscardDifferences, resources.GetString("rbDiscardDifferences.HelpString"));
            this.rbDiscardDifferences.Name = "rbDiscardDifferences";
            this.helpProvider.SetShowHelp(this.rbDiscardDifferences, ((bool)(resources.GetObject("rbDiscardDifferences.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.rbDiscardDifferences, resources.GetString("rbDiscardDifferences.ToolTip"));
            this.rbDiscardDifferences.UseVisualStyleBackColor = true;
            // 
            // rbSaveDifferences
            // 
            resources.ApplyResources(this.rbSaveDifferences, "rbSaveDifferences");
            this.rbSaveDifferences.Checked = true;
            this.helpProvider.SetHelpKeyword(this.rbSaveDifferences, resources.GetString("rbSaveDifferences.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.rbSaveDifferences, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("rbSaveDifferences.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.rbSaveDifferences, resources.GetString("rbSaveDifferences.HelpString"));
            this.rbSaveDifferences.Name = "rbSaveDifferences";
            this.helpProvider.SetShowHelp(this.rbSaveDifferences, ((bool)(resources.GetObject("rbSaveDifferences.ShowHelp"))));
            this.rbSaveDifferences.TabStop = true;
            this.toolTipNextButton.SetToolTip(this.rbSaveDifferences, resources.GetString("rbSaveDifferences.ToolTip"));
            this.rbSaveDifferences.UseVisualStyleBackColor = true;
            this.rbSaveDifferences.CheckedChanged += new System.EventHandler(this.rbSaveDifferences_CheckedChanged);
            // 
            // comboBoxRecordMergeOptions
            // 
            resources.ApplyResources(this.comboBoxRecordMergeOptions, "comboBoxRecordMergeOptions");
            this.comboBoxRecordMergeOptions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRecordMergeOptions.FormattingEnabled = true;
            this.helpProvider.SetHelpKeyword(this.comboBoxRecordMergeOptions, resources.GetString("comboBoxRecordMergeOptions.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.comboBoxRecordMergeOptions, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("comboBoxRecordMergeOptions.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.comboBoxRecordMergeOptions, resources.GetString("comboBoxRecordMergeOptions.HelpString"));
            this.comboBoxRecordMergeOptions.Items.AddRange(new object[] {
            resources.GetString("comboBoxRecordMergeOptions.Items"),
            resources.GetString("comboBoxRecordMergeOptions.Items1"),
            resources.GetString("comboBoxRecordMergeOptions.Items2")});
            this.comboBoxRecordMergeOptions.Name = "comboBoxRecordMergeOptions";
            this.helpProvider.SetShowHelp(this.comboBoxRecordMergeOptions, ((bool)(resources.GetObject("comboBoxRecordMergeOptions.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.comboBoxRecordMergeOptions, resources.GetString("comboBoxRecordMergeOptions.ToolTip"));
            this.comboBoxRecordMergeOptions.SelectedIndexChanged += new System.EventHandler(this.comboBoxRecordMergeOptions_SelectedIndexChanged);
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.helpProvider.SetHelpKeyword(this.label13, resources.GetString("label13.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label13, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label13.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label13, resources.GetString("label13.HelpString"));
            this.label13.Name = "label13";
            this.helpProvider.SetShowHelp(this.label13, ((bool)(resources.GetObject("label13.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.label13, resources.GetString("label13.ToolTip"));
            // 
            // btnMergeToOther
            // 
            resources.ApplyResources(this.btnMergeToOther, "btnMergeToOther");
            this.helpProvider.SetHelpKeyword(this.btnMergeToOther, resources.GetString("btnMergeToOther.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.btnMergeToOther, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("btnMergeToOther.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.btnMergeToOther, resources.GetString("btnMergeToOther.HelpString"));
            this.btnMergeToOther.Name = "btnMergeToOther";
            this.helpProvider.SetShowHelp(this.btnMergeToOther, ((bool)(resources.GetObject("btnMergeToOther.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.btnMergeToOther, resources.GetString("btnMergeToOther.ToolTip"));
            this.btnMergeToOther.UseVisualStyleBackColor = true;
            this.btnMergeToOther.Click += new System.EventHandler(this.btnMergeToOther_Click);
            // 
            // btnDetachSourcePerson
            // 
            resources.ApplyResources(this.btnDetachSourcePerson, "btnDetachSourcePerson");
            this.helpProvider.SetHelpKeyword(this.btnDetachSourcePerson, resources.GetString("btnDetachSourcePerson.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.btnDetachSourcePerson, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("btnDetachSourcePerson.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.btnDetachSourcePerson, resources.GetString("btnDetachSourcePerson.HelpString"));
            this.btnDetachSourcePerson.Name = "btnDetachSourcePerson";
            this.helpProvider.SetShowHelp(this.btnDetachSourcePerson, ((bool)(resources.GetObject("btnDetachSourcePerson.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.btnDetachSourcePerson, resources.GetString("btnDetachSourcePerson.ToolTip"));
            this.btnDetachSourcePerson.UseVisualStyleBackColor = true;
            this.btnDetachSourcePerson.Click += new System.EventHandler(this.btnDetachSourcePerson_Click);
            // 
            // cbTogglePedigree
            // 
            resources.ApplyResources(this.cbTogglePedigree, "cbTogglePedigree");
            this.helpProvider.SetHelpKeyword(this.cbTogglePedigree, resources.GetString("cbTogglePedigree.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.cbTogglePedigree, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("cbTogglePedigree.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.cbTogglePedigree, resources.GetString("cbTogglePedigree.HelpString"));
            this.cbTogglePedigree.Name = "cbTogglePedigree";
            this.helpProvider.SetShowHelp(this.cbTogglePedigree, ((bool)(resources.GetObject("cbTogglePedigree.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.cbTogglePedigree, resources.GetString("cbTogglePedigree.ToolTip"));
            this.cbTogglePedigree.UseVisualStyleBackColor = true;
            this.cbTogglePedigree.CheckedChanged += new System.EventHandler(this.cbTogglePedigree_CheckedChanged);
            // 
            // comboBoxGlobalMergeOptions
            // 
            resources.ApplyResources(this.comboBoxGlobalMergeOptions, "comboBoxGlobalMergeOptions");
            this.comboBoxGlobalMergeOptions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxGlobalMergeOptions.FormattingEnabled = true;
            this.helpProvider.SetHelpKeyword(this.comboBoxGlobalMergeOptions, resources.GetString("comboBoxGlobalMergeOptions.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.comboBoxGlobalMergeOptions, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("comboBoxGlobalMergeOptions.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.comboBoxGlobalMergeOptions, resources.GetString("comboBoxGlobalMergeOptions.HelpString"));
            this.comboBoxGlobalMergeOptions.Items.AddRange(new object[] {
            resources.GetString("comboBoxGlobalMergeOptions.Items"),
            resources.GetString("comboBoxGlobalMergeOptions.Items1"),
            resources.GetString("comboBoxGlobalMergeOptions.Items2")});
            this.comboBoxGlobalMergeOptions.Name = "comboBoxGlobalMergeOptions";
            this.helpProvider.SetShowHelp(this.comboBoxGlobalMergeOptions, ((bool)(resources.GetObject("comboBoxGlobalMergeOptions.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.comboBoxGlobalMergeOptions, resources.GetString("comboBoxGlobalMergeOptions.ToolTip"));
            this.comboBoxGlobalMergeOptions.SelectedIndexChanged += new System.EventHandler(this.comboBoxGlobalMergeOptions_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.helpProvider.SetHelpKeyword(this.label3, resources.GetString("label3.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label3, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label3.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label3, resources.GetString("label3.HelpString"));
            this.label3.Name = "label3";
            this.helpProvider.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.label3, resources.GetString("label3.ToolTip"));
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.label2, 1, 1);
            this.tableLayoutPanel3.Controls.Add(this.factPanel1, 0, 2);
            this.tableLayoutPanel3.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.panel5, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.label11, 0, 3);
            this.tableLayoutPanel3.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.AddColumns;
            this.helpProvider.SetHelpKeyword(this.tableLayoutPanel3, resources.GetString("tableLayoutPanel3.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.tableLayoutPanel3, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tableLayoutPanel3.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.tableLayoutPanel3, resources.GetString("tableLayoutPanel3.HelpString"));
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.helpProvider.SetShowHelp(this.tableLayoutPanel3, ((bool)(resources.GetObject("tableLayoutPanel3.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.tableLayoutPanel3, resources.GetString("tableLayoutPanel3.ToolTip"));
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.Color.Black;
            this.label2.ForeColor = System.Drawing.Color.White;
            this.helpProvider.SetHelpKeyword(this.label2, resources.GetString("label2.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label2.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label2, resources.GetString("label2.HelpString"));
            this.label2.Name = "label2";
            this.helpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.label2, resources.GetString("label2.ToolTip"));
            // 
            // factPanel1
            // 
            resources.ApplyResources(this.factPanel1, "factPanel1");
            this.factPanel1.BackColor = System.Drawing.SystemColors.Control;
            this.tableLayoutPanel3.SetColumnSpan(this.factPanel1, 3);
            this.helpProvider.SetHelpKeyword(this.factPanel1, resources.GetString("factPanel1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.factPanel1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("factPanel1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.factPanel1, resources.GetString("factPanel1.HelpString"));
            this.factPanel1.Name = "factPanel1";
            this.helpProvider.SetShowHelp(this.factPanel1, ((bool)(resources.GetObject("factPanel1.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.factPanel1, resources.GetString("factPanel1.ToolTip"));
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Black;
            this.label1.ForeColor = System.Drawing.Color.White;
            this.helpProvider.SetHelpKeyword(this.label1, resources.GetString("label1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label1, resources.GetString("label1.HelpString"));
            this.label1.Name = "label1";
            this.helpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
            // 
            // panel5
            // 
            resources.ApplyResources(this.panel5, "panel5");
            this.tableLayoutPanel3.SetColumnSpan(this.panel5, 3);
            this.panel5.Controls.Add(this.rbPedigreeImport);
            this.panel5.Controls.Add(this.rbPedigreeHost);
            this.panel5.Controls.Add(this.miniPed);
            this.helpProvider.SetHelpKeyword(this.panel5, resources.GetString("panel5.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.panel5, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel5.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.panel5, resources.GetString("panel5.HelpString"));
            this.panel5.Name = "panel5";
            this.helpProvider.SetShowHelp(this.panel5, ((bool)(resources.GetObject("panel5.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.panel5, resources.GetString("panel5.ToolTip"));
            // 
            // rbPedigreeImport
            // 
            resources.ApplyResources(this.rbPedigreeImport, "rbPedigreeImport");
            this.rbPedigreeImport.Checked = true;
            this.helpProvider.SetHelpKeyword(this.rbPedigreeImport, resources.GetString("rbPedigreeImport.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.rbPedigreeImport, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("rbPedigreeImport.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.rbPedigreeImport, resources.GetString("rbPedigreeImport.HelpString"));
            this.rbPedigreeImport.Name = "rbPedigreeImport";
            this.helpProvider.SetShowHelp(this.rbPedigreeImport, ((bool)(resources.GetObject("rbPedigreeImport.ShowHelp"))));
            this.rbPedigreeImport.TabStop = true;
            this.toolTipNextButton.SetToolTip(this.rbPedigreeImport, resources.GetString("rbPedigreeImport.ToolTip"));
            this.rbPedigreeImport.UseVisualStyleBackColor = true;
            this.rbPedigreeImport.CheckedChanged += new System.EventHandler(this.rbPedigree_CheckedChanged);
            // 
            // rbPedigreeHost
            // 
            resources.ApplyResources(this.rbPedigreeHost, "rbPedigreeHost");
            this.helpProvider.SetHelpKeyword(this.rbPedigreeHost, resources.GetString("rbPedigreeHost.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.rbPedigreeHost, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("rbPedigreeHost.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.rbPedigreeHost, resources.GetString("rbPedigreeHost.HelpString"));
            this.rbPedigreeHost.Name = "rbPedigreeHost";
            this.helpProvider.SetShowHelp(this.rbPedigreeHost, ((bool)(resources.GetObject("rbPedigreeHost.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.rbPedigreeHost, resources.GetString("rbPedigreeHost.ToolTip"));
            this.rbPedigreeHost.UseVisualStyleBackColor = true;
            this.rbPedigreeHost.CheckedChanged += new System.EventHandler(this.rbPedigree_CheckedChanged);
            // 
            // miniPed
            // 
            resources.ApplyResources(this.miniPed, "miniPed");
            this.helpProvider.SetHelpKeyword(this.miniPed, resources.GetString("miniPed.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.miniPed, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("miniPed.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.miniPed, resources.GetString("miniPed.HelpString"));
            this.miniPed.MinimumSize = new System.Drawing.Size(100, 15);
            this.miniPed.Name = "miniPed";
            this.helpProvider.SetShowHelp(this.miniPed, ((bool)(resources.GetObject("miniPed.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.miniPed, resources.GetString("miniPed.ToolTip"));
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.tableLayoutPanel3.SetColumnSpan(this.label11, 2);
            this.helpProvider.SetHelpKeyword(this.label11, resources.GetString("label11.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label11, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label11.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label11, resources.GetString("label11.HelpString"));
            this.label11.Name = "label11";
            this.helpProvider.SetShowHelp(this.label11, ((bool)(resources.GetObject("label11.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.label11, resources.GetString("label11.ToolTip"));
            // 
            // listViewMergePeople
            // 
            resources.ApplyResources(this.listViewMergePeople, "listViewMergePeople");
            this.listViewMergePeople.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listViewMergePeople.ContextMenuStrip = this.contextMenuStrip1;
            this.listViewMergePeople.FullRowSelect = true;
            this.listViewMergePeople.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.helpProvider.SetHelpKeyword(this.listViewMergePeople, resources.GetString("listViewMergePeople.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.listViewMergePeople, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("listViewMergePeople.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.listViewMergePeople, resources.GetString("listViewMergePeople.HelpString"));
            this.listViewMergePeople.HideSelection = false;
            this.listViewMergePeople.MultiSelect = false;
            this.listViewMergePeople.Name = "listViewMergePeople";
            this.helpProvider.SetShowHelp(this.listViewMergePeople, ((bool)(resources.GetObject("listViewMergePeople.ShowHelp"))));
            this.listViewMergePeople.ShowItemToolTips = true;
            this.toolTipNextButton.SetToolTip(this.listViewMergePeople, resources.GetString("listViewMergePeople.ToolTip"));
            this.listViewMergePeople.UseCompatibleStateImageBehavior = false;
            this.listViewMergePeople.View = System.Windows.Forms.View.Details;
            this.listViewMergePeople.VirtualMode = true;
            this.listViewMergePeople.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.listViewMergePeople_RetrieveVirtualItem);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.helpProvider.SetHelpKeyword(this.label9, resources.GetString("label9.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label9, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label9.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label9, resources.GetString("label9.HelpString"));
            this.label9.Name = "label9";
            this.helpProvider.SetShowHelp(this.label9, ((bool)(resources.GetObject("label9.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.label9, resources.GetString("label9.ToolTip"));
            // 
            // comboBox1
            // 
            resources.ApplyResources(this.comboBox1, "comboBox1");
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.helpProvider.SetHelpKeyword(this.comboBox1, resources.GetString("comboBox1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.comboBox1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("comboBox1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.comboBox1, resources.GetString("comboBox1.HelpString"));
            this.comboBox1.Items.AddRange(new object[] {
            resources.GetString("comboBox1.Items"),
            resources.GetString("comboBox1.Items1")});
            this.comboBox1.Name = "comboBox1";
            this.helpProvider.SetShowHelp(this.comboBox1, ((bool)(resources.GetObject("comboBox1.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.comboBox1, resources.GetString("comboBox1.ToolTip"));
            // 
            // contextMenuStrip1
            // 
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            this.helpProvider.SetHelpKeyword(this.contextMenuStrip1, resources.GetString("contextMenuStrip1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.contextMenuStrip1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("contextMenuStrip1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.contextMenuStrip1, resources.GetString("contextMenuStrip1.HelpString"));
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mergeWithPersonFromHoToolStripMenuItem,
            this.detachSourcePersonToolStripMenuItem,
            this.removePersonFromMergeToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.helpProvider.SetShowHelp(this.contextMenuStrip1, ((bool)(resources.GetObject("contextMenuStrip1.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.contextMenuStrip1, resources.GetString("contextMenuStrip1.ToolTip"));
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // mergeWithPersonFromHoToolStripMenuItem
            // 
            resources.ApplyResources(this.mergeWithPersonFromHoToolStripMenuItem, "mergeWithPersonFromHoToolStripMenuItem");
            this.mergeWithPersonFromHoToolStripMenuItem.Name = "mergeWithPersonFromHoToolStripMenuItem";
            this.mergeWithPersonFromHoToolStripMenuItem.Click += new System.EventHandler(this.mergeWithPersonFromHoToolStripMenuItem_Click);
            // 
            // detachSourcePersonToolStripMenuItem
            // 
            resources.ApplyResources(this.detachSourcePersonToolStripMenuItem, "detachSourcePersonToolStripMenuItem");
            this.detachSourcePersonToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sourcePersonOnlyToolStripMenuItem,
            this.sourcePersonAndAllAncestorsToolStripMenuItem,
            this.sourcePersonAndAllDeToolStripMenuItem});
            this.detachSourcePersonToolStripMenuItem.Name = "detachSourcePersonToolStripMenuItem";
            // 
            // sourcePersonOnlyToolStripMenuItem
            // 
            resources.ApplyResources(this.sourcePersonOnlyToolStripMenuItem, "sourcePersonOnlyToolStripMenuItem");
            this.sourcePersonOnlyToolStripMenuItem.Name = "sourcePersonOnlyToolStripMenuItem";
            this.sourcePersonOnlyToolStripMenuItem.Click += new System.EventHandler(this.sourcePersonOnlyToolStripMenuItem_Click);
            // 
            // sourcePersonAndAllAncestorsToolStripMenuItem
            // 
            resources.ApplyResources(this.sourcePersonAndAllAncestorsToolStripMenuItem, "sourcePersonAndAllAncestorsToolStripMenuItem");
            this.sourcePersonAndAllAncestorsToolStripMenuItem.Name = "sourcePersonAndAllAncestorsToolStripMenuItem";
            // 
            // sourcePersonAndAllDeToolStripMenuItem
            // 
            resources.ApplyResources(this.sourcePersonAndAllDeToolStripMenuItem, "sourcePersonAndAllDeToolStripMenuItem");
            this.sourcePersonAndAllDeToolStripMenuItem.Name = "sourcePersonAndAllDeToolStripMenuItem";
            // 
            // removePersonFromMergeToolStripMenuItem
            // 
            resources.ApplyResources(this.removePersonFromMergeToolStripMenuItem, "removePersonFromMergeToolStripMenuItem");
            this.removePersonFromMergeToolStripMenuItem.Name = "removePersonFromMergeToolStripMenuItem";
            this.removePersonFromMergeToolStripMenuItem.Click += new System.EventHandler(this.removePersonFromMergeToolStripMenuItem_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.helpProvider.SetHelpKeyword(this.btnCancel, resources.GetString("btnCancel.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.btnCancel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("btnCancel.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.btnCancel, resources.GetString("btnCancel.HelpString"));
            this.btnCancel.Name = "btnCancel";
            this.helpProvider.SetShowHelp(this.btnCancel, ((bool)(resources.GetObject("btnCancel.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.btnCancel, resources.GetString("btnCancel.ToolTip"));
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnHelp
            // 
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.helpProvider.SetHelpKeyword(this.btnHelp, resources.GetString("btnHelp.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.btnHelp, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("btnHelp.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.btnHelp, resources.GetString("btnHelp.HelpString"));
            this.btnHelp.Name = "btnHelp";
            this.helpProvider.SetShowHelp(this.btnHelp, ((bool)(resources.GetObject("btnHelp.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.btnHelp, resources.GetString("btnHelp.ToolTip"));
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // btnNext
            // 
            resources.ApplyResources(this.btnNext, "btnNext");
            this.helpProvider.SetHelpKeyword(this.btnNext, resources.GetString("btnNext.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.btnNext, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("btnNext.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.btnNext, resources.GetString("btnNext.HelpString"));
            this.btnNext.Name = "btnNext";
            this.helpProvider.SetShowHelp(this.btnNext, ((bool)(resources.GetObject("btnNext.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.btnNext, resources.GetString("btnNext.ToolTip"));
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnBack
            // 
            resources.ApplyResources(this.btnBack, "btnBack");
            this.helpProvider.SetHelpKeyword(this.btnBack, resources.GetString("btnBack.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.btnBack, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("btnBack.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.btnBack, resources.GetString("btnBack.HelpString"));
            this.btnBack.Name = "btnBack";
            this.helpProvider.SetShowHelp(this.btnBack, ((bool)(resources.GetObject("btnBack.ShowHelp"))));
            this.toolTipNextButton.SetToolTip(this.btnBack, resources.GetString("btnBack.ToolTip"));
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // toolTipNextButton
            // 
            this.toolTipNextButton.ShowAlways = true;
            // 
            // MergeWizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.btnMerge);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.helpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MergeWizard";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.toolTipNextButton.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MergeWizard_FormClosing);
            this.tabControl1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.groupBoxAdvanced.ResumeLayout(false);
            this.groupBoxAdvanced.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.panelGlobalOptions.ResumeLayout(false);
            this.panelGlobalOptions.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
