/*
 * Fills a grid with pairs of people who may be duplicates, lets the user merge, drop or jump to
 * either person, and keeps the list for a later session. Assigning the Presenter property starts
 * everything: it links the presenter to this view and runs InitForm. InitForm loads the pairs
 * either from a saved list or from a fresh search, then filters them and removes repeats. Every
 * row carries its MatchScore in Tag, and all the handlers read the pair back from there. A merge
 * rewrites the remaining rows in PersonMerged, and closing the form turns the rows back into
 * "ftmId:mergeId:score" strings for the presenter to store.
 */
using System;
using System.Windows.Forms;
using Microsoft.Practices.ObjectBuilder;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;
using TaldaTor.Data;
using System.Collections.Generic;
using FTM.Shared;
using System.IO;
using System.Drawing;
using FTM.Data;
using FTM.UI.CustomMessageBoxes;
using FTM.UI.Common.Services;
using System.ComponentModel;
using FTM.Services.Data;
using TaldaTor.Shared.Interfaces;
using FTM.Shared.Controls;

namespace FTM.Research
{
    [ToolboxItem(false)]
    [SmartPart]
    public partial class FindDuplicatePeople : Form, IFindDuplicatePeople
    {
        /// <summary>
        /// Invoked only when the form is found disposed right after the duplicate search returns;
        /// may be null.
        /// </summary>
        Action _onCloseAction; // IGNF-4529
        /// <summary>
        /// Passed unchanged to the presenter's FindDuplicates and used nowhere else in this class.
        /// </summary>
        bool _useLightSearch; // IGNF-7371

		public FindDuplicatePeople(bool useLightSearch, Action onCloseAction = null)	// IGNF-4529
		{	
			InitializeComponent();
            // Set after InitializeComponent because helpProvider is created there.
            helpProvider.HelpNamespace = FTM.Shared.Utils.GetHelpFilePath();
            _useLightSearch = useLightSearch;	// IGNF-7371
            _onCloseAction = onCloseAction;	// IGNF-4529
		}	
		
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool res = base.ProcessCmdKey(ref msg, keyData);

            // F1 opens help whatever the base handling returned, and the key is then reported as
            // handled.
            if (keyData == Keys.F1)
            {
                helpBtn_Click(null, null);
                res = true;
            }

            return res;
        }

        private void InitForm()
        {
            // The form stays disabled while the list loads, so no button can act on a half-filled
            // grid.
            this.Enabled = false;
            bool loadSavedList = false;
            List<string> duplicateList = _presenter.GetDuplicateList();
            // The saved-list prompt appears only when a non-empty list exists; declining it, or
            // having no list, runs a fresh search.
            if (duplicateList != null && duplicateList.Count > 0)
            {
                using (LoadSavedListMessage msg = new LoadSavedListMessage())
                {
                    if (msg.ShowDialog(FTMApplicationContext.Instance.MainForm) == DialogResult.OK)
                        loadSavedList = true;
                }
            }

            List<MatchScore> matches;

            if (loadSavedList)
            {
                matches = new List<MatchScore>();
                // Each saved entry has the form "ftmId:mergeId:score", as written in FormClosing.
                // For example, "12:57:450" gives persons 12 and 57 with score 450. An entry whose
                // parsing throws is skipped.
                foreach (string data in duplicateList)
                {
                    try
                    {
                        string [] eles = data.Split(new char[] { ':' });
                        MatchScore mscore = new MatchScore();
                        mscore.FTMPerson = _presenter.GetPersonFromID((PersonID) Convert.ToInt32(eles[0]));
                        mscore.MergePerson = _presenter.GetPersonFromID((PersonID)Convert.ToInt32(eles[1]));
                        mscore.Score = Convert.ToInt32(eles[2]);

                        // A pair is dropped if either ID no longer resolves to a person.
                        if(mscore.FTMPerson != null && mscore.MergePerson != null)
                            matches.Add(mscore);
                    }
                    catch
                    {
                        Console.WriteLine(data);//If the data is invalid just ignore...
                    }
                }

                this.Text = this.Text + GlobalStrings.FromSavedList;
            }
            else
            {
                matches = _presenter.FindDuplicates(_useLightSearch);	// IGNF-7371

				// If the form was disposed while FindDuplicates ran, no grid is built and the
				// callback is invoked instead.
				if (this.IsDisposed) // IGNF-4529
				{
					_onCloseAction?.Invoke();
					return;
				}
            }

            // idList records both orders, "a:b" and "b:a", of each listed pair, so a pair reported
            // twice in either order gets one row. Only scores of 400 or more are shown: 399 is
            // dropped and 400 is kept. Saved lists pass through the same filter.
            List<string> idList = new List<string>();
            foreach (MatchScore mscore in matches)
            {
                if (mscore.Score > 399)
                {
                    if (!idList.Contains(mscore.FTMPerson.ID.ToString() + ":" + mscore.MergePerson.ID.ToString()))
                    {
                        idList.Add(mscore.FTMPerson.ID.ToString() + ":" + mscore.MergePerson.ID.ToString());
                        idList.Add(mscore.MergePerson.ID.ToString() + ":" + mscore.FTMPerson.ID.ToString());
                        dataGridView1.Rows.Add(CreateRow(mscore));
                    }
                }
            }

            // An empty idList means no row was added, so the action buttons are disabled and the
            // total label keeps its designer text.
            if (idList.Count == 0)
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
            if (!IsDisposed)
                Show();
        }

        FindDuplicatePeoplePresenter _presenter;

        /// <summary>
        /// The setter is the only path that fills the grid. The presenter must be usable at
        /// assignment time, because InitForm calls it straight away.
        /// </summary>
        [CreateNew]
        public FindDuplicatePeoplePresenter Presenter
        {
            set
            {
                _presenter = value;
                _presenter.View = (IFindDuplicatePeople)this;
                InitForm();
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double-click merges only when merging is enabled and a cell is selected.
            if (_viewEnabled && dataGridView1.SelectedCells.Count > 0)
            {
                buttonMerge_Click(this, new EventArgs());
            }
        }

        /// <summary>
        /// The selected person is backed up first and restored in the outer finally, whether
        /// validation fails, the dialog is cancelled or an exception is thrown.
        /// </summary>
        private void buttonMerge_Click(object sender, EventArgs e)
        {
            if (!_viewEnabled) return;

            //Backup a copy of this person
            _presenter.BackupSelectedPerson();

            try
            {
                MatchScore matchScore = (MatchScore)dataGridView1.Rows[dataGridView1.SelectedCells[0].RowIndex].Tag;

                if (_presenter.ValidateSelectedPerson(matchScore.MergePerson, matchScore.FTMPerson))
                {
                    var cmd = FTM.Data.Commands.CommandCreators.MergeCommandCreator.Create<FTM.Data.Commands.Person.CommandMergePerson>();
                    // The command is cancelled unless the merge dialog reports success. On success
                    // it is updated and then disposed.
                    var rollback = true;
                    try
                    {
                        // Taken before the dialog runs, so the command records how the merge
                        // person read before the merge.
                        string preMergeStr = ((IPerson)matchScore.MergePerson).ToString();

                        if (_presenter.LaunchMergeIndividualDialog(matchScore.MergePerson, matchScore.FTMPerson))
                        {
                            // rollback is cleared before PersonMerged and UpdateCommand run, so an
                            // exception from either still disposes the command instead of
                            // cancelling it.
                            rollback = false;
                            this.PersonMerged(matchScore);

                            cmd.UpdateCommand(
                                (int)((IPerson)matchScore.FTMPerson).ID, 
                                ((IPerson)matchScore.FTMPerson).ToString(), 
                                preMergeStr);
                        }
                    }
                    finally
                    {
                        if (rollback) cmd.CancelCommand();
                        else ((IDisposable)cmd).Dispose();
                    }
                }
                else
                {
                    // If validation fails, the row is removed so the same pair is not offered
                    // again.
                    MessageBox.Show(GlobalStrings.TheTwoPeopleBeingMergedCannotBeDirectRelatives,
                        GlobalStrings.CannotMergeDirectRelatives);

                    dataGridView1.Rows.RemoveAt(dataGridView1.SelectedCells[0].RowIndex);
                    labelTotalMatches.Text = dataGridView1.Rows.Count.ToString();
                }
            }
            finally
            {
                _presenter.RestoreSelectedPerson();
            }
        }

        /// <summary>
        /// Row currently painted with the highlight color, or -1 when there is none; its color is
        /// reset on the next selection change.
        /// </summary>
        private int _prevSelectedRowIndex = -1;	// IGNF-1806
        private void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            buttonMerge.Enabled = dataGridView1.SelectedCells.Count > 0 && _viewEnabled;
            buttonRemove.Enabled = dataGridView1.SelectedCells.Count > 0;

            // Merge needs a selection and an enabled view, while Remove needs only a selection. Go
            // To needs the selected cell to be in a person column (0 or 1), not the score column.
            button1.Enabled = (dataGridView1.SelectedCells.Count > 0 && dataGridView1.SelectedCells[0].ColumnIndex < 2);

            // IGNF-1806: highlight the selected row
            int curRowIndex = dataGridView1.SelectedCells.Count > 0 ? dataGridView1.SelectedCells[0].RowIndex : -1;
            // The bounds checks matter because rows may have been removed since the last change.
            // For example, after deleting the last of five rows, the stored index 4 no longer
            // exists.
            if (_prevSelectedRowIndex >= 0 && _prevSelectedRowIndex < dataGridView1.Rows.Count) dataGridView1.Rows[_prevSelectedRowIndex].DefaultCellStyle.BackColor = Color.Empty;
            if (curRowIndex >= 0 && curRowIndex < dataGridView1.Rows.Count) dataGridView1.Rows[curRowIndex].DefaultCellStyle.BackColor = System.Drawing.SystemColors.Highlight;
            _prevSelectedRowIndex = curRowIndex;
        }

        // IGNF-6044
        public void PersonMerged(MatchScore matchScore)
        {
            // After a merge, MergePerson is folded into FTMPerson. The selected row, which is
            // assumed to be the merged pair, is removed. Every other row that contains MergePerson
            // is rescored against FTMPerson. For example, a row (X, MergePerson) is replaced by
            // ComparePeople(X, FTMPerson) when that score is above 0. Changes are collected and
            // applied after the loop, because the row collection cannot change while it is being
            // enumerated.
            if (dataGridView1.Rows.Count == 0)
            {
                buttonClose_Click(this, new EventArgs());
                return;
            }
            List<DataGridViewRow> rowsToRemove = new List<DataGridViewRow>();
            List<DataGridViewRow> rowsToAdd = new List<DataGridViewRow>();

            dataGridView1.Rows.RemoveAt(dataGridView1.SelectedCells[0].RowIndex);
            IPerson MergePerson = matchScore.MergePerson;
            IPerson FTMPerson = matchScore.FTMPerson;

            List<string> idList = new List<string>();
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                MatchScore mscore = (MatchScore)row.Tag;
                IPerson otherMergePerson = null;
                // MergePerson may sit on either side of a row. Rows that pair it with FTMPerson
                // itself are left for the else branch.
                if (mscore.MergePerson.Equals(MergePerson) && !mscore.FTMPerson.Equals(FTMPerson))
                {
                    otherMergePerson = mscore.FTMPerson;
                }
                else if (mscore.FTMPerson.Equals(MergePerson) && !mscore.MergePerson.Equals(FTMPerson))
                {
                    otherMergePerson = mscore.MergePerson;
                }
                // A row whose pair was already kept or newly created earlier in the loop is a
                // repeat and is dropped, so the first occurrence wins.
                if (idList.Contains(String.Format("{0}:{1}", mscore.FTMPerson.ID, mscore.MergePerson.ID)))
                {
                    rowsToRemove.Add(row);
                }
                else if (otherMergePerson != null)
                {
                    MatchScore ms = _presenter.ComparePeople(otherMergePerson, FTMPerson);
                    // A rescored pair is added only if its score is above 0 and it is not already
                    // listed. Its old row is removed in either case.
                    if (ms.Score > 0 && !idList.Contains(String.Format("{0}:{1}", ms.FTMPerson.ID, ms.MergePerson.ID)))
                    {
                        rowsToAdd.Add(CreateRow(ms));
                        idList.Add(String.Format("{0}:{1}", ms.FTMPerson.ID, ms.MergePerson.ID));
                        idList.Add(String.Format("{1}:{0}", ms.FTMPerson.ID, ms.MergePerson.ID));
                    }
                    rowsToRemove.Add(row);
                }
                else
                {
                    idList.Add(String.Format("{0}:{1}", mscore.FTMPerson.ID, mscore.MergePerson.ID));
                    idList.Add(String.Format("{1}:{0}", mscore.FTMPerson.ID, mscore.MergePerson.ID));
                }
            }
            foreach (DataGridViewRow row in rowsToRemove)
                dataGridView1.Rows.Remove(row);
            foreach (DataGridViewRow row in rowsToAdd)
                dataGridView1.Rows.Add(row);

            // New rows are appended at the end, so an active sort is reapplied. SortOrder
            // Ascending=1 and Descending=2, minus 1, map to ListSortDirection Ascending=0 and
            // Descending=1.
            if (dataGridView1.SortedColumn != null && 
                dataGridView1.SortOrder != SortOrder.None)
            {
                dataGridView1.Sort(dataGridView1.SortedColumn, (System.ComponentModel.ListSortDirection)
                    (dataGridView1.SortOrder-1));
            }

            labelTotalMatches.Text = dataGridView1.Rows.Count.ToString();
            // Merging away the last pair closes the window.
            if (dataGridView1.Rows.Count == 0)
            {
                buttonClose_Click(this, new EventArgs());
            }
        }

        private DataGridViewRow CreateRow(MatchScore mScore)
        {
            // The three cells match the designer columns: first person, second person, score. Each
            // name is its "LFM" text followed by its "ls" text in parentheses.
            DataGridViewRow row = new DataGridViewRow();
            string name0 = string.Format("{0} ({1})", ((IPerson)mScore.FTMPerson).ToString("LFM"), ((IPerson)mScore.FTMPerson).ToString("ls")); //IGNF-6402, remove extra spaces. 
            string name1 = string.Format("{0} ({1})", ((IPerson)mScore.MergePerson).ToString("LFM"), ((IPerson)mScore.MergePerson).ToString("ls")); //IGNF-6402
            row.CreateCells(dataGridView1,
                name0,
                name1, 
                mScore.Score);
            // Tag is where every handler reads the pair back from.
            row.Tag = mScore;
            return row;
        }

        private void helpBtn_Click(object sender, EventArgs e)
        {
            FTM.Shared.HelpUtility.ShowHelp(helpProvider.HelpNamespace, 
                helpProvider.GetHelpNavigator(this), 
                helpProvider.GetHelpKeyword(this));
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            // This removes the row from the grid only; the change lasts only if the list is saved
            // on closing.
            dataGridView1.Rows.RemoveAt(dataGridView1.SelectedCells[0].RowIndex);
            labelTotalMatches.Text = dataGridView1.Rows.Count.ToString();
        }

        private void button1_Click(object sender, EventArgs e) //GO TO
        {
            MatchScore m = (MatchScore)dataGridView1.Rows[dataGridView1.SelectedCells[0].RowIndex].Tag;
            IPerson per = null;
            // Column 0 holds FTMPerson, and any other column is treated as MergePerson.
            // SelectionChanged disables this action on the score column.
            if (dataGridView1.SelectedCells[0].ColumnIndex == 0)
            {
                per = m.FTMPerson;
            }
            else
            {
                per = m.MergePerson;
            }
            _presenter.GoToPerson(per);
        }

		// IGNF-6101
        public void PersonDeleted(PersonID id)
        {
            // Removes every row that names the deleted person on either side. It uses two passes
            // because rows cannot be removed while they are being enumerated.
            List<DataGridViewRow> rowsToRemove = new List<DataGridViewRow>();
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                MatchScore m = (MatchScore)row.Tag;
                if (m.FTMPerson.ID == id || m.MergePerson.ID == id)
                {
                    rowsToRemove.Add(row);
                }
            }
            foreach (DataGridViewRow row in rowsToRemove)
                dataGridView1.Rows.Remove(row);
            labelTotalMatches.Text = dataGridView1.Rows.Count.ToString();
        }

        public void CloseForm()
        {
            // The rows are cleared first, so FormClosing sees an empty grid, skips the save prompt
            // and stores null.
            dataGridView1.Rows.Clear(); // IGNF-6738
            buttonClose_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// When false, merging is blocked from the button, the context menu and double-click;
        /// Remove and Go To still work.
        /// </summary>
        bool _viewEnabled = true;
        public void EnableView(bool enable)
        {
            buttonMerge.Enabled = enable && dataGridView1.SelectedCells.Count > 0;
            _viewEnabled = enable;
            // Re-running SelectionChanged recomputes every button from the new flag.
            dataGridView1_SelectionChanged(this, EventArgs.Empty);
        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            // A right-click on a cell that is not current moves the current cell there first, so
            // the menu acts on the clicked row.
            Point coo = dataGridView1.PointToClient(Control.MousePosition);
            DataGridView.HitTestInfo hit = dataGridView1.HitTest(coo.X, coo.Y);
            if (hit.Type == DataGridViewHitTestType.Cell)
            {
                // If the clicked cell is already current, the method returns early and the menu
                // items keep their previous enabled states.
                if (dataGridView1.CurrentCell == dataGridView1.Rows[hit.RowIndex].Cells[hit.ColumnIndex])
                {
                    //Already Selected do nothing.
                    return;
                }
                else
                {
                    dataGridView1.ClearSelection(); // ignf-5438
                    dataGridView1.CurrentCell = dataGridView1.Rows[hit.RowIndex].Cells[hit.ColumnIndex];
                }
            }

            // The menu items copy the buttons' states, so both follow the same rules from
            // SelectionChanged and EnableView.
            goToPersonToolStripMenuItem.Enabled = button1.Enabled;
            removeRowToolStripMenuItem.Enabled = buttonRemove.Enabled;
            compareMergeToolStripMenuItem.Enabled = buttonMerge.Enabled;
        }


        private void FindDuplicatePeople_FormClosing(object sender, FormClosingEventArgs e)
        {
            // With rows present the user is asked whether to save. Button1 is the save button, the
            // first in the list. Choosing the other button, or having an empty grid, stores null,
            // and closing goes ahead in every case.
            if (dataGridView1.Rows.Count > 0)
            {
                FTM.Shared.Services.MessageBoxService.ButtonInfo cancel =
                    FTM.Shared.Helpers.MessageBoxPredefinedButtonInfoFactory.CreateCancel();
                FTM.Shared.Services.MessageBoxService.ButtonInfo cont =
                    FTM.Shared.Helpers.MessageBoxButtonFactory.CreateClosingButton(GlobalStrings.SaveButton);

                if (CustomMessageBoxHelper.CreateStandardDialog(
                                _presenter.WorkItem.Services.Get<IFTMMessageBoxService>(),
                                GlobalStrings.WindowTitleBlank,
                                Properties.Resources.SaveListBeforeClosingMessage,
                                Properties.Resources.SaveListBeforeClosingDescription,
                                FTM.Shared.Services.MessageBoxService.Image.Question,
                                new List<FTM.Shared.Services.MessageBoxService.ButtonInfo>() { cont, cancel },
                                defaultResult: cont
                                ).ShowDialog() ==
                            (int)FTM.Shared.Services.MessageBoxService.DialogResult.Button1)
                {
                    List<string> dataList = new List<string>();
                    foreach (DataGridViewRow row in dataGridView1.Rows)
                    {
                        MatchScore mscore = (MatchScore)row.Tag;
                        // Uses the same "ftmId:mergeId:score" layout that InitForm parses, written
                        // in the grid's current row order.
                        string data = mscore.FTMPerson.ID.ToString() + ":" +
                                      mscore.MergePerson.ID.ToString() + ":" +
                                      mscore.Score.ToString();
                        dataList.Add(data);
                    }
                    _presenter.SaveDuplicateList(dataList);
                }
                else
                {
                    _presenter.SaveDuplicateList(null);
                }
            }
            else
            {
                _presenter.SaveDuplicateList(null);
            }
            
        }


    }
}
