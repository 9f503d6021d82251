namespace FTM.Research.Views
{
    partial class FileMergePictureCtrl
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.RadioButton rbImportPicture;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelHost;
        private System.Windows.Forms.RadioButton rbHostPicture;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelImport;
        private System.Windows.Forms.ToolStripMenuItem discardToolStripMenuItem;
        private System.Windows.Forms.ToolStrip toolStripHost;
        private System.Windows.Forms.ToolStripLabel toolStripLabelPicture;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButtonApndDiscard;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ToolStrip toolStripImport;
        private System.Windows.Forms.PictureBox hostPicture;
        private System.Windows.Forms.PictureBox importPicture;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            this.rbHostPicture.Click -= new System.EventHandler(this.rbHostNote_Click);
            this.toolStripSplitButtonApndDiscard.ButtonClick -= new System.EventHandler(this.toolStripSplitButtonApndDiscard_ButtonClick);
            this.discardToolStripMenuItem.Click -= new System.EventHandler(this.discardToolStripMenuItem_Click);
            this.rbImportPicture.Click -= new System.EventHandler(this.rbImportNote_Click);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileMergePictureCtrl));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.toolStripHost = new System.Windows.Forms.ToolStrip();
            this.toolStripLabelPicture = new System.Windows.Forms.ToolStripLabel();
            this.flowLayoutPanelHost = new System.Windows.Forms.FlowLayoutPanel();
            this.rbHostPicture = new System.Windows.Forms.RadioButton();
            this.hostPicture = new System.Windows.Forms.PictureBox();
            this.toolStripImport = new System.Windows.Forms.ToolStrip();
            this.toolStripSplitButtonApndDiscard = new System.Windows.Forms.ToolStripSplitButton();
            this.discardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.flowLayoutPanelImport = new System.Windows.Forms.FlowLayoutPanel();
            this.rbImportPicture = new System.Windows.Forms.RadioButton();
            this.importPicture = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.toolStripHost.SuspendLayout();
            this.flowLayoutPanelHost.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hostPicture)).BeginInit();
            this.toolStripImport.SuspendLayout();
            this.flowLayoutPanelImport.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.importPicture)).BeginInit();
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
            this.splitContainer1.Panel1.Controls.Add(this.flowLayoutPanelHost);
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
            this.toolStripLabelPicture});
            this.toolStripHost.Name = "toolStripHost";
            this.toolStripHost.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            // 
            // toolStripLabelPicture
            // 
            this.toolStripLabelPicture.AutoToolTip = true;
            resources.ApplyResources(this.toolStripLabelPicture, "toolStripLabelPicture");
            this.toolStripLabelPicture.Name = "toolStripLabelPicture";
            this.toolStripLabelPicture.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            // 
            // flowLayoutPanelHost
            // 
            resources.ApplyResources(this.flowLayoutPanelHost, "flowLayoutPanelHost");
            this.flowLayoutPanelHost.Controls.Add(this.rbHostPicture);
            this.flowLayoutPanelHost.Controls.Add(this.hostPicture);
            this.flowLayoutPanelHost.Name = "flowLayoutPanelHost";
            // 
            // rbHostPicture
            // 
            resources.ApplyResources(this.rbHostPicture, "rbHostPicture");
            this.rbHostPicture.Checked = true;
            this.rbHostPicture.Name = "rbHostPicture";
            this.rbHostPicture.TabStop = true;
            this.rbHostPicture.UseVisualStyleBackColor = true;
            this.rbHostPicture.Click += new System.EventHandler(this.rbHostNote_Click);
            // 
            // hostPicture
            // 
            resources.ApplyResources(this.hostPicture, "hostPicture");
            this.hostPicture.Name = "hostPicture";
            this.hostPicture.TabStop = false;
            // 
            // toolStripImport
            // 
            resources.ApplyResources(this.toolStripImport, "toolStripImport");
            this.toolStripImport.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.toolStripImport.GripMargin = new System.Windows.Forms.Padding(0);
            this.toolStripImport.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripImport.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSplitButtonApndDiscard});
            this.toolStripImport.Name = "toolStripImport";
            this.toolStripImport.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            // 
            // toolStripSplitButtonApndDiscard
            // 
            this.toolStripSplitButtonApndDiscard.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSplitButtonApndDiscard.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripSplitButtonApndDiscard.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.discardToolStripMenuItem});
            resources.ApplyResources(this.toolStripSplitButtonApndDiscard, "toolStripSplitButtonApndDiscard");
            this.toolStripSplitButtonApndDiscard.Name = "toolStripSplitButtonApndDiscard";
            this.toolStripSplitButtonApndDiscard.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.toolStripSplitButtonApndDiscard.ButtonClick += new System.EventHandler(this.toolStripSplitButtonApndDiscard_ButtonClick);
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
            this.flowLayoutPanelImport.Controls.Add(this.rbImportPicture);
            this.flowLayoutPanelImport.Controls.Add(this.importPicture);
            this.flowLayoutPanelImport.Name = "flowLayoutPanelImport";
            // 
            // rbImportPicture
            // 
            this.rbImportPicture.AutoCheck = false;
            resources.ApplyResources(this.rbImportPicture, "rbImportPicture");
            this.rbImportPicture.Name = "rbImportPicture";
            this.rbImportPicture.TabStop = true;
            this.rbImportPicture.UseVisualStyleBackColor = true;
            this.rbImportPicture.Click += new System.EventHandler(this.rbImportNote_Click);
            // 
            // importPicture
            // 
            resources.ApplyResources(this.importPicture, "importPicture");
            this.importPicture.Name = "importPicture";
            this.importPicture.TabStop = false;
            // 
            // FileMergePictureCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "FileMergePictureCtrl";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.toolStripHost.ResumeLayout(false);
            this.toolStripHost.PerformLayout();
            this.flowLayoutPanelHost.ResumeLayout(false);
            this.flowLayoutPanelHost.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hostPicture)).EndInit();
            this.toolStripImport.ResumeLayout(false);
            this.toolStripImport.PerformLayout();
            this.flowLayoutPanelImport.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.importPicture)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
