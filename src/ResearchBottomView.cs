/*
 * Lower pane of the research screen. A tool strip holds the three tabs (facts, media, notes), the
 * person the record is compared with, and the buttons bound to the clipping, page archive,
 * ignore, match and merge commands; below it the presenter's facts, media or notes view is shown.
 * Switching tabs while clipping is on moves the clipping to text or images to suit the tab.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using FTM.Connectivity;
using FTM.Research.Properties;
using FTM.Shared;
using static FTM.UI.Common.ProgramSettingsInfoChanged;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;

namespace FTM.Research
{
    [ToolboxItem(false)]
    [SmartPart]
    internal partial class ResearchBottomView : UserControl, IResearchBottomView
    {
        private ResearchBottomViewPresenter _presenter;
        /// <summary>The media tab's own text, before the count and the loading mark are added.</summary>
        private readonly string _mediaTitle;
        /// <summary>
        /// Stays null until the presenter reports a count. A later null count leaves the earlier
        /// value shown, because UpdateTabsTitlesAsync only assigns a count that has a value.
        /// </summary>
        private long? _mediaCount;
        private bool _mediaLoading;

        public ResearchBottomView()
        {
            InitializeComponent();
            // Read right after InitializeComponent so the resource text becomes the base.
            // UpdateMediaTitle rebuilds from this base each time, so the count and loading
            // suffixes never pile up.
            _mediaTitle = _mediaTab.Text;
            _notesTab.Text = GlobalStrings.Notes;
            _ignoreButton.Text = GlobalStrings.IgnoredRecords;
            _matchButton.Text = Resources.MatchRecord;
            _matchButton.ToolTipText = Resources.MatchRecordToolTip;
            _mergeButton.Text = GlobalStrings.Merge;
        }

        /// <summary>
        /// The [CreateNew] attribute has the object builder create a new presenter and inject it
        /// here. The setter also points the presenter's View back at this control, so both sides
        /// are linked before any other member is used. Most methods dereference _presenter without
        /// a null check, so this must run first.
        /// </summary>
        [CreateNew]
        public ResearchBottomViewPresenter Presenter
        {
            set
            {
                _presenter = value;
                _presenter.View = this;
            }
        }

        /// <summary>
        /// Starts as None, and only Display changes it.
        /// </summary>
        public ActiveBottomView ActiveBottomView { get; private set; } = ActiveBottomView.None;

        /// <summary>
        /// Kept for the pane; commands follow the connection through their own status.
        /// </summary>
        public ConnectionState ConnectionState { private get; set; }

        /// <summary>
        /// Binds the buttons to their commands, which the presenter handles.
        /// </summary>
        public void OnInit()
        {
            // Needs the presenter's WorkItem to hold these named commands. Button clicks run the
            // command handlers rather than click handlers in this control.
            var commands = _presenter.WorkItem.Commands;
            commands["ToggleScreenScrape"].AddInvoker(_clipButton, "Click");
            commands["ViewPageArchive"].AddInvoker(_archiveButton, "Click");
            commands["ToggleIgnoreRecord"].AddInvoker(_ignoreButton, "Click");
            commands["WebMatch"].AddInvoker(_matchButton, "Click");
            commands["WebMerge"].AddInvoker(_mergeButton, "Click");
            // With no person, the button shows empty text.
            _personButton.Text = _presenter.Person?.ToString() ?? string.Empty;
        }

        public void DisplayFactsView()
        {
            Display(_presenter.FactsView, ActiveBottomView.Facts);
        }

        public void DisplayMediaView()
        {
            // Lets the media view prepare before it is docked. When there is no media view,
            // Display still switches the tab and leaves the content area empty.
            _presenter.MediaView?.BeforeViewBroughtUp();
            Display(_presenter.MediaView, ActiveBottomView.Media);
        }

        public void DisplayNotesView()
        {
            Display(_presenter.NotesView, ActiveBottomView.Notes);
        }

        public async Task UpdateTabsTitlesAsync()
        {
            _personButton.Text = _presenter.Person?.ToString() ?? string.Empty;
            // Awaits the presenter's cached count. For example, a count of 3 with loading on gives
            // "Media (3) ..." as the tab title.
            var count = await _presenter.GetCachedMediaFilesCountTask();
            if (count.HasValue)
            {
                _mediaCount = count;
                UpdateMediaTitle();
            }
        }

        public void ReceiveFocus()
        {
            _toolStrip.Focus();
        }

        public void PreferencesChanged(SettingsChanged info)
        {
            // The task is not awaited, so this handler returns before the titles change.
            _ = UpdateTabsTitlesAsync();
        }

        public void ShowMediaLoading(bool show)
        {
            _mediaLoading = show;
            UpdateMediaTitle();
        }

        public void SetCurrentRecordIsMatched(bool isMatched)
        {
            _matchButton.Text = isMatched ? Resources.UnmatchRecord : Resources.MatchRecord;
            _matchButton.ToolTipText = isMatched ? Resources.UnmatchRecordToolTip : Resources.MatchRecordToolTip;
            _matchButton.Image = isMatched ? Resources.UnmatchRecordImage : Resources.MatchRecordImage;
        }

        public void SetCurrentRecordCanMerged(bool canMerged)
        {
            // Enabled only when the record allows a merge and the WebMerge command itself is
            // enabled.
            _mergeButton.Enabled = canMerged && _presenter.WorkItem.Commands["WebMerge"].Status == Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
        }

        public void SetCurrentRecordCanMatched(bool canMatched)
        {
            _matchButton.Enabled = canMatched && _presenter.WorkItem.Commands["WebMatch"].Status == Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
        }

        private void Display(Control view, ActiveBottomView which)
        {
            // Clearing first keeps exactly one view in the content area. WinForms does not dispose
            // controls removed by Clear, so the presenter's views can be shown again.
            _content.Controls.Clear();
            if (view != null)
            {
                view.Dock = DockStyle.Fill;
                _content.Controls.Add(view);
            }

            ActiveBottomView = which;
            _factsTab.Checked = which == ActiveBottomView.Facts;
            _mediaTab.Checked = which == ActiveBottomView.Media;
            _notesTab.Checked = which == ActiveBottomView.Notes;

            // Images are clipped on the media tab, text on the other two.
            if (_presenter.WorkItem?.State["ScreenScrapeEnabled"] is bool clipping && clipping)
            {
                // Runs only when the work item's ScreenScrapeEnabled state holds true. A missing
                // or non-bool value changes nothing, and so does a null WorkItem.
                if (which == ActiveBottomView.Media)
                    _presenter.EnableMediaScrape(true);
                else
                    _presenter.EnableTextScrape(true);
            }
        }

        private void UpdateMediaTitle()
        {
            // Starts from the saved base text each time. With base "Media", no count and loading
            // on, the title is "Media ...".
            var title = _mediaTitle;
            if (_mediaCount.HasValue)
                title += $" ({_mediaCount.Value})";
            if (_mediaLoading)
                title += " ...";
            _mediaTab.Text = title;
        }

        /// <summary>
        /// Another person can be picked through the find-person dialog, from the recently used
        /// people, or the current one edited.
        /// </summary>
        private void FillPersonMenu()
        {
            // The menu is rebuilt on every opening. Clear also removes the two fixed items, so
            // they are added back first to stay at the top.
            _personButton.DropDownItems.Clear();
            _personButton.DropDownItems.AddRange(new ToolStripItem[] { selectOtherPersonToolStripMenuItem, editPersonToolStripMenuItem });

            var mru = _presenter.PersonMru;
            // With no recent people, the menu holds only the two fixed items and no separator.
            if (mru == null || mru.Count == 0)
                return;

            _personButton.DropDownItems.Add(new ToolStripSeparator());
            foreach (var person in mru)
            {
                // Each menu item's click handler captures its own person, so clicking it selects
                // that person.
                var p = person;
                _personButton.DropDownItems.Add(p.ToString(), null, (s, e) => _presenter.SelectPersonFromMru(p));
            }
        }

        private void _factsTab_Click(object sender, EventArgs e)
        {
            // The view is switched before TabPressed, so the presenter already sees the new
            // ActiveBottomView.
            DisplayFactsView();
            _presenter.TabPressed();
        }

        private void _mediaTab_Click(object sender, EventArgs e)
        {
            DisplayMediaView();
            _presenter.TabPressed();
        }

        private void _notesTab_Click(object sender, EventArgs e)
        {
            DisplayNotesView();
            _presenter.TabPressed();
        }

        private void _personButton_DropDownOpening(object sender, EventArgs e)
        {
            // Filling the menu on opening reflects the presenter's current recent-people list each
            // time.
            FillPersonMenu();
        }

        private void selectOtherPersonToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _presenter.SelectOtherPerson();
        }

        private void editPersonToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _presenter.EditPerson();
        }
    }
}
