/*
 * Shows the host and the incoming picture of one merge item side by side and lets the user keep
 * one of them, tracking the choice in ResultFlag. The public constructor chains to the protected
 * one, which sets the starting flag and colours, then loads both images. A click on either radio
 * button sets the flag, runs UpdateUI to rebuild the tool strips and check marks, and raises
 * MergePictureModified with a fresh ResultImage built from the flag and the original media.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FTM.Shared.Controls.ImageProcessing;
using FTM.Shared;
using FTM.Shared.Enums;
using System.IO;

namespace FTM.Research.Views
{
    public partial class FileMergePictureCtrl : UserControl
    {
        /// <summary>
        /// Kept so that ResultImage can copy the host and import media into each result it builds.
        /// </summary>
        private IMergeImage _mergeImage;

        public FileMergePictureCtrl(IMergeImage mergeImage, Image defaultImage)
            : this(mergeImage)
        {
            // Runs after the chained constructor, so InitializeComponent has already created both
            // picture boxes.
            SetImages(mergeImage, defaultImage);

            Image hostImage = this.hostPicture.Image;
            Image importImage = this.importPicture.Image;
            this.Disposed += (s, e) =>
            {
                if (hostImage != defaultImage)
                    hostImage?.Dispose();
                if (importImage != defaultImage)
                    importImage?.Dispose();
            };
        }

        /// <summary>
        /// Does not load any images, so a derived control must set them itself.
        /// </summary>
        protected FileMergePictureCtrl(IMergeImage mergeImage)
        {
            this.InitializeComponent();

            this.ResultFlag = MergeFact.GetMergeAction(mergeImage.Flag);
            this._mergeImage = mergeImage;

            toolStripHost.BackColor = toolStripImport.BackColor = Shared.Settings.Default.ControlColor;
            toolStripHost.ForeColor = toolStripImport.ForeColor = Shared.Settings.Default.ControlTextColor;
        }

        /// <summary>
        /// Write-only: it sets the caption of the label on the host tool strip.
        /// </summary>
        public string Title
        {
            set
            {
                this.toolStripLabelPicture.Text = value;
            }
        }

        public MergeFlag ResultFlag { get; private set; }

        /// <summary>
        /// Each side falls back to defaultImage when its file name is null or empty, the file does
        /// not exist, loading throws, or the loader returns null. HostMedia is read without a null
        /// check, so it must be set; ImportMedia may be null.
        /// </summary>
        private void SetImages(IMergeImage mergeImage, Image defaultImage)
        {
            string hostFile = mergeImage.HostMedia.Filename;
            if (string.IsNullOrEmpty(hostFile) || !File.Exists(hostFile))
                this.hostPicture.Image = defaultImage;
            else
            {
                try
                {
                    this.hostPicture.Image = ImageUtils.GetProfileBitmap(hostFile, mergeImage.HostCropRect);
                    if (this.hostPicture.Image == null)
                        this.hostPicture.Image = defaultImage;
                }
                catch
                {
                    this.hostPicture.Image = defaultImage;
                }
            }

            string importFile = mergeImage.ImportMedia?.Filename;
            if (string.IsNullOrEmpty(importFile) || !File.Exists(importFile))
                this.importPicture.Image = defaultImage;
            else
            {
                try
                {
                    this.importPicture.Image = ImageUtils.GetProfileBitmap(importFile, mergeImage.ImportCropRect);
                    if (this.importPicture.Image == null)
                        this.importPicture.Image = defaultImage;
                }
                catch
                {
                    this.importPicture.Image = defaultImage;
                }
            }

            // Zoom fits the whole picture into the box while keeping its aspect ratio.
            this.hostPicture.SizeMode = PictureBoxSizeMode.Zoom;
            this.importPicture.SizeMode = PictureBoxSizeMode.Zoom;
        }

        public event EventHandler<EventArgs<IMergeImage>> MergePictureModified;

        /// <summary>
        /// Handles the host radio button: keeping the host picture is recorded as Discard.
        /// </summary>
        private void rbHostNote_Click(object sender, EventArgs e)
        {
            this.ResultFlag = MergeFlag.Discard;

            this.UpdateUI();
            this.MergeImageModified();
        }

        /// <summary>
        /// The import radio button has AutoCheck off, so it only shows as checked once UpdateUI
        /// sets it.
        /// </summary>
        private void rbImportNote_Click(object sender, EventArgs e)
        {
            this.ResultFlag = MergeFlag.Replace;

            this.UpdateUI();
            this.MergeImageModified();
        }

        /// <summary>
        /// Sets the flag, redraws and raises MergePictureModified, as the host radio button does.
        /// </summary>
        private void discardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ResultFlag = MergeFlag.Discard;
            this.UpdateUI();
            this.MergeImageModified();
        }

        /// <summary>
        /// Empties both tool strips of the split button, so UpdateUI can add it back to exactly one
        /// strip.
        /// </summary>
        private void ClearUIElements()
        {
            this.discardToolStripMenuItem.Checked = false;
            this.toolStripSplitButtonApndDiscard.DropDownItems.Clear();
            this.toolStripImport.Items.Clear();
            this.toolStripHost.Items.Remove(toolStripSplitButtonApndDiscard);
        }

        private void UpdateUI()
        {
            this.ClearUIElements();

            // The two radio buttons sit in different flow panels, so WinForms does not group them,
            // and each case sets both Checked values itself. Any other flag value leaves both
            // strips empty.
            switch (this.ResultFlag)
            {
                case MergeFlag.Discard:
                    this.toolStripImport.Items.Add(toolStripSplitButtonApndDiscard);
                    this.toolStripSplitButtonApndDiscard.DropDownItems.Add(this.discardToolStripMenuItem);
                    this.discardToolStripMenuItem.Checked = true;
                    this.toolStripSplitButtonApndDiscard.Text = this.discardToolStripMenuItem.Text;

                    this.rbImportPicture.Checked = false;
                    this.rbHostPicture.Checked = true;

                    break;
                case MergeFlag.Replace:
                    this.toolStripHost.Items.Add(toolStripSplitButtonApndDiscard);
                    this.toolStripSplitButtonApndDiscard.DropDownItems.Add(this.discardToolStripMenuItem);
                    this.discardToolStripMenuItem.Checked = true;
                    this.toolStripSplitButtonApndDiscard.Text = this.discardToolStripMenuItem.Text;

                    this.rbImportPicture.Checked = true;
                    this.rbHostPicture.Checked = false;

                    break;
            }

            this.UpdateControlHeight();
        }

        /// <summary>
        /// Only ever grows the control. For example, with the host panel at Y = 25 and panel
        /// heights of 100 and 140, the height is raised to 165 if it is below that.
        /// </summary>
        private void UpdateControlHeight()
        {
            int maxLenght = Math.Max(this.flowLayoutPanelHost.Height, this.flowLayoutPanelImport.Height);

            if (this.Height < this.flowLayoutPanelHost.Location.Y + maxLenght)
			{
                this.Height = this.flowLayoutPanelHost.Location.Y + maxLenght;
            }
        }

        private void toolStripSplitButtonApndDiscard_ButtonClick(object sender, EventArgs e)
        {
            this.toolStripSplitButtonApndDiscard.ShowDropDown();
        }

        private void MergeImageModified()
        {
            this.MergePictureModified?.Invoke(this, new EventArgs<IMergeImage>(this.ResultImage));
        }

        /// <summary>
        /// Builds a new object on every read, carrying the current flag and the same host and
        /// import media and crop rectangles.
        /// </summary>
        public IMergeImage ResultImage
        {
            get
            {
                var resultImage = new MergeCroppingImage();
                resultImage.Flag = this.ResultFlag;
                resultImage.HostMedia = _mergeImage.HostMedia;
                resultImage.ImportMedia = _mergeImage.ImportMedia;
                resultImage.HostCropRect = _mergeImage.HostCropRect;
                resultImage.ImportCropRect = _mergeImage.ImportCropRect;

                return resultImage;
            }
        }
    }
}
