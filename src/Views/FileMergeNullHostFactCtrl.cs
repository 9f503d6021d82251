/*
 * Shows one incoming fact with no counterpart in the open tree and lets the user keep it as
 * preferred or discard it, and pick which attached items to keep. Every choice lives in the flag
 * of the MergeFact held by the base class. Menu and check box handlers change that flag, call
 * UpdateButtons to redraw every control from it, then call OnOptionChanged so listeners see the
 * new state. UpdateButtons folds Alternate and Replace into Preferred, so only two actions ever
 * show.
 */
using System.Resources;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using FTM.Shared;
using TaldaTor.Shared;
using FTM.Shared.Controls;
using FTM.UI.ExDuplicates;

using TaldaTor.Shared.Interfaces;


namespace FTM.Research.Views
{
    public class FileMergeNullHostFactCtrl : MergeDisplayItem
    {
        private System.ComponentModel.IContainer components;
        private SplitContainer splitContainer1;
        private ToolStrip toolStripHost;
        private ToolStripLabel toolStripLabelFactType;
        private ToolStrip toolStripImport;
        private ToolStripSplitButton toolStripSplitButtonAltDiscard;
        private FlowLayoutPanel flowLayoutPanelImport;
        private Label labelImportAttachments;
        /// <summary>
        /// The keep-options panel is added to and removed from flowLayoutPanelImport at run time
        /// rather than hidden, so whether it is in that panel's Controls decides whether it shows.
        /// </summary>
        private FlowLayoutPanel flPanelKeep;
        private Label labelKeep;
        private CheckBox checkBoxSources;
        private CheckBox checkBoxMedia;
        private CheckBox checkBoxNotes;
        private ToolStripMenuItem discardToolStripMenuItem;
        private ToolStripMenuItem preferredToolStripMenuItem;
        private WrappingRadioButton rbImportFact;

        public FileMergeNullHostFactCtrl(MergeFact mFact, PersonID focusPersonID, bool showCounts): base(mFact)
        {
            InitializeComponent();


            string extendedLabel = "";

            splitContainer1.Panel1.BackColor = splitContainer1.Panel2.BackColor = flowLayoutPanelImport.BackColor = Settings.Default.ControlLightColor;
            toolStripHost.BackColor = toolStripImport.BackColor = Settings.Default.ControlColor;
            toolStripHost.ForeColor = toolStripImport.ForeColor = Settings.Default.ControlTextColor;

            // A window colour with brightness below 0.1 is near black, so the import panel takes
            // the system window colour instead of the light setting.
            if (SystemColors.Window.GetBrightness() < 0.1)
            {
                flowLayoutPanelImport.BackColor = SystemColors.Window;
            }

            // If fact is attached to a relationship, add spouse to label
            if (_resultFact.fact is IOwned && (_resultFact.fact as IOwned).Owner is IRelationship)
            {
                extendedLabel = " - ";

                var rel = (_resultFact.fact as IOwned).Owner as IRelationship;
                // The suffix names the other spouse: if Primary is the focus person, Secondary is
                // shown, otherwise Primary, and a missing spouse shows the unknown-spouse text.
                // For example, Primary as the focus person with Secondary null gives the fact type
                // label, " - " and the unknown-spouse text.
                extendedLabel += rel.Primary != null && rel.Primary.ID == focusPersonID
                    ? rel.Secondary == null
                        ? GlobalStrings.UnknownSpouseLabel
                        : rel.Secondary.Name.ToString()
                    : rel.Primary == null
                        ? GlobalStrings.UnknownSpouseLabel
                        : rel.Primary.Name.ToString();
            }

            // Account for extended label in the fact type label
            string factLabel = _resultFact.fact.Type.Label + extendedLabel;
            // Each pass keeps all but four characters and adds three dots. A 30-character label
            // becomes 26 characters plus "..." (29), then 25 plus "..." (28), shrinking by one
            // character per pass until it fits. The loop stops once the label drops below 10
            // characters, even if it still overflows.
            while (factLabel.Length >= 4 && toolStripLabelFactType.Width < TextRenderer.MeasureText(factLabel, toolStripLabelFactType.Font).Width)
            {
                factLabel = factLabel.Substring(0, factLabel.Length - 4) + "...";
                if (factLabel.Length < 10)
                {
                    break;
                }
            }

            toolStripLabelFactType.Text = factLabel;
            toolStripLabelFactType.ToolTipText = _resultFact.fact.Type.Label + extendedLabel;

            // Disabling the whole control leaves the user no way to change the choice for a Name
            // fact.
            if (_resultFact.fact.Type.ID == FactTypeID.Name) // Don't allow merging Name facts.
                this.Enabled = false;

            // set up some default options
            rbImportFact.Checked = true;
            // The single radio button is checked in every state; the action itself comes from the
            // split button's menu.
            rbImportFact.Text = FormatFactForCheckbox(_resultFact.fact);

            UpdateButtons();

            // Without counts the attachment label is taken out of the flow panel so it takes no
            // space.
            if (showCounts)
                labelImportAttachments.Text = GetFactAttachmentString(_resultFact.fact);
            else
                flowLayoutPanelImport.Controls.Remove(labelImportAttachments);
        }

        /// <summary>
        /// There is no host fact here, so this returns null instead of throwing as the base does;
        /// callers must allow for null.
        /// </summary>
        public override IFact HostFact { get { return null; } }

        #region Event Handlers

        /// <summary>
        /// Rebuilds every control from _resultFact.flag and must be called after any flag change.
        /// GetMergeAction picks the action out of the flag before the checks below.
        /// </summary>
        void UpdateButtons()
        {
            var flags = MergeFact.GetMergeAction(_resultFact.flag);

            // Reset controls to their defaults
            ResetControlsToDefaults();

            // Preferred is the default, so treat it as such
            if (flags == MergeFlag.Alternate || flags == MergeFlag.Replace)
            {
                // Assigning plain Preferred replaces the whole flag, so any keep bits that came
                // with Alternate or Replace are cleared.
                _resultFact.flag = MergeFlag.Preferred;
                flags = MergeFlag.Preferred;
            }
            else if (flags == MergeFlag.Discard)
            {
                // The flag likewise becomes plain Discard, dropping any keep bits it held.
                _resultFact.flag = MergeFlag.Discard;
            }

            switch (flags)
            {
                case MergeFlag.Replace:
                case MergeFlag.Alternate:
                case MergeFlag.Preferred:
                    rbImportFact.Checked = true;
                    preferredToolStripMenuItem.Checked = true;
                    toolStripSplitButtonAltDiscard.Text = preferredToolStripMenuItem.Text;
                    if (!string.IsNullOrEmpty(labelImportAttachments.Text))
                        labelImportAttachments.Visible = true;

                    flowLayoutPanelImport.Enabled = true;
                    flowLayoutPanelImport.BackColor = SystemColors.Window;

                    HandleAttachmentOptions();
                    UpdateAttachementPanel();
                    break;

                case MergeFlag.Discard:
                    rbImportFact.Checked = true;
                    discardToolStripMenuItem.Checked = true;
                    toolStripSplitButtonAltDiscard.Text = discardToolStripMenuItem.Text;
                    // While discarded, the import panel is disabled so its choices cannot be
                    // changed.
                    flowLayoutPanelImport.Enabled = false;
                    flowLayoutPanelImport.BackColor = Settings.Default.ControlLightColor;
                    break;
            }

            UpdateControlHeight();
        }

        /// <summary>
        /// Grows the control until the import panel's bottom edge fits; it never shrinks the
        /// height.
        /// </summary>
        void UpdateControlHeight()
        {
            if (Height < flowLayoutPanelImport.Location.Y + flowLayoutPanelImport.Height)
                Height = flowLayoutPanelImport.Location.Y + flowLayoutPanelImport.Height;
        }

        /// <summary>
        /// The keep panel is added only when the fact has at least one source, media item or note,
        /// since GetFactAttachmentString is empty exactly when all three counts are zero. Each
        /// check box shows only for a kind whose count is above zero.
        /// </summary>
        void HandleAttachmentOptions()
        {
            if (!string.IsNullOrEmpty(GetFactAttachmentString(_resultFact.fact)))
            {
                checkBoxSources.Visible = SourcesCount(_resultFact.fact) > 0;
                checkBoxMedia.Visible = MediaCount(_resultFact.fact) > 0;
                checkBoxNotes.Visible = NoteCount(_resultFact.fact) > 0;

                // Don't show the 'Keep' options if there are no attached items to keep.
                flowLayoutPanelImport.Controls.Add(flPanelKeep);
            }
        }

        private void UpdateAttachementPanel()
        {
            checkBoxSources.Checked = (_resultFact.flag & MergeFlag.KeepSources) == MergeFlag.KeepSources;
            checkBoxMedia.Checked = (_resultFact.flag & MergeFlag.KeepMedia) == MergeFlag.KeepMedia;
            checkBoxNotes.Checked = (_resultFact.flag & MergeFlag.KeepNotes) == MergeFlag.KeepNotes;
        }

        /// <summary>
        /// Clears both menu ticks and removes the keep panel, so UpdateButtons applies the current
        /// action from a known starting state.
        /// </summary>
        private void ResetControlsToDefaults()
        {
            // Reset the buttons
            discardToolStripMenuItem.Checked = false;
            preferredToolStripMenuItem.Checked = false;

            // Remove the attachments panel
            flowLayoutPanelImport.Controls.Remove(flPanelKeep);

            // Reset the background color on the import panel to the default.
            splitContainer1.Panel2.BackColor = SystemColors.Window;
        }

        private void discardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Ignoring a click on the item that is already ticked keeps the current keep choices
            // from being overwritten.
            if (!discardToolStripMenuItem.Checked)
            {
                _resultFact.flag = MergeFlag.DiscardButKeepAll;
                UpdateButtons();
                OnOptionChanged();
            }
        }

        private void alternateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!preferredToolStripMenuItem.Checked)
            {
                // Choosing preferred starts with all three keep bits set, matching the check boxes
                // that start checked.
                _resultFact.flag = MergeFlag.Preferred | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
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

        private void ToggleAttachmentFlag(MergeFlag flag)
        {
            // XOR flips one bit. Preferred|KeepSources|KeepMedia|KeepNotes with KeepMedia toggled
            // gives Preferred|KeepSources|KeepNotes, and UpdateButtons then unchecks the media
            // box.
            _resultFact.flag = _resultFact.flag ^ flag;
            UpdateButtons();
            OnOptionChanged();
        }
        #endregion

        #region Housekeeping

        private void toolStripSplitButtonAltDiscard_Click(object sender, EventArgs e)
        {
            // Clicking the button face opens the same menu as the arrow, so an action is only
            // taken by choosing an item.
            toolStripSplitButtonAltDiscard.ShowDropDown();
        }

        private void FileMergeNullHostFactCtrl_Resize(object sender, EventArgs e)
        {
            UpdateControlHeight();
        }

        protected override void Dispose(bool disposing)
        {
            // Unhooks the handlers that InitializeComponent attached, before the base disposal
            // runs.
            toolStripSplitButtonAltDiscard.Click -= toolStripSplitButtonAltDiscard_Click;
            preferredToolStripMenuItem.Click -= alternateToolStripMenuItem_Click;
            discardToolStripMenuItem.Click -= discardToolStripMenuItem_Click;
            checkBoxSources.Click -= checkBoxSources_Clicked;
            checkBoxMedia.Click -= checkBoxMedia_Clicked;
            checkBoxNotes.Click -= checkBoxNotes_Clicked;

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows designer generated code

        /// <summary>
        /// In the designer layout the three keep check boxes start checked, and the split button's
        /// menu holds the preferred and discard items.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileMergeNullHostFactCtrl));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.toolStripHost = new System.Windows.Forms.ToolStrip();
            this.toolStripLabelFactType = new System.Windows.Forms.ToolStripLabel();
            this.toolStripImport = new System.Windows.Forms.ToolStrip();
            this.toolStripSplitButtonAltDiscard = new System.Windows.Forms.ToolStripSplitButton();
            this.preferredToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.discardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.flowLayoutPanelImport = new System.Windows.Forms.FlowLayoutPanel();
            this.rbImportFact = new FTM.Shared.Controls.WrappingRadioButton();
            this.labelImportAttachments = new System.Windows.Forms.Label();
            this.flPanelKeep = new System.Windows.Forms.FlowLayoutPanel();
            this.labelKeep = new System.Windows.Forms.Label();
            this.checkBoxSources = new System.Windows.Forms.CheckBox();
            this.checkBoxMedia = new System.Windows.Forms.CheckBox();
            this.checkBoxNotes = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.toolStripHost.SuspendLayout();
            this.toolStripImport.SuspendLayout();
            this.flowLayoutPanelImport.SuspendLayout();
            this.flPanelKeep.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Window;
            this.splitContainer1.Panel1.Controls.Add(this.toolStripHost);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Window;
            this.splitContainer1.Panel2.Controls.Add(this.toolStripImport);
            this.splitContainer1.Panel2.Controls.Add(this.flowLayoutPanelImport);
            // 
            // toolStripHost
            // 
            resources.ApplyResources(this.toolStripHost, "toolStripHost");
            this.toolStripHost.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.toolStripHost.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripHost.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelFactType});
            this.toolStripHost.Name = "toolStripHost";
            this.toolStripHost.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            // 
            // toolStripLabelFactType
            // 
            resources.ApplyResources(this.toolStripLabelFactType, "toolStripLabelFactType");
            this.toolStripLabelFactType.AutoToolTip = true;
            this.toolStripLabelFactType.Name = "toolStripLabelFactType";
            this.toolStripLabelFactType.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            // 
            // toolStripImport
            // 
            resources.ApplyResources(this.toolStripImport, "toolStripImport");
            this.toolStripImport.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.toolStripImport.GripMargin = new System.Windows.Forms.Padding(0);
            this.toolStripImport.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripImport.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSplitButtonAltDiscard});
            this.toolStripImport.Name = "toolStripImport";
            this.toolStripImport.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            // 
            // toolStripSplitButtonAltDiscard
            // 
            this.toolStripSplitButtonAltDiscard.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSplitButtonAltDiscard.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripSplitButtonAltDiscard.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.preferredToolStripMenuItem,
            this.discardToolStripMenuItem});
            resources.ApplyResources(this.toolStripSplitButtonAltDiscard, "toolStripSplitButtonAltDiscard");
            this.toolStripSplitButtonAltDiscard.Name = "toolStripSplitButtonAltDiscard";
            this.toolStripSplitButtonAltDiscard.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.toolStripSplitButtonAltDiscard.Click += new System.EventHandler(this.toolStripSplitButtonAltDiscard_Click);
            // 
            // preferredToolStripMenuItem
            // 
            this.preferredToolStripMenuItem.Name = "preferredToolStripMenuItem";
            resources.ApplyResources(this.preferredToolStripMenuItem, "preferredToolStripMenuItem");
            this.preferredToolStripMenuItem.Click += new System.EventHandler(this.alternateToolStripMenuItem_Click);
            // 
            // discardToolStripMenuItem
            // 
            this.discardToolStripMenuItem.Name = "discardToolStripMenuItem";
            resources.ApplyResources(this.discardToolStripMenuItem, "discardToolStripMenuItem");
            this.discardToolStripMenuItem.Click += new System.EventHandler(this.discardToolStripMenuItem_Click);
            // 
            // flowLayoutPanelImport
            // 
            resources.ApplyResources(this.flowLayoutPanelImport, "flowLayoutPanelImport");
            this.flowLayoutPanelImport.Controls.Add(this.rbImportFact);
            this.flowLayoutPanelImport.Controls.Add(this.labelImportAttachments);
            this.flowLayoutPanelImport.Controls.Add(this.flPanelKeep);
            this.flowLayoutPanelImport.Name = "flowLayoutPanelImport";
            // 
            // rbImportFact
            // 
            resources.ApplyResources(this.rbImportFact, "rbImportFact");
            this.rbImportFact.Name = "rbImportFact";
            this.rbImportFact.TabStop = true;
            this.rbImportFact.UseVisualStyleBackColor = true;
            // 
            // labelImportAttachments
            // 
            resources.ApplyResources(this.labelImportAttachments, "labelImportAttachments");
            this.labelImportAttachments.Name = "labelImportAttachments";
            // 
            // flPanelKeep
            // 
            resources.ApplyResources(this.flPanelKeep, "flPanelKeep");
            this.flPanelKeep.Controls.Add(this.labelKeep);
            this.flPanelKeep.Controls.Add(this.checkBoxSources);
            this.flPanelKeep.Controls.Add(this.checkBoxMedia);
            this.flPanelKeep.Controls.Add(this.checkBoxNotes);
            this.flPanelKeep.Name = "flPanelKeep";
            // 
            // labelKeep
            // 
            resources.ApplyResources(this.labelKeep, "labelKeep");
            this.labelKeep.Name = "labelKeep";
            // 
            // checkBoxSources
            // 
            resources.ApplyResources(this.checkBoxSources, "checkBoxSources");
            this.checkBoxSources.Checked = true;
            this.checkBoxSources.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSources.Name = "checkBoxSources";
            this.checkBoxSources.UseVisualStyleBackColor = true;
            this.checkBoxSources.Click += new System.EventHandler(this.checkBoxSources_Clicked);
            // 
            // checkBoxMedia
            // 
            resources.ApplyResources(this.checkBoxMedia, "checkBoxMedia");
            this.checkBoxMedia.Checked = true;
            this.checkBoxMedia.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxMedia.Name = "checkBoxMedia";
            this.checkBoxMedia.UseVisualStyleBackColor = true;
            this.checkBoxMedia.Click += new System.EventHandler(this.checkBoxMedia_Clicked);
            // 
            // checkBoxNotes
            // 
            resources.ApplyResources(this.checkBoxNotes, "checkBoxNotes");
            this.checkBoxNotes.Checked = true;
            this.checkBoxNotes.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxNotes.Name = "checkBoxNotes";
            this.checkBoxNotes.UseVisualStyleBackColor = true;
            this.checkBoxNotes.Click += new System.EventHandler(this.checkBoxNotes_Clicked);
            // 
            // FileMergeNullHostFactCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "FileMergeNullHostFactCtrl";
            this.Resize += new System.EventHandler(this.FileMergeNullHostFactCtrl_Resize);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.toolStripHost.ResumeLayout(false);
            this.toolStripHost.PerformLayout();
            this.toolStripImport.ResumeLayout(false);
            this.toolStripImport.PerformLayout();
            this.flowLayoutPanelImport.ResumeLayout(false);
            this.flowLayoutPanelImport.PerformLayout();
            this.flPanelKeep.ResumeLayout(false);
            this.flPanelKeep.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
