using FTM.Data;
using FTM.Data.NextDB;
using FTM.Data.Sort;
using FTM.Media.Views;
using FTM.Shared;
using FTM.UI;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace FTM.Research
{
    [ToolboxItem(false)]
    [SmartPart]
    public partial class ResearchMediaView : ResearchBaseView, IResearchMediaView
    {
        private IPerson _person;
        ScrapeInstructions scrapeInstructions;
        private bool _isVisible;
        /// <summary>
        /// Cancels the pending media load. UpdateMedia replaces it whenever it gets a person, and
        /// KillAllThreads cancels, disposes and nulls it.
        /// </summary>
        private CancellationTokenSource _cts;
        private ResearchMediaViewPresenter _presenter;

        Dictionary<int, ImageThumbnail> threadToThumb = new Dictionary<int, ImageThumbnail>();

        /// <summary>
        /// SetupScrapeInstructions needs flpScrapedMedia and splitContainer1 from
        /// InitializeComponent, because it swaps the instruction control into Panel1 so an empty
        /// pane starts with the instructions showing.
        /// </summary>
        public ResearchMediaView()
        {
            InitializeComponent();
            SetupScrapeInstructions();
            lblCopyrightIcon.Image = GlobalResources.EditFactErrorIcon;
            lblCopyrightIcon.Width = GlobalResources.EditFactErrorIcon.Width;
            ShowCopyrightWarning = false;
        }

        //IView implementation
        public bool IsVisible
        {
            get
            {
                return Visible;
            }
        }

        public Record Record
        {
            set
            {
                _presenter.Record = value;
            }
        }

        void SetupScrapeInstructions()
        {
            scrapeInstructions = new ScrapeInstructions()
            {
                Dock = DockStyle.Fill
            };
            // Creating the handle now lets InvokeRequired on this control detect calls from other
            // threads; a control without a handle reports false.
            scrapeInstructions.CreateControl();
            ScrapeInstructionsVisible = true;
        }

        /// <summary>
        /// Swaps which of two controls sits in Panel1. With invertOrder false, remove leaves and
        /// add enters; with true the roles flip. Example: setting ScrapeInstructionsVisible to
        /// false passes invertOrder true, so flpScrapedMedia replaces scrapeInstructions.
        /// </summary>
        void SplitContainerPanelControlsAddRemove(Control add, Control remove, bool invertOrder)
        {
            splitContainer1.Panel1.Controls.Remove(invertOrder ? add : remove);
            splitContainer1.Panel1.Controls.Add(invertOrder ? remove : add);
        }

        bool ScrapeInstructionsVisible
        {
            get { return scrapeInstructions.Visible; }
            // Both the visibility change and the panel swap are queued on the UI thread when the
            // caller is on another thread, so this setter can be called from any thread.
            set
            {
                if (scrapeInstructions != null)
                {
                    if (scrapeInstructions.InvokeRequired)
                    {
                        scrapeInstructions.BeginInvoke(new Action<bool>((val) => scrapeInstructions.Visible = val),
                                                        new object[] { value });
                    }
                    else
                    {
                        scrapeInstructions.Visible = value;
                    }

                    if (splitContainer1.Panel1.InvokeRequired)
                    {
                        splitContainer1.Panel1.BeginInvoke(new Action<Control, Control, bool>(SplitContainerPanelControlsAddRemove),
                            scrapeInstructions, flpScrapedMedia, !value);
                    }
                    else
                    {
                        // Panel1 may report no invoke needed while the instruction control, whose
                        // handle was forced earlier, still sees a foreign thread. This second
                        // check covers that case and returns after queueing.
                        if (scrapeInstructions.InvokeRequired)
                        {
                            scrapeInstructions.BeginInvoke(
                                new Action<Control, Control, bool>(SplitContainerPanelControlsAddRemove),
                                scrapeInstructions, flpScrapedMedia, !value);
                            return;
                        }
                        SplitContainerPanelControlsAddRemove(scrapeInstructions, flpScrapedMedia, !value);
                    }
                }
            }
        }



        /// <summary>
        /// ObjectBuilder injects a new presenter here. The setter links the presenter back to this
        /// view and adds mediaListView to the presenter's work item.
        /// </summary>
        [CreateNew]
        public ResearchMediaViewPresenter Presenter
        {
            set
            {
                _presenter = value;
                _presenter.View = this;
                _presenter.WorkItem.Items.Add(mediaListView);
            }
        }

        public void UpdateMedia(IPerson person)
        {
            _person = person;

            // Cancelling first keeps a slower load for an earlier person from filling the list. A
            // null person only cancels and leaves the list as it is.
            _cts?.Cancel();

            if (person != null)
            {

                var mediaContainer = (IMediaContainer)person;
                var mediaManager = (IMediaManager)mediaContainer.Media;

                mediaListView.MediaContainer = mediaContainer;

                _cts = new CancellationTokenSource();
                var ct = _cts.Token;

                // The continuation runs only if the load completed and the token was not
                // cancelled. It runs on the synchronization context of the calling thread and
                // disposes the association after the list is filled.
                mediaManager.GetSortedAssociatedMedia(MediaFileFilter.GeneralMedia, true, true, ct).IgnoreExceptions()
                    .ContinueWith(task =>
                    {
                        using (var mediaAssociation = task.Result)
                        {
                            mediaListView.InitializeView(mediaAssociation, null);
                        }
                    }, ct, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        public void GetPageArchive()
        {
            // A false result from the presenter means the archive was already added, so the user
            // sees an error.
            if (!_presenter.GetPageArchive())
            {
                MessageBox.Show(GlobalStrings.PageArchiveAlreadyAdded, GlobalStrings.Error);
            }
        }

        protected override void UpdateSplitterWithShowCopyrightWarning()
        {
            // Example: a height of 400, a warning label of 40 and a scroll bar height of 17 give a
            // distance of 343 while the warning shows, or 383 while it is hidden.
            if (splitContainer1.Height > lblCopyrightWarning.Height) //do not set if the window is too small.
            {
                if (ShowCopyrightWarning)
                {
                    var val = splitContainer1.Height - lblCopyrightWarning.Height - SystemInformation.HorizontalScrollBarHeight;
                    if (val >= 0)
                    {
                        splitContainer1.SplitterDistance = val;
                    }
                }
                else
                {
                    var val = splitContainer1.Height - SystemInformation.HorizontalScrollBarHeight;
                    if (val >= 0)
                    {
                        splitContainer1.SplitterDistance = val;
                    }
                }
            }
        }

        /// <summary>
        /// Callers on other threads have the work queued on the UI thread, so the thumbnail is
        /// always built there.
        /// </summary>
        public void AddImage(IMedia media)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<IMedia>(InnerAddImage), media);
                return;
            }
            InnerAddImage(media);
        }

        void InnerAddImage(IMedia media)
        {
            ImageThumbnail thumb = new ImageThumbnail(true);
            // Only the ID is copied into the new MediaData. ReplaceImage and the presenter's
            // RemoveImage match thumbnails by that ID.
            thumb.MediaData = new MediaData() { ID = media.ID };
            thumb.Thumbnail = media.Thumbnail;
            thumb.Caption = media.Caption;
            thumb.removeThumbEvent += thumb_removeThumbEvent;
            thumb.ContextMenuStrip = contextMenuStrip1;
            if (flpScrapedMedia.InvokeRequired)
            {
                flpScrapedMedia.BeginInvoke(new Action<ImageThumbnail>(flpScrapedMedia.Controls.Add), thumb);
            }
            else
            {
                flpScrapedMedia.Controls.Add(thumb);
            }

            // Swaps flpScrapedMedia in place of the instructions once a thumbnail exists.
            ScrapeInstructionsVisible = false;
        }

        public void ReplaceImage(IMedia media)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<IMedia>(InnerReplaceImage), media);
                return;
            }
            InnerReplaceImage(media);
        }

        void InnerReplaceImage(IMedia media)
        {
            // The first thumbnail with a matching ID is used. If there is no match, nothing
            // changes.
            ImageThumbnail thumb = flpScrapedMedia.Controls.OfType<ImageThumbnail>().FirstOrDefault(it => it.MediaData.ID == media.ID);
            if (thumb != null)
            {
                if (flpScrapedMedia.InvokeRequired)
                {
                    flpScrapedMedia.BeginInvoke(new Action<ImageThumbnail>(flpScrapedMedia.Controls.Remove), thumb);
                    thumb.Thumbnail = media.Thumbnail;
                    flpScrapedMedia.BeginInvoke(new Action<FTM.UI.Common.ThumbnailView>(flpScrapedMedia.Controls.Add), thumb);
                }
                else
                {
                    // Removing and adding the thumbnail again moves it to the end of the flow
                    // order.
                    flpScrapedMedia.Controls.Remove(thumb);
                    thumb.Thumbnail = media.Thumbnail;
                    flpScrapedMedia.Controls.Add(thumb);
                }
            }
        }

        public void ClearSelections()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(InnerClearSelections));
                return;
            }
            InnerClearSelections();
        }

        public void BeforeViewBroughtUp()
        {
            _presenter.RefreshThumbnails();
        }

        public void OnCurrentPageChanged()
        {
            ShowCopyrightWarning = !_presenter.CurrentPageIsAncestryLocalPage && !_presenter.CurrentPageIsFamilySearchLocalPage;
        }

        void InnerClearSelections()
        {
            // ToList takes a snapshot because disposing a child control removes it from the
            // collection being iterated. Unsubscribing first stops a disposed thumbnail from
            // reaching the presenter. Unlike a single removal, this never calls RemoveImage.
            foreach (ImageThumbnail thumb in flpScrapedMedia.Controls.Cast<ImageThumbnail>().ToList())
            {
                thumb.removeThumbEvent -= thumb_removeThumbEvent;
                thumb.MediaData = null;
                thumb.Dispose();
            }
            flpScrapedMedia.Controls.Clear();
            ScrapeInstructionsVisible = true;
        }

        /// <summary>
        /// Runs for the thumbnail's own remove event and for the context menu. The instructions
        /// come back once the last thumbnail leaves, and then the presenter drops the image by ID.
        /// </summary>
        void thumb_removeThumbEvent(ImageThumbnail thumb)
        {
            flpScrapedMedia.Controls.Remove(thumb);
            if (flpScrapedMedia.Controls.Count <= 0)
            {
                ScrapeInstructionsVisible = true;
            }
            _presenter.RemoveImage(thumb.MediaData.ID);
            thumb.removeThumbEvent -= thumb_removeThumbEvent;
            BeginInvoke(new Action(thumb.Dispose));
        }

        /// <summary>
        /// Nulling the source makes the ?.Cancel in UpdateMedia skip it until a new source is
        /// created there.
        /// </summary>
        public void KillAllThreads()
        {
            if (_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }
        }

        private void changeNameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // SourceControl is the control the menu was opened over.
            ImageThumbnail thumb = contextMenuStrip1.SourceControl as ImageThumbnail;
            using (RenameFileDialog rename = new RenameFileDialog(thumb.MediaData.Filename))
            {
                if (rename.ShowDialog(ParentForm) == DialogResult.OK)
                {
                    // Only the Filename in this thumbnail's MediaData changes. The presenter is not
                    // told here.
                    thumb.MediaData.Filename = rename.FileName;
                }
            }
        }

        private void removeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            thumb_removeThumbEvent(contextMenuStrip1.SourceControl as ImageThumbnail);
        }

        private class DownloadInfo
        {
            public string src;
            public int thumbIndex;

            public DownloadInfo(string src, int thumbIndex)
            {
                this.src = src;
                this.thumbIndex = thumbIndex;
            }
        }
    }
}
