/*
 * Shows an existing host fact and an incoming imported fact side by side and lets the user choose
 * which one is preferred, whether the other is kept as an alternate or discarded, and which of its
 * sources, media and notes to keep. The choice is stored only in `_resultFact.flag`. Each user
 * event rewrites that flag, calls UpdateButtons to rebuild every control from it, and then calls
 * OnOptionChanged. UpdateButtons sets `_updatingButtons` while it runs, so its own changes to the
 * radio buttons are not taken as user choices. The constructor must run InitializeComponent before
 * touching any control, and it ends with UpdateButtons to show the initial flag.
 */
using System;
using System.Windows.Forms;
using TaldaTor.Shared.Interfaces;
using FTM.Shared;
using FTM.UI;
using System.Drawing;
using FTM.Shared.Controls;

namespace FTM.Research.Views
{
    public partial class FileMergeFactCtrl : FTM.Research.Views.MergeDisplayItem
    {
        #region data members

        /// <summary>
        /// Existing fact being merged into; null when there is no matching host fact, in which case
        /// the host radio is hidden and alternates cannot be created.
        /// </summary>
        IFact _hostFact;
        /// <summary>
        /// Full, untruncated label, kept so that ResizeFactLabel can truncate again from the
        /// complete text each time the width changes.
        /// </summary>
        string _factTypeLabel = "";
        /// <summary>
        /// True while UpdateButtons runs; the radio CheckedChanged handlers test it, so checking or
        /// clearing a button in code does not overwrite the flag or re-enter UpdateButtons.
        /// </summary>
        bool _updatingButtons = false;
        bool _allowAlternateCreation = true;

        #endregion

        #region constructor

        /// <summary>
        /// showCounts decides whether the attachment count labels and the Keep checkboxes are shown
        /// at all.
        /// </summary>
        public FileMergeFactCtrl(IFact hostFact, MergeFact mFact, PersonID focusPersonID, bool showCounts) : base(mFact)
        {
            _hostFact = hostFact;

            InitializeComponent();

            string ownerInfo = "";
            splitContainer1.Panel1.BackColor = Settings.Default.ControlLightColor;
            splitContainer1.Panel2.BackColor = Settings.Default.ControlLightColor;
            toolStripHost.BackColor = toolStripImport.BackColor = Settings.Default.ControlColor;
            toolStripHost.ForeColor = toolStripImport.ForeColor = Settings.Default.ControlTextColor;

            if (SystemColors.Window.GetBrightness() < 0.1) // is this a dark color?
            {
                flowLayoutPanelHost.BackColor = SystemColors.Window;
                flowLayoutPanelImport.BackColor = SystemColors.Window;
            }

            // For a couple fact the label gets " - " and the name of the partner who is not the
            // focus person; if the focus person is Primary, Secondary's name is used, and a
            // missing partner shows the unknown-spouse text.
            if ((_resultFact.fact as IOwned)?.Owner is IRelationship) // if it's a couple fact show the other person name
            {
                ownerInfo = " - ";
                IRelationship relationship = (_resultFact.fact as IOwned)?.Owner as IRelationship;
                if (relationship.Primary != null && relationship.Primary.ID == focusPersonID)
                    ownerInfo += relationship.Secondary == null ? GlobalStrings.UnknownSpouseLabel : relationship.Secondary.Name.ToString();
                else
                    ownerInfo += relationship.Primary == null ? GlobalStrings.UnknownSpouseLabel : relationship.Primary.Name.ToString();
            }
            _factTypeLabel = _resultFact.fact.Type.Label + ownerInfo;
            // trunctate because sometimes it's a relationship
            toolStripLabelFactType.Text = TruncateFactTypeLabel(_factTypeLabel);
            toolStripLabelFactType.ToolTipText = _resultFact.fact.Type.Label + ownerInfo; ;
            // Without a host fact only the import can be chosen, and turning off alternate
            // creation hides the alternate menu item and disables the split button.
            if (_hostFact == null) // no host fact
            {
                rbHostFact.Visible = false;
                rbImportFact.Checked = true;
                AllowAlternateCreation = false;
            }
            else
            {
                // When the host is not its owner's preferred fact of this type, the host side is
                // labelled as an alternate and the menu offers a new alternate.
                if (IsHostFactAlternate(hostFact))
                {
                    toolStripLabelFactType.Text = $"{toolStripLabelFactType.Text} {GlobalStrings.AlternateInParenthesis}";
                    toolStripLabelPreferred.Text = GlobalStrings.Alternate;
                    alternateToolStripMenuItem.Text = GlobalStrings.NewAlternate;
                }
                SetRadiobutton(rbHostFact, flowLayoutPanelHost, MergeDisplayItem.FormatFactForCheckbox(_hostFact));
            }
            SetRadiobutton(rbImportFact, flowLayoutPanelImport, MergeDisplayItem.FormatFactForCheckbox(_resultFact.fact));

            // When counts are hidden, the labels are removed from their panels rather than hidden,
            // so later Visible changes in UpdateButtons have no visible effect.
            if (showCounts)
            {
                labelHostAttachments.Text = GetFactAttachmentString(hostFact);
                labelImportAttachments.Text = GetFactAttachmentString(_resultFact.fact);
            }
            else
            {
                flowLayoutPanelHost.Controls.Remove(labelHostAttachments);
                flowLayoutPanelImport.Controls.Remove(labelImportAttachments);
                flPanelKeep.Visible = false;
            }

            UpdateButtons();
        }

        #endregion

        #region display logic

        #region public properties
        /// <summary>
        /// When true, HandleAttachmentOptions never shows the Keep panel, whatever attachments the
        /// fact has.
        /// </summary>
        public bool SyncConflict { get; set; }
        #endregion

        #region dispose
        /// <summary>
        /// Event handlers are unhooked before the components and the base class are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            toolStripSplitButtonAltDiscard.Click -= toolStripSplitButtonAltDiscard_Click;
            discardToolStripMenuItem.Click -= discardToolStripMenuItem_Click;
            rbHostFact.CheckedChanged -= rbHostFact_CheckedChanged;
            alternateToolStripMenuItem.Click -= alternateToolStripMenuItem_Click;
            rbImportFact.CheckedChanged -= rbImportFact_CheckedChanged;
            checkBoxSources.Click -= checkBoxSources_Clicked;
            checkBoxMedia.Click -= checkBoxMedia_Clicked;
            checkBoxMedia.Click -= checkBoxMedia_Clicked;
            checkBoxNotes.Click -= checkBoxNotes_Clicked;
            this.Resize -= FileMergeFactCtrl_Resize;

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region static methods

        /// <summary>
        /// Sizes a radio button to its text but keeps it within the panel. avail is the panel width
        /// minus the button margins and the panel padding. AutoSize is turned on once to measure
        /// the natural size; if that is wider than avail, AutoSize is turned off and ellipsis is
        /// enabled. Example: panel 314, margins 3+3, padding 0 gives avail 308, so text that is
        /// naturally 400 wide becomes a 308-wide button.
        /// </summary>
        private void SetRadiobutton(RadioButton rbutton, FlowLayoutPanel panel, string rbuttonText)
        {
            if (rbutton == null || panel == null)
                return;

            int avail = panel.Width - rbutton.Margin.Left - rbutton.Margin.Right - panel.Padding.Left - panel.Padding.Right;

            rbutton.AutoSize = true;
            rbutton.Text = rbuttonText;
            Size size = rbutton.Size;
            if (avail < size.Width)
            {
                rbutton.AutoSize = false;
                rbutton.AutoEllipsis = true;
                rbutton.Size = new Size(Math.Min(size.Width, avail), Math.Min(size.Height, rbutton.Height * 3));
                rbutton.Text = rbuttonText;
            }
        }

        /// <summary>
        /// Each pass drops the last four characters and appends "...", so the string shrinks by one
        /// character per pass. Example: 20 characters become 19, then 18. It stops as soon as the
        /// text fits the label's current Width, is shorter than 4 characters, or has fallen below
        /// 10 characters.
        /// </summary>
        private string TruncateFactTypeLabel(string factTypeLabel)
        {
            string truncted = factTypeLabel;
            while (truncted.Length >= 4 && toolStripLabelFactType.Width < TextRenderer.MeasureText(truncted, toolStripLabelFactType.Font).Width)
            {
                truncted = truncted.Substring(0, truncted.Length - 4) + "...";
                if (truncted.Length < 10)
                    break;
            }
            return truncted;
        }

        #endregion 

        #region UpdateButtons
        /// <summary>
        /// Only grows the control, never shrinks it, so the taller of the two flow panels below the
        /// toolstrip row stays fully visible.
        /// </summary>
        void UpdateControlHeight()
        {
            int bottom = Math.Max(flowLayoutPanelHost.Height, flowLayoutPanelImport.Height);
            if (Height < flowLayoutPanelHost.Location.Y + bottom)
                Height = flowLayoutPanelHost.Location.Y + bottom;
        }

        /// <summary>
        /// True when the host's owner reports a different preferred fact for the host's fact type.
        /// An unowned host, or one whose owner is null, counts as preferred.
        /// </summary>
        static bool IsHostFactAlternate(IFact hostFact)
        {
            if (hostFact is IOwned 
                && (hostFact as IOwned).Owner != null 
                && (((hostFact as IOwned).Owner as IFactContainer).Facts.GetPreferred(hostFact.Type.ID) != hostFact))
                    return true;
            return false;

        }

        /// <summary>
        /// The setter also hides the alternate menu item and disables the split button; with it
        /// false, the Preferred case in UpdateButtons offers Discard instead of Alternate.
        /// </summary>
        public bool AllowAlternateCreation
        {
            get { return _allowAlternateCreation; }
            set
            {
                _allowAlternateCreation = value;
                alternateToolStripMenuItem.Visible = value;
                toolStripSplitButtonAltDiscard.Enabled = value;
            }
        }
        public override IFact HostFact
        {
            get { return _hostFact; }
        }

        /// <summary>
        /// Reduces the flag to its main action with GetMergeAction and clears every control. It
        /// then puts the "Preferred" label on the toolstrip of the winning side and the
        /// Alternate/Discard split button on the other side's toolstrip.
        /// </summary>
        void UpdateButtons()
        {
            _updatingButtons = true;
            MergeFlag mergeFlag = MergeFact.GetMergeAction(_resultFact.flag);

            ResetControlsToDefaults();
            switch (mergeFlag)
            {
                // Import is preferred; the host side's button shows Alternate, or Discard when
                // alternates are not allowed.
                case MergeFlag.Preferred:
                    // set preferred mergeFlag for import fact
                    rbImportFact.Checked = true;
                    toolStripHost.Items.Add(toolStripSplitButtonAltDiscard);
                    toolStripImport.Items.Add(toolStripLabelPreferred);
                    if (AllowAlternateCreation)
                    {
                        alternateToolStripMenuItem.Checked = true;
                        toolStripSplitButtonAltDiscard.Text = alternateToolStripMenuItem.Text;
                    }
                    else
                    {
                        discardToolStripMenuItem.Checked = true;
                        toolStripSplitButtonAltDiscard.Text = discardToolStripMenuItem.Text;
                    }
                    break;
                // Host stays preferred and the import is kept as an alternate.
                case MergeFlag.Alternate:
                    // set preferred mergeFlag for host fact
                    rbHostFact.Checked = true;
                    toolStripHost.Items.Add(toolStripLabelPreferred);
                    toolStripImport.Items.Add(toolStripSplitButtonAltDiscard);
                    alternateToolStripMenuItem.Checked = true;
                    toolStripSplitButtonAltDiscard.Text = alternateToolStripMenuItem.Text;
                    break;
                // Import replaces the host; the Keep checkboxes move under the host, whose
                // attachments are the ones that would otherwise be lost.
                case MergeFlag.Replace:
                    // override host with import
                    rbImportFact.Checked = true;
                    toolStripHost.Items.Add(toolStripSplitButtonAltDiscard);
                    toolStripImport.Items.Add(toolStripLabelPreferred);
                    discardToolStripMenuItem.Checked = true;
                    toolStripSplitButtonAltDiscard.Text = discardToolStripMenuItem.Text;
                    HandleAttachmentOptions(flowLayoutPanelHost, _hostFact);

                    labelHostAttachments.Visible = false;
                    flowLayoutPanelHost.BackColor = Settings.Default.ControlLightColor;
                    if (!string.IsNullOrEmpty(labelImportAttachments.Text))
                        labelImportAttachments.Visible = true;
                    break;
                // Mirror of Replace: the host wins, and the Keep checkboxes apply to the import's
                // attachments.
                case MergeFlag.Discard:
                    // override import with host
                    rbHostFact.Checked = true;
                    toolStripHost.Items.Add(toolStripLabelPreferred);
                    toolStripImport.Items.Add(toolStripSplitButtonAltDiscard);
                    discardToolStripMenuItem.Checked = true;
                    toolStripSplitButtonAltDiscard.Text = discardToolStripMenuItem.Text;
                    HandleAttachmentOptions(flowLayoutPanelImport, _resultFact.fact);

                    labelImportAttachments.Visible = false;
                    flowLayoutPanelImport.BackColor = Settings.Default.ControlLightColor;
                    if (!string.IsNullOrEmpty(labelHostAttachments.Text))
                        labelHostAttachments.Visible = true;
                    break;
            }

            // Checkbox states are read back from the flag bits, and the fact label is resized
            // because the toolstrip items have just moved.
            UpdateAttachementPanel();
            UpdateControlHeight();
            ResizeFactLabel();
            _updatingButtons = false;
        }

        /// <summary>
        /// Shows the Keep panel under the losing side only if that fact has attachments and there
        /// is no sync conflict; each checkbox appears only when its attachment count is above zero.
        /// </summary>
        private void HandleAttachmentOptions(FlowLayoutPanel panel, IFact fact)
        {
            if (!string.IsNullOrEmpty(GetFactAttachmentString(fact)) && !SyncConflict)
            {
                checkBoxSources.Visible = SourcesCount(fact) > 0;
                checkBoxMedia.Visible = MediaCount(fact) > 0;
                checkBoxNotes.Visible = NoteCount(fact) > 0;
                panel.Controls.Add(flPanelKeep);
            }
        }

        /// <summary>
        /// Each checkbox shows whether its one Keep bit is set in the flag; the other bits do not
        /// affect it.
        /// </summary>
        void UpdateAttachementPanel()
        {
            checkBoxSources.Checked = (_resultFact.flag & MergeFlag.KeepSources) == MergeFlag.KeepSources;
            checkBoxMedia.Checked = (_resultFact.flag & MergeFlag.KeepMedia) == MergeFlag.KeepMedia;
            checkBoxNotes.Checked = (_resultFact.flag & MergeFlag.KeepNotes) == MergeFlag.KeepNotes;
        }

        /// <summary>
        /// Clears radio buttons and menu checks so that UpdateButtons can set them from the flag;
        /// because `_updatingButtons` is already true, clearing the radios does not change the
        /// flag.
        /// </summary>
        void ResetControlsToDefaults()
        {
            toolStripImport.Items.Remove(toolStripLabelPreferred);
            toolStripHost.Items.Remove(toolStripLabelPreferred);
            toolStripHost.Items.Remove(toolStripSplitButtonAltDiscard);
            toolStripImport.Items.Remove(toolStripSplitButtonAltDiscard);
            flowLayoutPanelHost.BackColor = SystemColors.Window;
            flowLayoutPanelImport.BackColor = SystemColors.Window;
            flowLayoutPanelHost.Controls.Remove(flPanelKeep);
            flowLayoutPanelImport.Controls.Remove(flPanelKeep);

            rbHostFact.Checked = false;
            rbImportFact.Checked = false;
            discardToolStripMenuItem.Checked = false;
            alternateToolStripMenuItem.Checked = false;
            labelHostAttachments.Visible = true;
            labelImportAttachments.Visible = true;
        }
        #endregion

        #region events
        private void discardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!discardToolStripMenuItem.Checked)
            {
                // ignore the fact but retain the foreign ids if we discard it. Otherwise user might end up creating another
                //  local copy.
                _resultFact.flag = (_resultFact.flag & MergeFlag.Preferred) == MergeFlag.Preferred ? MergeFlag.DiscardButKeepAll : MergeFlag.Discard;
                UpdateButtons();
                OnOptionChanged();
            }
        }
        /// <summary>
        /// Choosing Alternate after a discard gives AlternateButKeepAll; otherwise it gives plain
        /// Alternate.
        /// </summary>
        private void alternateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!alternateToolStripMenuItem.Checked)
            {
                _resultFact.flag = (_resultFact.flag & MergeFlag.Discard) == MergeFlag.Discard ? MergeFlag.AlternateButKeepAll : MergeFlag.Alternate;
                UpdateButtons();
                OnOptionChanged();
            }
        }

        private void checkBoxSources_Clicked(object sender, EventArgs e)
        {
            ToggleAttachmentFlag(MergeFlag.KeepSources);
        }

        private void checkBoxMedia_Clicked(object sender, EventArgs e)
        {
            ToggleAttachmentFlag(MergeFlag.KeepMedia);
        }

        private void checkBoxNotes_Clicked(object sender, EventArgs e)
        {
            ToggleAttachmentFlag(MergeFlag.KeepNotes);
        }

        /// <summary>
        /// XOR flips only the clicked bit: if KeepSources was set it is cleared, and the other bits
        /// are left unchanged.
        /// </summary>
        void ToggleAttachmentFlag(MergeFlag flag)
        {
            _resultFact.flag ^= flag;
            UpdateButtons();
            OnOptionChanged();
        }

        /// <summary>
        /// Full flag sets used when a radio is picked and the MergeDefault setting is non-zero: the
        /// host choice keeps the import as an alternate, and the import choice becomes preferred,
        /// both keeping all attachments.
        /// </summary>
        private const MergeFlag defaultAlternateFlags = MergeFlag.Alternate | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
        private const MergeFlag defaultReplaceFlags = MergeFlag.Preferred | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;

        /// <summary>
        /// CheckedChanged also fires when the button is cleared; testing Checked means only the
        /// newly selected button acts.
        /// </summary>
        private void rbImportFact_CheckedChanged(object sender, EventArgs e)
        {
            bool keepAttachments = Settings.Default.MergeDefault != 0; // 0 == no attachments
            if (rbImportFact.Checked && !_updatingButtons)
            {
                if (keepAttachments)
                    _resultFact.flag = defaultReplaceFlags;
                else
                    _resultFact.flag = MergeFlag.ReplaceButKeepAll;

                UpdateButtons();
                OnOptionChanged();
            }
        }

        private void rbHostFact_CheckedChanged(object sender, EventArgs e)
        {
            bool keepAttachments = Settings.Default.MergeDefault != 0; // 0 == no attachments
            if (rbHostFact.Checked && !_updatingButtons)
            {
                if (keepAttachments)
                    _resultFact.flag = defaultAlternateFlags;
                else
                    _resultFact.flag = MergeFlag.DiscardButKeepAll;

                UpdateButtons();
                OnOptionChanged();
            }
        }

        /// <summary>
        /// Width left for the label is the host strip's width minus every other item on it minus
        /// 10. Example: a 312 strip holding the 50-wide Preferred label gives 252.
        /// </summary>
        private void ResizeFactLabel()
        {
            // autoEllipsis doesn't want to play well, so calculate ourselves
            int size = 0;
            foreach (ToolStripItem item in toolStripHost.Items)
            {
                if (item != toolStripLabelFactType)
                    size += item.Width;
            }
            toolStripLabelFactType.Width = toolStripHost.Width - size - 10;
            toolStripLabelFactType.Text = TruncateFactTypeLabel(_factTypeLabel);

        }
        private void FileMergeFactCtrl_Resize(object sender, EventArgs e)
        {
            ResizeFactLabel();
        }

        /// <summary>
        /// A click on the main part only opens the drop-down, so the choice is always made through
        /// its two menu items.
        /// </summary>
        private void toolStripSplitButtonAltDiscard_Click(object sender, EventArgs e)
        {
            toolStripSplitButtonAltDiscard.ShowDropDown();
        }
        #endregion

        #endregion

    }
}
