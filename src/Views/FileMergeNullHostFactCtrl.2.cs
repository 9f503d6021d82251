/*
 * Shows one incoming fact as a row with a radio button and a Preferred/Discard split button, and
 * keeps the inherited _resultFact flag in step with what the user picks. The constructor builds a
 * header label that may be shortened, fills in the fact text and attachment counts, then calls
 * UpdateButtons. UpdateButtons normalises the flag and redraws every control from it. Each click
 * handler changes the flag first, then calls UpdateButtons, then OnOptionChanged, so listeners see
 * the same flag the controls show.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FTM.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Views
{
    public partial class FileMergeNullHostFactCtrl : MergeDisplayItem
    {
        public FileMergeNullHostFactCtrl(MergeFact mFact, PersonID focusPersonID, Boolean showCounts) : base(mFact)
        {
            this.InitializeComponent();

            String partnerName = "";
            this.splitContainer1.Panel1.BackColor = this.splitContainer1.Panel2.BackColor = 
                this.flowLayoutPanelImport.BackColor = Settings.Default.ControlLightColor;
            this.toolStripHost.BackColor = this.toolStripImport.BackColor = Settings.Default.ControlColor;
            this.toolStripHost.ForeColor = this.toolStripImport.ForeColor = Settings.Default.ControlTextColor;

            // When the system window colour is very dark (brightness below 0.1), the import panel
            // takes that colour instead of the light colour from the settings.
            if (SystemColors.Window.GetBrightness() < 0.1)
            {
                this.flowLayoutPanelImport.BackColor = SystemColors.Window;
            }

            // For a fact owned by a relationship, the header names the other partner. If the focus
            // person is Primary, it shows Secondary, otherwise Primary. A missing partner shows
            // the unknown-spouse label.
            if (_resultFact.fact is IOwned && (_resultFact.fact as IOwned).Owner is IRelationship)
            {
                partnerName = " - ";
                IRelationship rel = (_resultFact.fact as IOwned).Owner as IRelationship;
                if (rel.Primary != null && rel.Primary.ID == focusPersonID)
                    partnerName += (rel.Secondary == null) ? GlobalStrings.UnknownSpouseLabel : (rel.Secondary.Name.ToString());
                else partnerName += (rel.Primary == null) ? GlobalStrings.UnknownSpouseLabel : (rel.Primary.Name.ToString());
            }
            String label = _resultFact.fact.Type.Label + partnerName;

            // Each pass cuts four characters and appends "...", so the text shrinks by one visible
            // character per pass. The loop stops once the label fits or drops below 10 characters.
            // The tooltip still carries the full text.
            while (this.toolStripLabelFactType.Width < TextRenderer.MeasureText(label, this.toolStripLabelFactType.Font).Width)
            {
                label = label.Substring(0, label.Length - 4) + "...";
                if (label.Length < 10) break;
            }
            this.toolStripLabelFactType.Text = label;
            this.toolStripLabelFactType.ToolTipText = _resultFact.fact.Type.Label + partnerName;
            // Name facts disable the whole row, so their flag can't be changed here.
            if (_resultFact.fact.Type.ID == FactTypeID.Name)
            {
                this.Enabled = false;
            }

            this.rbImportFact.Checked = true;
            this.rbImportFact.Text =  MergeDisplayItem.FormatFactForCheckbox(_resultFact.fact);
            this.UpdateButtons();

            // Without counts, the attachment label is removed from the panel entirely rather than
            // hidden, so it takes no space.
            if (showCounts)
            {
                this.labelImportAttachments.Text = MergeDisplayItem.GetFactAttachmentString(_resultFact.fact);
            }
            else this.flowLayoutPanelImport.Controls.Remove(this.labelImportAttachments);
        }

        /// <summary>
        /// Always null, even though the base already returns null. A row of this type has no
        /// host-side fact to compare against.
        /// </summary>
        public override IFact HostFact
        {
            get { return null; }
        }

        /// <summary>
        /// Rebuilds all control states from _resultFact.flag, so it must run after every change to
        /// the flag. It first clears both menu checks, so exactly one ends up checked.
        /// </summary>
        private void UpdateButtons()
        {
            MergeFlag action = MergeFact.GetMergeAction(_resultFact.flag);
            this.ResetControlsToDefaults();

            // Alternate and Replace have no host fact to act on here, so they collapse to plain
            // Preferred, which drops any keep bits. After this, the switch only sees Preferred or
            // Discard.
            if (action == MergeFlag.Alternate || action == MergeFlag.Replace)
            {
                var resultfact = _resultFact;
                resultfact.flag = MergeFlag.Preferred;
                _resultFact = resultfact;
                action = MergeFlag.Preferred;
            }
            else if (action == MergeFlag.Discard)
                _resultFact.flag = MergeFlag.Discard;

            switch (action)
            {
                case MergeFlag.Replace:
                case MergeFlag.Alternate:
                case MergeFlag.Preferred:
                    this.rbImportFact.Checked = true;
                    this.preferredToolStripMenuItem.Checked = true;
                    this.toolStripSplitButtonAltDiscard.Text = this.preferredToolStripMenuItem.Text;
                    if (!String.IsNullOrEmpty(this.labelImportAttachments.Text))
                        this.labelImportAttachments.Visible = true;
                    this.flowLayoutPanelImport.Enabled = true;
                    this.flowLayoutPanelImport.BackColor = SystemColors.Window;
                    // Checkboxes are refreshed only in the Preferred case. While discarding, the
                    // panel is disabled and greyed instead.
                    this.HandleAttachmentOptions();
                    this.UpdateAttachementPanel();
                    break;
               case MergeFlag.Discard:
                    this.rbImportFact.Checked = true;
                    this.discardToolStripMenuItem.Checked = true;
                    this.toolStripSplitButtonAltDiscard.Text = this.discardToolStripMenuItem.Text;
                    this.flowLayoutPanelImport.Enabled = false;
                    this.flowLayoutPanelImport.BackColor = Settings.Default.ControlLightColor;
                    break;
                default:
                    break;
            }
            UpdateControlHeight();
        }

        /// <summary>
        /// Height only grows, never shrinks. With the designer values the panel sits at Y 18 with
        /// height 77, so an 84-pixel control grows to 95.
        /// </summary>
        private void UpdateControlHeight()
        {
            if (this.Height < this.flowLayoutPanelImport.Location.Y + this.flowLayoutPanelImport.Height)
            {
                this.Height = this.flowLayoutPanelImport.Location.Y + this.flowLayoutPanelImport.Height;
            }
        }

        private void HandleAttachmentOptions()
        {
            if (!String.IsNullOrEmpty(MergeDisplayItem.GetFactAttachmentString(_resultFact.fact)))
            {
                this.checkBoxSources.Visible = MergeDisplayItem.SourcesCount(_resultFact.fact) > 0;
                this.checkBoxMedia.Visible = MergeDisplayItem.MediaCount(_resultFact.fact) > 0;
                this.checkBoxNotes.Visible = MergeDisplayItem.NoteCount(_resultFact.fact) > 0;

                this.flowLayoutPanelImport.Controls.Add(this.flPanelKeep);
            }
        }

        private void UpdateAttachementPanel()
        {
            // Each checkbox mirrors one bit. For example, Preferred|KeepSources|KeepNotes checks
            // sources and notes and leaves media unchecked.
            this.checkBoxSources.Checked = (_resultFact.flag & MergeFlag.KeepSources) == MergeFlag.KeepSources;
            this.checkBoxMedia.Checked = (_resultFact.flag & MergeFlag.KeepMedia) == MergeFlag.KeepMedia;
            this.checkBoxNotes.Checked = (_resultFact.flag & MergeFlag.KeepNotes) == MergeFlag.KeepNotes;
        }

        private void ResetControlsToDefaults()
        {
            this.discardToolStripMenuItem.Checked = false;
            this.preferredToolStripMenuItem.Checked = false;

            this.flowLayoutPanelImport.Controls.Remove(this.flPanelKeep);
            this.splitContainer1.Panel2.BackColor = SystemColors.Window;
        }

        private void discardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The guard skips the update and the event when Discard is already selected.
            if (!this.discardToolStripMenuItem.Checked)
            {
                _resultFact.flag = MergeFlag.DiscardButKeepAll;
                this.UpdateButtons();
                this.OnOptionChanged();
            }
        }

        private void alternateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!this.preferredToolStripMenuItem.Checked)
            {
                // Choosing Preferred restarts with all three keep bits set.
                _resultFact.flag = MergeFlag.Preferred | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
                this.UpdateButtons();
                this.OnOptionChanged();
            }
        }

        private void checkBoxSources_Clicked(object sender, EventArgs e)
        {
            this.ToggleAttachmentFlag(MergeFlag.KeepSources);
        }

        private void checkBoxMedia_Clicked(object sender, EventArgs e)
        {
            this.ToggleAttachmentFlag(MergeFlag.KeepMedia);
        }

        private void checkBoxNotes_Clicked(object sender, EventArgs e)
        {
            this.ToggleAttachmentFlag(MergeFlag.KeepNotes);
        }

        private void ToggleAttachmentFlag(MergeFlag flag)
        {
            // XOR flips only the clicked bit. Clicking media with KeepMedia set clears it and
            // leaves the other bits as they were.
            _resultFact.flag = _resultFact.flag ^ flag;
            this.UpdateButtons();
            this.OnOptionChanged();
        }

        private void toolStripSplitButtonAltDiscard_Click(object sender, EventArgs e)
        {
            // Clicking the button face opens the same menu as the arrow, so both parts offer the
            // choice.
            this.toolStripSplitButtonAltDiscard.ShowDropDown();
        }

        private void FileMergeNullHostFactCtrl_Resize(object sender, EventArgs e)
        {
            this.UpdateControlHeight();
        }
    }
}
