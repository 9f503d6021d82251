namespace FTM.Research
{
    partial class ResearchButtonPanel
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public FTM.UI.Common.ButtonPanel _ResearchButtonPanel;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripPrint;
        private System.Windows.Forms.ToolStripMenuItem printSearchResultsToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripShare;
        private System.Windows.Forms.ToolStripMenuItem uploadToAncestryToolStripMenuItem;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResearchButtonPanel));
            this._ResearchButtonPanel = new FTM.UI.Common.ButtonPanel();
            this.contextMenuStripPrint = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.printSearchResultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripShare = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.uploadToAncestryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripPrint.SuspendLayout();
            this.contextMenuStripShare.SuspendLayout();
            this.SuspendLayout();
            // 
            // _ResearchButtonPanel
            // 
            resources.ApplyResources(this._ResearchButtonPanel, "_ResearchButtonPanel");
            this._ResearchButtonPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(228)))), ((int)(((byte)(208)))));
            this._ResearchButtonPanel.Name = "_ResearchButtonPanel";
            this._ResearchButtonPanel.Load += new System.EventHandler(this._ResearchButtonPanel_Load);
            // 
            // contextMenuStripPrint
            // 
            resources.ApplyResources(this.contextMenuStripPrint, "contextMenuStripPrint");
            this.contextMenuStripPrint.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.printSearchResultsToolStripMenuItem});
            this.contextMenuStripPrint.Name = "contextMenuStripPrint";
            // 
            // printSearchResultsToolStripMenuItem
            // 
            resources.ApplyResources(this.printSearchResultsToolStripMenuItem, "printSearchResultsToolStripMenuItem");
            this.printSearchResultsToolStripMenuItem.Name = "printSearchResultsToolStripMenuItem";
            this.printSearchResultsToolStripMenuItem.Click += new System.EventHandler(this.printSearchResultsToolStripMenuItem_Click);
            // 
            // contextMenuStripShare
            // 
            resources.ApplyResources(this.contextMenuStripShare, "contextMenuStripShare");
            this.contextMenuStripShare.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.uploadToAncestryToolStripMenuItem});
            this.contextMenuStripShare.Name = "contextMenuShare";
            this.contextMenuStripShare.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripShare_Opening);
            // 
            // uploadToAncestryToolStripMenuItem
            // 
            resources.ApplyResources(this.uploadToAncestryToolStripMenuItem, "uploadToAncestryToolStripMenuItem");
            this.uploadToAncestryToolStripMenuItem.Name = "uploadToAncestryToolStripMenuItem";
            this.uploadToAncestryToolStripMenuItem.Click += new System.EventHandler(this.uploadToAncestryToolStripMenuItem_Click);
            // 
            // ResearchButtonPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this._ResearchButtonPanel);
            this.Name = "ResearchButtonPanel";
            this.contextMenuStripPrint.ResumeLayout(false);
            this.contextMenuStripShare.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
