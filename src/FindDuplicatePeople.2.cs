/*
 * Shows pairs of people that may be duplicates, with a match score, and keeps that grid up to date
 * as the user merges, removes or opens people. The form does nothing until the dependency injector
 * sets Presenter: that setter links the presenter back to this view and then calls InitForm.
 * InitForm fills the grid from a saved list or a fresh search. Each grid row carries its
 * MatchScore in Tag, and every action reads its pair from the row of the first selected cell. On
 * close, the remaining rows are saved as "id:id:score" strings, which InitForm parses the next
 * time the form loads.
 */
using FTM.Research.Properties;
using FTM.Shared;
using TaldaTor.Shared.Interfaces;
using Microsoft.Practices.ObjectBuilder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FTM.Research
{
    [ToolboxItem(false)]
    [global::Microsoft.Practices.CompositeUI.SmartParts.SmartPart]
    public class FindDuplicatePeople : Form, IFindDuplicatePeople
    {
        #region Private Fields

        /// <summary>
        /// Set by the constructor and passed to FindDuplicates only when a fresh search runs
        /// instead of loading the saved list.
        /// </summary>
        private bool _useLightSearch = false;
        /// <summary>
        /// Gates merging: when false, the merge button, double-click and the Compare/Merge menu
        /// item do nothing. Removing a row and going to a person still work.
        /// </summary>
        private bool _viewEnabled = true;
        /// <summary>
        /// Stays null until the Presenter setter runs, so everything that uses it depends on that
        /// injection having happened.
        /// </summary>
        private FindDuplicatePeoplePresenter _presenter;

        private IContainer components;
        private Button buttonClose;
        private DataGridView dataGridView1;
        private Button buttonMerge;
        private DataGridViewTextBoxColumn Person1;
        private DataGridViewTextBoxColumn Person2;
        private DataGridViewTextBoxColumn MatchScore;
        private Label label1;
        private Label labelTotalMatches;
        private HelpProvider helpProvider;
        private Button helpBtn;
        private Button buttonRemove;
        /// <summary>
        /// Its click, and the context menu's go-to item, both run button1_Click, which opens the
        /// person in the selected cell.
        /// </summary>
        private Button button1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem goToPersonToolStripMenuItem;
        private ToolStripMenuItem removeRowToolStripMenuItem;
        private ToolStripMenuItem compareMergeToolStripMenuItem;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Only stores the search mode here; the grid is filled later, when the presenter is
        /// injected.
        /// </summary>
        public FindDuplicatePeople(bool useLightSearch)
        {
            InitializeComponent();
            this.helpProvider.HelpNamespace = Utils.GetHelpFilePath();
            _useLightSearch = useLightSearch;
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// F1 opens help whatever the base class returned, and reporting true stops further
        /// handling of the key.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool processed = base.ProcessCmdKey(ref msg, keyData);

            if (keyData == Keys.F1)
            {
                this.helpBtn_Click(null, null);
                processed = true;
            }

            return processed;
        }

        /// <summary>
        /// The whole form is disabled while the grid loads, so no button can act on a half-filled
        /// list; it is enabled again at the end.
        /// </summary>
        private void InitForm()
        {
            this.Enabled = false;
            bool useSavedList = false;
            List<string> savedList = this._presenter.GetDuplicateList();
            // The user is asked only when a saved list exists and is not empty.
            if (savedList != null && savedList.Count > 0)
            {
                using (LoadSavedListMessage loadSavedListMessage = new LoadSavedListMessage())
                {
                    // Only an OK answer loads the saved list; any other result runs a fresh
                    // search.
                    if (loadSavedListMessage.ShowDialog(FTMApplicationContext.Instance.MainForm)
                        == DialogResult.OK)
                    {
                        useSavedList = true;
                    }
                }
            }

            List<MatchScore> matches;
            if (useSavedList)
            {
                matches = new List<MatchScore>();
                foreach (string line in savedList)
                {
                    // A line that is malformed (too few parts or a non-numeric part) throws, is
                    // written to the console and skipped, and the remaining lines still load.
                    try
                    {
                        // Each line has the form written by FormClosing, for example "12:34:550",
                        // which gives person IDs 12 and 34 and score 550.
                        string[] section = line.Split(':');
                        MatchScore match = new MatchScore();
                        match.FTMPerson = this._presenter.GetPersonFromID((PersonID)Convert.ToInt32(section[0]));
                        match.MergePerson = this._presenter.GetPersonFromID((PersonID)Convert.ToInt32(section[1]));
                        match.Score = Convert.ToInt32(section[2]);

                        // A pair is left out when either ID no longer resolves to a person.
                        if (match.FTMPerson != null && match.MergePerson != null)
                        {
                            matches.Add(match);
                        }
                    }
                    catch
                    {
                        Console.WriteLine(line);
                    }
                }
                this.Text = Text + GlobalStrings.FromSavedList;
            }
            else
            {
                matches = this._presenter.FindDuplicates(_useLightSearch);
            }

            // Both orderings of each pair are recorded, so a reversed pair is shown only once:
            // after 12:34 is added, a later 34:12 finds "34:12" in the list and is skipped.
            List<string> matchedIDLists = new List<string>();
            foreach (MatchScore mScore in matches)
            {
                // Only scores of 400 or more are shown, both for saved lists and fresh searches; a
                // score of 399 is dropped.
                if (mScore.Score > 399)
                {
                    if (!matchedIDLists.Contains(mScore.FTMPerson.ID.ToString() + ":" + mScore.MergePerson.ID.ToString()))
                    {
                        matchedIDLists.Add(mScore.FTMPerson.ID.ToString() + ":" + mScore.MergePerson.ID.ToString());
                        matchedIDLists.Add(mScore.MergePerson.ID.ToString() + ":" + mScore.FTMPerson.ID.ToString());
                        dataGridView1.Rows.Add(CreateRow(mScore));
                    }
                }
            }

            // With no rows, all three action buttons are disabled and labelTotalMatches keeps its
            // resource text.
            if (matchedIDLists.Count == 0)
            {
                buttonMerge.Enabled = false;
                button1.Enabled = false;
                buttonRemove.Enabled = false;
            }
            else
            {
                labelTotalMatches.Text = dataGridView1.Rows.Count.ToString();
                dataGridView1.AutoResizeColumns();
            }

            this.Enabled = true;
        }

        #endregion Private Methods

        #region Public Properties

        /// <summary>
        /// ObjectBuilder creates a new presenter and injects it here. View is assigned before
        /// InitForm runs, so the presenter already has its view when GetDuplicateList or
        /// FindDuplicates is called.
        /// </summary>
        [CreateNew]
        public FindDuplicatePeoplePresenter Presenter
        {
            set
            {
                this._presenter = value;
                this._presenter.View = this;
                this.InitForm();
            }
        }

        #endregion Public Properties

        #region Private Methods

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (this._viewEnabled && this.dataGridView1.SelectedCells.Count > 0)
            {
                this.buttonMerge_Click(this, new EventArgs());
            }
        }

        /// <summary>
        /// Reads the pair from the row of the selected cell; MultiSelect is off, so there is at
        /// most one. MergePerson is always passed first. When the merge dialog reports success,
        /// PersonMerged updates the grid. A pair that fails validation is removed, because it can
        /// never be merged.
        /// </summary>
        private void buttonMerge_Click(object sender, EventArgs e)
        {
            if (this._viewEnabled)
            {
                MatchScore mScore = (MatchScore)this.dataGridView1.Rows[this.dataGridView1.SelectedCells[0].RowIndex].Tag;
                if (this._presenter.ValidateSelectedPerson(mScore.MergePerson, mScore.FTMPerson))
                {
                    if (this._presenter.LaunchMergeIndividualDialog(mScore.MergePerson, mScore.FTMPerson))
                    {
                        this.PersonMerged(mScore);
                    }
                }
                else
                {
                    MessageBox.Show(GlobalStrings.TheTwoPeopleBeingMergedCannotBeDirectRelatives, GlobalStrings.CannotMergeDirectRelatives);
                    this.dataGridView1.Rows.RemoveAt(this.dataGridView1.SelectedCells[0].RowIndex);
                    this.labelTotalMatches.Text = this.dataGridView1.Rows.Count.ToString();
                }
            }
        }

        /// <summary>
        /// Merge needs a selection and an enabled view, Remove needs only a selection, and Go To
        /// needs the selected cell to be in a person column (0 or 1), not the score column (2).
        /// </summary>
        private void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            this.buttonMerge.Enabled = this.dataGridView1.SelectedCells.Count > 0 && this._viewEnabled;
            this.buttonRemove.Enabled = this.dataGridView1.SelectedCells.Count > 0;
            this.button1.Enabled = this.dataGridView1.SelectedCells.Count > 0 && this.dataGridView1.SelectedCells[0].ColumnIndex < 2;
        }

        /// <summary>
        /// After a merge, MergePerson is treated as the surviving person and FTMPerson as the
        /// deleted one. Rows that pair the survivor with a third person are replaced by a fresh
        /// score for that third person, and rows that repeat an already-kept pair are dropped.
        /// </summary>
        public void PersonMerged(MatchScore matchScore)
        {        
            // Remove the matching row
            if (this.dataGridView1.Rows.Count == 0)
            {
                // With an empty grid there is no selected row to remove, so the dialog just
                // closes.
                this.buttonClose_Click(this, new EventArgs());
                return;
            }
            // Changes are gathered in lists and applied after the loop, because changing Rows
            // during the foreach would break the enumeration.
            List<DataGridViewRow> rowsToRemove = new List<DataGridViewRow>();
            List<DataGridViewRow> newRowsToAdd = new List<DataGridViewRow>();

            // Assumes the selection still points at the row buttonMerge_Click read the merged pair
            // from.
            this.dataGridView1.Rows.RemoveAt(this.dataGridView1.SelectedCells[0].RowIndex);

            // The person merged away, and the one kept
            IPerson removedPerson = matchScore.MergePerson;
            IPerson keptPerson = matchScore.FTMPerson;
            List<string> matchedIDs = new List<string>();

            // Remove and Update
            foreach (DataGridViewRow row in this.dataGridView1.Rows)
            {
                MatchScore mScore = (MatchScore)row.Tag;
                IPerson testPerson = null;

                // Re-check the rows that hold the removed person, but not its pair with the kept one
                if (mScore.MergePerson.Equals(removedPerson) && !mScore.FTMPerson.Equals(keptPerson))
                {
                    testPerson = mScore.FTMPerson;
                }
                else if (mScore.FTMPerson.Equals(removedPerson) && !mScore.MergePerson.Equals(keptPerson))
                {
                    testPerson = mScore.MergePerson;
                }

                // matchedIDs holds both orderings of every kept or newly created pair. For
                // example, an untouched row 5:7 adds "5:7" and "7:5", so a later row 7:5 is
                // removed.
                if (matchedIDs.Contains(string.Format("{0}:{1}", mScore.FTMPerson.ID, mScore.MergePerson.ID)))
                {
                    rowsToRemove.Add(row); // Since the score has already been checked, remove it.
                }
                else if (testPerson != null)
                {
                    // Re-score the person we're re-checking against the other person of the merged pair.
                    MatchScore compareScore = this._presenter.ComparePeople(testPerson, keptPerson);
                    // Any positive score is accepted here, so a re-scored row can show a value
                    // below the 400 that InitForm requires.
                    if (compareScore.Score > 0 && 
                        !matchedIDs.Contains(string.Format("{0}:{1}", compareScore.FTMPerson.ID, compareScore.MergePerson.ID)))
                    {
                        newRowsToAdd.Add(this.CreateRow(compareScore));
                        matchedIDs.Add(string.Format("{0}:{1}", compareScore.FTMPerson.ID, compareScore.MergePerson.ID));
                        matchedIDs.Add(string.Format("{1}:{0}", compareScore.FTMPerson.ID, compareScore.MergePerson.ID));
                    }
                    // The old row is removed whether or not a replacement was created.
                    rowsToRemove.Add(row);
                }
                else
                {
                    // Rows not involving the removed person stay as they are; their pair is recorded in
                    // both orders so later repeats are caught.
                    matchedIDs.Add(string.Format("{0}:{1}", mScore.FTMPerson.ID, mScore.MergePerson.ID));
                    matchedIDs.Add(string.Format("{1}:{0}", mScore.FTMPerson.ID, mScore.MergePerson.ID));
                    continue;
                }
            }

            // Remove Rows
            foreach (DataGridViewRow removeRow in rowsToRemove)
            {
                this.dataGridView1.Rows.Remove(removeRow);
            }
            
            // Add New Ones
            foreach (DataGridViewRow newRow in newRowsToAdd)
            {
                // New rows are appended at the bottom, which is why the sort is applied again
                // below.
                this.dataGridView1.Rows.Add(newRow);
            }

            if (this.dataGridView1.SortedColumn != null && this.dataGridView1.SortOrder != SortOrder.None)
            {
                // SortOrder uses Ascending = 1 and Descending = 2, while ListSortDirection uses
                // Ascending = 0 and Descending = 1, so subtracting 1 maps one onto the other.
                this.dataGridView1.Sort(this.dataGridView1.SortedColumn, (ListSortDirection)this.dataGridView1.SortOrder - 1);
            }

            this.labelTotalMatches.Text = this.dataGridView1.Rows.Count.ToString();
            // The dialog closes itself once the last pair is gone.
            if (this.dataGridView1.Rows.Count == 0)
            {
                this.buttonClose_Click(this, new EventArgs());
                return;
            }
        }

        /// <summary>
        /// Cells are created against dataGridView1 so they match its three columns, in order
        /// person, person, score. Each person cell shows ToString("LFM") followed by ToString("ls")
        /// in parentheses. Tag keeps the MatchScore that every handler reads back.
        /// </summary>
        private DataGridViewRow CreateRow(MatchScore mScore)
        {
            DataGridViewRow newRow = new DataGridViewRow();
            string person1 = string.Format("{0} ({1})", 
                mScore.FTMPerson.ToString("LFM"), 
                mScore.FTMPerson.ToString("ls"));
            string person2 = string.Format("{0} ({1})", 
                mScore.MergePerson.ToString("LFM"),
                mScore.MergePerson.ToString("ls"));
            newRow.CreateCells(this.dataGridView1, person1, person2, mScore.Score);
            newRow.Tag = mScore;
            return newRow;
        }


        private void helpBtn_Click(object sender, EventArgs e)
        {
            // Uses the help keyword and navigator set for the form itself, whichever control has
            // focus.
            HelpUtility.ShowHelp(this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            // Removes the row only from the grid; the stored list changes only when the form
            // closes. The button and menu item are enabled only while a cell is selected.
            dataGridView1.Rows.RemoveAt(dataGridView1.SelectedCells[0].RowIndex);
            this.labelTotalMatches.Text = dataGridView1.Rows.Count.ToString();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            MatchScore mScore = (MatchScore)dataGridView1.Rows[dataGridView1.SelectedCells[0].RowIndex].Tag;
            IPerson person = null;
            // Column 0 gives FTMPerson. Any other column gives MergePerson, because the button is
            // disabled for the score column.
            if (dataGridView1.SelectedCells[0].ColumnIndex == 0)
            {
                person = mScore.FTMPerson;
            }
            else
            {
                person = mScore.MergePerson;
            }

            this._presenter.GoToPerson(person);
        }

        #endregion Private Methods

        /// <summary>
        /// Used when a person is deleted (merged) to remove the rows relating to the deleted person
        /// </summary>
        /// <param name="id">Deleted Person ID</param>
        public void PersonDeleted(PersonID id)
        {
            // Loop through rows, removing ones that contain the deleted person's id
            List<DataGridViewRow> rowsToRemove = new List<DataGridViewRow>();

            foreach (DataGridViewRow row in this.dataGridView1.Rows)
            {
                MatchScore mScore = (MatchScore)row.Tag;
                // A row is removed when the person appears on either side of the pair.
                if (mScore.FTMPerson.ID == id || mScore.MergePerson.ID == id)
                {
                    rowsToRemove.Add(row);
                }
            }

            foreach (DataGridViewRow removeRow in rowsToRemove)
            {
                dataGridView1.Rows.Remove(removeRow);
            }

            this.labelTotalMatches.Text = dataGridView1.Rows.Count.ToString();
        }

        public void CloseForm()
        {
            // Clearing the rows first means FormClosing sees an empty grid, skips the save prompt
            // and saves null, which discards any stored list.
            this.dataGridView1.Rows.Clear();
            this.buttonClose_Click(this, EventArgs.Empty);
        }

        public void EnableView(bool enable)
        {
            buttonMerge.Enabled = enable & this.dataGridView1.SelectedCells.Count > 0;
            _viewEnabled = enable;
            // Running the selection handler again refreshes all three buttons against the new
            // _viewEnabled value.
            this.dataGridView1_SelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A right-click does not move the selection, so the clicked cell is made current here.
        /// That fires SelectionChanged, which updates the buttons, and the menu items then copy the
        /// buttons' states. The handler returns early when the clicked cell is already current, and
        /// a click outside any cell leaves the selection unchanged.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            Point mPos = this.dataGridView1.PointToClient(Control.MousePosition);
            var hit = this.dataGridView1.HitTest(mPos.X, mPos.Y);

            if (hit.Type == DataGridViewHitTestType.Cell)
            {
                if (this.dataGridView1.CurrentCell == 
                    this.dataGridView1.Rows[hit.RowIndex].Cells[hit.ColumnIndex])
                {
                    return;
                }
                this.dataGridView1.ClearSelection();
                this.dataGridView1.CurrentCell = this.dataGridView1.Rows[hit.RowIndex].Cells[hit.ColumnIndex];
            }

            goToPersonToolStripMenuItem.Enabled = this.button1.Enabled;
            removeRowToolStripMenuItem.Enabled = this.buttonRemove.Enabled;
            compareMergeToolStripMenuItem.Enabled = buttonMerge.Enabled;
        }

        private void FindDuplicatePeople_FormClosing(object sender, FormClosingEventArgs e)
        {
            // With rows left, the user is asked whether to save. Yes stores each row as
            // "ID1:ID2:score", the format InitForm parses; No, or an empty grid, saves null.
            if (dataGridView1.Rows.Count > 0)
            {
                var result = MessageBox.Show(
                    Resources.SaveListBeforeClosingMessage,
                    Resources.SaveBeforeClosingTitle,
                    MessageBoxButtons.YesNo);

                if (result == DialogResult.Yes)
                {
                    List<string> savedMatches = new List<string>();
                    foreach (DataGridViewRow row in dataGridView1.Rows)
                    {
                        MatchScore mScore = (MatchScore)row.Tag;
                        savedMatches.Add(
                            mScore.FTMPerson.ID.ToString() + ":" +
                            mScore.MergePerson.ID.ToString() + ":" +
                            mScore.Score.ToString());
                    }
                    this._presenter.SaveDuplicateList(savedMatches);
                    return;
                }
                else
                {
                    this._presenter.SaveDuplicateList(null);
                }
            }
            else
            {
                this._presenter.SaveDuplicateList(null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._presenter != null)
                {
                    // The form owns its presenter and disposes it together with its designer
                    // components.
                    this._presenter.Dispose();
                }
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The grid is read-only with single-cell selection, and the user cannot
        /// add or delete rows in it directly. The context menu items reuse the button handlers.
        /// buttonClose is the CancelButton, so Esc closes the form, and FormClosing is wired to the
        /// save step.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FindDuplicatePeople));
            this.buttonClose = new Button();
            this.dataGridView1 = new DataGridView();
            this.Person1 = new DataGridViewTextBoxColumn();
            this.Person2 = new DataGridViewTextBoxColumn();
            this.MatchScore = new DataGridViewTextBoxColumn();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.goToPersonToolStripMenuItem = new ToolStripMenuItem();
            this.removeRowToolStripMenuItem = new ToolStripMenuItem();
            this.compareMergeToolStripMenuItem = new ToolStripMenuItem();
            this.buttonMerge = new Button();
            this.label1 = new Label();
            this.labelTotalMatches = new Label();
            this.helpProvider = new HelpProvider();
            this.helpBtn = new Button();
            this.buttonRemove = new Button();
            this.button1 = new Button();
            ((ISupportInitialize)this.dataGridView1).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.helpProvider.SetHelpKeyword(this.buttonClose, resources.GetString("buttonClose.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonClose, (HelpNavigator)resources.GetObject("buttonClose.HelpNavigator"));
            this.helpProvider.SetHelpString(this.buttonClose, resources.GetString("buttonClose.HelpString"));
            this.buttonClose.Name = "buttonClose";
            this.helpProvider.SetShowHelp(this.buttonClose, (bool)resources.GetObject("buttonClose.ShowHelp"));
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            // 
            // dataGridView1
            // 
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] {
                this.Person1,
                this.Person2,
                this.MatchScore});
            this.dataGridView1.ContextMenuStrip = this.contextMenuStrip1;
            this.helpProvider.SetHelpKeyword(this.dataGridView1, resources.GetString("dataGridView1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.dataGridView1, (HelpNavigator)resources.GetObject("dataGridView1.HelpNavigator"));
            this.helpProvider.SetHelpString(this.dataGridView1, resources.GetString("dataGridView1.HelpString"));
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.helpProvider.SetShowHelp(this.dataGridView1, (bool)resources.GetObject("dataGridView1.ShowHelp"));
            this.dataGridView1.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridView1_CellDoubleClick);
            this.dataGridView1.SelectionChanged += new EventHandler(this.dataGridView1_SelectionChanged);
            // 
            // Person1
            // 
            resources.ApplyResources(this.Person1, "Person1");
            this.Person1.Name = "Person1";
            this.Person1.ReadOnly = true;
            // 
            // Person2
            // 
            resources.ApplyResources(this.Person2, "Person2");
            this.Person2.Name = "Person2";
            this.Person2.ReadOnly = true;
            // 
            // MatchScore
            // 
            this.MatchScore.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            resources.ApplyResources(this.MatchScore, "MatchScore");
            this.MatchScore.Name = "MatchScore";
            this.MatchScore.ReadOnly = true;
            // 
            // contextMenuStrip1
            // 
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            this.helpProvider.SetHelpKeyword(this.contextMenuStrip1, resources.GetString("contextMenuStrip1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.contextMenuStrip1, (HelpNavigator)resources.GetObject("contextMenuStrip1.HelpNavigator"));
            this.helpProvider.SetHelpString(this.contextMenuStrip1, resources.GetString("contextMenuStrip1.HelpString"));
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
                this.goToPersonToolStripMenuItem,
                this.removeRowToolStripMenuItem,
                this.compareMergeToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.helpProvider.SetShowHelp(this.contextMenuStrip1, (bool)resources.GetObject("contextMenuStrip1.ShowHelp"));
            this.contextMenuStrip1.ShowImageMargin = false;
            this.contextMenuStrip1.Opening += new CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // goToPersonToolStripMenuItem
            // 
            resources.ApplyResources(this.goToPersonToolStripMenuItem, "goToPersonToolStripMenuItem");
            this.goToPersonToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.goToPersonToolStripMenuItem.Name = "goToPersonToolStripMenuItem";
            this.goToPersonToolStripMenuItem.Click += new EventHandler(this.button1_Click);
            // 
            // removeRowToolStripMenuItem
            // 
            resources.ApplyResources(this.removeRowToolStripMenuItem, "removeRowToolStripMenuItem");
            this.removeRowToolStripMenuItem.Name = "removeRowToolStripMenuItem";
            this.removeRowToolStripMenuItem.Click += new EventHandler(this.buttonRemove_Click);
            // 
            // compareMergeToolStripMenuItem
            // 
            resources.ApplyResources(this.compareMergeToolStripMenuItem, "compareMergeToolStripMenuItem");
            this.compareMergeToolStripMenuItem.Name = "compareMergeToolStripMenuItem";
            this.compareMergeToolStripMenuItem.Click += new EventHandler(this.buttonMerge_Click);
            // 
            // buttonMerge
            // 
            resources.ApplyResources(this.buttonMerge, "buttonMerge");
            this.helpProvider.SetHelpKeyword(this.buttonMerge, resources.GetString("buttonMerge.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonMerge, (HelpNavigator)resources.GetObject("buttonMerge.HelpNavigator"));
            this.helpProvider.SetHelpString(this.buttonMerge, resources.GetString("buttonMerge.HelpString"));
            this.buttonMerge.Name = "buttonMerge";
            this.helpProvider.SetShowHelp(this.buttonMerge, (bool)resources.GetObject("buttonMerge.ShowHelp"));
            this.buttonMerge.UseVisualStyleBackColor = true;
            this.buttonMerge.Click += new EventHandler(this.buttonMerge_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.helpProvider.SetHelpKeyword(this.label1, resources.GetString("label1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label1, (HelpNavigator)resources.GetObject("label1.HelpNavigator"));
            this.helpProvider.SetHelpString(this.label1, resources.GetString("label1.HelpString"));
            this.label1.Name = "label1";
            this.helpProvider.SetShowHelp(this.label1, (bool)resources.GetObject("label1.ShowHelp"));
            // 
            // labelTotalMatches
            // 
            resources.ApplyResources(this.labelTotalMatches, "labelTotalMatches");
            this.helpProvider.SetHelpKeyword(this.labelTotalMatches, resources.GetString("labelTotalMatches.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelTotalMatches, (HelpNavigator)resources.GetObject("labelTotalMatches.HelpNavigator"));
            this.helpProvider.SetHelpString(this.labelTotalMatches, resources.GetString("labelTotalMatches.HelpString"));
            this.labelTotalMatches.Name = "labelTotalMatches";
            this.helpProvider.SetShowHelp(this.labelTotalMatches, (bool)resources.GetObject("labelTotalMatches.ShowHelp"));
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // helpBtn
            // 
            resources.ApplyResources(this.helpBtn, "helpBtn");
            this.helpProvider.SetHelpKeyword(this.helpBtn, resources.GetString("helpBtn.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.helpBtn, (HelpNavigator)resources.GetObject("helpBtn.HelpNavigator"));
            this.helpProvider.SetHelpString(this.helpBtn, resources.GetString("helpBtn.HelpString"));
            this.helpBtn.Name = "helpBtn";
            this.helpProvider.SetShowHelp(this.helpBtn, (bool)resources.GetObject("helpBtn.ShowHelp"));
            this.helpBtn.UseVisualStyleBackColor = true;
            this.helpBtn.Click += new EventHandler(this.helpBtn_Click);
            // 
            // buttonRemove
            // 
            resources.ApplyResources(this.buttonRemove, "buttonRemove");
            this.helpProvider.SetHelpKeyword(this.buttonRemove, resources.GetString("buttonRemove.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonRemove, (HelpNavigator)resources.GetObject("buttonRemove.HelpNavigator"));
            this.helpProvider.SetHelpString(this.buttonRemove, resources.GetString("buttonRemove.HelpString"));
            this.buttonRemove.Name = "buttonRemove";
            this.helpProvider.SetShowHelp(this.buttonRemove, (bool)resources.GetObject("buttonRemove.ShowHelp"));
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.helpProvider.SetHelpKeyword(this.button1, resources.GetString("button1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.button1, (HelpNavigator)resources.GetObject("button1.HelpNavigator"));
            this.helpProvider.SetHelpString(this.button1, resources.GetString("button1.HelpString"));
            this.button1.Name = "button1";
            this.helpProvider.SetShowHelp(this.button1, (bool)resources.GetObject("button1.ShowHelp"));
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // FindDuplicatePeople
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.Controls.Add(this.labelTotalMatches);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.helpBtn);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.buttonMerge);
            this.Controls.Add(this.buttonClose);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.helpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "FindDuplicatePeople";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.SizeGripStyle = SizeGripStyle.Show;
            this.FormClosing += new FormClosingEventHandler(this.FindDuplicatePeople_FormClosing);
            ((ISupportInitialize)this.dataGridView1).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
