/*
 * Presenter of the research media pane. It keeps the record under merge and adds media to it:
 * images clicked in the web page while image clipping is on, and an archive of the current page.
 * Each media item is keyed by its address, so the same image or page is added once. Adds and
 * removals are reported as merge items; the tree person's media list follows the selected person.
 */
using System;
using System.IO;
using System.Windows.Forms;
using FTM.Shared;
using FTM.UI.Common;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.SmartClient.Library;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    public class ResearchMediaViewPresenter : Presenter<IResearchMediaView>
    {
        private readonly IDataService _dbManager;
        private Record _record;
        /// <summary>
        /// Address and title of the last page the browser finished loading; the page archive is
        /// made from it.
        /// </summary>
        private Uri _pageUrl;
        private string _pageTitle;

        public ResearchMediaViewPresenter([ServiceDependency] IDataService dataManager)
        {
            _dbManager = dataManager;
        }

        [EventPublication("MergeItemAdded", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> MergeItemAdded;

        [EventPublication("MergeItemRemoved", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> MergeItemRemoved;

        [EventPublication("MediaCountChanging", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> MediaCountChanging;

        [EventPublication("PageArchiveCompleted", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> PageArchiveCompleted;

        public Record Record
        {
            get { return _record; }
            set
            {
                _record = value;
                RefreshThumbnails();
            }
        }

        public bool CurrentPageIsFamilySearchLocalPage { get; private set; }

        public bool CurrentPageIsAncestryLocalPage { get; private set; }

        protected override void OnViewSet()
        {
            View.UpdateMedia((IPerson)WorkItem.RootWorkItem.State["SelectedPerson"]);
        }

        [EventSubscription("PersonSelected", ThreadOption.UserInterface)]
        public void OnPersonSelected(object sender, EventArgs<Tuple<IPerson, bool>> e)
        {
            View.UpdateMedia(e.Data?.Item1);
        }

        [EventSubscription("CurrentPageSearchProviderChanged", ThreadOption.UserInterface)]
        public void OnCurrentPageProviderChanged(object sender, EventArgs<(string providerName, bool backendReady)> e)
        {
            CurrentPageIsAncestryLocalPage = e.Data.backendReady && string.Equals(e.Data.providerName, "Ancestry Search", StringComparison.OrdinalIgnoreCase);
            CurrentPageIsFamilySearchLocalPage = e.Data.backendReady && string.Equals(e.Data.providerName, "FamilySearch Search", StringComparison.OrdinalIgnoreCase);
            View.OnCurrentPageChanged();
        }

        [EventSubscription("DocumentCompleted", ThreadOption.UserInterface)]
        public void OnDocumentCompleted(object sender, EventArgs<WebBrowser> e)
        {
            _pageUrl = e.Data?.Url;
            _pageTitle = e.Data?.DocumentTitle;
        }

        [EventSubscription("WV2DocumentCompleted", ThreadOption.UserInterface)]
        public void OnWV2DocumentCompleted(object sender, EventArgs<IWebView2Browser> e)
        {
            _pageUrl = (e.Data as IMyWebBrowser)?.Url;
            _pageTitle = e.Data?.GetDocumentTitle();
        }

        [EventSubscription("ImageClick", ThreadOption.UserInterface)]
        public void OnImageClick(object sender, EventArgs<HtmlElement> e)
        {
            var image = e.Data;
            if (image != null)
                AddMedia(image.GetAttribute("src"), image.GetAttribute("alt"));
        }

        /// <summary>
        /// The pair holds the image address and its caption.
        /// </summary>
        [EventSubscription("CefImageClick", ThreadOption.UserInterface)]
        public void OnCefImageClick(object sender, EventArgs<Tuple<string, string>> e)
        {
            if (e.Data != null)
                AddMedia(e.Data.Item1, e.Data.Item2);
        }

        /// <summary>
        /// Adds an archive of the current page, written to a temporary file, to the record. The merge
        /// saves it as a page archive because its file name ends in "mht". Returns false when this
        /// page is already in the record.
        /// </summary>
        public bool GetPageArchive()
        {
            if (_pageUrl == null || _pageUrl.IsFile)
                throw new InvalidOperationException("No web page is loaded.");

            var title = string.IsNullOrWhiteSpace(_pageTitle) ? _pageUrl.Host : _pageTitle;
            // The archive is written from the page's document as the browser keeps it; a page without one can't be archived.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var file = new MHTBuilder().SavePageArchive(Path.Combine(folder, string.Concat(title.Split(Path.GetInvalidFileNameChars())) + ".mht"),
                MHTBuilder.FileStorage.DiskTemporary, _pageUrl.AbsoluteUri) ?? throw new InvalidOperationException("The page has no document.");
            if (!AddMedia(_pageUrl.AbsoluteUri, title, file))
                return false;

            PageArchiveCompleted?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Shows the record's media again, as thumbnails in the order of the record.
        /// </summary>
        public void RefreshThumbnails()
        {
            if (View == null)
                return;

            View.ClearSelections();
            if (_record?.Media == null)
                return;

            foreach (var media in _record.Media.GetAll())
                View.AddImage(media);
        }

        public void RemoveImage(MediaID id)
        {
            var media = _record?.Media?.Get(id);
            if (media == null)
                return;

            MediaCountChanging?.Invoke(this, EventArgs.Empty);
            _record.Media.Detach(media);
            _record.FocusPerson?.Media.Detach(media);
            MergeItemRemoved?.Invoke(this, EventArgs.Empty);
        }

        private bool AddMedia(string address, string caption, string fileName = null)
        {
            if (_record?.Media == null || string.IsNullOrEmpty(address) || _dbManager.IsReadOnly)
                return false;

            var id = (MediaID)address;
            if (_record.Media.Get(id) != null)
                return false;

            if (fileName == null)
            {
                Uri uri;
                fileName = Uri.TryCreate(address, UriKind.Absolute, out uri) ? Path.GetFileName(uri.LocalPath) : address;
            }

            MediaCountChanging?.Invoke(this, EventArgs.Empty);
            var media = new TaldaTor.Shared.Data.Media(new MediaData
            {
                ID = id,
                Filename = fileName,
                Caption = string.IsNullOrEmpty(caption) ? Path.GetFileNameWithoutExtension(fileName) : caption,
            });
            _record.Media.Attach(media);
            // The merge takes media from the record's person.
            _record.FocusPerson?.Media.Attach(media);
            View.AddImage(media);
            MergeItemAdded?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }
}
