namespace FTM.Research
{
    partial class ResearchMediaView
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResearchMediaView));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.flpScrapedMedia = new System.Windows.Forms.FlowLayoutPanel();
            this.lblCopyrightIcon = new System.Windows.Forms.Label();
            this.lblCopyrightWarning = new System.Windows.Forms.Label();
            this.tlpMedia = new System.Windows.Forms.TableLayoutPanel();
            this.labelDivider = new System.Windows.Forms.Label();
            this.mediaListView = new FTM.Media.Views.MediaListView();
            this.BottomToolStripPanel = new System.Windows.Forms.ToolStripPanel();
            this.TopToolStripPanel = new System.Windows.Forms.ToolStripPanel();
            this.RightToolStripPanel = new System.Windows.Forms.ToolStripPanel();
            this.LeftToolStripPanel = new System.Windows.Forms.ToolStripPanel();
            this.ContentPanel = new System.Windows.Forms.ToolStripContentPanel();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.changeNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tlpMedia.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
            this.splitContainer1.Panel1.Controls.Add(this.flpScrapedMedia);
            // 
            // splitContainer1.Panel2
            // 
            resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
            this.splitContainer1.Panel2.Controls.Add(this.lblCopyrightIcon);
            this.splitContainer1.Panel2.Controls.Add(this.lblCopyrightWarning);
            // 
            // flpScrapedMedia
            // 
            resources.ApplyResources(this.flpScrapedMedia, "flpScrapedMedia");
            this.flpScrapedMedia.BackColor = System.Drawing.SystemColors.Window;
            this.flpScrapedMedia.Name = "flpScrapedMedia";
            // 
            // lblCopyrightIcon
            // 
            resources.ApplyResources(this.lblCopyrightIcon, "lblCopyrightIcon");
            this.lblCopyrightIcon.Name = "lblCopyrightIcon";
            // 
            // lblCopyrightWarning
            // 
            resources.ApplyResources(this.lblCopyrightWarning, "lblCopyrightWarning");
            this.lblCopyrightWarning.AutoEllipsis = true;
            this.lblCopyrightWarning.Name = "lblCopyrightWarning";
            // 
            // tlpMedia
            // 
            resources.ApplyResources(this.tlpMedia, "tlpMedia");
            this.tlpMedia.BackColor = System.Drawing.SystemColors.Window;
            this.tlpMedia.Controls.Add(this.splitContainer1, 2, 0);
            this.tlpMedia.Controls.Add(this.labelDivider, 1, 0);
            this.tlpMedia.Controls.Add(this.mediaListView, 0, 0);
            this.tlpMedia.Name = "tlpMedia";
            // 
            // labelDivider
            // 
            resources.ApplyResources(this.labelDivider, "labelDivider");
            this.labelDivider.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.labelDivider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelDivider.Name = "labelDivider";
            // 
            // mediaListView
            // 
            resources.ApplyResources(this.mediaListView, "mediaListView");
            this.mediaListView.AllowAdd = false;
            this.mediaListView.AllowDelete = false;
            this.mediaListView.AllowDragBetween = false;
            this.mediaListView.AllowDragIn = false;
            this.mediaListView.AllowDragMove = false;
            this.mediaListView.AllowDragOut = false;
            this.mediaListView.AllowDuplicates = false;
            this.mediaListView.AllowEdit = false;
            this.mediaListView.AllowViewDetails = true;
            this.mediaListView.ContextMenuOptions = ((FTM.Media.Views.MenuOptions)(211));
            this.mediaListView.IgnoreSavedMediaSize = false;
            this.mediaListView.ImageSize = ((FTM.Media.Views.MediaSize)(2));
            this.mediaListView.IsCollectionView = false;
            this.mediaListView.MultipleSelect = true;
            this.mediaListView.Name = "mediaListView";
            this.mediaListView.PublishEvents = false;
            this.mediaListView.SelectFirstItem = false;
            this.mediaListView.ShowContextMenu = false;
            this.mediaListView.ShowDetailsView = false;
            this.mediaListView.ShowToolTips = true;
            this.mediaListView.ShowUsageInsteadOfUnlink = false;
            // 
            // BottomToolStripPanel
            // 
            resources.ApplyResources(this.BottomToolStripPanel, "BottomToolStripPanel");
            this.BottomToolStripPanel.Name = "BottomToolStripPanel";
            this.BottomToolStripPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.BottomToolStripPanel.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            // 
            // TopToolStripPanel
            // 
            resources.ApplyResources(this.TopToolStripPanel, "TopToolStripPanel");
            this.TopToolStripPanel.Name = "TopToolStripPanel";
            this.TopToolStripPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.TopToolStripPanel.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            // 
            // RightToolStripPanel
            // 
            resources.ApplyResources(this.RightToolStripPanel, "RightToolStripPanel");
            this.RightToolStripPanel.Name = "RightToolStripPanel";
            this.RightToolStripPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.RightToolStripPanel.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            // 
            // LeftToolStripPanel
            // 
            resources.ApplyResources(this.LeftToolStripPanel, "LeftToolStripPanel");
            this.LeftToolStripPanel.Name = "LeftToolStripPanel";
            this.LeftToolStripPanel.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.LeftToolStripPanel.RowMargin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            // 
            // ContentPanel
            // 
            resources.ApplyResources(this.ContentPanel, "ContentPanel");
            // 
            // contextMenuStrip1
            // 
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.changeNameToolStripMenuItem,
            this.removeToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            // 
            // changeNameToolStripMenuItem
            // 
            resources.ApplyResources(this.changeNameToolStripMenuItem, "changeNameToolStripMenuItem");
            this.changeNameToolStripMenuItem.Name = "changeNameToolStripMenuItem";
            this.changeNameToolStripMenuItem.Click += new System.EventHandler(this.changeNameToolStripMenuItem_Click);
            // 
            // removeToolStripMenuItem
            // 
            resources.ApplyResources(this.removeToolStripMenuItem, "removeToolStripMenuItem");
            this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
            this.removeToolStripMenuItem.Click += new System.EventHandler(this.removeToolStripMenuItem_Click);
            // 
            // ResearchMediaView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.tlpMedia);
            this.FixResize = true;
            this.Name = "ResearchMediaView";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tlpMedia.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tlpMedia;
        private System.Windows.Forms.Label labelDivider;
        private FTM.Media.Views.MediaListView mediaListView;
        private System.Windows.Forms.ToolStripPanel BottomToolStripPanel;
        private System.Windows.Forms.ToolStripPanel TopToolStripPanel;
        private System.Windows.Forms.ToolStripPanel RightToolStripPanel;
        private System.Windows.Forms.ToolStripPanel LeftToolStripPanel;
        private System.Windows.Forms.ToolStripContentPanel ContentPanel;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.FlowLayoutPanel flpScrapedMedia;
        private System.Windows.Forms.Label lblCopyrightIcon;
        private System.Windows.Forms.Label lblCopyrightWarning;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem changeNameToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeToolStripMenuItem;
    }
}
