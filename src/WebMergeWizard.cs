/*
 * Runs a modal wizard whose left list view holds an intro item, one item per record person
 * supplied by the presenter, and a summary item, and whose tab control shows the intro, people or
 * summary page for the selected item. For the focus person the people page hosts merge-fact
 * controls built by the presenter, and every option change writes the whole fact list back for
 * _currentPersonID; any other person gets a select-person panel that reports New, Merge or Ignore
 * to the presenter. The summary page renders presenter HTML and lists the citations of facts
 * flagged Replace or KeepSources, which can be edited and are snapshotted so Cancel can restore
 * them. Presenter must be injected before MergeRecord or any other setter that reaches it, and the
 * MergeFacts, MergeMedia and MergeNotes setters run before ShowDialog, which counts the chosen
 * kinds and either merges at once or shows the form.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Data;
using System.IO;
using FTM.Shared.Controls;
using FTM.Research.Properties;
using FTM.Research.Views;
using FTM.Shared;
using Settings = FTM.Research.Properties.Settings;

namespace FTM.Research {
	[ToolboxItem(false)]
	[ComVisible(true)]
	[SmartPart]
	public partial class WebMergeWizard : Form, IWebMergeWizard {
		private IList<MergeFact> _currentMergeFacts = new List<MergeFact>();
		/// <summary>
		/// -1 means no person page is showing; it is set on intro and summary selection, and
		/// m_mergeOptionChangedEvent writes facts back under whatever ID is held here.
		/// </summary>
		private PersonID _currentPersonID = (PersonID)(-1);
		/// <summary>
		/// Keyed by source ID and filled only on the first edit of each citation, so the values
		/// held are those from before any edit; btnCancel_Click writes them back.
		/// </summary>
		private Dictionary<SourceID, CitationData> _originalCitations = new Dictionary<SourceID, CitationData>();
		/// <summary>
		/// Both fixed items are compared by reference in listViewMergePeople_SelectedIndexChanged
		/// to tell them from person items.
		/// </summary>
		private ListViewItem lviIntro;
		private ListViewItem lviSummary;
		/// <summary>
		/// Non-null only while a non-focus person is shown; while it is set, tlpRightPane is
		/// hidden.
		/// </summary>
		private SelectMergePerson _selectPersonPanel;
		/// <summary>
		/// The highlighted citation control; btnEditSource is enabled exactly when one is selected.
		/// </summary>
		private SourceDisplayControl _selectedControl;
		private WebMergeWizardPresenter _presenter;
		/// <summary>
		/// Used by ObjectBuilder dynamically
		/// </summary>
		[CreateNew]
		public WebMergeWizardPresenter Presenter {
			get { return _presenter; }
			// Assigning View hands the presenter this form so it can call back; every member that
			// uses _presenter depends on this having run first.
			set {
				_presenter = value;
				_presenter.View = this;
			}
		}

		#region Methods
		public WebMergeWizard() {
			InitializeComponent();

			foreach (TabPage page in tabControl1.TabPages)
				page.BackColor = BackColor;

			// Groups are keyed by the enum name, so lookups through group.ToString() elsewhere
			// find them; the order of these calls sets the display order.
			listViewMergePeople.Groups.Add(PeopleGroup.Welcome.ToString(), GlobalStrings.Welcome);
			listViewMergePeople.Groups.Add(PeopleGroup.Individual.ToString(), GlobalStrings.Individual);
			listViewMergePeople.Groups.Add(PeopleGroup.Parents.ToString(), GlobalStrings.Parents);
			listViewMergePeople.Groups.Add(PeopleGroup.Spouses.ToString(), GlobalStrings.Spouses);
			listViewMergePeople.Groups.Add(PeopleGroup.Children.ToString(), GlobalStrings.Children);
			listViewMergePeople.Groups.Add(PeopleGroup.Other.ToString(), GlobalStrings.Other);
			listViewMergePeople.Groups.Add(PeopleGroup.Finish.ToString(), GlobalStrings.Finish);

			// Created with its group but not added to the list until SetupListView.
			lviIntro = new ListViewItem(GlobalStrings.Introduction, listViewMergePeople.Groups[PeopleGroup.Welcome.ToString()]);
			lviSummary = new ListViewItem(GlobalStrings.Summary, listViewMergePeople.Groups[PeopleGroup.Finish.ToString()]);

			foreach (ListViewGroup listViewGroup in listViewMergePeople.Groups)
				listViewGroup.HeaderAlignment = HorizontalAlignment.Center;

			wbIntro.DocumentText = Resources.WebMergeWizardIntro;
			wbIntro.Document?.BackColor = tabPageIntro.BackColor;

			wbSummary.DocumentText = "<html></html>";
			// Lets script in the summary HTML call this form's public methods, such as
			// SummaryChangeMediaName; the ComVisible attribute on the class is what makes that
			// possible.
			wbSummary.ObjectForScripting = this;

			// SetupListView reads this box to choose the first selected item.
			checkBox1.Checked = Settings.Default.ShowWebMergeIntro;

			helpProvider.HelpNamespace = Utils.GetHelpFilePath();
			label1.Text = GlobalStrings.PersonFromMyTree;
		}

		/// <summary>
		/// Called when a key is pressed
		/// </summary>
		/// <param name="msg">The message</param>
		/// <param name="keyData">The data associated with key pressed</param>
		/// <returns>True if the key was processed by the control</returns>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
			// Base processing runs first; F1 then always opens help and is reported as handled.
			bool retVal = base.ProcessCmdKey(ref msg, keyData);

			if (keyData == Keys.F1) {
				btnHelp_Click(null, null);
				retVal = true;
			}

			return retVal;
		}

		/// <summary>
		/// Called from summary page script with the media ID as a string. The original extension is
		/// kept: "scan.jpg" renamed to "front" is stored as "front.jpg". The summary is refreshed
		/// even when the dialog is cancelled.
		/// </summary>
		public void SummaryChangeMediaName(string mediaID) {
			string origfn = _presenter.GetMediaFilename((MediaID)mediaID);
			string ext = Path.GetExtension(origfn);
			RenameFileDialog rfd = new RenameFileDialog(Path.GetFileNameWithoutExtension(origfn), false) { SkipExtensionChangePrompt = true };

			if (rfd.ShowDialog() == DialogResult.OK)
				_presenter.RenameMediaFilename((MediaID)mediaID, Path.GetFileName(rfd.FileName) + ext);

			UpdateSummary();
		}

		/// <summary>
		/// Tag holds the ID itself, which the selection handler casts back to PersonID; Name is its
		/// string form. group must be one the constructor registered.
		/// </summary>
		public ListViewItem SetupPersonListViewItem(string itemText, object uniqueID, PeopleGroup group) {
			return new ListViewItem {
				Text = itemText,
				Name = uniqueID.ToString(),
				Group = listViewMergePeople.Groups[group.ToString()],
				Tag = uniqueID
			};
		}

		/// <summary>
		/// Items end up as intro, presenter items, summary; PeoplePageNav relies on the first and
		/// last positions being those two. Items.Add returns the added item, so the fields keep
		/// pointing at the live entries.
		/// </summary>
		private void SetupListView() {
			lviIntro = listViewMergePeople.Items.Add(lviIntro);
			lviIntro.Group = listViewMergePeople.Groups[PeopleGroup.Welcome.ToString()];

			listViewMergePeople.Items.AddRange(_presenter.SetupListViewItems().ToArray());
			lviSummary = listViewMergePeople.Items.Add(lviSummary);
			lviSummary.Group = listViewMergePeople.Groups[PeopleGroup.Finish.ToString()];

			// When checked, index 1 is selected, the first presenter item, or the summary if the
			// presenter returned none; otherwise the intro.
			if (checkBox1.Checked) {
				listViewMergePeople.Items[1].Selected = true;
			} else {
				lviIntro.Selected = true;
			}
			
		}
		#endregion

		#region Properties
		/// <summary>
		/// The getter reads the check box, so numMergeTypes counts it. The setter always hides the
		/// box; passing false jumps to the summary tab, hides the person list, drops the intro item
		/// and disables source editing.
		/// </summary>
		public bool MergeFacts {
			get { return cbFacts.Checked; }
			set {
				cbFacts.Visible = false;
				cbFacts.Checked = value;
				label6.Visible = value;
				if (!value) {
					tabControl1.SelectedTab = tabPageSummary;
					listViewMergePeople.Visible = false;
					listViewMergePeople.Items.Remove(lviIntro);
					btnEditSource.Enabled = false;
				}
			}
		}

		/// <summary>
		/// With this set, a facts-only ShowDialog merges immediately without showing the form.
		/// </summary>
		public void SetStickyNoteMerge() {
			_presenter.IsStickyNoteMerge = true;
		}

		public bool MergeMedia {
			get { return cbMedia.Checked; }
			set {
				// The box is shown only when the kind is offered, and starts checked.
				cbMedia.Visible = cbMedia.Checked = value;
			}
		}

		public bool MergeNotes {
			get { return cbNotes.Checked; }
			set {
				cbNotes.Visible = cbNotes.Checked = value;
			}
		}

		public Record MergeRecord {
			// Null is ignored; a record hands itself to the presenter and builds the list, whose
			// selection change then picks the starting tab.
			set {
				if (value != null) {
					_presenter.MergeRecord = value;
					SetupListView();
				}
			}
		}

		public int MergeRecordProviderID {
			get {
				return _presenter.MergeRecordProviderID;
			}
			set {
				_presenter.MergeRecordProviderID = value;
			}
		}

		private void ClearSources() {
			// The selection is dropped before the controls are disposed so no disposed control
			// stays referenced; AddCitationObjects calls this before every rebuild.
			_selectedControl = null;
			btnEditSource.Enabled = false;
			for (int i = 0; i < panelCitations.Controls.Count; i--, i++) {
				if(panelCitations.Controls[0] != null)
					panelCitations.Controls[0].Dispose();
			}
			panelCitations.Controls.Clear();
		}
		/// <summary>
		/// Rebuilds the citation list and keeps the previously selected citation selected when it
		/// is still present, otherwise the first. Each control is placed below the previous one by
		/// its preferred height: with heights 40 and 55 and the first at Y 0, the second sits at 40
		/// and the third at 95.
		/// </summary>
		private void AddCitationObjects(IList<ICitation> sources) {
			int selectedIdx = 0;
			// Captured before ClearSources clears _selectedControl.
			ICitation selectedCitation = _selectedControl?.Citation;
			ClearSources();

			if (sources != null && sources.Count > 0) {
				List<SourceDisplayControl> controlList = new List<SourceDisplayControl>();
				foreach (ICitation source in sources) {
					SourceDisplayControl sourceItemEx = GetSourceDisplayControl(_presenter.MergeRecord, source);

					if (controlList.Count > 0) {
						SourceDisplayControl prevSDC = controlList[controlList.Count - 1];
						sourceItemEx.Location = new Point(sourceItemEx.Location.X, prevSDC.Location.Y + prevSDC.PreferredSize.Height);
					}

					sourceItemEx.ListOrder = controlList.Count;
					controlList.Add(sourceItemEx);
					sourceItemEx.DisplayAsSelected(false);
					// selectedIdx stays 0 when the old selection is absent, so the first citation
					// becomes selected.
					if (source.Equals(selectedCitation))
						selectedIdx = controlList.Count - 1;
				}
				panelCitations.Controls.AddRange(controlList.ToArray());

				if (panelCitations.Controls.Count != 0) {
					// The panel was emptied and AddRange keeps order, so selectedIdx indexes the
					// same control here as in controlList.
					var selectedControl = panelCitations.Controls[selectedIdx] as SourceDisplayControl;
					if (selectedControl != null) {
						selectedControl.DisplayAsSelected(true);
						_selectedControl = selectedControl;
						btnEditSource.Enabled = true;
						panelCitations.ScrollControlIntoView(selectedControl);
					}
				}
			}
		}

		private SourceDisplayControl GetSourceDisplayControl(ICitationContainer cc, ICitation source) {
			SourceDisplayControl ctl = new SourceDisplayControl(cc, source);
			// sdc_PreviewKeyDown uses ListOrder as this control's index in panelCitations.
			ctl.ListOrder = panelCitations.Controls.Count;
			ctl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			// Width matches the panel's client area and the anchors stretch it when the panel
			// resizes.
			ctl.Size = new Size(panelCitations.ClientRectangle.Width, ctl.Height);
			ctl.GotFocus += (s, args) => {
				sdc_GotFocus(s, args);
			};
			ctl.LostFocus += (s, args) => {
				sdc_LostFocus(s, args);
			};
			ctl.PreviewKeyDown += (s, args) => {
				sdc_PreviewKeyDown(s, args);
			};
			ctl.SourceSelected += (sender, e) => {
				sdc_SourceSelected(sender, e);
			};
			ctl.SourceDoubleClicked += (sender, e) => {
				sdc_SourceDoubleClicked(sender, e);
			};

			return ctl;
		}

		private void sdc_SourceSelected(object sender, EventArgs e) {
			this.SelectSourceControl(sender as SourceDisplayControl);
		}

		private void sdc_SourceDoubleClicked(object sender, EventArgs e) {
			this.SelectSourceControl(sender as SourceDisplayControl);
			this.btnEditSource_Click(null, null);
		}

		/// <summary>
		/// Left behaves as Up and Right as Down, and movement wraps: with three controls, Down on
		/// ListOrder 2 selects index 0 and Up on 0 selects index 2.
		/// </summary>
		private void sdc_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e) {
			if (e.KeyCode != Keys.Down && e.KeyCode != Keys.Up && e.KeyCode != Keys.Left && e.KeyCode != Keys.Right)
				return;
			SourceDisplayControl ctl1 = sender as SourceDisplayControl;
			if (ctl1 != null && ctl1.ListOrder > -1) {
				Keys keyData = (Keys)(e.KeyCode == Keys.Up || e.KeyCode == Keys.Left ? (int)Keys.Up : (int)Keys.Down);
				SourceDisplayControl ctl2 = null;

				if (keyData == Keys.Down && ctl1.ListOrder < panelCitations.Controls.Count - 1)
					ctl2 = panelCitations.Controls[ctl1.ListOrder + 1] as SourceDisplayControl;
				else if (keyData == Keys.Down && ctl1.ListOrder == panelCitations.Controls.Count - 1)
					ctl2 = panelCitations.Controls[0] as SourceDisplayControl;
				else if (keyData == Keys.Up && ctl1.ListOrder > 0)
					ctl2 = panelCitations.Controls[ctl1.ListOrder - 1] as SourceDisplayControl;
				else if (keyData == Keys.Up && ctl1.ListOrder == 0)
					ctl2 = panelCitations.Controls[panelCitations.Controls.Count - 1] as SourceDisplayControl;

				if (ctl2 != null)
					this.SelectSourceControl(ctl2);
			}
		}

		/// <summary>
		/// The button is disabled first so a null argument leaves it disabled; the old control is
		/// visually deselected before the new one is highlighted.
		/// </summary>
		private void SelectSourceControl(SourceDisplayControl sdc) {
			this.btnEditSource.Enabled = false;
			if (sdc == null)
				return;

			if (_selectedControl != null && sdc != _selectedControl) {
				_selectedControl.DisplayAsSelected(false);
				_selectedControl = null;
			}

			_selectedControl = sdc;
			_selectedControl.DisplayAsSelected(true);
			this.btnEditSource.Enabled = true;
		}

		private void sdc_LostFocus(object sender, EventArgs e) {
			SourceDisplayControl sourceDisplayControl = sender as SourceDisplayControl;
			if (sourceDisplayControl != null)
				sourceDisplayControl.DisplayFocusColors(false);
		}

		private void sdc_GotFocus(object sender, EventArgs e) {
			SourceDisplayControl sourceDisplayControl = sender as SourceDisplayControl;
			if (sourceDisplayControl != null)
				sourceDisplayControl.DisplayFocusColors(true);
		}
		#endregion

		#region ShowPerson

		/// <summary>
		/// Each item's handler is removed before it is disposed; disposing a control removes it
		/// from its parent, which is why the loop always takes Controls[0] and ends.
		/// </summary>
		void ShowPerson(PersonID mergePersonID) {
			_currentPersonID = mergePersonID;

			tableLayoutPanel1.SuspendLayout();
			while (tableLayoutPanel1.Controls.Count > 0)
			{
				Control c = tableLayoutPanel1.Controls[0];
				if (c is MergeDisplayItem)
				{
					(c as MergeDisplayItem).mergeOptionChangedEvent -= m_mergeOptionChangedEvent;
				}
				c.Dispose();
			}
			tableLayoutPanel1.Controls.Clear();

			List<UserControl> controlList = _presenter.CreateMergeFactControls(mergePersonID);

			if (controlList.Count > 0) {
				foreach (MergeDisplayItem mergeDisplayItem in controlList)
				{
					// Each item is sized 18 pixels narrower than the panel before it is docked.
					mergeDisplayItem.Width = tableLayoutPanel1.Width - 18;
					mergeDisplayItem.Dock = DockStyle.Top;
					mergeDisplayItem.mergeOptionChangedEvent += m_mergeOptionChangedEvent;
				}

				// Both panels reserve scroll bar width while the items are added, so the header
				// row in tableLayoutPanel2 lines up with the items; the header padding is removed
				// again when the content fits without scrolling.
				int margin = SystemInformation.VerticalScrollBarWidth;
				tableLayoutPanel1.Padding = new Padding(0, 0, margin, 0);
				tableLayoutPanel2.Padding = new Padding(0, 0, margin, 0);
				// Top-docked controls stack with the highest index at the top, so reversing keeps
				// the presenter's first control at the top; Controls[0] is then its last one.
				controlList.Reverse();
				tableLayoutPanel1.Controls.AddRange(controlList.ToArray());
								
				tableLayoutPanel1.ScrollControlIntoView(tableLayoutPanel1.Controls[0]);

				if (tableLayoutPanel1.DisplayRectangle.Height <= tableLayoutPanel1.ClientRectangle.Height)
					tableLayoutPanel2.Padding = new Padding(0,0,0,0);

				tableLayoutPanel1.Padding = new Padding(0, 0, 0, 0);
				tableLayoutPanel1.VerticalScroll.Value = 0;
			}
			tableLayoutPanel1.ResumeLayout();
		}

		/// <summary>
		/// Any single option change sends the full current list for _currentPersonID, not only the
		/// changed item.
		/// </summary>
		private void m_mergeOptionChangedEvent(MergeDisplayItem mergeFact)
		{
            this.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            _presenter.UpdatePersonMergeFacts(_currentPersonID, GetCurrentMergeFacts());

            tableLayoutPanel1.ResumeLayout();
            this.ResumeLayout();
		}

        private List<MergeFact> GetCurrentMergeFacts()
        {
            List<MergeFact> mergeFacts = new List<MergeFact>();
            // Facts are gathered in Controls order, which is the reverse of the order
            // CreateMergeFactControls returned.
            foreach (Control mergeCtrl in tableLayoutPanel1.Controls)
            {
                MergeDisplayItem mergeDisplayItem = mergeCtrl as MergeDisplayItem;
                if (mergeDisplayItem != null)
                {
                    mergeFacts.Add(mergeDisplayItem.ResultFact);
                }
            }

            return mergeFacts;
        }

        private void listViewMergePeople_SelectedIndexChanged(object sender, EventArgs e) {
			// Moving the selection first clears it, which raises this event with nothing selected;
			// that pass is ignored.
			if (listViewMergePeople.SelectedItems.Count == 0)
				return;

			listViewMergePeople.EnsureVisible(listViewMergePeople.SelectedIndices[0]);

			if (listViewMergePeople.SelectedItems[0] == lviIntro) {
				_currentPersonID = (PersonID)(-1);
				tabControl1.SelectedTab = tabPageIntro;
			} else if (listViewMergePeople.SelectedItems[0] == lviSummary) {
				_currentPersonID = (PersonID)(-1);
				if (tabControl1.SelectedTab != tabPageSummary)
				{ // switching tabs and summary needs refreshed
					// Switching tabs raises tabControl1_SelectedIndexChanged, which refreshes the
					// summary.
					tabControl1.SelectedTab.Hide();
					tabControl1.SelectedTab = tabPageSummary;
				}
			} else {
				tabControl1.SelectedTab = tabPagePeople;
				_currentPersonID = (PersonID)listViewMergePeople.SelectedItems[0].Tag;
				// Only the focus person gets the fact page; any other person always gets a freshly
				// built select-person panel in place of the right pane.
				if (_currentPersonID == _presenter.MergeRecord.FocusPerson.ID) {
					ShowPerson(_currentPersonID);
					if (_selectPersonPanel != null) {
						tabPagePeople.Controls.Remove(_selectPersonPanel);
						if(_selectPersonPanel != null ) _selectPersonPanel.Dispose();
						_selectPersonPanel = null;
						tlpRightPane.Visible = true;
					}

					tableLayoutPanel1.Enabled = true;
				} else {
					tabPagePeople.Controls.Remove(_selectPersonPanel);
					if (_selectPersonPanel != null) _selectPersonPanel.Dispose();
					_selectPersonPanel = null;
					tlpRightPane.Visible = false;

					_selectPersonPanel = _presenter.GetSelectPersonPanel(_currentPersonID);
					_selectPersonPanel.Dock = DockStyle.Fill;
					_selectPersonPanel.MergeOptionChangedEvent += new SelectMergePerson.MergeOptionChanged(SelectPersonPanel_MergeOptionChangedEvent);
					tabPagePeople.Controls.Add(_selectPersonPanel);
				}
			}
		}

		/// <summary>
		/// Merge is forwarded only once an FTM person has been chosen; otherwise nothing is sent.
		/// </summary>
		void SelectPersonPanel_MergeOptionChangedEvent() {
            this.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            switch (_selectPersonPanel.MergeOption) {
				case MergePersonOption.New:
					_presenter.NewMergePerson(_currentPersonID, _selectPersonPanel.FTMRelationshipID, _selectPersonPanel.NewRelationshipID);
					break;
				case MergePersonOption.Merge:
					if (_selectPersonPanel.FTMPerson != null)
						_presenter.MergeWithFtmPerson(_currentPersonID, _selectPersonPanel.FTMPerson.ID);
					break;
				case MergePersonOption.Ignore:
					_presenter.IgnoreMergePerson(_currentPersonID);
					break;
			}
            tableLayoutPanel1.ResumeLayout();
            this.ResumeLayout();

		}

		/// <summary>
		/// Does nothing unless the summary tab is showing. The form can be closed while the
		/// presenter builds the summary, hence the IsDisposed check after the await. An existing
		/// document is rewritten in place; otherwise DocumentText is set. The citation list is
		/// rebuilt afterwards.
		/// </summary>
		private async void UpdateSummary() {
			if (tabControl1.SelectedTab == tabPageSummary) {
				string summary = await _presenter.GetMergeSummary(cbMedia.Checked, cbNotes.Checked);

				if (wbSummary.IsDisposed)
					return;
				if (wbSummary.Document != null) {
						wbSummary.Document.OpenNew(true);
						wbSummary.Document.Write(summary);
					} else {
						wbSummary.DocumentText = summary;
					}
					
				GetCitationObjectsToAdd();

            }
		}

		private void GetCitationObjectsToAdd() {
			// We want to show all the citations, not just the ones from the 'current' person shown in ReM
			List<ICitation> citationList = new List<ICitation>();

			// Only people set to Merge or New contribute citations.
			var selectedPersonIds = _presenter.WebMergeManager.GetMergeList()
				.Where(p => p.Action == MergePersonOption.Merge || p.Action == MergePersonOption.New)
				.ToList();

			foreach (var person in selectedPersonIds) {
				List<MergeFact> mergeFacts = _presenter.WebMergeManager.GetMergeFacts(person.RecordPersonID);

				// Facts flagged Replace come first, then those flagged KeepSources; a fact with
				// both flags is listed twice, and facts that are not citation containers add
				// nothing.
				var allCitationsForPerson = mergeFacts.Where(fact => (fact.flag & MergeFlag.Replace) == MergeFlag.Replace)
					.SelectMany(fact => (fact.fact as ICitationContainer)?.Citations.GetAll() ?? Enumerable.Empty<ICitation>())
					.Concat(mergeFacts.Where(fact => (fact.flag & MergeFlag.KeepSources) == MergeFlag.KeepSources)
		  							  .SelectMany(fact => (fact.fact as ICitationContainer)?.Citations.GetAll() ?? Enumerable.Empty<ICitation>()));


				citationList.AddRange(allCitationsForPerson);
			}

			// Duplicates by citation ID are removed, so a source shared by several facts or people
			// appears once.
			var displayableCitations = citationList.DistinctBy(c => c.ID).ToList();
			AddCitationObjects(displayableCitations);
		}
		#endregion

		#region Buttons
		/// <summary>
		/// Forward is blocked only on the summary tab; back is allowed on any tab after the intro,
		/// the designer's first tab.
		/// </summary>
		private bool CanGoForward {
			get {
				if (tabControl1.SelectedTab == tabPageSummary)
					return false;
				return true;
			}
		}

		private bool CanGoBack {
			get {
				if (tabControl1.SelectedIndex > 0)
					return true;
				return false;
			}
		}

		private void UpdateNavButtons() {
			btnBack.Enabled = CanGoBack;
			btnNext.Enabled = btnNext.Visible = CanGoForward;
			// Merge is shown exactly when Next is disabled, that is on the summary tab.
			btnMerge.Visible = !btnNext.Enabled;

			// After button clicks, the list view will sometimes lose focus.
			// Make sure it doesn' happen.
			listViewMergePeople.Focus();
		}

		private void ToggleListViewEvents(bool enable) {
			// Always unsubscribing first means repeated enable calls never attach the handler
			// twice.
			listViewMergePeople.SelectedIndexChanged -= listViewMergePeople_SelectedIndexChanged;
			if (enable)
				listViewMergePeople.SelectedIndexChanged += listViewMergePeople_SelectedIndexChanged;
		}

		/// <summary>
		/// Moves between person items only: with five items (intro, three people, summary), forward
		/// from index 3 or back from index 1 falls through to a tab change. The selection handler
		/// fires on every selection change, so some branches suspend it and call ShowPerson
		/// directly.
		/// </summary>
		private void PeoplePageNav(bool forward) {
			if (listViewMergePeople.SelectedIndices.Count == 0) {
				listViewMergePeople.Items[0].Selected = true;
				return;
			}

			ListViewItem current = listViewMergePeople.SelectedItems[0];
			int currentIdx = listViewMergePeople.SelectedIndices[0];
			current.Selected = false;
			bool selectionDone = false;
			// first and last lviPeople are intro and summary (restrict navigation on people listview to only people items)
			if (forward ? currentIdx < listViewMergePeople.Items.Count - 2 : currentIdx > 1) {
				if (_selectPersonPanel != null) {
					if (forward) {
						// When the panel's choice is Merge, Next stays on the same item and shows
						// its fact page instead of advancing, with events off so the handler does
						// not rebuild the select panel.
						if (_selectPersonPanel.MergeOption == MergePersonOption.Merge) {
							ToggleListViewEvents(false);
							current.Selected = true;
							tabPagePeople.Controls.Remove(_selectPersonPanel);
							if (_selectPersonPanel != null) _selectPersonPanel.Dispose();
							_selectPersonPanel = null;
							tlpRightPane.Visible = true;
							// trigger show person method instead of directly changing tab control
							// which is also handled in ToggleListViewEvents(true)
							ShowPerson((PersonID)current.Tag);

							ToggleListViewEvents(true);
							selectionDone = true;
						} else {
							listViewMergePeople.Items[currentIdx + 1].Selected = true;
							selectionDone = true;
						}
					} else { // Backward navigation
						// Going back onto a person set to Merge shows its fact page directly;
						// otherwise plain selection lets the handler build the select panel.
						PersonID nextPersonId = (PersonID)listViewMergePeople.Items[currentIdx - 1].Tag;

						MergePersonOption mpOption = _presenter.GetMergeOption(nextPersonId);
						if (mpOption == MergePersonOption.Merge) {
							ToggleListViewEvents(false);
							listViewMergePeople.Items[currentIdx - 1].Selected = true;

							tabPagePeople.Controls.Remove(_selectPersonPanel);
							if (_selectPersonPanel != null) _selectPersonPanel.Dispose();
							_selectPersonPanel = null;
							tlpRightPane.Visible = true;
							// trigger show person method instead of directly changing tab control
							// which is also handled in ToggleListViewEvents(true)
							ShowPerson((PersonID)listViewMergePeople.SelectedItems[0].Tag);
							ToggleListViewEvents(true);
							selectionDone = true;
						} else {
							listViewMergePeople.Items[currentIdx - 1].Selected = true;
							selectionDone = true;
						}

					}
				} else {
					if (forward) {
						listViewMergePeople.Items[currentIdx + 1].Selected = true;
					} else {
						current.Selected = true;
						if (_selectPersonPanel != null && _selectPersonPanel.MergeOption != MergePersonOption.Merge) {
							tabPagePeople.Controls.Remove(_selectPersonPanel);
							if (_selectPersonPanel != null) _selectPersonPanel.Dispose();
							_selectPersonPanel = null;
							tlpRightPane.Visible = true;
							ShowPerson((PersonID)current.Tag);
						}
					}
					selectionDone = true;
				}
			}
			// At the edges, forward goes to the next tab unless a Merge choice first needs its
			// fact page, and backward goes to the previous tab.
			if (!selectionDone) {
				//cleanup selectperson object
				if (forward) {
					if (_selectPersonPanel != null) {
						if (_selectPersonPanel.MergeOption == MergePersonOption.Merge) {
							ToggleListViewEvents(false);
							current.Selected = true;
							tabPagePeople.Controls.Remove(_selectPersonPanel);
							if (_selectPersonPanel != null)
								_selectPersonPanel.Dispose();
							_selectPersonPanel = null;
							tlpRightPane.Visible = true;
							// trigger show person method instead of directly changing tab control
							// which is also handled in ToggleListViewEvents(true)
							ShowPerson((PersonID)current.Tag);

							ToggleListViewEvents(true);
						} else {
							tabControl1.SelectedIndex = tabControl1.SelectedIndex + 1;
						}
					} else {
						tabControl1.SelectedIndex = tabControl1.SelectedIndex + 1;
					}
				} else {
					tabControl1.SelectedIndex = tabControl1.SelectedIndex - 1;
				}

			}
		}

		private void btnNext_Click(object sender, EventArgs e) {
			tabPagePeople.SuspendLayout();

			if (tabControl1.SelectedTab == tabPagePeople) {
				PeoplePageNav(true);
			} else {
				// From the intro or summary, Next selects the first person item and the selection
				// handler switches to the people tab.
				listViewMergePeople.Items[1].Selected = true;
			}

			listViewMergePeople.Focus();
			UpdateNavButtons();
			tabPagePeople.ResumeLayout();
		}

		public new DialogResult ShowDialog()
		{
			// No kinds chosen closes with Cancel without showing. One kind merges at once, except
			// facts without the sticky-note flag, which shows the form with the facts box locked.
			// Two or three show the full wizard.
			switch (numMergeTypes)
			{
				case 0:
					Close();
					return DialogResult.Cancel;
				case 1:
					if (MergeFacts)
					{
						cbFacts.Enabled = false;
						lblItemsToMerge.Visible = false;
						if (_presenter.IsStickyNoteMerge)
						{
							_presenter.PerformMerge();
						}
						else
						{
							return base.ShowDialog();
						}
					}
					else if (MergeMedia)
					{
						_presenter.PerformMediaMerge();
					}
					else if (MergeNotes)
					{
						_presenter.PerformNotesMerge();
					}

					Close();
					return DialogResult.OK;
				default:
					// Handlers are attached only here, so the property setters called before
					// ShowDialog do not refresh the summary or rebuild the list.
					cbFacts.CheckedChanged += cbFacts_CheckedChanged;
					cbMedia.CheckedChanged += WhatToMerge_CheckedChanged;
					cbNotes.CheckedChanged += WhatToMerge_CheckedChanged;
					UpdateNavButtons();
					if (!MergeFacts)
					{
						cbFacts.Enabled = false;
						btnBack.Visible = false;
						btnSummary.Visible = false;
					}
					UpdateSummary();
					return base.ShowDialog();
			}
		}

		bool PeopleVisible {
			set {
				// True re-adds intro, people and summary through SetupListView; false removes
				// every item except the summary.
				if (value) {
					SetupListView();
				} else {
					foreach (ListViewItem i in listViewMergePeople.Items) {
						if (i != lviSummary)
							listViewMergePeople.Items.Remove(i);
					}
				}
			}
		}

		private void cbFacts_CheckedChanged(object sender, EventArgs e) {
			PeopleVisible = cbFacts.Checked;
			panelCitations.Enabled = cbFacts.Checked;

			// If one of the FTM citations is still selected, the edit button gets enabled.
			// Fix that if they deselect facts to be merged.
			ICitation firstCitation = _presenter.MergeRecord.Citations.GetAll().FirstOrDefault();
			// Edit is enabled only while facts are merged and the merge record has at least one
			// citation.
			btnEditSource.Enabled = (cbFacts.Checked && firstCitation != null);

			if (!cbFacts.Checked) {
				btnMerge.Visible = btnMerge.Enabled = true;
				btnSummary.Visible = false;
				btnNext.Visible = false;
				btnBack.Enabled = false;
			} else {
				UpdateNavButtons();
			}
			// Media, notes and facts changes all end in the same refresh and Merge button check.
			WhatToMerge_CheckedChanged(this, new EventArgs());
		}

		private void WhatToMerge_CheckedChanged(object sender, EventArgs e) {
			UpdateSummary();
			// Merge is disabled when no kind is chosen.
			if (numMergeTypes == 0)
				btnMerge.Enabled = false;
			else
				btnMerge.Enabled = true;
		}

		/// <summary>
		/// Counts the checked kinds, 0 to 3: facts and notes give 2.
		/// </summary>
		private int numMergeTypes {
			get {
				int nummerges = 0;
				nummerges = MergeFacts ? nummerges + 1 : nummerges;
				nummerges = MergeMedia ? nummerges + 1 : nummerges;
				nummerges = MergeNotes ? nummerges + 1 : nummerges;
				return nummerges;
			}
		}

		private void btnBack_Click(object sender, EventArgs e) {
			tabPagePeople.SuspendLayout();

			if (tabControl1.SelectedTab == tabPagePeople) {
				PeoplePageNav(false);
			} else {
				// From the summary, Back selects the last person item, Count - 2, and shows the
				// people tab.
				listViewMergePeople.Items[listViewMergePeople.Items.Count - 2].Selected = true;
				tabControl1.SelectedTab = tabPagePeople;
			}

			listViewMergePeople.Focus();
			UpdateNavButtons();
			tabPagePeople.ResumeLayout();
		}

		private void btnCancel_Click(object sender, EventArgs e) {
			//For now just undo the renames every time cancel is clicked.
			_presenter.UndoFileRenames();

			// Each edited citation gets its snapshot values back; the master source is looked up
			// by ID among the presenter's master sources and becomes null if none matches.
			foreach (CitationData originalCitation in _originalCitations.Values)
			{
				//Restore citation's original attributes for FTM record
				ICitation c = _presenter.MergeRecord.Citations.Get(originalCitation.ID);
				c.Info = originalCitation.Info;
				c.CitationText = originalCitation.CitationText;
				c.Location = originalCitation.Location;
				c.Url = originalCitation.Url;
				c.Master = _presenter.GetMasterSources().FirstOrDefault(ms => ms.ID == originalCitation.MasterSourceID);
			}

			// The presenter is disposed before the form closes.
			_presenter.Dispose();
			Close();
			Dispose(true);
		}

		private void btnMerge_Click(object sender, EventArgs e) {
			// The form is hidden while the merge runs; the notes and media choices are copied to
			// the presenter first, and DialogResult is set to OK only when PerformMerge succeeds.
			Visible = false;
			_presenter.MergeNotes = cbNotes.Checked;
			_presenter.MergeMedia = cbMedia.Checked;
			if (_presenter.PerformMerge())
				DialogResult = DialogResult.OK;
			Close();
		}

		private void btnSummary_Click(object sender, EventArgs e) {
			// Selecting the item lets the selection handler switch to the summary tab.
			lviSummary.Selected = true;
		}

		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e) {

			// The summary is rebuilt on every entry to its tab, and the Summary button is hidden
			// there.
			if (tabControl1.SelectedTab == tabPageSummary) {
				UpdateSummary();
				btnSummary.Visible = false;
			} else {
				btnSummary.Visible = true;
			}

			UpdateNavButtons();
		}
		#endregion

		private void btnEditSource_Click(object sender, EventArgs e) {
			if (_selectedControl != null) {
				// Save a copy of the original citation so that if they cancel the merge,
				// we can reset the values.
				if (!_originalCitations.ContainsKey(_selectedControl.Citation.ID)) {
					_originalCitations.Add(_selectedControl.Citation.ID, new CitationData(_selectedControl.Citation));
				}

				_presenter.EditCitation(_selectedControl.Citation);
                // The rebuild keeps the edited citation selected because AddCitationObjects
                // matches the old selection by equality.
                GetCitationObjectsToAdd();
			}
		}

		#region Intro Page
		private void checkBox1_CheckedChanged(object sender, EventArgs e) {
			Settings.Default.ShowWebMergeIntro = checkBox1.Checked;
		}
		#endregion

		void btnHelp_Click(object sender, EventArgs e) {
			HelpUtility.ShowHelp(helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Trick from http://stackoverflow.com/questions/1592876/make-a-borderless-form-movable#1592919
		/// We need to register when the drag is being done on an edge, so that the corresponding edge drag style can be passed to the system menu.
		/// </summary>
		protected override void WndProc(ref Message m) {
			// The base computes the hit-test code first, and it is then rewritten: Left and Right
			// become 0 so the side edges cannot resize; top corners become 12 and bottom corners
			// 15, the Top and Bottom codes, so a grab at the top-left corner (13) resizes
			// vertically only.
			base.WndProc(ref m);

			if (m.Msg == 0x84) {  // Trap WM_NCHITTEST
				HitTest hitPoint = (HitTest)m.Result.ToInt64();
				if (hitPoint == HitTest.Left || hitPoint == HitTest.Right)
					m.Result = new IntPtr(0);//We don't want left and right borders to be resizable. Cancel that.
				if (hitPoint == HitTest.TopLeft || hitPoint == HitTest.TopRight)
					m.Result = new IntPtr(12);//We don't want top corners to be resizable. Top only.
				if (hitPoint == HitTest.BottomLeft || hitPoint == HitTest.BottomRight)
					m.Result = new IntPtr(15);//We don't want bottom corners to be resizable. Bottom only.
			}
		}

		/// <summary>
		/// Values match the codes the hit test returns; WndProc uses only the edge and corner
		/// members.
		/// </summary>
		private enum HitTest : long {
			Caption = 2,
			Transparent = -1,
			Nowhere = 0,
			Client = 1,
			Left = 10,
			Right = 11,
			Top = 12,
			TopLeft = 13,
			TopRight = 14,
			Bottom = 15,
			BottomLeft = 16,
			BottomRight = 17,
			Border = 18,
		}

		#region Enums
		/// <summary>
		/// Names serve as group keys; display order comes from the order of the Add calls in the
		/// constructor.
		/// </summary>
		public enum PeopleGroup {
			Welcome,
			Individual,
			Parents,
			Spouses,
			Children,
			Other,
			Finish
		}
		#endregion
	}
}
