/*
 * Drives a wizard dialog that walks the user through the people in one merge record, then shows an
 * HTML summary and the citations that will be merged. The form is the view and hands every data
 * decision to WebMergeWizardPresenter, which supplies list items, per-person fact controls,
 * select-person panels, the summary text and the merge itself. The host must set Presenter, then
 * MergeRecord and the merge-type flags, and then call ShowDialog. The list view and the tab
 * control stay in step: selecting a list item picks the tab, and Next/Back move the selection.
 * Citation edits are snapshotted so that Cancel can restore them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FTM.Research.Properties;
using FTM.Research.Views;
using FTM.Shared;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using Control=System.Windows.Forms.Control;
using Image=System.Drawing.Image;
using Message=System.Windows.Forms.Message;
using Point=System.Drawing.Point;
using Size=System.Drawing.Size;

namespace FTM.Research
{
	/// <summary>
	/// ComVisible lets the summary browser's script call public methods on this form, because the
	/// constructor sets it as wbSummary.ObjectForScripting.
	/// </summary>
	[ToolboxItem(false)]
	[ComVisible(true)]
	[SmartPart]
	public class WebMergeWizard : Form, IWebMergeWizard
	{
		/// <summary>
		/// Holds the state of each citation before its first edit in this session, keyed by source
		/// ID, so btnCancel_Click can put the fields back.
		/// </summary>
		private readonly Dictionary<SourceID, CitationData> _originalCitations = new Dictionary<SourceID, CitationData>();

		private readonly IList<MergeFact> _currentMergeFacts = new List<MergeFact>();

		/// <summary>
		/// A value of -1 means no person is shown, as when the intro or summary item is selected.
		/// </summary>
		private PersonID _currentPersonID = (PersonID)(-1);

		/// <summary>
		/// The intro and summary items are created once in the constructor and always bracket the
		/// person items: intro at index 0, summary last.
		/// </summary>
		private ListViewItem lviIntro;

		private ListViewItem lviSummary;

		/// <summary>
		/// This panel is non-null only while a non-focus person is shown; it replaces tlpRightPane
		/// on the people tab until it is removed.
		/// </summary>
		private SelectMergePerson _selectPersonPanel;

		/// <summary>
		/// The citation control currently highlighted; btnEditSource works on this one.
		/// </summary>
		private SourceDisplayControl _selectedControl;

		private WebMergeWizardPresenter _presenter;

		/// <summary>
		/// These are Win32 WM_NCHITTEST result codes; WndProc compares and rewrites them to limit
		/// which edges can resize the window.
		/// </summary>
		enum HitTest
		{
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
			Border = 18
		}

		/// <summary>
		/// The enum names double as ListViewGroup keys, so each group is looked up with
		/// group.ToString().
		/// </summary>
		public enum PeopleGroup
		{
			Welcome,
			Individual,
			Parents,
			Spouses,
			Children,
			Other,
			Finish
		}

		/// <summary>
		/// ObjectBuilder creates and injects the presenter, and the setter gives the presenter its
		/// back-reference to this view.
		/// </summary>
		[CreateNew]
		public WebMergeWizardPresenter Presenter
		{
			get { return _presenter; }
			set
			{
				_presenter = value;
				_presenter.View = this;
			}
		}

		#region Constructor, overrides, and initialization routines

		public WebMergeWizard()
		{
			InitializeComponent();

			// Tab pages are given the form's colour so the pages don't stand out from the dialog.
			foreach (TabPage tab in tabControl1.TabPages)
			{
				tab.BackColor = BackColor;
			}

			// Groups are registered under the enum names so that SetupPersonListViewItem and
			// SetupListView can find them by the same keys.
			listViewMergePeople.Groups.Add(PeopleGroup.Welcome.ToString(), GlobalStrings.Welcome);
			listViewMergePeople.Groups.Add(PeopleGroup.Individual.ToString(), GlobalStrings.Individual);
			listViewMergePeople.Groups.Add(PeopleGroup.Parents.ToString(), GlobalStrings.Parents);
			listViewMergePeople.Groups.Add(PeopleGroup.Spouses.ToString(), GlobalStrings.Spouses);
			listViewMergePeople.Groups.Add(PeopleGroup.Children.ToString(), GlobalStrings.Children);
			listViewMergePeople.Groups.Add(PeopleGroup.Other.ToString(), GlobalStrings.Other);
			listViewMergePeople.Groups.Add(PeopleGroup.Finish.ToString(), GlobalStrings.Finish);

			lviIntro = new ListViewItem(GlobalStrings.Introduction, listViewMergePeople.Groups[PeopleGroup.Welcome.ToString()]);
			lviSummary = new ListViewItem(GlobalStrings.Summary, listViewMergePeople.Groups[PeopleGroup.Finish.ToString()]);

			foreach (ListViewGroup g in listViewMergePeople.Groups)
			{
				g.HeaderAlignment = HorizontalAlignment.Center;
			}

			// The intro document background is matched to its tab page.
			wbIntro.DocumentText = Resources.WebMergeWizardIntro;
			wbIntro.Document.BackColor = tabPageIntro.BackColor;

			// The summary browser starts with an empty document so it has a Document to rewrite
			// later; ObjectForScripting exposes this form to the page's script.
			wbSummary.DocumentText = "<html></html>";
			wbSummary.ObjectForScripting = this;

			// This setting is read here and written back by checkBox1_CheckedChanged; when
			// checked, SetupListView skips the intro.
			checkBox1.Checked = Settings.Default.ShowWebMergeIntro;

			helpProvider.HelpNamespace = Utils.GetHelpFilePath();

			label1.Text = GlobalStrings.PersonFromMyTree;
		}

		/// <summary>
		/// F1 always opens help and reports the key as handled, whatever the base handler returned.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			bool retVal = base.ProcessCmdKey(ref msg, keyData);
			if (keyData == Keys.F1)
			{
				btnHelp_Click(null, null);
				retVal = true;
			}
			return retVal;
		}

		#endregion

		#region Browser object attached functions

		/// <summary>
		/// Called from script in the summary page with a media ID string. The original extension is
		/// always kept: for "photo.jpg", entering "grave" gives "grave.jpg". The summary is rebuilt
		/// even if the rename is cancelled.
		/// </summary>
		public void SummaryChangeMediaName(string mediaID)
		{
			string fileName = _presenter.GetMediaFilename((MediaID)mediaID);
			string ext = System.IO.Path.GetExtension(fileName);
			var sfrename = new RenameFileDialog(System.IO.Path.GetFileNameWithoutExtension(fileName), false) { SkipExtensionChangePrompt = true };
			if (sfrename.ShowDialog() == DialogResult.OK)
			{
				_presenter.RenameMediaFilename((MediaID)mediaID, System.IO.Path.GetFileName(sfrename.FileName) + ext);
			}
			UpdateSummary();
		}

		#endregion

		#region Presenter-facing methods

		/// <summary>
		/// Lets the presenter build person items that carry the person ID in Tag, which
		/// listViewMergePeople_SelectedIndexChanged casts back to PersonID.
		/// </summary>
		public ListViewItem SetupPersonListViewItem(string itemText, object uniqueID, PeopleGroup group)
		{
			return new ListViewItem
			{
				Text = itemText,
				Name = uniqueID.ToString(),
				Group = listViewMergePeople.Groups[group.ToString()],
				Tag = uniqueID
			};
		}

		/// <summary>
		/// Fills the list as intro, presenter items, summary. Items.Add returns the added item,
		/// which is stored back into the fields.
		/// </summary>
		private void SetupListView()
		{
			lviIntro = listViewMergePeople.Items.Add(lviIntro);
			lviIntro.Group = listViewMergePeople.Groups[PeopleGroup.Welcome.ToString()];
			listViewMergePeople.Items.AddRange(_presenter.SetupListViewItems().ToArray());
			lviSummary = listViewMergePeople.Items.Add(lviSummary);
			lviSummary.Group = listViewMergePeople.Groups[PeopleGroup.Finish.ToString()];
			// Index 1 is the first item after the intro, which is normally the first person, or
			// the summary when there are none.
			if (checkBox1.Checked)
			{
				listViewMergePeople.Items[1].Selected = true;
			}
			else
			{
				lviIntro.Selected = true;
			}
		}
		#endregion

		#region Merge Types

		/// <summary>
		/// The setter always hides cbFacts. When facts are not merged, the dialog jumps to the
		/// summary, hides the people list and drops the intro item.
		/// </summary>
		public bool MergeFacts
		{
			get { return cbFacts.Checked; }
			set
			{
				cbFacts.Visible = false;
				cbFacts.Checked = value;
				label6.Visible = value;
				if (!value)
				{
					tabControl1.SelectedTab = tabPageSummary;
					listViewMergePeople.Visible = false;
					listViewMergePeople.Items.Remove(lviIntro);
					btnEditSource.Enabled = false;
				}
			}
		}

		public bool MergeMedia
		{
			get { return cbMedia.Checked; }
			// Each checkbox is shown only if its merge type is offered, and it starts checked.
			set { cbMedia.Visible = cbMedia.Checked = value; }
		}

		public bool MergeNotes
		{
			get { return cbNotes.Checked; }
			set { cbNotes.Visible = cbNotes.Checked = value; }
		}

		/// <summary>
		/// This is write-only, and a null value is ignored. It needs Presenter set first, because
		/// it stores the record there and then builds the list from the presenter.
		/// </summary>
		public Record MergeRecord
		{
			set
			{
				if (value != null)
				{
					_presenter.MergeRecord = value;

					SetupListView();
				}
			}
		}

		public int MergeRecordProviderID
		{
			get { return _presenter.MergeRecordProviderID; }
			set { _presenter.MergeRecordProviderID = value; }
		}


		#endregion

		#region Source Citation Management

		/// <summary>
		/// Clears the selection and disposes every citation control before removing them from the
		/// panel.
		/// </summary>
		private void ClearSources()
		{
			_selectedControl = null;
			btnEditSource.Enabled = false;
			for (int i = 0; i < panelCitations.Controls.Count; i--, i++)
			{
				if (panelCitations.Controls[0] != null)
				{
					panelCitations.Controls[0].Dispose();
				}
			}

			panelCitations.Controls.Clear();
		}

		/// <summary>
		/// The old selection index is read before ClearSources nulls _selectedControl, so after a
		/// refresh the highlight returns to the same position, or to the first control when none
		/// was selected.
		/// </summary>
		private void AddCitationObjects(IList<ICitation> sources)
		{
			int selIndex = _selectedControl == null ? 0 : panelCitations.Controls.IndexOf(_selectedControl);
			ClearSources();

			if (sources != null && sources.Count > 0)
			{
				var newControls = new List<SourceDisplayControl>();
				foreach (var s in sources)
				{
					var newPan = GetSourceDisplayControl(_presenter.MergeRecord, s);
					newPan.ListOrder = newControls.Count;

					// Each control after the first is placed right under the one before it, using
					// that control's preferred height.
					if (newControls.Count > 0)
					{
						var prevPan = newControls[newControls.Count - 1];
						newPan.Location = new Point(newPan.Location.X, prevPan.Location.Y + prevPan.PreferredSize.Height);
					}
					newControls.Add(newPan);
					newPan.DisplayAsSelected(false);
				}
				panelCitations.Controls.AddRange(newControls.ToArray());
				if (panelCitations.Controls.Count != 0)
				{
					var spc = panelCitations.Controls[Math.Min(selIndex, panelCitations.Controls.Count - 1)] as SourceDisplayControl;
					if (spc != null)
					{
						spc.DisplayAsSelected();
						_selectedControl = spc;
						btnEditSource.Enabled = true;
						panelCitations.ScrollControlIntoView(spc);
					}
				}
			}
		}


		/// <summary>
		/// Builds one citation control as wide as the panel's client area and anchored to stretch
		/// horizontally, with focus, key, select and double-click handlers wired to this form.
		/// </summary>
		private SourceDisplayControl GetSourceDisplayControl(ICitationContainer cc, ICitation source)
		{
			var refPanel = new SourceDisplayControl(cc, source);

			refPanel.ListOrder = panelCitations.Controls.Count;
			refPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			refPanel.Size = new Size(panelCitations.ClientRectangle.Width, refPanel.Height);

			refPanel.GotFocus += sdc_GotFocus;
			refPanel.LostFocus += sdc_LostFocus;
			refPanel.PreviewKeyDown += sdc_PreviewKeyDown;
			refPanel.SourceSelected += sdc_SourceSelected;
			refPanel.SourceDoubleClicked += sdc_SourceDoubleClicked;

			return refPanel;
		}

		private void sdc_SourceSelected(object sender, EventArgs e)
		{
			SelectSourceControl(sender as SourceDisplayControl);
		}

		/// <summary>
		/// A double-click selects the control and then opens the edit dialog in one step.
		/// </summary>
		private void sdc_SourceDoubleClicked(object sender, EventArgs e)
		{
			SelectSourceControl(sender as SourceDisplayControl);
			btnEditSource_Click(null, null);
		}

		/// <summary>
		/// Only the arrow keys are handled. Left acts like Up and Right acts like Down, and
		/// movement wraps, so Down on the last control selects the first and Up on the first
		/// selects the last.
		/// </summary>
		private void sdc_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (e.KeyCode != Keys.Down && e.KeyCode != Keys.Up && e.KeyCode != Keys.Left && e.KeyCode != Keys.Right)
			{
				return;
			}
			var sdc = sender as SourceDisplayControl;
			if (sdc != null)
			{
				if (sdc.ListOrder > -1)
				{
					Keys key = (e.KeyCode == Keys.Up || e.KeyCode == Keys.Left) ? Keys.Up : Keys.Down;
					SourceDisplayControl toSelect = null;
					if (key == Keys.Down && sdc.ListOrder < panelCitations.Controls.Count - 1)
					{
						toSelect = panelCitations.Controls[sdc.ListOrder + 1] as SourceDisplayControl;
					}
					else if (key == Keys.Down && sdc.ListOrder == panelCitations.Controls.Count - 1)
					{
						toSelect = panelCitations.Controls[0] as SourceDisplayControl;
					}
					if (key == Keys.Up && sdc.ListOrder > 0)
					{
						toSelect = panelCitations.Controls[sdc.ListOrder - 1] as SourceDisplayControl;
					}
					else if (key == Keys.Up && sdc.ListOrder == 0)
					{
						toSelect = panelCitations.Controls[panelCitations.Controls.Count - 1] as SourceDisplayControl;
					}
					if (toSelect != null)
					{
						SelectSourceControl(toSelect);
					}
				}
			}
		}

		/// <summary>
		/// The edit button stays disabled when sdc is null. Otherwise the old highlight is cleared
		/// before the new control is marked.
		/// </summary>
		private void SelectSourceControl(SourceDisplayControl sdc)
		{
			btnEditSource.Enabled = false;
			if (sdc == null)
			{
				return;
			}
			if (_selectedControl != null && sdc != _selectedControl)
			{
				_selectedControl.DisplayAsSelected(false);
				_selectedControl = null;
			}
			_selectedControl = sdc;
			_selectedControl.DisplayAsSelected();
			btnEditSource.Enabled = true;
		}


		/// <summary>
		/// Focus colours are separate from the selection highlight, so a control can be selected
		/// without having focus.
		/// </summary>
		private void sdc_LostFocus(object sender, EventArgs e)
		{
			var sdc = sender as SourceDisplayControl;
			if (sdc != null)
			{
				sdc.DisplayFocusColors(false);
			}
		}

		private void sdc_GotFocus(object sender, EventArgs e)
		{
			var sdc = sender as SourceDisplayControl;
			if (sdc != null)
			{
				sdc.DisplayFocusColors(true);
			}
		}

		#endregion

		/// <summary>
		/// Rebuilds the fact area for one person. Old controls are unsubscribed before they are
		/// disposed so that disposed items don't raise change events.
		/// </summary>
		private void ShowPerson(PersonID mergePersonID)
		{
			_currentPersonID = mergePersonID;
			tableLayoutPanel1.SuspendLayout();
			while (tableLayoutPanel1.Controls.Count > 0)
			{
				var toDispose = tableLayoutPanel1.Controls[0];
				if (toDispose is MergeDisplayItem)
				{
					(toDispose as MergeDisplayItem).mergeOptionChangedEvent -= m_mergeOptionChangedEvent;
				}
				toDispose.Dispose();
			}
			tableLayoutPanel1.Controls.Clear();
			// The loop casts every control the presenter returns to MergeDisplayItem.
			List<UserControl> toAdd = _presenter.CreateMergeFactControls(mergePersonID);
			if (toAdd.Count > 0)
			{
				foreach (MergeDisplayItem md in toAdd)
				{
					// Each item is made 18 pixels narrower than the panel.
					md.Width = tableLayoutPanel1.Width - 18;
					md.Dock = DockStyle.Top;
					md.mergeOptionChangedEvent += m_mergeOptionChangedEvent;
				}
				// Padding the width of a scrollbar is reserved during layout. After the controls
				// are added, the header's padding is removed if the content fits without
				// scrolling, and the body padding is always reset to zero.
				int vScrollWidth = SystemInformation.VerticalScrollBarWidth;
				tableLayoutPanel1.Padding = new Padding(0, 0, vScrollWidth, 0);
				tableLayoutPanel2.Padding = new Padding(0, 0, vScrollWidth, 0);
				toAdd.Reverse(); // for scrolling reasons
				tableLayoutPanel1.Controls.AddRange(toAdd.ToArray());
				tableLayoutPanel1.ScrollControlIntoView(tableLayoutPanel1.Controls[0]);
				if (tableLayoutPanel1.DisplayRectangle.Height <= tableLayoutPanel1.ClientRectangle.Height)
				{
					tableLayoutPanel2.Padding = new Padding(0, 0, 0, 0);
				}
				tableLayoutPanel1.Padding = new Padding(0, 0, 0, 0);
				// Scrolls back to the top so each person opens at their first fact.
				tableLayoutPanel1.VerticalScroll.Value = 0;
			}
			tableLayoutPanel1.ResumeLayout();
		}

		/// <summary>
		/// Any change in a fact row sends the whole current fact list for the shown person back to
		/// the presenter, not only the changed row.
		/// </summary>
		private void m_mergeOptionChangedEvent(MergeDisplayItem mergeFact)
		{
			SuspendLayout();
			tableLayoutPanel1.SuspendLayout();
			_presenter.UpdatePersonMergeFacts(_currentPersonID, GetCurrentMergeFacts());
			tableLayoutPanel1.ResumeLayout();
			ResumeLayout();
		}

		/// <summary>
		/// Reads the fact each MergeDisplayItem currently produces, in the panel's control order,
		/// and skips any other controls.
		/// </summary>
		private List<MergeFact> GetCurrentMergeFacts()
		{
			var retVal = new List<MergeFact>();
			foreach (Control c in tableLayoutPanel1.Controls)
			{
				var mdi = c as MergeDisplayItem;
				if (mdi != null)
				{
					retVal.Add(mdi.ResultFact);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Picks the tab from the selected item. The focus person gets the fact rows, and any other
		/// person gets a select-person panel in place of the right pane.
		/// </summary>
		private void listViewMergePeople_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (listViewMergePeople.SelectedItems.Count != 0)
			{
				listViewMergePeople.EnsureVisible(listViewMergePeople.SelectedIndices[0]);
				if (listViewMergePeople.SelectedItems[0] == lviIntro)
				{
					_currentPersonID = (PersonID)(-1);
					tabControl1.SelectedTab = tabPageIntro;
				}
				else if (listViewMergePeople.SelectedItems[0] == lviSummary)
				{
					_currentPersonID = (PersonID)(-1);
					if (tabControl1.SelectedTab != tabPageSummary)
					{
						// The current page is hidden before switching to the summary; switching
						// tabs then raises tabControl1_SelectedIndexChanged, which rebuilds the
						// summary.
						tabControl1.SelectedTab.Hide();
						tabControl1.SelectedTab = tabPageSummary;
					}
				}
				else
				{
					tabControl1.SelectedTab = tabPagePeople;
					_currentPersonID = (PersonID)listViewMergePeople.SelectedItems[0].Tag;
					// Only the record's focus person is edited fact by fact. Anyone else must
					// first be matched, added or ignored.
					if (_currentPersonID == _presenter.MergeRecord.FocusPerson.ID)
					{
						ShowPerson(_currentPersonID);
						if (_selectPersonPanel != null)
						{
							tabPagePeople.Controls.Remove(_selectPersonPanel);
							_selectPersonPanel?.Dispose();
							_selectPersonPanel = null;
							tlpRightPane.Visible = true;
						}
						tableLayoutPanel1.Enabled = true;
					}
					else
					{
						// Any previous select-person panel is removed and disposed before a new
						// one is made, so only one is ever attached.
						tabPagePeople.Controls.Remove(_selectPersonPanel);
						_selectPersonPanel?.Dispose();
						_selectPersonPanel = null;
						tlpRightPane.Visible = false;
						_selectPersonPanel = _presenter.GetSelectPersonPanel(_currentPersonID);
						_selectPersonPanel.Dock = DockStyle.Fill;
						_selectPersonPanel.MergeOptionChangedEvent += SelectPersonPanel_MergeOptionChangedEvent;
						tabPagePeople.Controls.Add(_selectPersonPanel);
					}
				}
			}
		}

		/// <summary>
		/// Turns the choice on the select-person panel into a presenter call. Merge does nothing
		/// until a tree person has been picked.
		/// </summary>
		private void SelectPersonPanel_MergeOptionChangedEvent()
		{
			SuspendLayout();
			tableLayoutPanel1.SuspendLayout();
			switch (_selectPersonPanel.MergeOption)
			{
				case MergePersonOption.New:
					_presenter.NewMergePerson(_currentPersonID, _selectPersonPanel.FTMRelationshipID, _selectPersonPanel.NewRelationshipID);
					break;
				case MergePersonOption.Merge:
					if (_selectPersonPanel.FTMPerson != null)
					{
						_presenter.MergeWithFtmPerson(_currentPersonID, _selectPersonPanel.FTMPerson.ID);
					}
					break;
				case MergePersonOption.Ignore:
					_presenter.IgnoreMergePerson(_currentPersonID);
					break;
			}
			tableLayoutPanel1.ResumeLayout();
			ResumeLayout();
		}

		/// <summary>
		/// This is async void, so it runs only while the summary tab is shown and swallows any
		/// exception. After the await the form may already be closed, so disposal is checked before
		/// the browser is touched.
		/// </summary>
		private async void UpdateSummary()
		{
			if (tabControl1.SelectedTab == tabPageSummary)
			{
				try
				{
					string msg = await _presenter.GetMergeSummary(cbMedia.Checked, cbNotes.Checked);
					if (IsDisposed || wbSummary.IsDisposed)
					{
						return;
					}
					// An existing document is reopened and rewritten in place; DocumentText is
					// used only when no document exists yet.
					if (wbSummary.Document != null)
					{
						wbSummary.Document.OpenNew(true);
						wbSummary.Document.Write(msg);
					}
					else
					{
						wbSummary.DocumentText = msg;
					}
					// The citation list is rebuilt after every summary refresh so it matches the
					// current merge choices.
					GetCitationObjectsToAdd();
				}
				catch (Exception)
				{ }
			}
		}

		private void GetCitationObjectsToAdd()
		{
			// Go through all merge facts and if the User is replacing source with a different source then don't show the old source.
			var citationList = new List<ICitation>();
			// Gathers every citation attached to a current fact row whose flag includes Replace.
			// Facts that are not citation containers add nothing.
			var replaceCitations = GetCurrentMergeFacts().Where(fact => (fact.flag & MergeFlag.Replace) == MergeFlag.Replace).SelectMany(fact => (fact.fact as ICitationContainer)?.Citations.GetAll() ?? new List<ICitation>());
			foreach (var person in _presenter.MergeRecord.People.GetAll())
			{
				// People set to Ignore add no citations. Within the rest, a citation is kept only
				// if its ID is among the Replace citations, and the same ID is added once at most.
				if (_presenter.GetMergeOption(person.ID) != MergePersonOption.Ignore)
				{
					foreach (var c in person.Facts
						.GetAll()
						.Select(f => f as ICitationContainer)
						.SelectMany(
						cc =>
						cc.Citations.GetAll().Where(
							c =>
							!citationList.Any(addedCitation => addedCitation.ID == c.ID) && replaceCitations.Any(rc => rc.ID == c.ID))))
					{
						citationList.Add(c);
					}
				}
			}
			AddCitationObjects(citationList);
		}

		/// <summary>
		/// Next is allowed on every tab except the summary, and Back on every tab but the first.
		/// </summary>
		private bool CanGoForward => tabControl1.SelectedTab != tabPageSummary;
		private bool CanGoBack => tabControl1.SelectedIndex > 0;


		/// <summary>
		/// On the summary, Next is hidden and Merge is shown in its place. Focus returns to the
		/// list so the arrow keys keep working.
		/// </summary>
		private void UpdateNavButtons()
		{
			btnBack.Enabled = CanGoBack;
			btnNext.Enabled = btnNext.Visible = CanGoForward;
			btnMerge.Visible = !btnNext.Enabled;
			listViewMergePeople.Focus();
		}

		/// <summary>
		/// The handler is always removed first, so calling this with true several times still
		/// leaves one subscription.
		/// </summary>
		private void ToggleListViewEvents(bool enable)
		{
			listViewMergePeople.SelectedIndexChanged -= listViewMergePeople_SelectedIndexChanged;
			if (enable)
			{
				listViewMergePeople.SelectedIndexChanged += listViewMergePeople_SelectedIndexChanged;
			}
		}

		/// <summary>
		/// Moves the people page one step. Index 0 is the intro and Count-1 is the summary, so
		/// people run from 1 to Count-2. With intro, 3 people and summary (Count 5), Next from
		/// index 3 fails 3 &lt; 3 and moves to the summary tab, and Back from index 1 fails 1 &gt;
		/// 1 and moves to the intro tab.
		/// </summary>
		private void PeoplePageNav(bool forward)
		{
			if (listViewMergePeople.SelectedIndices.Count != 0)
			{
				var curr = listViewMergePeople.SelectedItems[0];
				var idx = listViewMergePeople.SelectedIndices[0];
				// Deselecting first means that reselecting an item raises SelectedIndexChanged
				// again.
				curr.Selected = false;
				if (forward ? idx < listViewMergePeople.Items.Count - 2 : idx > 1)
				{
					if (_selectPersonPanel == null)
					{
						if (forward)
						{
							listViewMergePeople.Items[idx + 1].Selected = true;
						}
						else
						{
							curr.Selected = true; // so it looks like it navigated
							if (_selectPersonPanel != null && _selectPersonPanel.MergeOption != MergePersonOption.Merge)
							{
								tabPagePeople.Controls.Remove(_selectPersonPanel);
								_selectPersonPanel?.Dispose();
								_selectPersonPanel = null;
								tlpRightPane.Visible = true;
								ShowPerson((PersonID)curr.Tag);
							}
						}
					}
					else
					{
						if (forward)
						{
							// When Merge was chosen on a select-person panel, Next stays on this
							// person and shows the fact rows instead of moving on. List events are
							// muted so that reselecting curr doesn't rebuild the panel.
							if (_selectPersonPanel.MergeOption == MergePersonOption.Merge)
							{
								ToggleListViewEvents(false);
								curr.Selected = true; // so it looks like it navigated
								tabPagePeople.Controls.Remove(_selectPersonPanel);
								_selectPersonPanel?.Dispose();
								_selectPersonPanel = null;
								tlpRightPane.Visible = true;
								ShowPerson((PersonID)curr.Tag);
								ToggleListViewEvents(true);
							}
							else
							{
								listViewMergePeople.Items[idx + 1].Selected = true;
							}
						}
						else
						{
							// Going back to a person already set to Merge opens their fact rows
							// directly instead of their select-person panel.
							if (_presenter.GetMergeOption((PersonID)listViewMergePeople.Items[idx - 1].Tag) == MergePersonOption.Merge)
							{
								ToggleListViewEvents(false);
								listViewMergePeople.Items[idx - 1].Selected = true;
								tabPagePeople.Controls.Remove(_selectPersonPanel);
								_selectPersonPanel?.Dispose();
								_selectPersonPanel = null;
								tlpRightPane.Visible = true;
								ShowPerson((PersonID)listViewMergePeople.SelectedItems[0].Tag);
								ToggleListViewEvents(true);
							}
							else
							{
								listViewMergePeople.Items[idx - 1].Selected = true;
							}
						}
					}
				}
				else
				{
					if (forward)
					{
						if (_selectPersonPanel == null)
						{
							// After the last person, Next moves to the summary tab unless a Merge
							// choice still needs its fact rows shown.
							tabControl1.SelectedIndex = tabControl1.SelectedIndex + 1;
						}
						else if (_selectPersonPanel.MergeOption == MergePersonOption.Merge)
						{
							ToggleListViewEvents(false);
							curr.Selected = true;
							tabPagePeople.Controls.Remove(_selectPersonPanel);
							_selectPersonPanel?.Dispose();
							_selectPersonPanel = null;
							tlpRightPane.Visible = true;
							ShowPerson((PersonID)curr.Tag);
							ToggleListViewEvents(true);
						}
						else
						{
							tabControl1.SelectedIndex = tabControl1.SelectedIndex + 1;
						}
					}
					else
					{
						tabControl1.SelectedIndex = tabControl1.SelectedIndex - 1;
					}
				}
			}
			else
			{
				// When nothing is selected, either button selects the intro item.
				listViewMergePeople.Items[0].Selected = true;
			}
		}

		private void btnNext_Click(object sender, EventArgs e)
		{
			// Layout is suspended while the selection and tab change, so the page isn't redrawn in
			// between.
			tabPagePeople.SuspendLayout();
			if (tabControl1.SelectedTab == tabPagePeople)
			{
				PeoplePageNav(true);
			}
			else
			{
				// From the intro, Next goes to index 1, the first person.
				listViewMergePeople.Items[1].Selected = true;
			}
			listViewMergePeople.Focus();
			UpdateNavButtons();
			tabPagePeople.ResumeLayout();
		}

		/// <summary>
		/// Hides Form.ShowDialog to decide first whether a dialog is needed. With no merge types it
		/// cancels. With only media or only notes it merges at once and returns OK without showing
		/// anything.
		/// </summary>
		public new DialogResult ShowDialog()
		{
			switch (numMergeTypes)
			{
				case 0:
					Close();
					return DialogResult.Cancel;
				case 1:
				{
					if (MergeFacts)
					{
						cbFacts.Enabled = false;
						lblItemsToMerge.Visible = false;
						return base.ShowDialog();
					}
					else
					{
						// do mergemedia or merge notes
						if (MergeMedia)
						{
							_presenter.PerformMediaMerge();
						}
						else if (MergeNotes)
						{
							_presenter.PerformNotesMerge();
						}
						Close();
						return DialogResult.OK;
					}
				}
				default:
				{
					// The checkbox handlers are wired only here, after the setters have run, so
					// setting the initial flags doesn't trigger navigation or summary refreshes.
					cbFacts.CheckedChanged += cbFacts_CheckedChanged;
					cbMedia.CheckedChanged += WhatToMerge_CheckedChanged;
					cbNotes.CheckedChanged += WhatToMerge_CheckedChanged;
					UpdateNavButtons();
					// Without facts there is no people list to step through, so Back and Summary
					// are hidden.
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
		}

		/// <summary>
		/// True rebuilds the full list; false removes every item except the summary.
		/// </summary>
		private bool PeopleVisible
		{
			set
			{
				if (value)
				{
					SetupListView();
				}
				else
				{
					foreach (ListViewItem lvi in listViewMergePeople.Items)
					{
						if (lvi != lviSummary)
						{
							listViewMergePeople.Items.Remove(lvi);
						}
					}
				}
			}
		}

		/// <summary>
		/// Turning facts on or off shows or hides the people items and the citation panel. The edit
		/// button is enabled only when the record has at least one citation.
		/// </summary>
		private void cbFacts_CheckedChanged(object sender, EventArgs e)
		{
			PeopleVisible = cbFacts.Checked;
			panelCitations.Enabled = cbFacts.Checked;
			var firstSource = _presenter.MergeRecord.Citations.GetAll().FirstOrDefault();
			btnEditSource.Enabled = cbFacts.Checked && firstSource != null;
			// With facts off, only Merge is usable.
			if (!cbFacts.Checked)
			{
				btnMerge.Visible = btnMerge.Enabled = true;
				btnSummary.Visible = false;
				btnNext.Visible = false;
				btnBack.Enabled = false;
			}
			else
			{
				UpdateNavButtons();
			}
			WhatToMerge_CheckedChanged(this, new EventArgs());
		}

		/// <summary>
		/// The summary is refreshed on every change, and Merge is enabled only while at least one
		/// type is checked.
		/// </summary>
		private void WhatToMerge_CheckedChanged(object sender, EventArgs e)
		{
			UpdateSummary();
			if (numMergeTypes == 0)
			{
				btnMerge.Enabled = false;
			}
			else
			{
				btnMerge.Enabled = true;
			}
		}

		/// <summary>
		/// Counts the checked merge types, from 0 to 3: facts and media checked with notes
		/// unchecked gives 2.
		/// </summary>
		private int numMergeTypes
		{
			get
			{
				int c = 0;
				c = MergeFacts ? c + 1 : c;
				c = MergeMedia ? c + 1 : c;
				c = MergeNotes ? c + 1 : c;
				return c;
			}
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			tabPagePeople.SuspendLayout();
			if (tabControl1.SelectedTab == tabPagePeople)
			{
				PeoplePageNav(false);
			}
			else
			{
				// From the summary, Back selects the last person, which sits just above the
				// summary item.
				listViewMergePeople.Items[listViewMergePeople.Items.Count - 2].Selected = true;
				tabControl1.SelectedTab = tabPagePeople;
			}
			listViewMergePeople.Focus();
			UpdateNavButtons();
			tabPagePeople.ResumeLayout();
		}


		/// <summary>
		/// Cancel undoes file renames and writes each snapshotted citation's fields back, matching
		/// the master source by ID. A master source no longer in the list becomes null. Then the
		/// presenter and the form are disposed.
		/// </summary>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			_presenter.UndoFileRenames();
			foreach (var originalCitation in _originalCitations.Values)
			{
				var citation = _presenter.MergeRecord.Citations.Get(originalCitation.ID);
				citation.Info = originalCitation.Info;
				citation.CitationText = originalCitation.CitationText;
				citation.Location = originalCitation.Location;
				citation.Url = originalCitation.Url;
				citation.Master = _presenter.GetMasterSources().FirstOrDefault(ms => ms.ID == originalCitation.MasterSourceID);
			}
			_presenter.Dispose();
			Close();
			Dispose(true);
		}

		private void btnMerge_Click(object sender, EventArgs e)
		{
			// The form is hidden while the presenter merges. DialogResult is OK only if
			// PerformMerge returns true; otherwise it is left unchanged.
			Visible = false;
			_presenter.MergeNotes = cbNotes.Checked;
			_presenter.MergeMedia = cbMedia.Checked;
			if (_presenter.PerformMerge())
			{
				DialogResult = DialogResult.OK;
			}
			Close();
		}

		private void btnSummary_Click(object sender, EventArgs e)
		{
			lviSummary.Selected = true;
		}

		/// <summary>
		/// Entering the summary tab rebuilds it and hides the Summary button; every other tab shows
		/// that button.
		/// </summary>
		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (tabControl1.SelectedTab == tabPageSummary)
			{
				UpdateSummary();
				btnSummary.Visible = false;
			}
			else
			{
				btnSummary.Visible = true;
			}
			UpdateNavButtons();
		}

		/// <summary>
		/// Only the first edit of a citation is snapshotted, so Cancel restores the state from
		/// before the dialog changed it, however many edits were made.
		/// </summary>
		private void btnEditSource_Click(object sender, EventArgs e)
		{
			if (_selectedControl != null)
			{
				if (!_originalCitations.ContainsKey(_selectedControl.Citation.ID))
				{
					_originalCitations.Add(_selectedControl.Citation.ID, new CitationData(_selectedControl.Citation));
				}
				_presenter.EditCitation(_selectedControl.Citation);
				GetCitationObjectsToAdd();
			}
		}

		/// <summary>
		/// Saves the intro preference right away; SetupListView reads it the next time the list is
		/// built.
		/// </summary>
		private void checkBox1_CheckedChanged(object sender, EventArgs e)
		{
			Settings.Default.ShowWebMergeIntro = checkBox1.Checked;
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			HelpUtility.ShowHelp(helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Runs the default hit test first and then rewrites the result. Side edges report Nowhere,
		/// and corners report Top or Bottom, so the window can be resized only vertically.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			int msg = m.Msg;
			if (msg == 0x0084) // WM_NCHITTEST 
			{
				var hitTest = (HitTest)m.Result.ToInt32(); // Win32.HT Values
				if (hitTest == HitTest.Left || hitTest == HitTest.Right)
				{
					// do not allow resizing by default
					m.Result = new IntPtr((int)HitTest.Nowhere);
				}
				if (hitTest == HitTest.TopLeft || hitTest == HitTest.TopRight)

				{
					m.Result = new IntPtr((int)HitTest.Top);
				}
				if (hitTest == HitTest.BottomLeft || hitTest == HitTest.BottomRight)
				{
					m.Result = new IntPtr((int)HitTest.Bottom);
				}
			}
		}


		/// <summary>
		/// components is disposed explicitly here, and the base call disposes the child controls.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "components")]
		protected override void Dispose(bool disposing) // Clean up any resources being used.
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private IContainer components;
		private Button btnMerge;
		private TabControl tabControl1;
		private TabPage tabPagePeople;
		private TableLayoutPanel tableLayoutPanel2;
		private Label label1;
		private Label label2;
		private Panel tableLayoutPanel1;
		private Button btnCancel;
		private Button btnNext;
		private Button btnBack;
		private ListView listViewMergePeople;
		private TableLayoutPanel tlpRightPane;
		private TabPage tabPageIntro;
		private TabPage tabPageSummary;
		private WebBrowser wbIntro;
		private CheckBox checkBox1;
		private Label label6;
		private Label label5;
		private WebBrowser wbSummary;
		private Button btnHelp;
		private Button btnSummary;
		private HelpProvider helpProvider;
		private CheckBox cbNotes;
		private CheckBox cbMedia;
		private CheckBox cbFacts;
		private Button btnEditSource;
		private FlowLayoutPanel flowLayoutPanel3;
		private Label lblItemsToMerge;
		private Panel panelBrowser;
		private Panel panel1;
		private Panel panel2;
		private Panel panel3;
		private Panel panelCitations;
		private SplitContainer splitContainer1;
		private Panel panel4;

		/// <summary>
		/// Creates the controls, builds the tab, split and panel layout, loads text and sizes from
		/// the resource file, and wires the button, tab and list handlers.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(WebMergeWizard));
			btnMerge = new Button();
			tabControl1 = new TabControl();
			tabPageIntro = new TabPage();
			panel3 = new Panel();
			checkBox1 = new CheckBox();
			tabPagePeople = new TabPage();
			tlpRightPane = new TableLayoutPanel();
			tableLayoutPanel2 = new TableLayoutPanel();
			label1 = new Label();
			label2 = new Label();
			tableLayoutPanel1 = new Panel();
			tabPageSummary = new TabPage();
			panelBrowser = new Panel();
			flowLayoutPanel3 = new FlowLayoutPanel();
			lblItemsToMerge = new Label();
			cbFacts = new CheckBox();
			cbMedia = new CheckBox();
			cbNotes = new CheckBox();
			panel1 = new Panel();
			panelCitations = new Panel();
			label5 = new Label();
			btnEditSource = new Button();
			label6 = new Label();
			listViewMergePeople = new ListView();
			btnCancel = new Button();
			btnNext = new Button();
			btnBack = new Button();
			btnHelp = new Button();
			btnSummary = new Button();
			helpProvider = new HelpProvider();
			panel2 = new Panel();
			splitContainer1 = new SplitContainer();
			panel4 = new Panel();
			wbIntro = new WebBrowser();
			wbSummary = new WebBrowser();
			tabControl1.SuspendLayout();
			tabPageIntro.SuspendLayout();
			panel3.SuspendLayout();
			tabPagePeople.SuspendLayout();
			tlpRightPane.SuspendLayout();
			tableLayoutPanel2.SuspendLayout();
			tabPageSummary.SuspendLayout();
			panelBrowser.SuspendLayout();
			flowLayoutPanel3.SuspendLayout();
			panel1.SuspendLayout();
			panel2.SuspendLayout();
			((ISupportInitialize)splitContainer1).BeginInit();
			splitContainer1.Panel1.SuspendLayout();
			splitContainer1.Panel2.SuspendLayout();
			splitContainer1.SuspendLayout();
			panel4.SuspendLayout();
			SuspendLayout();
			// 
			// btnMerge
			// 
			resources.ApplyResources(btnMerge, "btnMerge");
			btnMerge.Name = "btnMerge";
			helpProvider.SetShowHelp(btnMerge, (bool)resources.GetObject("btnMerge.ShowHelp"));
			btnMerge.UseVisualStyleBackColor = true;
			btnMerge.Click += btnMerge_Click;
			// 
			// tabControl1
			// 
			resources.ApplyResources(tabControl1, "tabControl1");
			tabControl1.Controls.Add(tabPageIntro);
			tabControl1.Controls.Add(tabPagePeople);
			tabControl1.Controls.Add(tabPageSummary);
			tabControl1.Multiline = true;
			tabControl1.Name = "tabControl1";
			tabControl1.SelectedIndex = 0;
			helpProvider.SetShowHelp(tabControl1, (bool)resources.GetObject("tabControl1.ShowHelp"));
			tabControl1.SelectedIndexChanged += tabControl1_SelectedIndexChanged;
			// 
			// tabPageIntro
			// 
			tabPageIntro.BackColor = System.Drawing.SystemColors.Control;
			tabPageIntro.Controls.Add(panel3);
			tabPageIntro.Controls.Add(wbIntro);
			resources.ApplyResources(tabPageIntro, "tabPageIntro");
			tabPageIntro.Name = "tabPageIntro";
			helpProvider.SetShowHelp(tabPageIntro, (bool)resources.GetObject("tabPageIntro.ShowHelp"));
			// 
			// panel3
			// 
			resources.ApplyResources(panel3, "panel3");
			panel3.BackColor = System.Drawing.SystemColors.Control;
			panel3.Controls.Add(checkBox1);
			panel3.Name = "panel3";
			helpProvider.SetShowHelp(panel3, (bool)resources.GetObject("panel3.ShowHelp"));
			// 
			// checkBox1
			// 
			resources.ApplyResources(checkBox1, "checkBox1");
			checkBox1.Name = "checkBox1";
			helpProvider.SetShowHelp(checkBox1, (bool)resources.GetObject("checkBox1.ShowHelp"));
			checkBox1.UseVisualStyleBackColor = true;
			checkBox1.CheckedChanged += checkBox1_CheckedChanged;
			// 
			// tabPagePeople
			// 
			tabPagePeople.BackColor = System.Drawing.Color.Transparent;
			tabPagePeople.Controls.Add(tlpRightPane);
			resources.ApplyResources(tabPagePeople, "tabPagePeople");
			tabPagePeople.Name = "tabPagePeople";
			helpProvider.SetShowHelp(tabPagePeople, (bool)resources.GetObject("tabPagePeople.ShowHelp"));
			tabPagePeople.UseVisualStyleBackColor = true;
			// 
			// tlpRightPane
			// 
			resources.ApplyResources(tlpRightPane, "tlpRightPane");
			tlpRightPane.Controls.Add(tableLayoutPanel2, 0, 0);
			tlpRightPane.Controls.Add(tableLayoutPanel1, 0, 1);
			tlpRightPane.Name = "tlpRightPane";
			helpProvider.SetShowHelp(tlpRightPane, (bool)resources.GetObject("tlpRightPane.ShowHelp"));
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources(tableLayoutPanel2, "tableLayoutPanel2");
			tableLayoutPanel2.Controls.Add(label1, 0, 0);
			tableLayoutPanel2.Controls.Add(label2, 1, 0);
			tableLayoutPanel2.Name = "tableLayoutPanel2";
			helpProvider.SetShowHelp(tableLayoutPanel2, (bool)resources.GetObject("tableLayoutPanel2.ShowHelp"));
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.BackColor = System.Drawing.Color.Black;
			label1.ForeColor = System.Drawing.Color.White;
			label1.Name = "label1";
			helpProvider.SetShowHelp(label1, (bool)resources.GetObject("label1.ShowHelp"));
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.BackColor = System.Drawing.Color.Black;
			label2.ForeColor = System.Drawing.Color.White;
			label2.Name = "label2";
			helpProvider.SetShowHelp(label2, (bool)resources.GetObject("label2.ShowHelp"));
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
			tableLayoutPanel1.Name = "tableLayoutPanel1";
			helpProvider.SetShowHelp(tableLayoutPanel1, (bool)resources.GetObject("tableLayoutPanel1.ShowHelp"));
			// 
			// tabPageSummary
			// 
			tabPageSummary.Controls.Add(panelBrowser);
			tabPageSummary.Controls.Add(flowLayoutPanel3);
			tabPageSummary.Controls.Add(panel1);
			resources.ApplyResources(tabPageSummary, "tabPageSummary");
			tabPageSummary.Name = "tabPageSummary";
			helpProvider.SetShowHelp(tabPageSummary, (bool)resources.GetObject("tabPageSummary.ShowHelp"));
			tabPageSummary.UseVisualStyleBackColor = true;
			// 
			// panelBrowser
			// 
			panelBrowser.BorderStyle = BorderStyle.FixedSingle;
			panelBrowser.Controls.Add(wbSummary);
			resources.ApplyResources(panelBrowser, "panelBrowser");
			panelBrowser.Name = "panelBrowser";
			helpProvider.SetShowHelp(panelBrowser, (bool)resources.GetObject("panelBrowser.ShowHelp"));
			// 
			// flowLayoutPanel3
			// 
			resources.ApplyResources(flowLayoutPanel3, "flowLayoutPanel3");
			flowLayoutPanel3.Controls.Add(lblItemsToMerge);
			flowLayoutPanel3.Controls.Add(cbFacts);
			flowLayoutPanel3.Controls.Add(cbMedia);
			flowLayoutPanel3.Controls.Add(cbNotes);
			flowLayoutPanel3.Name = "flowLayoutPanel3";
			helpProvider.SetShowHelp(flowLayoutPanel3, (bool)resources.GetObject("flowLayoutPanel3.ShowHelp"));
			// 
			// lblItemsToMerge
			// 
			resources.ApplyResources(lblItemsToMerge, "lblItemsToMerge");
			lblItemsToMerge.Name = "lblItemsToMerge";
			helpProvider.SetShowHelp(lblItemsToMerge, (bool)resources.GetObject("lblItemsToMerge.ShowHelp"));
			// 
			// cbFacts
			// 
			resources.ApplyResources(cbFacts, "cbFacts");
			cbFacts.Name = "cbFacts";
			helpProvider.SetShowHelp(cbFacts, (bool)resources.GetObject("cbFacts.ShowHelp"));
			cbFacts.UseVisualStyleBackColor = true;
			// 
			// cbMedia
			// 
			resources.ApplyResources(cbMedia, "cbMedia");
			cbMedia.Name = "cbMedia";
			helpProvider.SetShowHelp(cbMedia, (bool)resources.GetObject("cbMedia.ShowHelp"));
			cbMedia.UseVisualStyleBackColor = true;
			// 
			// cbNotes
			// 
			resources.ApplyResources(cbNotes, "cbNotes");
			cbNotes.Name = "cbNotes";
			helpProvider.SetShowHelp(cbNotes, (bool)resources.GetObject("cbNotes.ShowHelp"));
			cbNotes.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			panel1.Controls.Add(panelCitations);
			panel1.Controls.Add(label5);
			panel1.Controls.Add(btnEditSource);
			panel1.Controls.Add(label6);
			resources.ApplyResources(panel1, "panel1");
			panel1.Name = "panel1";
			helpProvider.SetShowHelp(panel1, (bool)resources.GetObject("panel1.ShowHelp"));
			// 
			// panelCitations
			// 
			resources.ApplyResources(panelCitations, "panelCitations");
			panelCitations.BorderStyle = BorderStyle.FixedSingle;
			panelCitations.Name = "panelCitations";
			helpProvider.SetShowHelp(panelCitations, (bool)resources.GetObject("panelCitations.ShowHelp"));
			// 
			// label5
			// 
			resources.ApplyResources(label5, "label5");
			label5.Name = "label5";
			helpProvider.SetShowHelp(label5, (bool)resources.GetObject("label5.ShowHelp"));
			// 
			// btnEditSource
			// 
			resources.ApplyResources(btnEditSource, "btnEditSource");
			btnEditSource.Name = "btnEditSource";
			helpProvider.SetShowHelp(btnEditSource, (bool)resources.GetObject("btnEditSource.ShowHelp"));
			btnEditSource.UseVisualStyleBackColor = true;
			btnEditSource.Click += btnEditSource_Click;
			// 
			// label6
			// 
			resources.ApplyResources(label6, "label6");
			label6.Name = "label6";
			helpProvider.SetShowHelp(label6, (bool)resources.GetObject("label6.ShowHelp"));
			// 
			// listViewMergePeople
			// 
			listViewMergePeople.BackColor = System.Drawing.SystemColors.Control;
			listViewMergePeople.BorderStyle = BorderStyle.None;
			resources.ApplyResources(listViewMergePeople, "listViewMergePeople");
			listViewMergePeople.FullRowSelect = true;
			listViewMergePeople.HeaderStyle = ColumnHeaderStyle.None;
			listViewMergePeople.HideSelection = false;
			listViewMergePeople.MultiSelect = false;
			listViewMergePeople.Name = "listViewMergePeople";
			helpProvider.SetShowHelp(listViewMergePeople, (bool)resources.GetObject("listViewMergePeople.ShowHelp"));
			listViewMergePeople.ShowItemToolTips = true;
			listViewMergePeople.UseCompatibleStateImageBehavior = false;
			listViewMergePeople.View = View.SmallIcon;
			listViewMergePeople.SelectedIndexChanged += listViewMergePeople_SelectedIndexChanged;
			// 
			// btnCancel
			// 
			resources.ApplyResources(btnCancel, "btnCancel");
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Name = "btnCancel";
			helpProvider.SetShowHelp(btnCancel, (bool)resources.GetObject("btnCancel.ShowHelp"));
			btnCancel.UseVisualStyleBackColor = true;
			btnCancel.Click += btnCancel_Click;
			// 
			// btnNext
			// 
			resources.ApplyResources(btnNext, "btnNext");
			btnNext.Name = "btnNext";
			helpProvider.SetShowHelp(btnNext, (bool)resources.GetObject("btnNext.ShowHelp"));
			btnNext.UseVisualStyleBackColor = true;
			btnNext.Click += btnNext_Click;
			// 
			// btnBack
			// 
			resources.ApplyResources(btnBack, "btnBack");
			btnBack.Name = "btnBack";
			helpProvider.SetShowHelp(btnBack, (bool)resources.GetObject("btnBack.ShowHelp"));
			btnBack.UseVisualStyleBackColor = true;
			btnBack.Click += btnBack_Click;
			// 
			// btnHelp
			// 
			resources.ApplyResources(btnHelp, "btnHelp");
			btnHelp.Name = "btnHelp";
			helpProvider.SetShowHelp(btnHelp, (bool)resources.GetObject("btnHelp.ShowHelp"));
			btnHelp.UseVisualStyleBackColor = true;
			btnHelp.Click += btnHelp_Click;
			// 
			// btnSummary
			// 
			resources.ApplyResources(btnSummary, "btnSummary");
			btnSummary.Name = "btnSummary";
			helpProvider.SetShowHelp(btnSummary, (bool)resources.GetObject("btnSummary.ShowHelp"));
			btnSummary.UseVisualStyleBackColor = true;
			btnSummary.Click += btnSummary_Click;
			// 
			// panel2
			// 
			panel2.BorderStyle = BorderStyle.FixedSingle;
			panel2.Controls.Add(btnNext);
			panel2.Controls.Add(btnBack);
			panel2.Controls.Add(btnMerge);
			panel2.Controls.Add(btnHelp);
			panel2.Controls.Add(btnCancel);
			panel2.Controls.Add(btnSummary);
			resources.ApplyResources(panel2, "panel2");
			panel2.Name = "panel2";
			helpProvider.SetShowHelp(panel2, (bool)resources.GetObject("panel2.ShowHelp"));
			// 
			// splitContainer1
			// 
			resources.ApplyResources(splitContainer1, "splitContainer1");
			splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			splitContainer1.Panel1.Controls.Add(panel4);
			helpProvider.SetShowHelp(splitContainer1.Panel1, (bool)resources.GetObject("splitContainer1.Panel1.ShowHelp"));
			// 
			// splitContainer1.Panel2
			// 
			splitContainer1.Panel2.Controls.Add(panel2);
			splitContainer1.Panel2.Controls.Add(tabControl1);
			helpProvider.SetShowHelp(splitContainer1.Panel2, (bool)resources.GetObject("splitContainer1.Panel2.ShowHelp"));
			helpProvider.SetShowHelp(splitContainer1, (bool)resources.GetObject("splitContainer1.ShowHelp"));
			// 
			// panel4
			// 
			panel4.Controls.Add(listViewMergePeople);
			resources.ApplyResources(panel4, "panel4");
			panel4.Name = "panel4";
			helpProvider.SetShowHelp(panel4, (bool)resources.GetObject("panel4.ShowHelp"));
			// 
			// wbIntro
			// 
			wbIntro.AllowWebBrowserDrop = false;
			resources.ApplyResources(wbIntro, "wbIntro");
			wbIntro.IsWebBrowserContextMenuEnabled = false;
			wbIntro.Name = "wbIntro";
			wbIntro.ScrollBarsEnabled = false;
			helpProvider.SetShowHelp(wbIntro, (bool)resources.GetObject("wbIntro.ShowHelp"));
			// 
			// wbSummary
			// 
			resources.ApplyResources(wbSummary, "wbSummary");
			wbSummary.IsWebBrowserContextMenuEnabled = false;
			wbSummary.Name = "wbSummary";
			helpProvider.SetShowHelp(wbSummary, (bool)resources.GetObject("wbSummary.ShowHelp"));
			// 
			// WebMergeWizard
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btnCancel;
			Controls.Add(splitContainer1);
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "WebMergeWizard";
			helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			ShowIcon = false;
			ShowInTaskbar = false;
			tabControl1.ResumeLayout(false);
			tabPageIntro.ResumeLayout(false);
			tabPageIntro.PerformLayout();
			panel3.ResumeLayout(false);
			panel3.PerformLayout();
			tabPagePeople.ResumeLayout(false);
			tlpRightPane.ResumeLayout(false);
			tlpRightPane.PerformLayout();
			tableLayoutPanel2.ResumeLayout(false);
			tableLayoutPanel2.PerformLayout();
			tabPageSummary.ResumeLayout(false);
			tabPageSummary.PerformLayout();
			panelBrowser.ResumeLayout(false);
			flowLayoutPanel3.ResumeLayout(false);
			flowLayoutPanel3.PerformLayout();
			panel1.ResumeLayout(false);
			panel1.PerformLayout();
			panel2.ResumeLayout(false);
			splitContainer1.Panel1.ResumeLayout(false);
			splitContainer1.Panel2.ResumeLayout(false);
			((ISupportInitialize)splitContainer1).EndInit();
			splitContainer1.ResumeLayout(false);
			panel4.ResumeLayout(false);
			ResumeLayout(false);
		}

		#endregion
	}
}
