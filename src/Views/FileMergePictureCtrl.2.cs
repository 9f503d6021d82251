/*
 * Shows a host picture and an imported picture side by side and lets the user pick which one wins
 * a merge, keeping that choice in ResultFlag. The constructor seeds ResultFlag from the incoming
 * MergeImage, builds the designer controls, loads both pictures, then calls UpdateUI so the radio
 * buttons and the Discard split button match the flag. Each click handler sets ResultFlag, redraws
 * through UpdateUI and raises MergePictureModified with a fresh MergeImage built by ResultImage.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FTM.Research.Controllers;
using FTM.Shared;

using EventArgs = FTM.Shared.EventArgs<FTM.Research.Controllers.MergeImage>;

namespace FTM.Research.Views
{
    public class FileMergePictureCtrl : UserControl
    {
        /// <summary>
        /// Kept for its HostMedia and ImportMedia, which ResultImage passes by reference into every
        /// result it builds.
        /// </summary>
        private MergeImage _mergeImage;
        private IContainer components;
        private RadioButton rbImportPicture;
        private FlowLayoutPanel flowLayoutPanelHost;
        private RadioButton rbHostPicture;
        private FlowLayoutPanel flowLayoutPanelImport;
        private ToolStripMenuItem discardToolStripMenuItem;
        private ToolStrip toolStripHost;
        private ToolStripLabel toolStripLabelPicture;
        public event EventHandler<EventArgs> MergePictureModified;
        private ToolStripSplitButton toolStripSplitButtonApndDiscard;
        private SplitContainer splitContainer1;
        private ToolStrip toolStripImport;

        private PictureBox hostPicture;
        private PictureBox importPicture;

        public FileMergePictureCtrl(MergeImage mergeImage, Image defaultImage)
        {
            // The incoming flag goes through MergeFact.GetMergeAction before it becomes the
            // control's starting choice.
            ResultFlag = MergeFact.GetMergeAction(mergeImage.Flag);

            _mergeImage = mergeImage;
            InitializeComponent();

            // HostMedia is dereferenced directly, so it must be non-null; a null or empty filename
            // shows defaultImage instead.
            if (String.IsNullOrEmpty(mergeImage.HostMedia.Filename))
            {
                this.hostPicture.Image = defaultImage;
            }
            else
            {
                // ImageLocation makes the PictureBox load the picture from that path itself rather
                // than being handed an Image object.
                this.hostPicture.ImageLocation = mergeImage.HostMedia.Filename;
            }

            hostPicture.SizeMode = PictureBoxSizeMode.Zoom;

            // ImportMedia may be null here: the null-conditional makes a missing import media fall
            // back to defaultImage as well.
            if (String.IsNullOrEmpty(mergeImage.ImportMedia?.Filename))
            {
                this.importPicture.Image = defaultImage;
            }
            else
            {
                this.importPicture.ImageLocation = mergeImage.ImportMedia?.Filename;
            }
            importPicture.SizeMode = PictureBoxSizeMode.Zoom;

            InitControls();
            // UpdateUI has to follow InitializeComponent, because it moves toolstrip items and
            // sets radio buttons that only exist once the designer code has created them.
            UpdateUI();

            // Set after InitializeComponent so these colours replace the InactiveCaption
            // background the designer code gives both strips.
            toolStripHost.BackColor = toolStripImport.BackColor = Settings.Default.ControlColor;
            toolStripHost.ForeColor = toolStripImport.ForeColor = Settings.Default.ControlTextColor;
        }

        public string Title
        {
            set { toolStripLabelPicture.Text = value; }
        }

        /// <summary>
        /// UpdateUI acts only on Discard and Replace; any other value leaves the split button off
        /// both strips and the radio buttons as they were.
        /// </summary>
        public MergeFlag ResultFlag { get; private set; }

        private void InitControls()
        {
        }

        /// <summary>
        /// Picking the host picture means the imported one is discarded.
        /// </summary>
        private void rbHostNote_Click(object sender, System.EventArgs e)
        {
            ResultFlag = MergeFlag.Discard;
            UpdateUI();
            MergeImageModified();
        }

        /// <summary>
        /// Picking the imported picture means it replaces the host one. rbImportPicture has
        /// AutoCheck off, so its tick changes only through UpdateUI.
        /// </summary>
        private void rbImportNote_Click(object sender, System.EventArgs e)
        {
            ResultFlag = MergeFlag.Replace;
            UpdateUI();
            MergeImageModified();
        }

        private void discardToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            ResultFlag = MergeFlag.Discard;
            UpdateUI();
            MergeImageModified();
        }

        /// <summary>
        /// Returns both strips to a state with no split button, so UpdateUI can add it to exactly
        /// one strip without duplicates; Items.Clear empties the whole import strip, which holds
        /// only the split button.
        /// </summary>
        private void ClearUIElements()
        {
            discardToolStripMenuItem.Checked = false;

            toolStripSplitButtonApndDiscard.DropDownItems.Clear();
            toolStripImport.Items.Clear();
            toolStripHost.Items.Remove(toolStripSplitButtonApndDiscard);
        }

        private void UpdateUI()
        {
            ClearUIElements();

            // The split button sits above the side being dropped: the import strip on Discard, the
            // host strip on Replace. In both cases its single item is Discard, shown checked.
            switch (ResultFlag)
            {
                case MergeFlag.Discard:
                {
                    toolStripImport.Items.Add(toolStripSplitButtonApndDiscard);
                    toolStripSplitButtonApndDiscard.DropDownItems.Add(discardToolStripMenuItem);

                    discardToolStripMenuItem.Checked = true;
                    toolStripSplitButtonApndDiscard.Text = discardToolStripMenuItem.Text;

                    rbImportPicture.Checked = false;
                    rbHostPicture.Checked = true;
                }
                    break;

                case MergeFlag.Replace:
                {
                    toolStripHost.Items.Add(toolStripSplitButtonApndDiscard);
                    toolStripSplitButtonApndDiscard.DropDownItems.Add(discardToolStripMenuItem);

                    discardToolStripMenuItem.Checked = true;
                    toolStripSplitButtonApndDiscard.Text = discardToolStripMenuItem.Text;

                    rbImportPicture.Checked = true;
                    rbHostPicture.Checked = false;
                }
                    break;
            }

            UpdateControlHeight();
        }

        /// <summary>
        /// Only ever grows the control. Example: panels at Y 25 with heights 100 and 140 need 165,
        /// so a Height of 150 becomes 165 while a Height of 200 stays.
        /// </summary>
        private void UpdateControlHeight()
        {
            var maxHeight = Math.Max(flowLayoutPanelHost.Height, flowLayoutPanelImport.Height);
            if (Height < flowLayoutPanelHost.Location.Y + maxHeight)
                Height = flowLayoutPanelHost.Location.Y + maxHeight;
        }


        /// <summary>
        /// Clicking the face of the split button opens the same menu as its arrow.
        /// </summary>
        private void toolStripSplitButtonApndDiscard_ButtonClick(object sender, System.EventArgs e)
        {
            toolStripSplitButtonApndDiscard.ShowDropDown();
        }

        private void MergeImageModified()
        {
            if (MergePictureModified != null)
            {
                MergePictureModified(this, new EventArgs(ResultImage));
            }
        }

        /// <summary>
        /// A new object on every read, so each event receiver gets its own snapshot; the media
        /// objects inside are shared, not copied.
        /// </summary>
        public MergeImage ResultImage => new MergeImage
        {
            Flag = ResultFlag,
            HostMedia = _mergeImage.HostMedia,
            ImportMedia = _mergeImage.ImportMedia
        };

        /// <summary>
        /// Handlers are detached before the components are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            rbHostPicture.Click -= rbHostNote_Click;
            toolStripSplitButtonApndDiscard.ButtonClick -= toolStripSplitButtonApndDiscard_ButtonClick;
            discardToolStripMenuItem.Click -= discardToolStripMenuItem_Click;
			rbImportPicture.Click -= rbImportNote_Click;

			if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileMergePictureCtrl));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.toolStripHost = new System.Windows.Forms.ToolStrip();
            this.toolStripLabelPicture = new System.Windows.Forms.ToolStripLabel();
            this.flowLayoutPanelHost = new System.Windows.Forms.FlowLayoutPanel();
            this.rbHostPicture = new System.Windows.Forms.RadioButton();
            hostPicture = new System.Windows.Forms.PictureBox();
            this.toolStripImport = new System.Windows.Forms.ToolStrip();
            this.toolStripSplitButtonApndDiscard = new System.Windows.Forms.ToolStripSplitButton();
            this.discardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.flowLayoutPanelImport = new System.Windows.Forms.FlowLayoutPanel();
            this.rbImportPicture = new System.Windows.Forms.RadioButton();
            importPicture = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.toolStripHost.SuspendLayout();
            this.flowLayoutPanelHost.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)hostPicture).BeginInit();
            this.toolStripImport.SuspendLayout();
            this.flowLayoutPanelImport.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)importPicture).BeginInit();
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
            this.flowLayoutPanelHost.Controls.Add(hostPicture);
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
            resources.ApplyResources(hostPicture, "hostPicture");
            hostPicture.Name = "hostPicture";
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
            this.flowLayoutPanelImport.Controls.Add(importPicture);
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
            resources.ApplyResources(importPicture, "importPicture");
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
            ((System.ComponentModel.ISupportInitialize)hostPicture).EndInit();
            this.toolStripImport.ResumeLayout(false);
            this.toolStripImport.PerformLayout();
            this.flowLayoutPanelImport.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)importPicture).EndInit();
            this.ResumeLayout(false);

        }
    }
}
