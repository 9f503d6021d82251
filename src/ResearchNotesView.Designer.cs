namespace FTM.Research
{
    partial class ResearchNotesView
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResearchNotesView));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this._personNote = new System.Windows.Forms.RichTextBox();
            this.lblPersonFromMyTree = new System.Windows.Forms.Label();
            this._recordNote = new System.Windows.Forms.RichTextBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this._insertButton = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this._personNote);
            this.splitContainer1.Panel1.Controls.Add(this.lblPersonFromMyTree);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this._recordNote);
            // 
            // _personNote
            // 
            resources.ApplyResources(this._personNote, "_personNote");
            this._personNote.Name = "_personNote";
            this._personNote.ReadOnly = true;
            // 
            // lblPersonFromMyTree
            // 
            resources.ApplyResources(this.lblPersonFromMyTree, "lblPersonFromMyTree");
            this.lblPersonFromMyTree.Name = "lblPersonFromMyTree";
            // 
            // _recordNote
            // 
            resources.ApplyResources(this._recordNote, "_recordNote");
            this._recordNote.Name = "_recordNote";
            this._recordNote.TextChanged += new System.EventHandler(this._recordNote_TextChanged);
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._insertButton});
            this.toolStrip1.Name = "toolStrip1";
            // 
            // _insertButton
            // 
            resources.ApplyResources(this._insertButton, "_insertButton");
            this._insertButton.Enabled = false;
            this._insertButton.Name = "_insertButton";
            this._insertButton.Click += new System.EventHandler(this._insertButton_Click);
            // 
            // ResearchNotesView
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "ResearchNotesView";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.RichTextBox _personNote;
        private System.Windows.Forms.Label lblPersonFromMyTree;
        private System.Windows.Forms.RichTextBox _recordNote;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton _insertButton;
    }
}
