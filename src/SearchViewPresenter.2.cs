/*
 * Presenter for a web search view. It tracks the selected search provider. For provider IDs 1 and
 * 6 it hands page work to a lazily created service adaptor; for other providers it asks
 * ISearchService for a template URL and navigates to it. It turns browser callbacks into event
 * broker publications: selected text becomes a fact with a citation, and document-complete, image
 * clicks and record fetch results are forwarded as well. Several pieces of state are shared across
 * handlers: _provider, the local SuppressTemplate flag and ModuleController.SuppressTemplate, the
 * ProvidersURLS map written by Navigate and read by GetProviderNameByURIorNull, and LoadCompleted
 * with its queue of deferred actions. SetProvider must run before any template load, because both
 * the adaptor choice and the help popups read _provider.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using FTM.Connectivity;
using FTM.Research.BusinessEntities;
using FTM.Services;
using FTM.Services.GeoLocation;
using FTM.Services.Research;
using FTM.Shared;
using FTM.Shared.JavaScriptObjects;
using FTM.Shared.PropertySheet;
using FTM.UI.Common;
using FTM.UI.Common.CEF;
using FTM.UI.Extra;
using FTM.UnsafeNativeMethods;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.UIElements;
using Microsoft.Practices.CompositeUI.WinForms;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.SmartClient.Library;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using WebServiceProxies;
using WebServiceProxies.FamilySearch;
using WebServiceProxies.SearchService;
using WebServiceProxies.SearchService.ClientSearchServiceAPI3;
using Resources = FTM.Research.Properties.Resources;
using SearchTemplate = FTM.Research.BusinessEntities.SearchTemplate;

namespace FTM.Research
{
    public class SearchViewPresenter : Presenter<ISearchView>
    {
        private IDataService _dataManager;
        private SearchProvider _provider;
        /// <summary>
        /// Last favorite URL navigated to. OnProviderChanged clears it, and OnNewSearch replays it
        /// when no provider is selected.
        /// </summary>
        private string _favoriteUrl;
        /// <summary>
        /// String form of the last template location loaded. For providers without an adaptor, it
        /// is compared with the browser URL to decide whether the view still shows the initial
        /// search page.
        /// </summary>
        private string _currentTemplate;
        /// <summary>
        /// Gates SelectWebPageText and DeselectWebPageText, so text events are published only while
        /// text scraping is on.
        /// </summary>
        private bool _textScrapeEnabled;
        private bool _imageScrapeEnabled;
        /// <summary>
        /// Lets ShowHelpFirstTime show its help page only once. PopupInstructions resets it when
        /// the user moves away from an adaptor-backed provider.
        /// </summary>
        private bool _aComAlreadyPopped;
        private bool _loadCompleted;
        /// <summary>
        /// Actions waiting for the next change of LoadCompleted. It is created on demand and set
        /// back to null after the actions run or are discarded.
        /// </summary>
        private List<Action<SearchViewPresenter>> _loadCompleteActionQueue;
        /// <summary>
        /// Maps a lowercased local file path, with any query part removed, to the name of the
        /// provider that was current when Navigate loaded it. Entries are only added, never
        /// removed, and the first provider to register a path keeps it.
        /// </summary>
        private readonly Dictionary<string, string> ProvidersURLS = new Dictionary<string, string>();

        /// <summary>
        /// Created on first use and kept for the presenter's lifetime, so OnHintDirty can reset it
        /// even after the provider changes.
        /// </summary>
        private AncestrySearchAdaptor _ancestrySearchAdaptor;

        private FamilySearchSearchAdaptor _familySearchSearchAdaptor;

        /// <summary>
        /// Set to true only while WebBrowserNavigatedToUrl raises SearchProviderSync. A provider
        /// change handled during that raise then skips loading a template over the page the user
        /// reached.
        /// </summary>
        private bool _suppressTemplate;

        /// <summary>
        /// Starts as true and is updated only by the SearchViewCanNavigate event.
        /// </summary>
        private bool _canNavigate = true;

        /// <summary>
        /// Lock object guarding _suppressTemplate in the SuppressTemplate property.
        /// </summary>
        private object _sync = new object();

        public SearchProvider Provider => _provider;

        /// <summary>
        /// True only for the two provider IDs that have service adaptors. It is false when no
        /// provider is set, because the null-conditional comparison yields false.
        /// </summary>
        public bool ShowMainWait => _provider?.ID == 1 ||
                                    _provider?.ID == 6; // Ancestry/FamilySearch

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

        [EventPublication("CEFDocumentCompleted", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<CEFWebBrowser>> CEFDocumentCompleted;


        [EventPublication("ImageClick", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<HtmlElement>> ImageClick;

        [EventPublication("CefImageClick", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<Tuple<String, String>>> CefImageClick;

        [EventPublication("PersonSelected", PublicationScope.Global)]
        public event EventHandler<EventArgs<Tuple<IPerson, bool>>> PersonSelected;

        [EventPublication("FavoriteSelected", PublicationScope.Global)]
        public event EventHandler<EventArgs<string>> FavoriteSelected;

        [EventPublication("UpdateFavoriteList", PublicationScope.Global)]
        public event EventHandler UpdateFavoriteList;

        [EventPublication("FetchFailed", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> FetchFailed;

        [EventPublication("FetchingRecord", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> FetchingRecord;

        [EventPublication("RecordFetched", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<Tuple<Record, Match>>> RecordFetched;

        /// <summary>
        /// Subscribes to two static event sources. Dispose removes both handlers, so the static
        /// sources stop calling into a disposed presenter.
        /// </summary>
        public SearchViewPresenter([ServiceDependency] IDataService dataManager)
        {
            _dataManager = dataManager;
            ProvidersURLS.Clear();
            FamilySearchSecurity.LoginChanged += FamilySearchSecurity_LoginChanged;
            Settings.Default.PropertyChanged += Default_PropertyChanged;
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void Default_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to the UseChromium setting makes the view re-check which browser type
            // it can use.
            if (e.PropertyName == "UseChromium")
            {
                View.CheckUsageAvailabilityOfUsingBrowserType();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are removed only on explicit disposal. Otherwise the static events
                // would keep a reference to this presenter.
                Settings.Default.PropertyChanged -= Default_PropertyChanged;
                FamilySearchSecurity.LoginChanged -= FamilySearchSecurity_LoginChanged;
            }

            base.Dispose(disposing);
        }

        protected override void OnViewSet()
        {
            // Passing true requires IConnectionManager to be registered. The view starts with the
            // manager's current state, and OnConnectivityChanged keeps it updated.
            View.ConnectionState = WorkItem.Services.Get<IConnectionManager>(true).ConnectionState;
        }

    	/// <summary>
    	/// The order of steps matters. PopupInstructions compares the old _provider with the new
    	/// one, so it runs before _provider is assigned. GetCurrentServiceAdaptor reads _provider,
    	/// so ObjectForScripting is set only after the assignment.
    	/// </summary>
    	private void SetProvider(SearchProvider provider)
        {
            if (provider != null)
            {
                var props = new Dictionary<string, object> {{"provider", provider}};
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
                    new LogEntry("Setting SearchProvider", "Research", 2, 100, System.Diagnostics.TraceEventType.Information, "Provider", props));
            }
            if (provider != null) provider.Host = View.Browser;
            if (View.Browser?.Document != null)
            {
                // The COM document is cast to ICustomDoc only when the view's browser exposes a
                // document. A UI handler is installed only for providers that implement
                // IDocHostUIHandler.
                var interfce = (ICustomDoc)View.Browser.Document.DomDocument;
                if (provider is IDocHostUIHandler)
                {                    
                    CustomDoc.SetUIHandler(interfce, provider);
                }
            }

            PopupInstructions(provider);
            
            _provider = provider;

            if (View.Browser != null)
            {
                // For providers 1 and 6, page script can reach the matching adaptor; for any other
                // provider, ObjectForScripting becomes null.
                View.Browser.ObjectForScripting = GetCurrentServiceAdaptor();
            }
        }

        /// <summary>
        /// Lazily creates one adaptor per presenter and passes this presenter to it, so the adaptor
        /// can call back into methods such as CompletePageLoad and OnFetchedRecord.
        /// </summary>
        private AncestrySearchAdaptor GetAncestrySearchAdaptorInstance()
        {
            if (_ancestrySearchAdaptor == null)
            {
                _ancestrySearchAdaptor = new AncestrySearchAdaptor(this);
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

        public IDataService DataManager => _dataManager;

        /// <summary>
        /// Does nothing for providers without an adaptor. Otherwise it opens the adaptor's external
        /// location for the current page in the system browser.
        /// </summary>
        public void OpenExternalLocationInBrowser()
        {
            ISearchServiceAdaptor serviceAdaptor = GetCurrentServiceAdaptor();
            if (serviceAdaptor != null)
            {
                Utils.OpenUrlInBrowser(serviceAdaptor.GetCurrentPageExternalLocation().AbsoluteUri);
            }
        }

        public void OpenLocationInBrowser(Location location, byte[] data = null)
        {
            // The locator service resolves the location and optional data into an endpoint.
            // Nothing is opened when the endpoint or its location is null or empty.
            var endpoint = WorkItem.Services.Get<ILocatorService>().GetEndpoint(location, data);
            if (!string.IsNullOrEmpty(endpoint?.Location))
                Utils.OpenUrlInBrowser(endpoint.Location);
        
        }
        /// <summary>
        /// Keeps the provider selector in step with pages the user browses to directly. Example:
        /// provider 3 is current and the URL maps to ID 6, so SearchProviderSync is raised with 6.
        /// SuppressTemplate stays true during the raise, so the resulting provider change does not
        /// replace the visited page with a template. A URL that maps to the current provider raises
        /// nothing.
        /// </summary>
        public void WebBrowserNavigatedToUrl(Uri url)
        {
            Tuple<bool,SearchProviderID> t = SearchHTMLCreator.Instance.MapLocationToProviderID(url);
            if (t.Item1)
            {
                if (_provider == null || _provider.ID != ((int)t.Item2))
                {
                    SuppressTemplate = true;
                    SearchProviderSync.Raise(this, new EventArgs<int>((int)t.Item2));
                   
                    SuppressTemplate = false;                    
                }                
            }
        }
        /// <summary>
        /// True only when an adaptor exists for the provider. In that case the adaptor, not the
        /// template path, ends the wait state through CompletePageLoad.
        /// </summary>
        public bool ServiceAdaptorWillCompletePageLoad()
        {
            return _provider != null && (_provider.ID == 1 || _provider.ID == 6);// Ancestry/FamilySearch
        }

        public void CompletePageLoad()
        {
            View.Wait(false);
        }

        /// <summary>
        /// Returns the adaptor for ID 1 or ID 6, and null for any other provider or none. Callers
        /// treat null as the signal to use the template and URL path instead.
        /// </summary>
        private ISearchServiceAdaptor GetCurrentServiceAdaptor()
        {
            if (_provider != null)
            {
                if (_provider.ID == 1) // Ancestry
                {
                    return GetAncestrySearchAdaptorInstance();
                }
                if (_provider.ID == 6) // FamilySearch
                {
                    return GetFamilySearchSearchAdaptorInstance();
                }
            }
            return null;
        }

        private void PopupInstructions(SearchProvider newProvider)
        {

            if (Settings.Default.ShowSearchHelp)
            {
                // The flag is true when there is no provider, or when the provider is neither of
                // type AncestrySearchProvider nor labeled "FamilySearch.org". The next statement
                // builds the same flag for the new provider.
                var oldPopup = _provider == null ||
                               (_provider != null && 
                                (!_provider.GetType().Equals(typeof (AncestrySearchProvider)) && 
                                 (_provider.Label != "FamilySearch.org")));
                var newPopup = newProvider == null ||
                               (newProvider != null && 
                                (!newProvider.GetType().Equals(typeof(AncestrySearchProvider)) && 
                                 (newProvider.Label != "FamilySearch.org")));
                // Help appears only on a change from false to true. Example: going from
                // AncestrySearchProvider to another provider shows the Other page, while switching
                // between two such other providers shows nothing. The setting ShowSearchHelp must
                // also be on.
                if (!oldPopup && newPopup)
                {
                    View?.PopupInstructions(WebSearchHelpDialog.HelpPageEnum.Other);
                    _aComAlreadyPopped = false;
                }
               
            }
        }

        /// <summary>
        /// Read and written under _sync, so the flag set in WebBrowserNavigatedToUrl is seen
        /// consistently by OnProviderChanged.
        /// </summary>
        private bool SuppressTemplate
        {
            get
            {
                lock (_sync)
                {
                    return _suppressTemplate;
                }
            }
            set
            {
                lock (_sync)
                {
                    _suppressTemplate= value;
                }
            }
        }

        public override void OnViewReady()
        {
            base.OnViewReady();
        }

        [EventSubscription("ConnectivityChanged", ThreadOption.UserInterface)]
        public void OnConnectivityChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // Any state other than Online is shown to the view as Offline.
            if (e.CurrentState == ConnectionState.Online)
            {
                View.ConnectionState = ConnectionState.Online;
            }
            else
            {
                View.ConnectionState = ConnectionState.Offline;
            }
        }

        [EventSubscription("ImageScrapeEnabled", ThreadOption.UserInterface)]
        public void ImageScrapeEnabled(object sender, EventArgs<bool> e)
        {
            // The view is told only when the value actually changes, so repeated publications do
            // not re-enable image scraping.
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
                // Turning text scraping off also publishes a deselection, so subscribers drop any
                // text picked while it was on.
                if (!_textScrapeEnabled)
                {
                    WebPageTextDeselected.Raise(this);
                }
            }
        }

        [EventSubscription("PersonSelected", ThreadOption.UserInterface)]
        [EventSubscription("PersonSubSelected", ThreadOption.UserInterface)]
        public void HandlePersonSelected(object sender, EventArgs args)
        {
            // Ignores PersonSelected events raised by this presenter, such as the one from
            // ViewHint. A template reload would otherwise replace the hint page that is being
            // opened.
            if(this != sender)
            {
                bool atInitialState = false;
                ISearchServiceAdaptor serviceAdaptor = GetCurrentServiceAdaptor();
                if (serviceAdaptor != null)
                {
                    atInitialState = serviceAdaptor.CurrentStateIsInitialState();
                }
                else
                {
                    var url = View.Browser.Url;
                    // With no adaptor, the view counts as being at the initial state only when the
                    // browser URL equals the last template loaded. A null URL never matches.
                    atInitialState = url != null && _currentTemplate == url.ToString();
                }

                // The search template is reloaded for the newly selected person only when the user
                // has not left the initial search page, so results they navigated to are kept.
                if (atInitialState)
                {
                    OnGetSearchTemplate(this, EventArgs.Empty);
                }
            }
        }

        [EventSubscription("GlobalRefresh", ThreadOption.UserInterface)]
        public void OnGlobalRefresh(object sender, EventArgs args)
        {
            // Same initial-state test as HandlePersonSelected. A global refresh rebuilds the
            // template only when no search results would be lost.
            bool atInitialState = false;
            ISearchServiceAdaptor serviceAdaptor = GetCurrentServiceAdaptor();
            if (serviceAdaptor != null)
            {
                atInitialState = serviceAdaptor.CurrentStateIsInitialState();
            }
            else
            {
                var url = View.Browser.Url;
                atInitialState = url != null && _currentTemplate == url.ToString();
            }

            if (atInitialState)
            {
                OnGetSearchTemplate(this, EventArgs.Empty);
            }
        }

        [EventSubscription("SearchProviderChanged", ThreadOption.UserInterface)]
        public void OnProviderChanged(object sender, EventArgs<SearchProvider> e)
        {
            _favoriteUrl = "";
            // A null provider, or one that is not equal to the current one, marks the browser for
            // refresh. When Data is null, ?? yields false, and the negation makes the result true.
            if (!((e.Data?.Equals(_provider) ?? false)))
            {
                View.NeedsToRefreshWebBrowser = true;
            }

            // SetProvider runs before any template request, because OnGetSearchTemplate and
            // GetCurrentServiceAdaptor read _provider.
            SetProvider(e.Data);
            if (e?.Data != null)
                Settings.Default.SelectedWebSearchProviderID = e.Data.ID;

            // The template load is skipped while a navigation sync is in progress. A pending
            // ModuleController suppression is consumed here, so it skips exactly one load.
            if (!SuppressTemplate)
            {
                if (!ModuleController.SuppressTemplate)
                    OnGetSearchTemplate(this, EventArgs.Empty);
                else
                {
                    ModuleController.SuppressTemplate = false;
                }
            }
        }

        [EventSubscription("FavoriteSelected", ThreadOption.UserInterface)]
        public void OnFavoriteSelected(object sender, EventArgs<string> e)
        {
            // The URL is stored before navigating, so OnNewSearch can replay it when no provider
            // is selected.
            _favoriteUrl = e.Data;
            Navigate(e.Data);
        }

        [EventSubscription("SearchViewCanNavigate", ThreadOption.UserInterface)]
        public void OnSearchViewCanNavigate(object sender, EventArgs<bool> e)
        {
            _canNavigate = e.Data;
        }

        [CommandHandler("GetSearchTemplate")]
        public void OnGetSearchTemplate(object sender, EventArgs e)
        {
            if (ModuleController.SuppressTemplate)
            {
                ModuleController.SuppressTemplate = false;
                return;
            }
            ISearchService service = WorkItem.Services.Get<ISearchService>(true);
            if (_provider != null)
            {
                var person = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];
                person = person != null ? _dataManager.People.Get(person.ID) : null;
                if (person != null)
                {
                    var criteria = SearchManager.BuildSearchCriteria(person, false);
                    var serviceAdaptor = GetCurrentServiceAdaptor();
                    if (serviceAdaptor != null)
                    {
                        // Adaptor-backed providers build their own initial page, so criteria and
                        // the template service are not used here.
                        serviceAdaptor.NavigateToInitialState();
                    }
                    else
                    {
                        // The wait indicator is turned on before the asynchronous request. On
                        // success the view's navigation handling replaces it; on failure
                        // View.Error(true) does.
                        View.Wait(true);

                        service.GetTemplate(
                            _provider.ID, 
                            criteria,
                            (success, t) =>
                            {
                                if (success)
                                {
                                    var template = (SearchTemplate)t;
                                    Navigate(template.Location.AbsoluteUri);
                                    // Recorded after navigating, in the form that the
                                    // initial-state checks compare with the browser URL.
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
        /// Returns null for a null or empty string, a non-file URI, or a file path that Navigate
        /// never registered. Only local pages loaded through Navigate can be attributed to a
        /// provider.
        /// </summary>
        public string GetProviderNameByURIorNull(string absoluteUri)
        {
            if (string.IsNullOrEmpty(absoluteUri))
            {
                return null;
            }
            // The Uri constructor throws UriFormatException for a relative or malformed string.
            var u = new Uri(absoluteUri);
            if (u.IsFile)
            {
                string[] separator = { "%3F", "?" };
                // Keeps the text before the first "%3F" or "?" and lowercases it. Example: a local
                // path like C:\t\Search.html?q=1 is keyed as c:\t\search.html, which matches the
                // key that Navigate stored.
                var localPath = u.LocalPath.Split(separator, StringSplitOptions.None)[0].ToLowerInvariant();
                if (ProvidersURLS.ContainsKey(localPath))
                {
                    return ProvidersURLS[localPath];
                }
            }
            return null;
           
        }

        /// <summary>
        /// Always forwards to the view, even when there is no provider. A file page is recorded in
        /// ProvidersURLS under the current provider's name only when a provider is set, so
        /// OnWebPageTextSelected can later tell provider pages from outside sites.
        /// </summary>
        public void Navigate(string absoluteUri)
        {
            if (Provider != null)
            {
                var u = new Uri(absoluteUri);
                if (u.IsFile)
                {
                    string[] separator = { "%3F", "?" };
                    var localPath = u.LocalPath.Split(separator,StringSplitOptions.None)[0].ToLowerInvariant();
                    if (!ProvidersURLS.ContainsKey(localPath))
                    {
                        // ContainsKey guards Add, which would throw on a duplicate path, so the
                        // first provider to register a page keeps it.
                        ProvidersURLS.Add(localPath, Provider.Name);
                    }
                }
            }
            View.Navigate(absoluteUri);
        }

        public void PrintSearchResults()
        {
            View.PrintSearchResults();
        }

        /// <summary>
        /// Shows the Acom help page at most once until PopupInstructions resets the flag. If
        /// ShowSearchHelp is off, the flag stays false, so the page can still appear after help is
        /// re-enabled.
        /// </summary>
        public void ShowHelpFirstTime()
        {
            var aComAlreadyPopped = _aComAlreadyPopped;
            var showSearchHelp = Settings.Default.ShowSearchHelp;
            if (!aComAlreadyPopped)
            {
                if (showSearchHelp)
                {
                    View.PopupInstructions(WebSearchHelpDialog.HelpPageEnum.Acom);
                    _aComAlreadyPopped = true;
                }
                

            }
        }

        public void OnFetchingRecord()
        {
            // Raised with null event arguments; subscribers get only the notification.
            FetchingRecord.Raise(this, null);
        }

        public void OnFetchedRecord(Record record)
        {
            // Convenience overload that publishes the record with a null hint match.
            RecordFetched.Raise(this, new EventArgs<Tuple<Record, Match>>(new Tuple<Record, Match>(record, null)));
        }

        public void OnFetchedRecord(Record record, Match hintMatch)
        {
            RecordFetched.Raise(this, new EventArgs<Tuple<Record, Match>>(new Tuple<Record, Match>(record, hintMatch)));
        }

        public void OnFetchRecordFailed(string errorReason = null)
        {
            // The event is declared with plain EventArgs but carries EventArgs<string>, so
            // handlers must cast to read the reason. The reason may be null.
            FetchFailed.Raise(this, new EventArgs<string>(errorReason));
        }

        public void OnNewSearch()
        {
            // This presenter also subscribes to SearchProviderChanged, so re-raising the current
            // provider runs OnProviderChanged and reloads the starting page. With no provider, the
            // last favorite URL is replayed through FavoriteSelected instead.
            if (_provider != null)
            {
                this.SearchProviderChanged.Raise(this, new EventArgs<SearchProvider>(_provider));
            }
            else
            {
                this.FavoriteSelected.Raise(this, new EventArgs<string>(_favoriteUrl));
            }
        }

        [SuppressMessage("ReSharper", "RedundantStringFormatCall")]
        public void Register()
        {
            // FTM 181
            WorkItem.Commands["RegistrationWithAncestry"].Execute();
        }

        public void SelectWebPageText(string text)
        {
            // Empty selections are dropped, and nothing is published while text scraping is off.
            if (_textScrapeEnabled && text != "")
            {
                OnWebPageTextSelected(text);
            }
        }

        /// <summary>
        /// Only provider 1 yields a URL, built from the localized host. Every other case returns an
        /// empty string, which then becomes the citation URL in OnWebPageTextSelected.
        /// </summary>
        public string GetProviderSearchUrl()
        {
            string url = "";
            if (Provider != null)
            {
                int pIndex = Provider.ID;
                if (pIndex == 1) // Ancestry
                {
                    url = "http://search." + Utils.GetLocalizedAncestryHost() + "/";
                }
            }
            return url;
        }

        protected virtual void OnWebPageTextSelected(string text)
        {
            // Does nothing without subscribers. The fact and citation are built only when someone
            // will receive them.
            if (WebPageTextSelected != null)
            {
                // The selected text becomes a fact of the default Other type, with no owner passed
                // to Fact.
                var fs = new FactData {Type = FactTypeData.GetDefault(FactTypeID.Other)};
                fs.Text = new Text(text);
                IFact fact = new Fact( null, fs );


                // Add citation
                string url = View.Browser.Url.AbsoluteUri;
                SearchProvider provider = null;
                // If the page is a registered local provider page, its file path is replaced in
                // the citation by the provider's search URL and label.
                if (GetProviderNameByURIorNull(url) != null)
                {
                    provider = Provider;
                    url = GetProviderSearchUrl();
                }
                var cs = fact as ICitationContainer;
                // Slightly more verbose than we need
                var newCiteData = new CitationData();
                newCiteData.Url = url;
                // The citation ID is the URL string converted to SourceID, so identical URLs give
                // the same ID.
                newCiteData.ID = (SourceID)url;
                if (provider != null)
                {
                    newCiteData.Location = provider.Label + ".";
                }
                else
                {
                    CEFWebBrowser cb = View.Browser as CEFWebBrowser;
                    MyWebBrowser wb = View.Browser as MyWebBrowser;
                    // The CEF browser's title is preferred, then the WinForms document title.
                    // Example: a page titled "Census" on host example.org gives the Location
                    // "Census. example.org".
                    if (!string.IsNullOrEmpty(cb?.Document_Title))
                    {
                        newCiteData.Location = cb.Document_Title + ". ";
                    }
                    else if (!string.IsNullOrEmpty(wb?.Document?.Title))
                    {
                        newCiteData.Location = View.Browser.Document.Title + ". ";
                    }
                    // When there is no title, Location is still null here, and string
                    // concatenation with null leaves just the host.
                    newCiteData.Location += View.Browser.Url.Host;
                }
                // Marks the citation as carrying a place and a URI, in addition to any flags
                // already set.
                newCiteData.Info |= CitationInfo.Place | CitationInfo.HasURI;
                var newCitation = cs.Citations.Create(newCiteData);
                // Every scraped citation gets a new master source titled "Online Resource" with
                // the default SourceID.
                newCitation.Master = new Source(default(SourceID)) { Title = "Online Resource" };
                WebPageTextSelected(this, new EventArgs<IFact>(fact));
            }
        }

        public void DeselectWebPageText()
        {
            if (_textScrapeEnabled)
            {
                WebPageTextDeselected.Raise(this);
            }
        }

        /// <summary>
        /// Runs the action at once if the page has loaded. Otherwise it is queued until the next
        /// change of LoadCompleted.
        /// </summary>
        public void RunActionWhenLoadCompleted(Action<SearchViewPresenter> action)
        {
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
            // Any change of value runs the queued actions once and clears the queue. Setting false
            // again while already false discards them unrun; setting true again does nothing.
            // Example: an action queued while false is dropped if BrowserStartNavigating fires
            // before DocumentComplete.
            private set
            {
                var shouldDoActionQueue = @_loadCompleted != value;
                _loadCompleted = value;
                if (shouldDoActionQueue)
                {
                    if (_loadCompleteActionQueue != null)
                    {
                        foreach (var act in _loadCompleteActionQueue)
                        {
                            act(this);
                        }
                        _loadCompleteActionQueue = null;
                    }
                }
                else
                {
                    if (!_loadCompleted)
                    {
                        _loadCompleteActionQueue = null;
                    }
                }
            }
        }

        public void Navigating(Uri uri)
        {
            // Only adaptor-backed providers see navigation starts.
            GetCurrentServiceAdaptor()?.Navigating(uri);
        }

        /// <summary>
        /// The adaptor handles the completed document first. A completion without navigation then
        /// marks the load complete, which runs the queued actions. Finally exactly one of the two
        /// DocumentCompleted events is raised, according to browser type, and none for about:blank.
        /// </summary>
        public void DocumentComplete(IMyWebBrowser browser, bool navigated = false)
        {
            ISearchServiceAdaptor adaptor = GetCurrentServiceAdaptor();
            if (adaptor != null)
            {
                adaptor.DocumentComplete(browser, navigated);
            }

            if (!navigated)
            {
                // No point running synchronization if navigation is turned off
                LoadCompleted = true;
            }
            // A null browser passes this test, but both casts then yield null, so no event is
            // raised.
            if(browser?.Url.ToString() != "about:blank")
            {
            CEFWebBrowser cb = browser as CEFWebBrowser; //FTM-76
                MyWebBrowser wb = browser as MyWebBrowser;
                if (wb != null)
                    DocumentCompleted.Raise(this, new EventArgs<WebBrowser>(wb));
                else if (cb != null)
                    CEFDocumentCompleted.Raise(this, new EventArgs<CEFWebBrowser>(cb));
            }
        }        
        internal void OnImageClick(HtmlElement image)
        {
            // Forwards an image click from the WinForms browser to event broker subscribers.
            ImageClick.Raise(this, new EventArgs<HtmlElement>(image));

        }
        internal void OnCefImageClick(Tuple<string, string> args)
        {
            // The CEF browser reports clicks as a pair of strings rather than an HtmlElement, so
            // it has its own event.
            CefImageClick.Raise(this, new EventArgs<Tuple<String, String>>(args));

        }

        public bool CanNavigate => _canNavigate;

        public void BrowserStartNavigating()
        {
            // The hourglass sync loop expects us to continuously update synchronization state
            // That won't happen automatically because the next update won't send the "blank" page 
            // signifying that we're at the start of a new navigation
            LoadCompleted = false;
        }

        #region help menu ViewHint
        [CommandHandler("ViewHint")]
        public void OnViewHint(object sender, EventArgs e)
        {
            // Both values come from this WorkItem's state, unlike OnGetSearchTemplate, which reads
            // the root WorkItem.
            Hint value = (Hint)WorkItem.State["CurrentHint"];
            var per = (IPerson)WorkItem.State["SelectedPerson"];
            ViewHint(value, per);
        }

        private void ViewHint(Hint hint, IPerson person, bool ignoredHints=false)
        {
            // The person is published first, with the flag set to false. HandlePersonSelected
            // skips it because the sender is this presenter, so no template replaces the hint
            // page. The Ancestry adaptor is used whatever provider is current.
            PersonSelected.Raise(this, new EventArgs<Tuple<IPerson, bool>>(new Tuple<IPerson, bool>(person, false)));
            var serviceAdaptor = GetAncestrySearchAdaptorInstance();
            serviceAdaptor.ViewHint(hint, person, ignoredHints);
        }


        [CommandHandler("ViewFamilySearchHint")]
        public void OnViewFamilySearchHint(object sender, EventArgs e)
        {
            // Same as OnViewHint, but for FamilySearch hints stored under their own state key.
            var value = (FamilySearchHint)WorkItem.State["CurrentFamilySearchHint"];
            var per = (IPerson)WorkItem.State["SelectedPerson"];
            ViewFamilySearchHint(value, per);
        }

        /// <summary>
        /// Same as ViewHint, but routed to the FamilySearch adaptor.
        /// </summary>
        private void ViewFamilySearchHint(FamilySearchHint hint, IPerson person, bool ignoredHints = false)
        {
            PersonSelected.Raise(this, new EventArgs<Tuple<IPerson, bool>>(new Tuple<IPerson, bool>(person, false)));
            var serviceAdaptor = GetFamilySearchSearchAdaptorInstance();
            serviceAdaptor.ViewHint(hint, person, ignoredHints);
        }

        [CommandHandler("ViewIgnoredRecords")]
        public void OnViewIgnoredRecords(object sender, EventArgs e)
        {

            // With no provider, an error box is shown and the wait indicator is cleared. Provider
            // 6 shows ignored hints through its adaptor with a null hint. Any other provider first
            // asks the Ancestry adaptor, asynchronously, how many hints the person has ignored.
            var person = _dataManager.People.Get(_dataManager.CurrentPerson);
            if (_provider == null)
            {
                MessageBox.Show(Resources.IgnoredRecordsError);
                View.Wait(false);
                return;
            }
            if (_provider.ID == 6) // FamilySearch
            {
                View.Wait(true);
                ViewFamilySearchHint(null, person, true);
                return;
            }
            // ExternalID is set on the person object before that object is passed to the count
            // request.
            person.ExternalID = FTM.UI.Common.WorkItemExtensions.GetPersonAmtId(WorkItem, person);
            GetAncestrySearchAdaptorInstance().GetGetIgnoredHintsCountForPerson(person, (success, count) =>
            {
                if (success)
                {
                    // Only a positive count opens the ignored-hints view. A zero count and a
                    // failed request both show a message and end the wait through
                    // CompletePageLoad.
                    if (count > 0)
                    {
                        View.Wait(true);
                        ViewHint(null, person, ignoredHints: true); //Always we need clean search result
                    }
                    else
                    {
                        View.ShowMessage(Resources.NoIgnoredRecordsTitle, Resources.NoIgnoredRecords);
                        CompletePageLoad();
                    }
                }
                else
                {
                    View.ShowMessage(Resources.ErrorTitle, Resources.IgnoredRecordsError);
                    CompletePageLoad();
                }
            });
        }
        #endregion

        #region Login/Logout
        public void LogOff()
        {
            // Runs the WorkItem's Logout command.
            WorkItem.Commands["Logout"].Execute();
        }

        public void Login()
        {
            // The login dialog is enabled before Login(false) is called.
            FTMSecurity.EnableLoginDialog();
            FTMSecurity.Login(false);
        }

        public bool CheckLoginRequired => !FTMSecurity.IsLoggedIn;

        public void FsLogOff()
        {
            WorkItem.Commands["FsLogout"].Execute();
        }

        public void FsLogin()
        {
            var conn = WorkItem.Services.Get<IConnectionManager>(true);
            // Without an online connection, a no-network alert is shown instead of attempting a
            // FamilySearch login.
            if (conn == null || conn.ConnectionState != ConnectionState.Online)
            {
                CustomMessageBox.ShowNoNetworkAlert(GlobalStrings.WindowTitleBlank);
                return;
            }
            FamilySearchSecurity.Login();
        }

        public bool FsCheckLoginRequired => !FamilySearchSecurity.IsLoggedIn;

        /// <summary>
        /// Start a new search in response to a login/logout action.
        /// </summary>
        [EventSubscription("UserLoggedIn", ThreadOption.UserInterface)]
        public void OnLoginStateChanged(object sender, EventArgs<bool> e)
        {
            // Redirect to the initial search page
            // This way we won't show results that we couldn't see as logged-out users
            OnNewSearch();
        }
        #endregion
        [EventSubscription("PersonHintDirty", ThreadOption.UserInterface)]

        public void OnHintDirty(object sender, EventArgs<PersonID> e)
        {
            // Only adaptors already created are reset; one that was never used has no list to
            // clear.
            if (_ancestrySearchAdaptor != null)
            {
                _ancestrySearchAdaptor.ResetInFilePlaceList();
            }
            if (_familySearchSearchAdaptor != null)
            {
                _familySearchSearchAdaptor.ResetInFilePlaceList();
            }
        }

        private void FamilySearchSecurity_LoginChanged(object sender, EventArgs e)
        {
            // Only a logout while provider 6 is current restarts the search, so pages that need a
            // login stop showing. Logins and other providers are ignored here.
            if (!FamilySearchSecurity.IsLoggedIn)
            {
                if (_provider != null)
                {
                    if (_provider.ID == 6) // FamilySearch
                    {
                        OnNewSearch();
                    }
                }
            }

        }
        [EventSubscription("Publish_PrintSearchResults", ThreadOption.UserInterface)]
        public void OnPrintSearchResults(object sender, EventArgs e)
        {
            // Handles the published print request the same way as the public PrintSearchResults
            // method.
            View.PrintSearchResults();
        }

        internal void FavoriteAdded()
        {
            // Tells global subscribers to reload their favorites list after a favorite is added.
            UpdateFavoriteList.Raise(this);
        }
    }
}
