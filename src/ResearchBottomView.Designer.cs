namespace FTM.Research
{
    partial class ResearchBottomView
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
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResearchBottomView));
            this._content = new System.Windows.Forms.Panel();
            this._toolStrip = new System.Windows.Forms.ToolStrip();
            this._factsTab = new System.Windows.Forms.ToolStripButton();
            this._mediaTab = new System.Windows.Forms.ToolStripButton();
            this._notesTab = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this._personButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.selectOtherPersonToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editPersonToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._mergeButton = new System.Windows.Forms.ToolStripButton();
            this._matchButton = new System.Windows.Forms.ToolStripButton();
            this._ignoreButton = new System.Windows.Forms.ToolStripButton();
            this._archiveButton = new System.Windows.Forms.ToolStripButton();
            this._clipButton = new System.Windows.Forms.ToolStripButton();
            this._toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // _content
            // 
            resources.ApplyResources(this._content, "_content");
            this._content.Name = "_content";
            // 
            // _toolStrip
            // 
            resources.ApplyResources(this._toolStrip, "_toolStrip");
            this._toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this._toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._factsTab,
            this._mediaTab,
            this._notesTab,
            this.toolStripSeparator1,
            this._personButton,
            this._mergeButton,
            this._matchButton,
            this._ignoreButton,
            this._archiveButton,
            this._clipButton});
            this._toolStrip.Name = "_toolStrip";
            // 
            // _factsTab
            // 
            resources.ApplyResources(this._factsTab, "_factsTab");
            this._factsTab.Name = "_factsTab";
            this._factsTab.Click += new System.EventHandler(this._factsTab_Click);
            // 
            // _mediaTab
            // 
            resources.ApplyResources(this._mediaTab, "_mediaTab");
            this._mediaTab.Name = "_mediaTab";
            this._mediaTab.Click += new System.EventHandler(this._mediaTab_Click);
            // 
            // _notesTab
            // 
            this._notesTab.Name = "_notesTab";
            this._notesTab.Click += new System.EventHandler(this._notesTab_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // _personButton
            // 
            this._personButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectOtherPersonToolStripMenuItem,
            this.editPersonToolStripMenuItem});
            this._personButton.Name = "_personButton";
            this._personButton.DropDownOpening += new System.EventHandler(this._personButton_DropDownOpening);
            // 
            // selectOtherPersonToolStripMenuItem
            // 
            resources.ApplyResources(this.selectOtherPersonToolStripMenuItem, "selectOtherPersonToolStripMenuItem");
            this.selectOtherPersonToolStripMenuItem.Name = "selectOtherPersonToolStripMenuItem";
            this.selectOtherPersonToolStripMenuItem.Click += new System.EventHandler(this.selectOtherPersonToolStripMenuItem_Click);
            // 
            // editPersonToolStripMenuItem
            // 
            resources.ApplyResources(this.editPersonToolStripMenuItem, "editPersonToolStripMenuItem");
            this.editPersonToolStripMenuItem.Name = "editPersonToolStripMenuItem";
            this.editPersonToolStripMenuItem.Click += new System.EventHandler(this.editPersonToolStripMenuItem_Click);
            // 
            // _mergeButton
            // 
            this._mergeButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this._mergeButton.Name = "_mergeButton";
            // 
            // _matchButton
            // 
            this._matchButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this._matchButton.Name = "_matchButton";
            // 
            // _ignoreButton
            // 
            this._ignoreButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this._ignoreButton.Name = "_ignoreButton";
            // 
            // _archiveButton
            // 
            resources.ApplyResources(this._archiveButton, "_archiveButton");
            this._archiveButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this._archiveButton.Name = "_archiveButton";
            // 
            // _clipButton
            // 
            resources.ApplyResources(this._clipButton, "_clipButton");
            this._clipButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this._clipButton.Name = "_clipButton";
            // 
            // ResearchBottomView
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._content);
            this.Controls.Add(this._toolStrip);
            this.Name = "ResearchBottomView";
            this._toolStrip.ResumeLayout(false);
            this._toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel _content;
        private System.Windows.Forms.ToolStrip _toolStrip;
        private System.Windows.Forms.ToolStripButton _factsTab;
        private System.Windows.Forms.ToolStripButton _mediaTab;
        private System.Windows.Forms.ToolStripButton _notesTab;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripDropDownButton _personButton;
        private System.Windows.Forms.ToolStripMenuItem selectOtherPersonToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editPersonToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton _mergeButton;
        private System.Windows.Forms.ToolStripButton _matchButton;
        private System.Windows.Forms.ToolStripButton _ignoreButton;
        private System.Windows.Forms.ToolStripButton _archiveButton;
        private System.Windows.Forms.ToolStripButton _clipButton;
    }
}
