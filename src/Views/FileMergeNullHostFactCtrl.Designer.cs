namespace FTM.Research.Views
{
    partial class FileMergeNullHostFactCtrl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            this.toolStripSplitButtonAltDiscard.Click -= new System.EventHandler(this.toolStripSplitButtonAltDiscard_Click);
            this.preferredToolStripMenuItem.Click -= new System.EventHandler(this.alternateToolStripMenuItem_Click);
            this.discardToolStripMenuItem.Click -= new System.EventHandler(this.discardToolStripMenuItem_Click);
            this.checkBoxSources.Click -= new System.EventHandler(this.checkBoxSources_Clicked);
            this.checkBoxMedia.Click -= new System.EventHandler(this.checkBoxMedia_Clicked);
            this.checkBoxNotes.Click -= new System.EventHandler(this.checkBoxNotes_Clicked);

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer stuff
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.toolStripHost = new System.Windows.Forms.ToolStrip();
            this.toolStripLabelFactType = new System.Windows.Forms.ToolStripLabel();
            this.toolStripImport = new System.Windows.Forms.ToolStrip();
            this.toolStripSplitButtonAltDiscard = new System.Windows.Forms.ToolStripSplitButton();
            this.preferredToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.discardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.flowLayoutPanelImport = new System.Windows.Forms.FlowLayoutPanel();
            this.labelImportAttachments = new System.Windows.Forms.Label();
            this.flPanelKeep = new System.Windows.Forms.FlowLayoutPanel();
            this.labelKeep = new System.Windows.Forms.Label();
            this.checkBoxSources = new System.Windows.Forms.CheckBox();
            this.checkBoxMedia = new System.Windows.Forms.CheckBox();
            this.checkBoxNotes = new System.Windows.Forms.CheckBox();
            this.rbImportFact = new WrappingRadioButton();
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
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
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
            this.splitContainer1.Size = new System.Drawing.Size(629, 84);
            this.splitContainer1.SplitterDistance = 313;
            this.splitContainer1.SplitterWidth = 1;
            this.splitContainer1.TabIndex = 0;
            // 
            // toolStripHost
            // 
            this.toolStripHost.AutoSize = false;
            this.toolStripHost.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.toolStripHost.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.toolStripHost.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripHost.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelFactType});
            this.toolStripHost.Location = new System.Drawing.Point(0, 0);
            this.toolStripHost.Name = "toolStripHost";
            this.toolStripHost.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripHost.Size = new System.Drawing.Size(313, 20);
            this.toolStripHost.TabIndex = 6;
            this.toolStripHost.Text = "toolStrip1";
            // 
            // toolStripLabelFactType
            // 
            this.toolStripLabelFactType.AutoSize = false;
            this.toolStripLabelFactType.AutoToolTip = true;
            this.toolStripLabelFactType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripLabelFactType.Name = "toolStripLabelFactType";
            this.toolStripLabelFactType.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.toolStripLabelFactType.Size = new System.Drawing.Size(280, 17);
            this.toolStripLabelFactType.Text = "Name";
            this.toolStripLabelFactType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripImport
            // 
            this.toolStripImport.AutoSize = false;
            this.toolStripImport.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.toolStripImport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripImport.GripMargin = new System.Windows.Forms.Padding(0);
            this.toolStripImport.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripImport.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSplitButtonAltDiscard});
            this.toolStripImport.Location = new System.Drawing.Point(0, 0);
            this.toolStripImport.Name = "toolStripImport";
            this.toolStripImport.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripImport.Size = new System.Drawing.Size(315, 20);
            this.toolStripImport.TabIndex = 6;
            this.toolStripImport.Text = "toolStrip2";
            // 
            // toolStripSplitButtonAltDiscard
            // 
            this.toolStripSplitButtonAltDiscard.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSplitButtonAltDiscard.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripSplitButtonAltDiscard.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.preferredToolStripMenuItem,
            this.discardToolStripMenuItem});
            this.toolStripSplitButtonAltDiscard.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripSplitButtonAltDiscard.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSplitButtonAltDiscard.Name = "toolStripSplitButtonAltDiscard";
            this.toolStripSplitButtonAltDiscard.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.toolStripSplitButtonAltDiscard.Size = new System.Drawing.Size(66, 17);
            this.toolStripSplitButtonAltDiscard.Text = "Preferred";
            this.toolStripSplitButtonAltDiscard.Click += new System.EventHandler(this.toolStripSplitButtonAltDiscard_Click);
            // 
            // preferredToolStripMenuItem
            // 
            this.preferredToolStripMenuItem.Name = "preferredToolStripMenuItem";
            this.preferredToolStripMenuItem.Size = new System.Drawing.Size(117, 22);
            this.preferredToolStripMenuItem.Text = "Preferred";
            this.preferredToolStripMenuItem.Click += new System.EventHandler(this.alternateToolStripMenuItem_Click);
            // 
            // discardToolStripMenuItem
            // 
            this.discardToolStripMenuItem.Name = "discardToolStripMenuItem";
            this.discardToolStripMenuItem.Size = new System.Drawing.Size(117, 22);
            this.discardToolStripMenuItem.Text = "Discard";
            this.discardToolStripMenuItem.Click += new System.EventHandler(this.discardToolStripMenuItem_Click);
            // 
            // flowLayoutPanelImport
            // 
            this.flowLayoutPanelImport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanelImport.AutoSize = true;
            this.flowLayoutPanelImport.Controls.Add(this.rbImportFact);
            this.flowLayoutPanelImport.Controls.Add(this.labelImportAttachments);
            this.flowLayoutPanelImport.Controls.Add(this.flPanelKeep);
            this.flowLayoutPanelImport.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelImport.Location = new System.Drawing.Point(0, 18);
            this.flowLayoutPanelImport.Name = "flowLayoutPanelImport";
            this.flowLayoutPanelImport.Size = new System.Drawing.Size(326, 77);
            this.flowLayoutPanelImport.TabIndex = 4;
            // 
            // labelImportAttachments
            // 
            this.labelImportAttachments.AutoSize = true;
            this.labelImportAttachments.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelImportAttachments.Location = new System.Drawing.Point(21, 36);
            this.labelImportAttachments.Margin = new System.Windows.Forms.Padding(21, 0, 3, 5);
            this.labelImportAttachments.Name = "labelImportAttachments";
            this.labelImportAttachments.Size = new System.Drawing.Size(29, 12);
            this.labelImportAttachments.TabIndex = 3;
            this.labelImportAttachments.Text = "label2";
            // 
            // flPanelKeep
            // 
            this.flPanelKeep.AutoSize = true;
            this.flPanelKeep.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flPanelKeep.Controls.Add(this.labelKeep);
            this.flPanelKeep.Controls.Add(this.checkBoxSources);
            this.flPanelKeep.Controls.Add(this.checkBoxMedia);
            this.flPanelKeep.Controls.Add(this.checkBoxNotes);
            this.flPanelKeep.Location = new System.Drawing.Point(3, 56);
            this.flPanelKeep.Margin = new System.Windows.Forms.Padding(3, 3, 3, 5);
            this.flPanelKeep.Name = "flPanelKeep";
            this.flPanelKeep.Padding = new System.Windows.Forms.Padding(14, 0, 0, 0);
            this.flPanelKeep.Size = new System.Drawing.Size(199, 16);
            this.flPanelKeep.TabIndex = 7;
            // 
            // labelKeep
            // 
            this.labelKeep.AutoSize = true;
            this.labelKeep.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelKeep.Location = new System.Drawing.Point(17, 0);
            this.labelKeep.Name = "labelKeep";
            this.labelKeep.Padding = new System.Windows.Forms.Padding(1);
            this.labelKeep.Size = new System.Drawing.Size(31, 14);
            this.labelKeep.TabIndex = 3;
            this.labelKeep.Text = "Keep:";
            // 
            // checkBoxSources
            // 
            this.checkBoxSources.AutoSize = true;
            this.checkBoxSources.Checked = true;
            this.checkBoxSources.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSources.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxSources.Location = new System.Drawing.Point(51, 0);
            this.checkBoxSources.Margin = new System.Windows.Forms.Padding(0);
            this.checkBoxSources.Name = "checkBoxSources";
            this.checkBoxSources.Size = new System.Drawing.Size(57, 16);
            this.checkBoxSources.TabIndex = 4;
            this.checkBoxSources.Text = "sources";
            this.checkBoxSources.UseVisualStyleBackColor = true;
            this.checkBoxSources.Click += new System.EventHandler(this.checkBoxSources_Clicked);
            // 
            // checkBoxMedia
            // 
            this.checkBoxMedia.AutoSize = true;
            this.checkBoxMedia.Checked = true;
            this.checkBoxMedia.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxMedia.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxMedia.Location = new System.Drawing.Point(108, 0);
            this.checkBoxMedia.Margin = new System.Windows.Forms.Padding(0);
            this.checkBoxMedia.Name = "checkBoxMedia";
            this.checkBoxMedia.Size = new System.Drawing.Size(49, 16);
            this.checkBoxMedia.TabIndex = 5;
            this.checkBoxMedia.Text = "media";
            this.checkBoxMedia.UseVisualStyleBackColor = true;
            this.checkBoxMedia.Click += new System.EventHandler(this.checkBoxMedia_Clicked);
            // 
            // checkBoxNotes
            // 
            this.checkBoxNotes.AutoSize = true;
            this.checkBoxNotes.Checked = true;
            this.checkBoxNotes.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxNotes.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxNotes.Location = new System.Drawing.Point(157, 0);
            this.checkBoxNotes.Margin = new System.Windows.Forms.Padding(0);
            this.checkBoxNotes.Name = "checkBoxNotes";
            this.checkBoxNotes.Size = new System.Drawing.Size(42, 16);
            this.checkBoxNotes.TabIndex = 6;
            this.checkBoxNotes.Text = "note";
            this.checkBoxNotes.UseVisualStyleBackColor = true;
            this.checkBoxNotes.Click += new System.EventHandler(this.checkBoxNotes_Clicked);
            // 
            // rbImportFact
            // 
            this.rbImportFact.AutoSize = true;
            this.rbImportFact.Location = new System.Drawing.Point(3, 3);
            this.rbImportFact.Name = "rbImportFact";
            this.rbImportFact.Size = new System.Drawing.Size(85, 30);
            this.rbImportFact.TabIndex = 2;
            this.rbImportFact.TabStop = true;
            this.rbImportFact.Text = "radioButton1";
            this.rbImportFact.UseVisualStyleBackColor = true;
            // 
            // FileMergeNullHostFactCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.Name = "FileMergeNullHostFactCtrl";
            this.Size = new System.Drawing.Size(629, 84);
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

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ToolStrip toolStripHost;
        private System.Windows.Forms.ToolStripLabel toolStripLabelFactType;
        private System.Windows.Forms.ToolStrip toolStripImport;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButtonAltDiscard;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelImport;
        private System.Windows.Forms.Label labelImportAttachments;
        private System.Windows.Forms.FlowLayoutPanel flPanelKeep;
        private System.Windows.Forms.Label labelKeep;
        private System.Windows.Forms.CheckBox checkBoxSources;
        private System.Windows.Forms.CheckBox checkBoxMedia;
        private System.Windows.Forms.CheckBox checkBoxNotes;
        private System.Windows.Forms.ToolStripMenuItem discardToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem preferredToolStripMenuItem;
        private WrappingRadioButton rbImportFact;
    }
}
