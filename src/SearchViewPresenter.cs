/*
 * Connects the research browser view to a selectable search provider. It does this by raising and
 * handling broker events and commands, keeping one lazily created adaptor per provider kind and
 * forwarding browser callbacks to whichever adaptor matches the current provider. A provider
 * change attaches the provider to the browser, may show help, stores the choice, and then either
 * asks the adaptor for its initial state or fetches a search template for the selected person.
 * Page loads toggle LoadCompleted, which drains queued actions. Selected page text becomes a note
 * fact whose citation is built from the page URL, title or the provider that produced the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Policy;
using System.Web;
using System.Windows.Forms;
using FTM.Shared.Services;

using FTM.Shared;
using FTM.Research.BusinessEntities;
using FTM.Shared.Controls;
using FTM.Shared.Controls.ResearchService;
using FTM.Shared.JavaScriptObjects;
using FTM.Shared.TaskThread;
using FTM.UI;

using FTM.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.SmartClient.Library;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.LocationConfiguration;
using WebServiceProxies;
using WebServiceProxies.FamilySearch;
using WebServiceProxies.FTMServiceAPI;
using WebServiceProxies.SearchService;
using FTM.UI.Common;
using FTM.UI.Common.Services;
using TaldaTor.Shared.Utilities;
using FTM.Connectivity;
using Sync;
using SyncTable = FTM.Data.SyncTable;
using SyncTask = FTM.Data.SyncTask;
using FTM.UI.CustomMessageBoxes;
using FTM.Data;
using FTM.UI.Helper;
using Match = FTM.Research.BusinessEntities.Match;
using SearchProvider = FTM.Research.BusinessEntities.SearchProvider;

namespace FTM.Research
{
    /// <summary>
    /// View is the ISearchView injected by the Presenter base class, so members that touch View
    /// must not run before the view has been set.
    /// </summary>
    public class SearchViewPresenter : Presenter<ISearchView>
    {
        private IDataService _dataManager;
        private SearchProvider _provider;
        /// <summary>
        /// Last favourite opened; OnNewSearch falls back to it only when no provider is set, and a
        /// provider change clears it.
        /// </summary>
        private string _favoriteUrl;
        /// <summary>
        /// Location of the last template loaded through the search service; the browser URL is
        /// compared with it to decide whether the page is still at its starting point when no
        /// adaptor is active.
        /// </summary>
        private string _currentTemplate;
        /// <summary>
        /// Copy of the last TextScrapeEnabled value; SelectWebPageText and DeselectWebPageText do
        /// nothing while it is false.
        /// </summary>
        private bool _textScrapeEnabled;
        private bool _imageScrapeEnabled;

        /// <summary>
        /// Set once the Acom help page has been shown; PopupInstructions resets it so the page can
        /// show again after a provider switch.
        /// </summary>
        private bool _aComAlreadyPopped;
        private bool _loadCompleted;

        /// <summary>
        /// Actions waiting for the current load to finish; null whenever nothing is queued.
        /// </summary>
        private List<Action<SearchViewPresenter>> _loadCompleteActionQueue;

        /// <summary>
        /// The three adaptors are created on first use and kept for the presenter's lifetime, so
        /// their state survives switching providers back and forth.
        /// </summary>
        private AncestrySearchAdaptor _ancestrySearchAdaptor;
        private FamilySearchSearchAdaptor _familySearchSearchAdaptor;
        private IFindMyPastSearchServiceAdaptor _findMyPastSearchServiceAdaptor;
        /// <summary>
        /// Backing field for SuppressTemplate; read and written only under _sync.
        /// </summary>
        private bool _suppressTemplate = false;

        public SearchProvider Provider => _provider;

        /// <summary>If true, the search view should show the main progress indicator whenever waiting.</summary>
        public bool ShowMainWait
        {
            get
            {
                // Same provider set for which GetCurrentServiceAdaptor returns an adaptor;
                // null-conditional access makes a missing provider yield false.
                return _provider?.ID == (int)SearchProviderID.Ancestry || _provider?.ID == (int)SearchProviderID.FamilySearch;
            }
        }

        [EventPublication("SearchProviderChanged", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<SearchProvider>> SearchProviderChanged;

        [EventPublication("SearchProviderSync", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<int>> SearchProviderSync;

        [EventPublication("WebPageTextSelected", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<IFact>> WebPageTextSelected;

        [EventPublication("WebPageTextDeselected", PublicationScope.WorkItem)]
        public event EventHandler WebPageTextDeselected;

        [EventPublication("DocumentCompleted", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<WebBrowser>> DocumentCompleted;

        [EventPublication("WV2DocumentCompleted", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<IWebView2Browser>> WV2DocumentCompleted;

        [EventPublication("ImageClick", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<HtmlElement>> ImageClick;

        [EventPublication("CefImageClick", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<Tuple<string, string>>> CefImageClick;

        /// <summary>
        /// Published globally, and this presenter also subscribes to it in HandlePersonSelected,
        /// which ignores its own raises by comparing the sender.
        /// </summary>
        [EventPublication("PersonSelected", PublicationScope.Global)]
        public event EventHandler<EventArgs<Tuple<IPerson, bool>>> PersonSelected;

        [EventPublication("FavoriteSelected", PublicationScope.Global)]
        public event EventHandler<EventArgs<String>> FavoriteSelected;

        [EventPublication("UpdateFavoriteList", PublicationScope.Global)]
        public event EventHandler UpdateFavoriteList;

        [EventPublication("FetchFailed", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> FetchFailed;

        [EventPublication("FetchingRecord", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> FetchingRecord;

        [EventPublication("RecordFetched", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<Tuple<Record, Match>>> RecordFetched;

        [EventPublication("OnShowMergeFSHistoricalRecords", PublicationScope.Global)]
        public event EventHandler<EventArgs<(PersonID personID, bool isShow)>> OnShowMergeFSHistoricalRecords;

        [EventPublication("HintLoadedForResearch", PublicationScope.Global)]
        public event EventHandler<EventArgs<(HintProvider hintprovider, IPerson person)>> OnHintLoadedForResearch;

        private bool _canNavigate = true;

        /// <summary>
        /// Lock object guarding _suppressTemplate only.
        /// </summary>
        private object _sync = new object();

        /// <summary>
        /// Maps a lowercased local file path, with any query part cut off, to the provider name
        /// that was active when Navigate opened it; lets a later text selection on that page cite
        /// the provider.
        /// </summary>
        private readonly Dictionary<string, string> ProvidersURLS = new Dictionary<string, string>();

        public SearchViewPresenter([ServiceDependency] IDataService dataManager)
        {
            _dataManager = dataManager;
            ProvidersURLS.Clear();

            // Both subscriptions are to static or application-wide objects, so they would keep
            // this presenter alive; Dispose removes them.
            FamilySearchSecurity.LoginChanged += FamilySearchSecurity_LoginChanged;
            Settings.Default.PropertyChanged += Default_PropertyChanged;
        }

        private void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the browser-engine setting matters; the view re-checks which
            // browser type it can use.
            if (e.PropertyName == nameof(Settings.UseChromium))
            {
                View.CheckUsageAvailabilityOfUsingBrowserType();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Settings.Default.PropertyChanged -= Default_PropertyChanged;
                FamilySearchSecurity.LoginChanged -= FamilySearchSecurity_LoginChanged;
            }
            base.Dispose(disposing);
        }

        #region Overrides

        protected override void OnViewSet()
        {
            // The true argument requires the connection manager to be registered; later changes
            // arrive through OnConnectivityChanged.
            View.ConnectionState = WorkItem.Services.Get<IConnectionManager>(true).ConnectionState;
        }

        #endregion

        #region Event Publication

        private void SetProvider(SearchProvider provider)
        {
            if (provider != null)
            {
                // Logged only for a real provider; a null provider still goes through the rest of
                // the method and leaves the presenter with no provider.
                var msg = new Dictionary<string, object>
                {
                    { "provider", provider },
                };

                Logger.Write(new LogEntry(@"Setting SearchProvider", 
                                          "Research",
                                          2, // Priority
                                          100, // Event ID
                                          TraceEventType.Information,
                                          "Provider", 
                                          msg));
            }

            if (provider != null)
            { 
                provider.Host = View.Browser;
            }
            // Without a loaded document there is no DOM to attach the UI handler to; providers
            // that do not implement IDocHostUIHandler leave the document's handler unchanged.
            if (View.Browser?.Document != null)
            {
                var customDoc = (UnsafeNativeMethods.ICustomDoc) View.Browser.Document.DomDocument;
                if (provider is UnsafeNativeMethods.IDocHostUIHandler)
                {
                    UnsafeNativeMethods.CustomDoc.SetUIHandler(customDoc, provider);
                }
            }

            // Must run before _provider is overwritten, because it compares the outgoing provider
            // with the incoming one.
            PopupInstructions(provider);

            _provider = provider;

            // Runs after _provider is updated because GetCurrentServiceAdaptor reads it; providers
            // without an adaptor set the scripting object to null.
            if (View.Browser != null)
            {
                View.Browser.ObjectForScripting = GetCurrentServiceAdaptor();
            }
        }

        private AncestrySearchAdaptor GetAncestrySearchAdaptorInstance()
        {
            if (_ancestrySearchAdaptor == null)
            {
                // The thumbnails cache comes from the root work item, so it is shared with the
                // rest of the application rather than scoped to this work item.
                _ancestrySearchAdaptor = new AncestrySearchAdaptor(this, WorkItem.RootWorkItem.Services.Get<ThumbnailsCache>());
            }
            return _ancestrySearchAdaptor;
        }

        private FamilySearchSearchAdaptor GetFamilySearchSearchAdaptorInstance()
        {
            if (_familySearchSearchAdaptor == null)
            {
                _familySearchSearchAdaptor = new FamilySearchSearchAdaptor(this);
            }
            return _familySearchSearchAdaptor;
        }

        private IFindMyPastSearchServiceAdaptor GetFindMyPastSearchServiceAdaptor()
        {
            return _findMyPastSearchServiceAdaptor ?? (_findMyPastSearchServiceAdaptor = new FindMyPastSearchAdaptor(this));
        }

        public IDataService DataManager => _dataManager;

        public void OpenExternalLocationInBrowser()
        {
            ISearchServiceAdaptor currentAdaptor = GetCurrentServiceAdaptor();
            // Only the Ancestry and FamilySearch providers have an adaptor; with any other
            // provider this does nothing.
            if (currentAdaptor != null) { Utils.OpenUrlInBrowser(currentAdaptor.GetCurrentPageExternalLocation().AbsoluteUri); }
        }

        public void OpenLocationInBrowser(Location location, byte[] data = null)
        {
            // The optional data is passed to the locator with the location; an endpoint that is
            // null or has an empty location opens nothing.
            Endpoint endpoint = WorkItem.Services.Get<ILocatorService>().GetEndpoint(location, data);
            if (!string.IsNullOrEmpty(endpoint?.Location))
            {
                Utils.OpenUrlInBrowser(endpoint.Location);
            }
        }

        public void WebBrowserNavigatedToUrl(Uri url)
        {
            // Item1 tells whether the URL belongs to a known provider and Item2 is that provider's
            // ID; unknown URLs leave the provider unchanged.
            var t = SearchHTMLCreator.Instance.MapLocationToProviderID(url);
            if (t.Item1)
            {
                if (_provider == null || (int)t.Item2 != _provider.ID)
                {
                    // Set around the raise so that a provider change handled during it does not
                    // replace the page the user already navigated to with a search template.
                    SuppressTemplate = true;
                    SearchProviderSync.Raise(this, new EventArgs<int>((int)t.Item2));
                    SuppressTemplate = false;
                }
            }
        }

        public bool ServiceAdaptorWillCompletePageLoad()
        {
            // Lets the caller know the adaptor, not the presenter, will end the wait; the check
            // mirrors the adaptor selection in GetCurrentServiceAdaptor.
            return _provider != null && (_provider.ID == (int) SearchProviderID.Ancestry || _provider.ID == (int) SearchProviderID.FamilySearch);
        }

        public void CompletePageLoad()
        {
            // Clears the wait indicator that OnGetSearchTemplate and OnViewIgnoredRecords turn on.
            View.Wait(false);
        }

        private ISearchServiceAdaptor GetCurrentServiceAdaptor()
        {
            if (_provider != null)
            {
                // The switch is on the provider's numeric ID, so two provider objects with the
                // same ID share one adaptor.
                switch (_provider.ID)
                {
                    case (int) SearchProviderID.Ancestry:
                        return GetAncestrySearchAdaptorInstance();
                    case (int)SearchProviderID.FamilySearch:
                        return GetFamilySearchSearchAdaptorInstance();
                    default:
                        return null;
                }
            }
            return null;
        }

        #endregion

        #region Event Subscription

        private void PopupInstructions(SearchProvider newProvider)
        {
            if (Settings.Default.ShowSearchHelp)
            {
                // currentIsAncestry is true when there is no current provider or when it is
                // neither an AncestrySearchProvider nor labelled "FamilySearch.org";
                // newProviderIsAncestry applies the same test to the incoming provider.
                var currentIsAncestry = _provider == null || (_provider != null &&
                                        !_provider.GetType().Equals(typeof(AncestrySearchProvider))
                                        && _provider.Label != "FamilySearch.org");
                var newProviderIsAncestry = newProvider == null || (newProvider != null &&
                                            !newProvider.GetType().Equals(typeof(AncestrySearchProvider))
                                            && newProvider.Label != "FamilySearch.org");
                // The help page opens only when moving from an AncestrySearchProvider or
                // "FamilySearch.org" provider to one that is neither, or to none. Clearing the
                // flag lets ShowHelpFirstTime pop the Acom page again later.
                if (currentIsAncestry == false && newProviderIsAncestry)
                {
                    if (View != null) View.PopupInstructions(WebSearchHelpDialog.HelpPageEnum.Other);
                    _aComAlreadyPopped = false;
                }
            }
        }

        /// <summary>
        /// Locked because it is set both by WebBrowserNavigatedToUrl and through
        /// SupressProviderChange, and read in OnProviderChanged.
        /// </summary>
        private bool SuppressTemplate
        {
            get { lock (_sync) { return _suppressTemplate; } }
            set { lock (_sync) { _suppressTemplate = value; } }
        }
        #endregion

        public override void OnViewReady()
        {
            base.OnViewReady();
        }

        [EventSubscription("ConnectivityChanged", ThreadOption.UserInterface)]
        public void OnConnectivityChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // Any state other than Connected is shown as Disconnected.
            if (e.CurrentState == ConnectionState.Connected)
            {
                View.ConnectionState = ConnectionState.Connected;
            }
            else
            {
                View.ConnectionState = ConnectionState.Disconnected;
            }
        }

        [EventSubscription("ImageScrapeEnabled", ThreadOption.UserInterface)]
        public void ImageScrapeEnabled(object sender, EventArgs<bool> e)
        {
            // Only a real change reaches the view, so repeated publications of the same value are
            // ignored.
            if (e.Data != _imageScrapeEnabled)
            {
                _imageScrapeEnabled = e.Data;
                View.EnableImageScrape(e.Data);
            }
        }
        
        [EventSubscription("TextScrapeEnabled", ThreadOption.UserInterface)]
        public void TextScrapeEnabled(object sender, EventArgs<bool> e)
        {
            if (e.Data != _textScrapeEnabled)
            {
                _textScrapeEnabled = e.Data;
                if (!_textScrapeEnabled)
                {
                       // Turning text scraping off also clears any current selection for
                       // subscribers; turning it on raises nothing.
                       WebPageTextDeselected.Raise(this);
                }
            }
        }

        /// <summary>
        /// Turns an ancestry record page URL into a "recordSetId:0:recordId" string and asks the
        /// Ancestry adaptor to select that record. URLs on other hosts, or with no matching shape,
        /// are ignored.
        /// </summary>
        internal void ParseWebPageToGetMergeContents(Uri url)
        {
            if (url == null)
            {
                return;
            }

            if (url.Host.Contains("ancestry"))
            {
                if (url.LocalPath.Contains("/discoveryui-content/view/records") && !string.IsNullOrEmpty(url.Query))
                {
                    // Query form, for example ?collectionId=1234&recordId=5678 gives
                    // "1234:0:5678"; both values must be present.
                    var queryParams = HttpUtility.ParseQueryString(url.Query);
                    if ((queryParams?.Count ?? 0) >= 2)
                    {
                        var collectionId = queryParams.Get("collectionId");
                        var recordId = queryParams.Get("recordId");
                        if (!string.IsNullOrEmpty(collectionId) && !string.IsNullOrEmpty(recordId))
                        {
                            var combinedRecordId = $"{collectionId}:0:{recordId}";

                            GetAncestrySearchAdaptorInstance().SelectRecord(combinedRecordId);
                            return;
                        }
                    }
                }
                else
                {
                    // Path form whose fourth segment is "recordId:collectionId". For example,
                    // /discoveryui-content/view/5678:1234 gives the segments "/",
                    // "discoveryui-content/", "view/", "5678:1234", and the parts are swapped to
                    // "1234:0:5678". Anything but exactly two parts is ignored.
                    if (url.LocalPath.Contains("/discoveryui-content/view/") && url.Segments.Length > 3 && !string.IsNullOrEmpty(url.Segments[3]))
                    {
                        var combinedIdParts = url.Segments[3].Split(':');
                        if (combinedIdParts != null && combinedIdParts.Length == 2)
                        {
                            var combinedRecordId = combinedIdParts[1] + ":0:" + combinedIdParts[0];

                            GetAncestrySearchAdaptorInstance().SelectRecord(combinedRecordId);
                            return;
                        }
                    }
                    else
                    {
                        // Segment form, for example /search/collections/1234/records/5678, where
                        // segments 3 and 5 are "1234/" and "5678". A trailing slash is cut from
                        // each, giving "1234:0:5678".
                        if (url.LocalPath.Contains("search/collections/") && url.LocalPath.Contains("records/") && url.Segments.Length > 5 && !string.IsNullOrEmpty(url.Segments[3]) && !string.IsNullOrEmpty(url.Segments[5]))
                        {
                            var recordSetId = url.Segments[3];
                            var lastIndex = recordSetId.LastIndexOf("/");
                            if (lastIndex > -1) { recordSetId = recordSetId.Remove(lastIndex); }

                            var recordId = url.Segments[5];
                            lastIndex = recordId.LastIndexOf("/");
                            if (lastIndex > -1) { recordId = recordId.Remove(lastIndex); }

                            var combinedRecordId = recordSetId + ":0:" + recordId;

                            GetAncestrySearchAdaptorInstance().SelectRecord(combinedRecordId);
                            return;
                        }
                    }
                }
            }
        }

        [EventSubscription("PersonSelected", ThreadOption.UserInterface)]
        [EventSubscription("PersonSubSelected", ThreadOption.UserInterface)]
        public void HandlePersonSelected(object sender, EventArgs args)
        {
            // Skips PersonSelected raised by this presenter itself, for example from ViewHint, so
            // viewing a hint does not reload the template.
            if (this != sender)
            {
                bool isInitialState = false;

                var currentAdaptor = GetCurrentServiceAdaptor();
                if (currentAdaptor != null)
                {
                    // The template is reloaded only while the page is still in its starting state,
                    // so a page the user browsed to is kept when the person changes.
                    isInitialState = currentAdaptor.CurrentStateIsInitialState();
                }
                else
                {
                    var uri = View.Browser.Url;
                    // Without an adaptor, "initial" means the browser still shows the last
                    // template location; a browser with no URL never counts as initial.
                    isInitialState = uri != null && _currentTemplate == uri.ToString();
                }
                if (isInitialState)
                {
                    OnGetSearchTemplate(this, EventArgs.Empty);
                }
            }
        }

        [EventSubscription("ResearchViewRefreshView", ThreadOption.UserInterface)]
        public void OnResearchViewRefreshView(object sender, EventArgs args)
        {
            // Goes through Navigate rather than the view so a local file page is recorded in
            // ProvidersURLS again.
            Navigate(View.Browser.Url.ToString());
        }

        [EventSubscription("PersonMatchChanged", ThreadOption.UserInterface)]
        public void OnPersonMatchChanged(object sender, EventArgs<Tuple<PersonID, string>> e)
        {
            // Only a FamilySearch page rendered from a local file is reloaded, and fully, so it
            // picks up the changed match.
            if (GetCurrentServiceAdaptor() is FamilySearchSearchAdaptor && View.Browser.Url.IsFile)
                View.Browser.Refresh(WebBrowserRefreshOption.Completely);
        }

        [EventSubscription("GlobalRefresh", ThreadOption.UserInterface)]
        public void OnGlobalRefresh(object sender, EventArgs args)
        {
            // Same initial-state test as HandlePersonSelected, but without the sender check, so
            // every global refresh qualifies.
            bool isInitialState = false;

            var currentAdaptor = GetCurrentServiceAdaptor();
            if (currentAdaptor != null)
            {
                isInitialState = currentAdaptor.CurrentStateIsInitialState();
            }
            else
            {
                var uri = View.Browser.Url;
                isInitialState = uri != null && _currentTemplate == uri.ToString();
            }
            if (isInitialState)
            {
                OnGetSearchTemplate(this, EventArgs.Empty);
            }
        }

        [EventSubscription("SearchProviderChanged", ThreadOption.UserInterface)]
        public void OnProviderChanged(object sender, EventArgs<SearchProvider> e)
        {
            // Cleared so that OnNewSearch prefers the provider rather than a stale favourite.
            _favoriteUrl = "";
            SetProvider(e.Data);

            if (e?.Data != null)
            {
                // Stored in settings only for a real provider; a null provider keeps the
                // previously saved ID.
                Settings.Default.SelectedWebSearchProviderID = e.Data.ID;
            }

            // Two independent suppress flags. The instance flag, set during provider sync, skips
            // the template without touching the module flag. The module flag is one-shot: if it is
            // set, this call consumes it instead of loading a template.
            if (!SuppressTemplate)
            {
                if (!ModuleController.SuppressTemplate)
                {
                    OnGetSearchTemplate(this, EventArgs.Empty);
                    return;
                }
                ModuleController.SuppressTemplate = false;
            }
        }

        [EventSubscription("FavoriteSelected", ThreadOption.UserInterface)]
        public void OnFavoriteSelected(object sender, EventArgs<String> e)
        {
            // Both checks must pass; relative strings are accepted by the first check, so the
            // second, user-URL check is what filters them.
            if (Uri.IsWellFormedUriString(e.Data, UriKind.RelativeOrAbsolute) && Utils.IsValidUrlFromUser(e.Data))
            {
                // Remembered so OnNewSearch can return to this favourite when no provider is
                // selected.
                _favoriteUrl = e.Data;
                Navigate(e.Data);
            }
            else
            {
                MessageBox.Show(string.Format(Properties.Resources.CannotNavigateTo, e.Data), GlobalStrings.Error);
            }
        }

        [EventSubscription("SearchViewCanNavigate", ThreadOption.UserInterface)]
        public void OnSearchViewCanNavigate(object sender, EventArgs<bool> e)
        {
            // Exposed through CanNavigate; nothing in this presenter blocks navigation itself.
            _canNavigate = e.Data;
        }

        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("GetSearchTemplate")]
        public void OnGetSearchTemplate(object sender, EventArgs e)
        {
            // Same one-shot module flag as in OnProviderChanged: a suppressed request consumes the
            // flag and loads nothing.
            if (ModuleController.SuppressTemplate)
            {
                ModuleController.SuppressTemplate = false;
                return;
            }

            var tempService = WorkItem.Services.Get<ISearchService>(true);

            if (_provider != null)
            {
                IPerson tempPerson = (IPerson) WorkItem.RootWorkItem.State["SelectedPerson"];
                // The person stored in root state is looked up again by ID, so the search uses the
                // data service's current copy; without a selected person nothing happens.
                tempPerson = tempPerson != null ? _dataManager.People.Get(tempPerson.ID) : null;

                if (tempPerson != null)
                {
                    var sc = SearchManager.BuildSearchCriteria(tempPerson, false);
                    var adaptor = GetCurrentServiceAdaptor();

                    if (adaptor != null)
                    {
                        // Ancestry and FamilySearch adaptors build their own start page, so the
                        // search service is only used for other providers.
                        adaptor.NavigateToInitialState();
                    }
                    else
                    {
                        View.Wait(true);
                        // Asynchronous. The wait indicator is turned on before the request; on
                        // success the template's location is opened and kept in _currentTemplate,
                        // and on failure the view shows its error state.
                        tempService.GetTemplate(_provider.ID, sc, (success, t) =>
                        {
                            if (success)
                            {
                                var template = (BusinessEntities.SearchTemplate) t;

                                Navigate(template.Location.AbsoluteUri);
                                _currentTemplate = template.Location.ToString();
                            }
                            else
                            {
                                View.Error(true);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Returns the provider name recorded by Navigate for a local file page, or null for web
        /// pages, unknown files or empty input. new Uri throws for a relative string.
        /// </summary>
        public string GetProviderNameByURIorNull(string absoluteUri)
        {
            if (string.IsNullOrEmpty(absoluteUri)) { return null; }

            Uri uri = new Uri(absoluteUri);
            if (uri.IsFile)
            {
                string[] stringSeparators = new[] { "%3F", "?" }; //change for local files
                // The path is cut at the first "%3F" or "?" and lowercased, for example
                // "C:\Temp\Results.html?p=2" becomes "c:\temp\results.html". This matches the key
                // built in Navigate.
                var pureUri = uri.LocalPath.Split(stringSeparators, StringSplitOptions.None)[0].ToLowerInvariant();

                if (ProvidersURLS.ContainsKey(pureUri))
                {
                    return ProvidersURLS[pureUri];
                }
            }

            return null;
        }

        /// <summary>
        /// Every navigation the presenter starts goes through here, so local file pages opened
        /// while a provider is set can later be tied back to it. The first provider recorded for a
        /// path is kept.
        /// </summary>
        public void Navigate(string absoluteUri)
        {
            if (Provider != null)
            {
                Uri uri = new Uri(absoluteUri);
                if (uri.IsFile)
                {
                    string[] stringSeparators = new[] { "%3F", "?" }; //change for local files
                    var pureUri = uri.LocalPath.Split(stringSeparators, StringSplitOptions.None)[0].ToLowerInvariant();
                    if (!ProvidersURLS.ContainsKey(pureUri))
                    {
                        ProvidersURLS.Add(pureUri, Provider.Name);
                    }
                }
            }
            View.Navigate(absoluteUri);
        }

        public void OnDataPrepare()
        {
            View.OnPrepareData();
        }

        public void PrintSearchResults()
        {
            View.PrintSearchResults();
        }

        public void ShowHelpFirstTime()
        {
            var showWebSearchInstructions = Settings.Default.ShowSearchHelp;

            // The Acom help page is shown at most once until PopupInstructions clears
            // _aComAlreadyPopped, and never while ShowSearchHelp is off.
            if (!_aComAlreadyPopped && showWebSearchInstructions)
            {
                View.PopupInstructions(WebSearchHelpDialog.HelpPageEnum.Acom);
                _aComAlreadyPopped = true;
            }
        }

        public void OnFetchingRecord()
        {
            FetchingRecord.Raise(this, null);
        }

        public void OnFetchedRecord(Record record)
        {
            RecordFetched.Raise(this, new EventArgs<Tuple<Record, Match>>(new Tuple<Record, Match>(record, null)));
        }

        public void OnFetchedRecord(Record record, Match hintMatch)
        {
            RecordFetched.Raise(this, new EventArgs<Tuple<Record, Match>>(new Tuple<Record, Match>(record, hintMatch)));
        }

        public void OnFetchRecordFailed(string errorReason = null)
        {
            // Although FetchFailed is declared with plain EventArgs, the reason string travels in
            // an EventArgs<string>, which may be null.
            FetchFailed.Raise(this, new FTM.Shared.EventArgs<string>(errorReason));
        }

        public void OnNewSearch()
        {
            // The provider takes precedence over a remembered favourite. Clearing the module flag
            // before re-raising SearchProviderChanged makes OnProviderChanged reload the search
            // template.
            if (_provider != null)
            {
                ModuleController.SuppressTemplate = false;
                SearchProviderChanged.Raise(this, new EventArgs<SearchProvider>(_provider));
            }
            else if (!String.IsNullOrWhiteSpace(_favoriteUrl))
            {
                FavoriteSelected.Raise(this, new EventArgs<string>(_favoriteUrl));
            }
        }

        public void Register()
        {
            WorkItem.Commands["RegistrationWithAncestry"].Execute();
        }

        public void SelectWebPageText(string text)
        {
            // Empty selections are ignored, and nothing is raised while text scraping is off.
            if (_textScrapeEnabled && text != "")
            {
                OnWebPageTextSelected(text);
            }
        }

        public string GetProviderSearchUrl()
        {
            // Empty unless the provider's ID is 1; OnWebPageTextSelected uses this as the citation
            // URL for search-result pages.
            var url = "";
            if (Provider != null)
            {
                if (Provider.ID == 1)
                {
                    //integration with Ancestry
                    url = LocationProvider.Current.AncestrySearchStartPage.AbsoluteUri;
                }
            }

            return url;
        }

        //virtual so derived classes can override
        protected virtual void OnWebPageTextSelected(string text)
        {
            // Builds a note fact from the selected text and cites it. A search-result page
            // recorded in ProvidersURLS is cited by the provider's label and search start URL. Any
            // other page is cited by its title and host. Nothing is built when no one subscribes.
            if (WebPageTextSelected != null)
            {
                var factData = new FactData
                {
                    Type = FactTypeData.GetDefault(FactTypeID.Note),
                    Text = new Text(text),
                };

                IFact fact = new Fact(null, factData);
                string providerUrl = View.Browser.Url.AbsoluteUri;

                SearchProvider providerIfSearchResultPage = null;
                // Non-null only when the current page is a local file that Navigate opened while a
                // provider was set.
                var providerNameIfSearchResultPage = GetProviderNameByURIorNull(providerUrl);
                //here getting name if this uri is a search results page
                if (providerNameIfSearchResultPage != null)
                {
                    providerIfSearchResultPage = Provider;
                    providerUrl = GetProviderSearchUrl(); // search results page
                }

                var factWithCitations = fact as ICitationContainer;
                CitationData cd = new CitationData();
                // The assignment sets Url and yields the same string, which is then converted to
                // the SourceID. Citations of the same page URL therefore share an ID.
                cd.ID = (SourceID)(cd.Url = providerUrl);

                //here checking if it is a search web page
                if (providerIfSearchResultPage != null)
                {
                    // For example, a provider labelled "Records" gives the location "Records.".
                    cd.Location = providerIfSearchResultPage.Label + ".";
                }
                else //just an ordinary web page
                {
                    var webDomBrowser = View.Browser as IWebView2Browser;
                    var webBrowser = View.Browser as MyWebBrowser;
                    // The WebView2 title is tried before the classic browser's document title, and
                    // the host is always appended. For example, "Parish Register" on example.org
                    // gives "Parish Register. example.org"; with no title, nothing is prepended to
                    // the host by this method.
                    if (!string.IsNullOrEmpty(webDomBrowser?.GetDocumentTitle()))
                    {
                        cd.Location = webDomBrowser.GetDocumentTitle() + ". ";
                    }
                    else if (!string.IsNullOrEmpty(webBrowser?.Document?.Title))
                    {
                        cd.Location = View.Browser.Document.Title + ". ";
                    }
                    cd.Location = cd.Location + View.Browser.Url.Host;
                }
                cd.Info |= CitationInfo.Url | CitationInfo.Internal;

                var citation = factWithCitations.Citations.Create(cd);
                // Every scraped citation hangs off a new master source titled "Online Resource"
                // with a default ID.
                citation.Master = new Source(default(SourceID))
                {
                    Title = "Online Resource",
                };

                WebPageTextSelected(this, new EventArgs<IFact>(fact));
            }
        }

        public void DeselectWebPageText()
        {
            if(_textScrapeEnabled)
            {
                WebPageTextDeselected.Raise(this);
            }
        }

        public void RunActionWhenLoadCompleted(Action<SearchViewPresenter> action)
        {
            // Runs immediately once the current load has finished; otherwise the action waits in
            // the queue for LoadCompleted to become true.
            if (LoadCompleted)
            {
                action(this);
            }
            else
            {
                if (_loadCompleteActionQueue == null)
                {
                    _loadCompleteActionQueue = new List<Action<SearchViewPresenter>>();
                }
                _loadCompleteActionQueue.Add(action);
            }
        }

        public bool LoadCompleted
        {
            get => _loadCompleted; 
            private set
            {
                // A change to true runs the queued actions in order and clears the queue. Setting
                // false while already false drops the queue, so actions queued during one load are
                // discarded if another navigation starts before it completes.
                var changed = _loadCompleted != value;
                _loadCompleted = value;
                if (changed)
                {
                    if (_loadCompleteActionQueue != null)
                    {
                        foreach (var action in _loadCompleteActionQueue)
                        {
                            action(this);
                        }
                        _loadCompleteActionQueue = null;
                    }
                }
                else if (!_loadCompleted)
                {
                    _loadCompleteActionQueue = null;
                }
            }
        }

        public void Navigating(Uri uri)
        {
            GetCurrentServiceAdaptor()?.Navigating(uri);
        }

        public void ShowMergeFSHistoricalRecords(bool isShow)
        {
            IPerson person = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];
            if (person != null)
            {
                OnShowMergeFSHistoricalRecords?.Invoke(this, new EventArgs<(PersonID personID, bool isShow)>((person.ID, isShow)));
            }
        }

        public void DocumentComplete(IMyWebBrowser browser, bool navigated = false)
        {
            // The adaptor is told about every completion, but only a call with navigated false
            // marks the load finished and releases queued actions.
            GetCurrentServiceAdaptor()?.DocumentComplete(browser, navigated);
            if (!navigated)
            {
                LoadCompleted = true;
            }

            // A null browser yields null here, which passes the check but matches neither type, so
            // nothing is raised; blank pages never raise either event.
            if (browser?.Url.ToString() != "about:blank")
            {
                if (browser is MyWebBrowser)
                {
                    DocumentCompleted.Raise(this, new EventArgs<WebBrowser>((WebBrowser)browser));
                }
                else if (browser is IWebView2Browser)
                {
                    WV2DocumentCompleted.Raise(this, new EventArgs<IWebView2Browser>((IWebView2Browser)browser));
                }
            }
        }

        internal void OnImageClick(HtmlElement image)
        {
            ImageClick.Raise(this, new EventArgs<HtmlElement>(image));
        }

        internal void OnCefImageClick(Tuple<string, string> args)
        {
            CefImageClick.Raise(this, new EventArgs<Tuple<string, string>>(args));
        }
        
        public bool CanNavigate => _canNavigate;

        public void BrowserStartNavigating()
        {
            // Reopens the load gate so actions queued from now on wait for the next
            // DocumentComplete.
            LoadCompleted = false;
        }

        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("ViewHint")]
        public void OnViewHint(object sender, EventArgs e)
        {
            Hint hint = (Hint)WorkItem.State["CurrentHint"];
            IPerson person = (IPerson)WorkItem.State["SelectedPerson"];

            ViewHint(hint, person);
        }

        private void ViewHint(Hint hint, IPerson person, bool ignoredHints = false)
        {
            // The selected person is announced first, then the adaptor shows the hints, then
            // HintLoadedForResearch reports which provider loaded them.
            PersonSelected?.Invoke(this, new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(person, false)));
            GetAncestrySearchAdaptorInstance().ViewHint(person, ignoredHints);
            OnHintLoadedForResearch?.Invoke(this, new EventArgs<(HintProvider hintprovider, IPerson person)>((HintProvider.Ancestry, person)));
        }

        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("ViewFamilySearchHint")]
        public void OnViewFamilySearchHint(object sender, EventArgs e)
        {
            FamilySearchHint hint = (FamilySearchHint)WorkItem.State["CurrentFamilySearchHint"];
            IPerson person = (IPerson)WorkItem.State["SelectedPerson"];

            ViewFamilySearchHint(hint, person);
        }

        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("ViewPrepareData")]
        public void OnViewPrepareData(object sender, EventArgs e)
        {
            // Always goes to the FamilySearch adaptor, regardless of the current provider.
            GetFamilySearchSearchAdaptorInstance().OnDataPrepare();
        }

        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("ViewFindmypastHint")]
        public void OnViewFindmypastHint(object sender, EventArgs e)
        {
            Hint hint = (Hint)WorkItem.State["CurrentFindmypastHint"];
            IPerson person = (IPerson)WorkItem.State["SelectedPerson"];

            ViewFindmypastHint(hint, person);
        }


        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("ViewFamilySearchHistoricalRecords")]
        public void OnViewFamilySearchHistoricalRecords(object sender, EventArgs e)
        {
            // The direct cast throws if the selected person is not an IFamilySearchPerson; a null
            // person is passed on as null.
            var person = (IFamilySearchPerson)WorkItem.State["SelectedPerson"];
            GetFamilySearchSearchAdaptorInstance().ViewFamilySearchHistoricalRecord(person);
        }

        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("ViewFamilySearchOrdinanceRequest")]
        public void OnViewFamilySearchOrdinanceRequest(object sender, EventArgs e)
        {
            var person = WorkItem.State["SelectedPerson"] as IPerson;
            if (person != null)
            {
                GetFamilySearchSearchAdaptorInstance().ViewFamilySearchOrdinanceRequest(person);
            }
        }

        private void ViewFamilySearchHint(FamilySearchHint hint, IPerson person, bool ignoredHints = false)
        {
            PersonSelected?.Invoke(this, new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(person, false)));
            GetFamilySearchSearchAdaptorInstance().ViewHint(person, ignoredHints);
            OnHintLoadedForResearch?.Invoke(this, new EventArgs<(HintProvider hintprovider, IPerson person)>((HintProvider.FamilySearch, person)));
        }

        private void ViewFindmypastHint(Hint hint, IPerson person, bool ignoredHints = false)
        {
            PersonSelected?.Invoke(this, new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(person, false)));
            GetFindMyPastSearchServiceAdaptor().ViewHint(person, ignoredHints);
            OnHintLoadedForResearch?.Invoke(this, new EventArgs<(HintProvider hintprovider, IPerson person)>((HintProvider.FindMyPast, person)));
        }

        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("ViewIgnoredRecords")]
        public async void OnViewIgnoredRecords(object sender, EventArgs e)
        {
            var person = _dataManager.People.Get(_dataManager.CurrentPerson);
            // Without a provider an error is shown; the wait is cleared in case a caller had
            // already turned it on.
            if (_provider == null)
            {
                MessageBox.Show(Properties.Resources.IgnoredRecordsError);
                View.Wait(false);
            }
            else if (_provider.ID == (int) SearchProviderID.FamilySearch)
            {
                View.Wait(true);
                ViewFamilySearchHint(null, person, true);
            }
            else
            {
                // The person's external ID is filled in before the count request, which depends on
                // it.
                person.ExternalID = WorkItem.GetPersonAmtId(person);
                try
                {
                    var ignoredHintsCount = await GetAncestrySearchAdaptorInstance().GetIgnoredHintsCountForPersonAsync(person);

                    // Only a missing count counts as failure; a count of zero still opens the
                    // ignored-hints view.
                    if (ignoredHintsCount.HasValue)
                    {
                        View.Wait(true);
                        ViewHint(null, person, true);
                    }
                    else
                    {
                        View.ShowMessage(Properties.Resources.ErrorTitle, Properties.Resources.IgnoredRecordsError);
                        CompletePageLoad();
                    }
                }
                catch(Exception ex)
                {
                    // Request errors end the same way as a missing count: a message, then the wait
                    // indicator is cleared.
                    View.ShowMessage(Properties.Resources.ErrorTitle, Properties.Resources.IgnoredRecordsError);
                    CompletePageLoad();
                }
            }
        }

        public void LogOff()
        {
            WorkItem.Commands["Logout"].Execute();
        }

        public void Login()
        {
            // The login dialog is enabled first, so the login call that follows can show it.
            FTMSecurity.EnableLoginDialog();
            FTMSecurity.Login(false);
        }

        public bool CheckLoginRequired
        {
            get { return !FTMSecurity.IsLoggedIn; }
        }

        public void FsLogOff()
        {
            WorkItem.Commands["FsLogout"].Execute();
        }

        public void FsLogin()
        {
            IConnectionManager connectionManager = WorkItem.Services.Get<IConnectionManager>(true);
            // A missing connection manager is treated the same as being offline, and the login is
            // not attempted.
            if (connectionManager == null || connectionManager.ConnectionState != ConnectionState.Connected)
            {
                AncestryCustomMessageBoxHelper.ShowNoNetworkAlert(WorkItem.Services.Get<IFTMMessageBoxService>());
                return;
            }
            FamilySearchSecurity.Login();
        }

        public bool FsCheckLoginRequired
        {
            get { return !FamilySearchSecurity.IsLoggedIn; }
        }

        [EventSubscription("UserLoggedIn", ThreadOption.UserInterface)]
        public void OnLoginStateChanged(object sender, EventArgs<bool> e)
        {
            // Any login state change, in either direction, restarts the search with the current
            // provider or favourite.
            OnNewSearch();
        }

        [EventSubscription("PersonHintChanged", ThreadOption.UserInterface)]
        public void OnPersonHintChanged(object sender, EventArgs<(HintProvider, PersonID)> e)
        {
            // Null-conditional so that adaptors not yet created are not built just to reset them.
            _ancestrySearchAdaptor?.ResetInFilePlaceList();
            _familySearchSearchAdaptor?.ResetInFilePlaceList();
        }

        private void FamilySearchSecurity_LoginChanged(object sender, EventArgs e)
        {
            // Reacts only to a logout while the FamilySearch provider is active, reloading its
            // start page.
            if (!FamilySearchSecurity.IsLoggedIn && _provider != null && _provider.ID == (int) SearchProviderID.FamilySearch)
            {
                OnNewSearch();
            }
        }

        [EventSubscription("Publish_PrintSearchResults", ThreadOption.UserInterface)]
        public void OnPrintSearchResults(object sender, System.EventArgs e)
        {
            View.PrintSearchResults();
        }

        [EventSubscription("ProgramSettingsChanged", ThreadOption.UserInterface)]
        public void HandleProgramSettingsChanged(object sender, EventArgs<ProgramSettingsInfoChanged.SettingsChanged> e)
        {
            View.PreferencesChanged(e.Data);
        }

        internal void FavoriteAdded()
        {
            UpdateFavoriteList.Raise(this);
        }

        internal void SupressProviderChange(bool suppress)
        {
            // Sets the same locked flag that WebBrowserNavigatedToUrl uses, so callers can keep
            // provider changes from loading a template.
            SuppressTemplate = suppress;
        }

        public WebBrowserReadyState? ReadyState => View.WebReadyState;
    }
}
