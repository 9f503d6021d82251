/*
 * Bridges the embedded browser's search pages and the search, hint and locator services. Page
 * scripts call the public COM-visible members, which either return stored state at once or start a
 * service request whose callback later pushes the result into the page through a named script
 * function. Navigation between the local HTML pages puts only a short random key in the query
 * string ("xq" for a JSON string, "xl" for a query list), while the payload itself stays in an
 * in-memory request history. The order is: DocumentComplete identifies the loaded page and records
 * it as current, then ControlWasInited, once the page script is ready, starts that page's loading.
 * Shared fields are guarded by _sync, and each kind of request cancels the one before it, so late
 * responses are dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using TaldaTor.Shared.Interfaces;
using Newtonsoft.Json;
using Sync.ATM3;
using Sync.ATM3.JSON;
using Sync.ATM3.Model;
using WebServiceProxies;
using WebServiceProxies.API3.ServiceProvider;
using WebServiceProxies.SearchService;
using FTM.Research.BusinessEntities;
using FTM.Research.Properties;
using FTM.Services;
using FTM.Shared;
using FTM.Shared.Controls.ResearchService;
using FTM.Shared.JavaScriptObjects;
using FTM.Shared.Services;
using InstallerLib;
using AncestrySearchPageID = WebServiceProxies.SearchService.ClientSearchServiceAPI3.AncestrySearchPageID;
using Hint = FTM.Research.BusinessEntities.Hint;
using Match = FTM.Research.BusinessEntities.Match;
using Person = Sync.ATM3.Model.Person;

namespace FTM.Research
{
    /// <summary>
    /// Exposed to COM with IAncestrySearchServiceAdaptor as its default interface, so the hosted
    /// page script can call the public members directly. Many of those members return null at once
    /// and deliver the real answer later through SendDataBackToJSMethod, so the page must provide
    /// the matching script function for each reply.
    /// </summary>
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IAncestrySearchServiceAdaptor))]
    public class AncestrySearchAdaptor : IAncestrySearchServiceAdaptor, ISearchServiceAdaptor, IDisposable
    {
        /// <summary>
        /// Query JSON of the current results search, taken from element 0 of the query list.
        /// ControlWasInited and GetRequestData pass it to SendQueryTerms, and it doubles as the key
        /// into _resultsHistory.
        /// </summary>
        private string _queryData;
        /// <summary>
        /// "xq=key" query string of the last search form opened by NavigateToInitialState.
        /// SaveCurrentSearchFormState overwrites the history entry behind this key, so a later load
        /// of the same form URL gets the newest query.
        /// </summary>
        private string _lastSearchFormUrlQuery;
        /// <summary>
        /// Moniker of the last record requested. FetchRecord ignores a repeat request for it, and
        /// GetRequestData clears it so the same record can be opened again after the results
        /// reload.
        /// </summary>
        private string _lastFetchedMoniker;
        /// <summary>
        /// Parsed hint records from DisplayHints. Opening the hint page clears it before the new
        /// hints arrive.
        /// </summary>
        private QueryTermResponse _queryTermsResult;
        /// <summary>
        /// Raw JSON of the hint records, returned to the page by GetHintsResults. An empty string
        /// means there were no hint records.
        /// </summary>
        private string _queryTermsResultJson;
        /// <summary>
        /// Parsed result of the last public record fetch. GetImageSourceByGid searches its
        /// citations, so that method depends on a fetch having finished first.
        /// </summary>
        private GetPersonResponse _fetchRecordResult;
        private string _fetchRecordResultJson;
        /// <summary>
        /// Full category list. It stays null until the first LoadAllCategoryInfo completes, and
        /// GetCategories triggers that load.
        /// </summary>
        private GetCategoryInfoResponse _allCategoryInfo;
        /// <summary>
        /// Single-entry cache of search form metadata, valid for the category id held in
        /// _loadedFormMetadataId.
        /// </summary>
        private SearchFormMetadataResponse _categoryFormMetadata;
        /// <summary>
        /// External web address that matches the page currently shown, returned by
        /// GetCurrentPageExternalLocation. It is reset whenever a page starts loading its data.
        /// </summary>
        private Uri _currentPageUri;
        private string _loadedFormMetadataId;
        /// <summary>
        /// Map from category name to display title for the current result set. A new search or hint
        /// view clears it, and GetCategoryTitleByName reads it.
        /// </summary>
        private Dictionary<string, string> _searchResultsCategoriesMap = null;
        /// <summary>
        /// Local page that is loaded now. It is set only in the non-navigated branch of
        /// DocumentComplete, and ControlWasInited uses it to pick which loader to run.
        /// </summary>
        private AncestrySearchPageID _currentPageId;
        /// <summary>
        /// Gid of the record page being shown. The record callbacks compare against it and drop
        /// responses for a record the user has already left.
        /// </summary>
        private string _currentRecordGid;
        /// <summary>
        /// Hints being displayed. FetchRecord matches a fetched record against their Matches, and
        /// GetPageTitle checks the first match's status.
        /// </summary>
        private Hint _currentHints;
        private IPerson _hintPerson;
        /// <summary>
        /// Optional element 1 of the query list. GetInitialCategorySet returns it, or "{}" when it
        /// is absent.
        /// </summary>
        private string _categorySet;

        /// <summary>
        /// Full-size images, keyed by ImageIDDescriptor.MakeKey(). Evicting an entry deletes the
        /// file behind it unless it is the shared placeholder (see AddImageToCache).
        /// </summary>
        private MemoryCache _imagesCache;
        /// <summary>
        /// Holds navigation payloads under random keys: JSON strings for "xq" and string lists for
        /// "xl". Entries added through the indexer have no expiry.
        /// </summary>
        private MemoryCache _requestHistory;
        /// <summary>
        /// Search results keyed by the exact query JSON, kept for five minutes each.
        /// </summary>
        private MemoryCache _resultsHistory;

        /// <summary>
        /// Each token source covers one request kind. Starting a new request of that kind cancels
        /// the previous source, and the callbacks test their own captured token.
        /// </summary>
        private CancellationTokenSource _getPersonInfoCts;
        private CancellationTokenSource _queryTermsCts;
        private CancellationTokenSource _queryTermsInTreesCts;
        private CancellationTokenSource _fetchRecordCts;
        /// <summary>
        /// JSON payload behind the current page's "xq" key, or null. GetSearchData hands it to the
        /// script, and ControlWasInited passes it to the page's loader.
        /// </summary>
        private string _searchQueryData;
        /// <summary>
        /// Backs the page's session storage. It lives only as long as this adaptor and is never
        /// persisted.
        /// </summary>
        private Dictionary<string, string> _sessionStorage;
        private readonly IRegistryAccess _registryAccess;
        private TaldaTor.Shared.PlaceAuthority _pauth;
        private SearchViewPresenter _presenter;
        private WorkItem _workItem;
        /// <summary>
        /// True while ignored hints are being shown. GetPageTitle uses it, and DocumentComplete
        /// resets it on every page load.
        /// </summary>
        private bool _processingIgnoredHints;
        private ThumbnailsCache _thumbnailsCache;
        /// <summary>
        /// Set when SendSearchData had to log the user in and suppressed the presenter's provider
        /// change. The next DocumentComplete lifts the suppression.
        /// </summary>
        private bool _userLoginEventSupressed;
        /// <summary>
        /// Records that ControlWasInited arrived before the browser was ready, so DocumentComplete
        /// must replay it.
        /// </summary>
        private bool _controlWasInitedOnWebNotReady;
        /// <summary>
        /// Created on the first place suggestion request and reused after that.
        /// </summary>
        private PlaceComplitionProvider _completionProvider;

        /// <summary>
        /// Registry subkey template under the current user. The placeholder receives the running
        /// assembly's major.minor product version, so each version keeps its own store.
        /// </summary>
        private readonly string JSAncestryLocalStorageSubKeyFormat = "SOFTWARE\\Software GarriVik\\Family Tree Maker\\{0}\\JSAncestryLS";
        /// <summary>
        /// Prefix added to every local storage key to form the registry value name.
        /// </summary>
        private readonly string JSAncestryLSPrefix = "jsLocalStorage_";
        /// <summary>
        /// Placeholder page images that are used whenever an image or thumbnail cannot be fetched
        /// or is not public.
        /// </summary>
        private readonly string JSAncestry404ImageThumbnail = "404imageThumbnail.png";
        private readonly string JSAncestry404Image = "404imageLarge.png";

        /// <summary>
        /// For each target, holds the last query terms and the hit count response for them. A
        /// lookup hits only when the query terms match exactly. It is a concurrent dictionary used
        /// without _sync.
        /// </summary>
        private readonly IDictionary<string, System.Tuple<string, string>> _hitCountCache = new ConcurrentDictionary<string, System.Tuple<string, string>>();
        private object _sync = new object();

        /// <summary>
        /// Creates the three named memory caches and the registry accessor. When thumbnailsCache is
        /// null, every thumbnail lookup misses and nothing is stored.
        /// </summary>
        public AncestrySearchAdaptor(SearchViewPresenter presenter, ThumbnailsCache thumbnailsCache = null)
        {
            _presenter = presenter;
            _imagesCache = new MemoryCache("AncestrySearchImagesCache");
            _thumbnailsCache = thumbnailsCache;
            _requestHistory = new MemoryCache("AncestryNavHistoryCache");
            _resultsHistory = new MemoryCache("AncestrySearchResultsCache");
            _sessionStorage = new Dictionary<string, string>();
            _registryAccess = RegistryAccessHelper.CreateInstance();
        }

        /// <summary>
        /// Published through the Composite UI event broker to subscribers in the same WorkItem when
        /// a results query reports failure.
        /// </summary>
        [EventPublication("QueryTermsRequestFailed", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> QueryTermsRequestFailed;

        /// <summary>
        /// Raised when resolving category titles for a result set or hint set fails; the completion
        /// action still runs afterwards.
        /// </summary>
        [EventPublication("GetCategoryInfoRequestFailed", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> GetCategoryInfoRequestFailed;

        /// <summary>
        /// Raised after a results payload has been queued for the page, carrying that raw payload.
        /// </summary>
        [EventPublication("QueryTermsResponseGotten", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<object>> QueryTermsResponseGotten;

        /// <summary>
        /// Resets per-search state from a query list: [0] becomes _queryData and [1] becomes
        /// _categorySet, and a null or empty list leaves both null. Category titles and hints from
        /// the previous search are cleared so the results page cannot show them, and the form's
        /// stored query is updated while the lock is still held.
        /// </summary>
        private void PrepeaSearchParametrs(IList<string> queryList)
        {
            lock (_sync)
            {
                _queryData = null;
                _categorySet = null;
                if (queryList != null && queryList.Count > 0)
                {
                    _queryData = queryList[0];
                    if (queryList.Count > 1)
                    {
                        _categorySet = queryList[1];
                    }
                }
                _searchResultsCategoriesMap = null;
                _currentHints = null;

                SaveCurrentSearchFormState();
            }
        }

        #region IWebBrowserAdaptor implementation 

        /// <summary>
        /// Runs before a page loads. For the results page it prepares the search parameters early,
        /// so GetRequestData already has the query when the page script asks for it.
        /// </summary>
        public void Navigating(Uri uri)
        {
            if (uri.IsFile)
            {
                // Builds each page id's local file URI and matches on its local path, ignoring
                // case. The result is null for any page that is not one of these local pages.
                var page = Enum.GetValues(typeof(AncestrySearchPageID)).Cast<AncestrySearchPageID>()
                    .Select(x => new { PageId = x, PageUri = new Uri(SearchHTMLCreator.Instance.MakeHTMLPageAncestry(x)) })
                    .FirstOrDefault(x => string.Equals(x.PageUri.LocalPath, uri.LocalPath, StringComparison.OrdinalIgnoreCase));
                if (page != null && page.PageId == AncestrySearchPageID.AncestryResultsPage)
                {
                    PrepeaSearchParametrs(GetQueryListFromUrlQuery(uri.Query));
                }
                // Any local navigation drops a pending deferred init, so a ControlWasInited
                // recorded for the previous page is never replayed for the new one.
                _controlWasInitedOnWebNotReady = false;
            }
        }

        /// <summary>
        /// Identifies which local page has loaded and updates state in one of two ways. With
        /// navigated true it clears the page payload and resets search or hint state. With
        /// navigated false it records the payload and page id, replays a deferred ControlWasInited
        /// and sets the external location.
        /// </summary>
        public void DocumentComplete(IMyWebBrowser browser, bool navigated)
        {
            // The first document completion after an in-place login lets the presenter handle
            // provider changes again.
            if (_userLoginEventSupressed)
            {
                _presenter.SupressProviderChange(false);
                _userLoginEventSupressed = false;
            }

            _processingIgnoredHints = false;

            var uri = browser.Url2;
            var isValid = false;
            var pageId = AncestrySearchPageID.AncestrySearchApp;
            string query = null;
            if (uri.IsFile)
            {
                var filePath = uri.LocalPath;
                query = uri.Query;

                // There is no break, so if several page ids share one file path, the last of them
                // wins.
                foreach (var value in Enum.GetValues(typeof(AncestrySearchPageID)))
                {
                    var uriToCheck = new Uri(SearchHTMLCreator.Instance.MakeHTMLPageAncestry((AncestrySearchPageID)value));
                    if (string.Equals(uriToCheck.LocalPath, filePath, StringComparison.OrdinalIgnoreCase))
                    {
                        pageId = (AncestrySearchPageID)value;
                        isValid = true;
                    }
                }
            }

            string jsonString = null;
            IList<string> queryList = null;

            // External or unrecognised pages change no state; the presenter is only told that the
            // load has finished.
            if (!isValid)
            {
                _presenter.CompletePageLoad();
                return;
            }

            // The results page carries an "xl" key that maps to a query list, while the other
            // local pages carry an "xq" key that maps to a JSON string. A missing or expired key
            // yields null.
            if (query != null)
            {
                if (pageId == AncestrySearchPageID.AncestryResultsPage)
                {
                    queryList = GetQueryListFromUrlQuery(query);
                }
                else
                {
                    jsonString = GetJSONStringFromUrlQuery(query);
                }
            }

            if (navigated)
            {
                lock (_sync)
                {
                    _searchQueryData = null;
                }
                switch (pageId)
                {
                    case AncestrySearchPageID.AncestrySearchApp:
                    case AncestrySearchPageID.AncestryResultsDetail:
                        break;
                    case AncestrySearchPageID.AncestryResultsPage:
                        PrepeaSearchParametrs(queryList);
                        break;
                    // Opening the hint page discards the previous search so the page does not
                    // reuse those results. DisplayHints later fills _queryTermsResult with hint
                    // records.
                    case AncestrySearchPageID.AncestryViewHintPage:
                        lock (_sync)
                        {
                            _queryData = null;
                            _categorySet = null;
                            _searchResultsCategoriesMap = null;
                            _queryTermsResult = null;
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                lock (_sync)
                {
                    _searchQueryData = jsonString;
                    _currentPageId = pageId;
                }

                // ControlWasInited came in before the browser was ready; _currentPageId is now
                // set, so the page load can start.
                if (_controlWasInitedOnWebNotReady)
                {
                    ControlWasInited();
                }

                switch (pageId)
                {
                    // The search form's external location is the search service's base endpoint.
                    case AncestrySearchPageID.AncestrySearchApp:
                        _currentPageUri = GetAncestrySearchUrl();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs only while the search form is the current page, which is the case during Navigating
        /// from the form to the results page, because _currentPageId changes only at
        /// DocumentComplete. It writes the submitted query into the form's own history entry, so a
        /// later load of the form URL restores it.
        /// </summary>
        private void SaveCurrentSearchFormState()
        {
            const AncestrySearchPageID pageMode = AncestrySearchPageID.AncestrySearchApp;
            if (_currentPageId != pageMode)
            {
                return;
            }

            if (_lastSearchFormUrlQuery != null && _queryData != null)
            {
                UpdateJSONStringForUrlQuery(_lastSearchFormUrlQuery, _queryData);
            }
        }
        #endregion

        /// <summary>
        /// Builds query terms from the root WorkItem's "SelectedPerson" and stores them under a new
        /// "xq" key, then opens the search form. With no selected person the form opens without a
        /// query, and GetSearchData then returns "{}".
        /// </summary>
        public void NavigateToInitialState()
        {
            _searchQueryData = GetSearchDataPrivate();
            var urlQuery = GetUrlQueryForJSONString(_searchQueryData);
            _lastSearchFormUrlQuery = urlQuery;
            NavigateToPageWithID(AncestrySearchPageID.AncestrySearchApp, urlQuery);
        }

        public bool CurrentStateIsInitialState()
        {
            bool ret;
            lock (_sync)
            {
                ret = _currentPageId == AncestrySearchPageID.AncestrySearchApp;
            }
            return ret;
        }

        public AncestrySearchPageID CurrentPageId
        {
            get
            {
                AncestrySearchPageID ret;
                lock (_sync)
                {
                    ret = _currentPageId;
                }
                return ret;
            }
        }

        /// <summary>
        /// Builds the local page URI for pageId. A non-empty query replaces any query that URI
        /// already has, and a null or empty query gives the bare page address.
        /// </summary>
        private void NavigateToPageWithID(AncestrySearchPageID pageId, string urlQuery = null)
        {
            string pageUriStr = null;
            var pageUri = new Uri(SearchHTMLCreator.Instance.MakeHTMLPageAncestry(pageId));

            if (!string.IsNullOrEmpty(urlQuery))
            {
                var uriBuilder = new UriBuilder(pageUri) { Query = urlQuery };
                pageUriStr = uriBuilder.Uri.AbsoluteUri;
            }
            else
            {
                pageUriStr = pageUri.AbsoluteUri;
            }

            _presenter.Navigate(pageUriStr);
        }

        /// <summary>
        /// The person's ID is cast to int and packed with the ignored-hints flag into JSON under an
        /// "xq" key. Once the hint page's script is ready, ControlWasInited hands that JSON to
        /// HandleViewHint.
        /// </summary>
        public void ViewHint(IPerson person, bool ignoredHints = false)
        {
            var viewParams = new ViewHintParams((int)person.ID, ignoredHints);
            var jsonString = viewParams.ToJson();
            NavigateToPageWithID(AncestrySearchPageID.AncestryViewHintPage, GetUrlQueryForJSONString(jsonString));
        }

        /// <summary>
        /// Makes the same hint request as HandleIgnoredHints and counts its matches. The result is
        /// null when the hint service or provider is missing, when the result is not a Hint, or
        /// when there is no hint.
        /// </summary>
        public async Task<int?> GetIgnoredHintsCountForPersonAsync(IPerson person)
        {
            var hint = await (HintService?.GetHintProvider(HintProvider.Ancestry)?.GetHintAsync(person, HintPriority.Normal, HintRequestSource.Lifesketch, true) ?? Task.FromResult<FTM.Services.Research.Hint>(null)) as Hint;
            var ignoredHintsCount = hint?.Matches.Length;
            return ignoredHintsCount;
        }
        /// <summary>
        /// Looked up again on every access; it is null if the presenter, WorkItem, services or hint
        /// service is missing.
        /// </summary>
        private IHintResearchProvider HintResearchProvider
        {
            get
            {
                var hintService = _presenter?.WorkItem?.Services?.Get<IHintService>();
                var hintResearchProvider = hintService?.GetHintResearchProvider(HintProvider.Ancestry);
                return hintResearchProvider;
            }

        }

        /// <summary>
        /// Decodes the ViewHintParams written by ViewHint and loads the person. It sets the
        /// external location to that person's hints page on the web, then starts loading ignored or
        /// visible hints. When there is no current tree state, nothing is shown.
        /// </summary>
        private void HandleViewHint(string jsonString)
        {
            ViewHintParams viewParams = JsonConvert.DeserializeObject<ViewHintParams>(jsonString);
            var person = _presenter.DataManager.People.Get(viewParams.PersonID);
            var ignoredHints = viewParams.IgnoredHints;

            var treeState = SyncService.GetCurrentState();

            if (treeState == null)
                return;

            _processingIgnoredHints = ignoredHints;

            if (ignoredHints)
            {
                _currentPageUri = GetUrlForPersonHintsIgnored(treeState.TreeId.ToString(), person.ExternalID.ToString());
                HandleIgnoredHints(person);
            }
            else
            {
                _currentPageUri = GetUrlForPersonHints(treeState.TreeId.ToString(), person.ExternalID.ToString());
                HandleVisibleHints(person);
            }

        }

        /// <summary>
        /// async void, so a caller cannot observe a failure. A failure is therefore turned into an
        /// error message here, and the page load is completed so the page does not stay in its
        /// loading state.
        /// </summary>
        private async void HandleIgnoredHints(IPerson person)
        {
            try
            {
                var hints = await (HintService?.GetHintProvider(HintProvider.Ancestry).GetHintAsync(person, HintPriority.Normal, HintRequestSource.Lifesketch, true) ?? Task.FromResult<FTM.Services.Research.Hint>(null)) as Hint;
                HandleViewPersonHints(person, hints);
            }
            catch (Exception)
            {
                _presenter.View.ShowMessage(Resources.ErrorTitle, Resources.IgnoredRecordsError);
                _presenter.CompletePageLoad();
            }
        }

        /// <summary>
        /// A missing hint service shows nothing. A cancelled request is ignored without displaying
        /// anything.
        /// </summary>
        private async void HandleVisibleHints(IPerson person)
        {
            if (HintService == null)
            {
                return;
            }
            try
            {
                var hints = await HintService.GetHintAsync(HintProvider.Ancestry, person, HintPriority.Normal, HintRequestSource.Lifesketch, false);
                HandleViewPersonHints(person, hints as Hint);
            }
            catch (OperationCanceledException)
            {
                
            }
        }
        private IHintService HintService
        {
            get
            {
                return _presenter?.WorkItem?.Services?.Get<IHintService>(true);
            }
        }

        private ISyncService SyncService
        {
            get
            {
                return _presenter?.WorkItem?.Services?.Get<ISyncService>(true);
            }
        }

        /// <summary>
        /// Hints that are null, have zero record and tree counts, or have no match monikers are
        /// shown with an empty result string. Otherwise the records for all match monikers are
        /// fetched first. An empty response only completes the page load and does not refresh the
        /// page.
        /// </summary>
        private async void HandleViewPersonHints(IPerson person, Hint hints)
        {
            var matchMonikers = hints?.Matches.Select(matchIn => matchIn.Moniker).ToList();
            // Worked case: a Hint with RecordCount 0 and TreeCount 0 goes to DisplayHints with "".
            // Newtonsoft deserializes "" to null, so no category request is made and the page is
            // refreshed at once.
            if (hints == null || (hints.RecordCount == 0 && hints.TreeCount == 0) || matchMonikers.Count == 0)
            {
                DisplayHints(person, hints, string.Empty);
                return;
            }
            if (HintResearchProvider == null)
            {
                return;
            }
            var result = await HintResearchProvider.GetHintRecordsResponseAsync(matchMonikers);

            if (string.IsNullOrEmpty(result))
            {
                _presenter.CompletePageLoad();
            }
            else
            {
                DisplayHints(person, hints, result);
            }
        }

        /// <summary>
        /// Stores the hints, the person and the records JSON together under the lock, so the
        /// getters that serve the page see one consistent set. It then resolves category titles and
        /// asks the page to refresh, which also completes the load.
        /// </summary>
        private void DisplayHints(IPerson person, Hint hints, string hintResults)
        {
            QueryTermResponse queryTerms;
            lock (_sync)
            {
                _currentHints = hints;
                _hintPerson = person;
                _queryTermsResultJson = hintResults;
                _queryTermsResult = JsonConvert.DeserializeObject<RecordsResponse>(hintResults);
                queryTerms = _queryTermsResult;
            }
            RequestCategoryNamesAsync(queryTerms, () =>
            {
                SendRefreshPageContentToJS();
            });
        }

        /// <summary>
        /// Returns null when no person is selected, in which case no query is attached to the form.
        /// </summary>
        private string GetSearchDataPrivate()
        {
            var person = (IPerson)_presenter.WorkItem.RootWorkItem.State["SelectedPerson"];
            if (person == null)
            {
                return null;
            }

            return SearchQueryTermProvider.BuildQueryTermsSearch(person);
        }

        /// <summary>
        /// Keeps the JSON out of the URL. The payload is stored under a random name from
        /// Path.GetRandomFileName and only "xq=&lt;name&gt;" is returned. Indexer-set entries never
        /// expire, so the key stays valid for back navigation. A null input gives a null query, and
        /// the page then opens bare.
        /// </summary>
        private string GetUrlQueryForJSONString(string jsonString)
        {
            if (jsonString == null)
            {
                return null;
            }

            var randomKey = Path.GetRandomFileName();
            _requestHistory[randomKey] = jsonString;
            return string.Format("xq={0}", randomKey);
        }

        /// <summary>
        /// Replaces the payload behind an existing "xq" key. It returns false when the query is
        /// null or carries no "xq" key.
        /// </summary>
        private bool UpdateJSONStringForUrlQuery(string urlQuery, string jsonString)
        {
            if (urlQuery == null)
            {
                return false;
            }

            var queryKey = HttpUtility.ParseQueryString(urlQuery)["xq"];
            if (queryKey != null && queryKey.Length > 0)
            {
                _requestHistory[queryKey] = jsonString;
                return true;
            }

            return false;
        }

        /// <summary>
        /// ParseQueryString accepts a leading "?", so the raw Uri.Query can be passed in unchanged.
        /// The result is null when the key is absent or no longer cached.
        /// </summary>
        private string GetJSONStringFromUrlQuery(string urlQuery)
        {
            string jsonString = null;
            if (urlQuery != null)
            {
                var queryKey = HttpUtility.ParseQueryString(urlQuery)["xq"];
                if (queryKey != null && queryKey.Length > 0)
                {
                    jsonString = (string)_requestHistory.Get(queryKey);
                }
            }

            return jsonString;
        }

        /// <summary>
        /// Same scheme as GetUrlQueryForJSONString, but the whole list object is stored under an
        /// "xl" key. For example, [queryJson, ""] gives "xl=&lt;name&gt;", which the results page
        /// later turns back into that list.
        /// </summary>
        private string GetUrlQueryForQueryList(IList<string> queryList)
        {
            if (queryList == null)
            {
                return null;
            }

            var randomKey = Path.GetRandomFileName();
            _requestHistory[randomKey] = queryList;
            return string.Format("xl={0}", randomKey);
        }

        /// <summary>
        /// Returns the stored list object itself, or null when there is no "xl" key or its entry
        /// has been evicted.
        /// </summary>
        private IList<string> GetQueryListFromUrlQuery(string urlQuery)
        {
            IList<string> queryList = null;
            if (urlQuery != null)
            {
                var querKey = HttpUtility.ParseQueryString(urlQuery)["xl"];
                if (querKey != null && querKey.Length > 0)
                {
                    queryList = (IList<string>)_requestHistory.Get(querKey);
                }
            }

            return queryList;
        }

        /// <summary>
        /// Queues a script call until the presenter reports that the page has finished loading,
        /// then runs it on the browser's UI thread. Script errors are swallowed, and CompletePageLoad
        /// still runs when completePageLoad is true. Pass completePageLoad only from the reply that
        /// finishes a page's loading.
        /// </summary>
        private void SendDataBackToJSMethod(object[] jsMethodParams, string jsMethodName, bool completePageLoad = false)
        {
            Action<SearchViewPresenter> action = delegate (SearchViewPresenter pr)
                {
                    Action<string, object[]> invokeAction = delegate (string param1, object[] param2)
                        {
                            try
                            {
                                pr.View.Browser.InvokeScript(param1, param2);
                            }
                            catch (Exception)
                            {
                            }
                            if (completePageLoad)
                            {
                                pr.CompletePageLoad();
                            }
                        };

                    if (pr.View.Browser.InvokeRequired)
                    {
                        pr.View.Browser.Invoke(invokeAction, jsMethodName, jsMethodParams);
                    }
                    else
                    {
                        invokeAction(jsMethodName, jsMethodParams);
                    }
                };

            _presenter.RunActionWhenLoadCompleted(action);
        }

        /// <summary>
        /// Asks the page to re-read its data through the getters and marks the load complete.
        /// </summary>
        private void SendRefreshPageContentToJS()
        {
            var jsMethodParams = new object[0];
            SendDataBackToJSMethod(jsMethodParams, "refreshPageContent", true);
        }

        #region IAncestrySearchServiceAdaptor Members

        /// <summary>
        /// Falls back to "{}" so the script always receives parseable JSON.
        /// </summary>
        public string GetSearchData()
        {
            string searchData;
            lock (_sync)
            {
                searchData = _searchQueryData ?? "{}";
            }
            return searchData;
        }

        /// <summary>
        /// Formatted with the invariant culture so the number never picks up locale-specific
        /// characters.
        /// </summary>
        public string GetLocalization()
        {
            return Convert.ToString(Utils.GetSearchPriorityID(), CultureInfo.InvariantCulture);
        }

        public string GetLocalizedHost()
        {
            var host = TaldaTor.Shared.LocationConfiguration.LocationProvider.Current.AncestryURL.Host;
            var prefix = "www.";
            if (host.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return host.Substring(prefix.Length);
            }
            return host;
        }

        /// <summary>
        /// Called by the page script once it is ready. If the browser's ready state is not yet
        /// Complete, the call is remembered and DocumentComplete replays it. Otherwise the loader
        /// for the current page runs on a pool thread. Each lambda reads _queryData or
        /// _searchQueryData when it runs, not when it was queued.
        /// </summary>
        public void ControlWasInited()
        {
            if (_presenter?.ReadyState != WebBrowserReadyState.Complete)
            {
                _controlWasInitedOnWebNotReady = true;
                return;
            }
            _controlWasInitedOnWebNotReady = false;
            switch (_currentPageId)
            {
                case AncestrySearchPageID.AncestrySearchApp:
                    Task.Run(() =>
                                {
                                    SendRefreshPageContentToJS();
                                    _presenter.CompletePageLoad(); 
                                    });
                    break;
                case AncestrySearchPageID.AncestryResultsPage:
                    Task.Run(() => { SendQueryTerms(_queryData); });
                    break;
                case AncestrySearchPageID.AncestryRecordSearchPage:
                    Task.Run(() => { GoToRecordPage(_searchQueryData); });
                    break;
                case AncestrySearchPageID.AncestryImageViewer:
                    Task.Run(() => { ViewImage(_searchQueryData); _presenter.CompletePageLoad(); });
                    break;
                case AncestrySearchPageID.AncestryImageViewerSimple:
                    Task.Run(() => { ViewImageSimple(_searchQueryData); _presenter.CompletePageLoad(); });
                    break;
                case AncestrySearchPageID.AncestryViewHintPage:
                    Task.Run(() => { HandleViewHint(_searchQueryData); });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the current query at once and starts the results query itself a second later. If
        /// ControlWasInited has already started one, the second call either finds the answer in
        /// _resultsHistory or cancels the first through _queryTermsCts. Clearing
        /// _lastFetchedMoniker lets the first record click after a reload go through.
        /// </summary>
        public string GetRequestData()
        {
            string requestData;
            lock (_sync)
            {
                requestData = _queryData;
            }
            _lastFetchedMoniker = null;
            Task.Run(() =>
            {
                Thread.Sleep(TimeSpan.FromSeconds(1));
                //wait until results page will be loaded first 
                SendQueryTerms(_queryData);
            });

            return requestData;
        }

        /// <summary>
        /// Runs on a pool thread so a login dialog does not block the calling script. The query
        /// JSON and the filter (null becomes "") are stored as an "xl" list. If the credentials
        /// cannot be refreshed, a login is offered; after a successful login, provider change
        /// handling stays suppressed until the next DocumentComplete. Logged in, the results page
        /// opens; otherwise the presenter returns to a new search. All errors are swallowed.
        /// </summary>
        public void SendSearchData(string jsonString, string filterCriteria)
        {
            try
            {
                Task.Run(() =>
                {
                    try
                    {
                        if (filterCriteria == null)
                        {
                            filterCriteria = string.Empty;
                        }
                        var urlQuery = GetUrlQueryForQueryList(new List<string>() { jsonString, filterCriteria });
                        if (!FTMSecurity.UpdateCredentialsWithCurrentContext())
                        {
                            FTMSecurity.EnableLoginDialog();
                            FTMSecurity.Login(false);
                            if (FTMSecurity.IsLoggedIn)
                            {
                                _presenter.SupressProviderChange(true);
                                _userLoginEventSupressed = true;
                            }
                        }
                        if (FTMSecurity.IsLoggedIn)
                        {
                            Utils.InstrumentationTracer.TraceEvent(TraceEventType.Information, EventId.Research, "WebSearch.AncestrySearchStarted", null);
                            NavigateToPageWithID(AncestrySearchPageID.AncestryResultsPage, urlQuery);
                        }
                        else
                        {
                            _presenter.OnNewSearch();
                        }
                    }
                    catch
                    {

                    }

                });
            }
            catch
            {

            }
        }

        /// <summary>
        /// Serves results for an exact query JSON from _resultsHistory when it can. Otherwise it
        /// cancels the previous query and sends a new one. A null query skips the cache lookup but
        /// is still sent to the service.
        /// </summary>
        public void SendQueryTerms(string jsonQueryTerms)
        {
            string resultJson = null;
            _currentPageUri = GetAncestrySearchUrl();
            lock (_sync)
            {
                if (jsonQueryTerms != null)
                {
                    resultJson = (string)_resultsHistory.Get(jsonQueryTerms);
                }
            }

            if (resultJson != null)
            {
                LoadSearchResultsPage(resultJson);
            }
            else
            {
                if (_queryTermsCts != null)
                {
                    _queryTermsCts.Cancel();
                    _queryTermsCts = null;
                }

                _queryTermsCts = new CancellationTokenSource();
                var ct = _queryTermsCts.Token;

                _presenter.WorkItem.Services.Get<ISearchService>(true).GetQueryTermsResponse(jsonQueryTerms,
                    (success, result) =>
                        {
                            // Checking before caching means a superseded request never stores its
                            // result. The second check drops it before it reaches the page.
                            if (ct.IsCancellationRequested)
                            {
                                return;
                            }
                            if (success && result != null)
                            {
                                lock (_sync)
                                {
                                    AddSearchResultToCache(jsonQueryTerms, result);
                                }
                            }
                            if (ct.IsCancellationRequested)
                            {
                                return;
                            }
                            // Success with a null result only finishes the load. A failure raises
                            // QueryTermsRequestFailed and then finishes the load.
                            if (success)
                            {
                                if (result != null)
                                {
                                    LoadSearchResultsPage(result);
                                }
                                else
                                {
                                    _presenter.CompletePageLoad();
                                }
                            }
                            else
                            {
                                QueryTermsRequestFailed.Raise(this, EventArgs.Empty);
                                _presenter.CompletePageLoad();
                            }
                        });
            }
        }

        /// <summary>
        /// Entries expire five minutes after they are added. MemoryCache.Trim takes a percentage,
        /// so once there are more than 50 entries about 20% are evicted before adding: for example,
        /// 51 entries drop to roughly 41 before the new one goes in. Adding a request key that
        /// already exists leaves the old entry in place.
        /// </summary>
        private void AddSearchResultToCache(string request, string result)
        {
            CacheItemPolicy cachePolicy = new CacheItemPolicy();
            cachePolicy.AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(5);
            lock (_sync)
            {
                const int cachetrimLimit = 50;
                var itemsToTrim = 20;
                if (_resultsHistory.GetCount() > cachetrimLimit)
                {
                    _resultsHistory.Trim(itemsToTrim);
                }
                _resultsHistory.Add(request, result, cachePolicy);
            }
        }

        /// <summary>
        /// Requests the metadata with only Category set. On success the result becomes the single
        /// cached entry and is pushed to "constructEditForm"; a failed request sends nothing.
        /// </summary>
        private void LoadFormMetadataForCategory(string filterCategoryId)
        {
            ISearchService svc = _presenter.WorkItem.Services.Get<ISearchService>(true);
            var formMetadataRequest = new CategorySearchFormMetadataRequest(null, null, null, null);
            formMetadataRequest.Category = filterCategoryId;

            svc.AncestrySearchService.GetSearchFormMetadataResponse(formMetadataRequest,
                (success, result) =>
                    {
                        if (success && result != null)
                        {
                            lock (_sync)
                            {
                                _categoryFormMetadata = result;
                                _loadedFormMetadataId = filterCategoryId;
                            }
                            SendCategoryFormMetadataToJS(result);
                        }
                    });
        }

        private void SendCategoryFormMetadataToJS(SearchFormMetadataResponse metadataResponse)
        {
            if (metadataResponse != null)
            {
                var jsMethodParams = new object[] { metadataResponse.ToJson() };
                SendDataBackToJSMethod(jsMethodParams, "constructEditForm");
            }
        }

        /// <summary>
        /// Runs in two steps: first all category names, then info for those names without database
        /// ids. The result is stored and pushed to "setCategories". Until the first load completes,
        /// each GetCategories call starts another one.
        /// </summary>
        private void LoadAllCategoryInfo()
        {
            var svc = _presenter.WorkItem.Services.Get<ISearchService>(true);

            svc.AncestrySearchService.GetAllCategories((success, categoryNamesResult) =>
               {
                   if (success && categoryNamesResult != null)
                   {
                       var categoryInfoRequest = new GetCategoryInfoRequest(null, null, null);
                       categoryInfoRequest.CategoryNames = categoryNamesResult.CategoryNames;
                       categoryInfoRequest.IncludeDbids = false;

                       svc.GetCategoryInfoResponse(categoryInfoRequest.ToJson(), (success2, categoryInfoResult) =>
                          {
                              if (success2 && categoryInfoResult != null)
                              {
                                  GetCategoryInfoResponse tmp;
                                  lock (_sync)
                                  {
                                      _allCategoryInfo = categoryInfoResult as GetCategoryInfoResponse;
                                      tmp = _allCategoryInfo;
                                  }
                                  SendAllCategoryInfoToJS(tmp);
                              }
                          });
                   } 
               });
        }

        private void SendAllCategoryInfoToJS(GetCategoryInfoResponse categoryInfo)
        {
            if (categoryInfo != null)
            {
                var jsMethodParams = new object[] { categoryInfo.ToJson() };
                SendDataBackToJSMethod(jsMethodParams, "setCategories");
            }
        }

        /// <summary>
        /// Collects the distinct non-empty GlobalSearchCategory values from every feature of every
        /// record and asks for their info. It builds a name-to-title map, where a repeated name
        /// keeps the last title. The completion action runs in every case: on failure, on success
        /// with a null result, or at once when there are no results.
        /// </summary>
        private void RequestCategoryNamesAsync(QueryTermResponse queryTerms, Action completeAction)
        {
            if (queryTerms != null && queryTerms.TotalResults > 0)
            {
                var recordsList = queryTerms.RecordView.Records;
                var categoryNames = new HashSet<string>();
                foreach (var record in recordsList)
                {
                    var fList = record.Features;
                    foreach (var feature in fList)
                    {
                        if (!string.IsNullOrEmpty(feature.GlobalSearchCategory))
                        {
                            categoryNames.Add(feature.GlobalSearchCategory);
                        }
                    }
                }

                var categoryInfoRequest = new API3GetCategoryInfoRequest();
                categoryInfoRequest.CategoryNames = categoryNames.ToList();
                categoryInfoRequest.IncludeDbids = false;

                _presenter.WorkItem.Services.Get<ISearchService>(true).GetCategoryInfoResponse(categoryInfoRequest.ToJson(),
                    (success, categoryInfoResult) =>
                    {
                        if (success)
                        {
                            if (categoryInfoResult != null)
                            {
                                var catInfoResult = categoryInfoResult as GetCategoryInfoResponse;

                                var tmpDictionary = new Dictionary<string, string>();
                                foreach (var category in catInfoResult.Categories)
                                {
                                    tmpDictionary[category.CategoryName] = category.Title;
                                }
                                lock (_sync)
                                {
                                    _searchResultsCategoriesMap = tmpDictionary;
                                }
                            }
                        }
                        else
                        {
                            GetCategoryInfoRequestFailed.Raise(this, EventArgs.Empty);
                        }
                        completeAction();
                    });
            }
            else
            {
                completeAction();
            }
        }

        /// <summary>
        /// Sends the raw results payload to "setMatchingRecords", marking the load complete, then
        /// publishes it to subscribers.
        /// </summary>
        private void LoadSearchResultsPage(object result)
        {
            var jsMethodParams = new object[] { result };
            SendDataBackToJSMethod(jsMethodParams, "setMatchingRecords", true);

            QueryTermsResponseGotten.Raise(this, new EventArgs<object>(result));
        }

        /// <summary>
        /// Uses its own token source, so searching trees does not cancel the main results query. It
        /// returns null at once, and the answer goes to "setMatchingPerson" only when the request
        /// succeeds with a result.
        /// </summary>
        public string GetMatchingPersonResult(string jsonString)
        {
            if (_queryTermsInTreesCts != null)
            {
                _queryTermsInTreesCts.Cancel();
                _queryTermsInTreesCts = null;
            }

            _queryTermsInTreesCts = new CancellationTokenSource();
            var ct = _queryTermsInTreesCts.Token;

            _presenter.WorkItem.Services.Get<ISearchService>(true).GetQueryTermsResponse(jsonString,
                (success, result) =>
                {
                    if (ct.IsCancellationRequested)
                    {
                        return;
                    }
                    if (success && result != null)
                    {
                        var jsMethodParams = new object[] { result };
                        SendDataBackToJSMethod(jsMethodParams, "setMatchingPerson");
                    }
                }); 
            return null;
        }

        /// <summary>
        /// Rotates a three-part moniker so the last part comes first: "a:b:c" becomes "c:a:b". It
        /// is then fetched as a public, unveiled record. Monikers with any other number of parts
        /// are ignored.
        /// </summary>
        public void SelectRecord(string moniker)
        {
            string[] moniker_split = moniker.Split(new Char[] { ':' });
            if (moniker_split.Length == 3)
            {
                var cdb_moniker = string.Format("{0}:{1}:{2}", moniker_split[2], moniker_split[0], moniker_split[1]);
                FetchRecord(cdb_moniker, string.Empty, true, string.Empty, false);
            }
        }

        public void SendGidForResultsDetail(string gid, string featuresGid, bool isPublic, string recordType, bool veiledFlag)
        {
            FetchRecord(gid, featuresGid, isPublic, recordType, veiledFlag);
        }

        /// <summary>
        /// Returns null when the locator service or its endpoint is unavailable.
        /// </summary>
        public Uri GetAncestrySearchUrl()
        {
            var svc = _presenter.WorkItem.Services.Get<ILocatorService>();
            if (svc == null)
            {
                return null;
            }
            var endpoint = svc.GetEndpoint(Location.FS, null);
            if (endpoint == null)
            {
                return null;
            }

            return new Uri(endpoint.Location);
        }

        /// <summary>
        /// A null personId gives the tree's home page. Otherwise showFacts chooses between the
        /// person's facts page and the person's page.
        /// </summary>
        public Uri GetUrlForPersonTree(string treeId, string personId, bool showFacts)
        {
            return personId == null ? TaldaTor.Shared.LocationConfiguration.LocationProvider.Current.GetAncestryURLForTree(treeId) 
                : showFacts ? TaldaTor.Shared.LocationConfiguration.LocationProvider.Current.GetAncestryURLForTreeAndPersonFacts(treeId, personId) 
                    : TaldaTor.Shared.LocationConfiguration.LocationProvider.Current.GetAncestryURLForTreeAndPerson(treeId, personId);
        }
        
        public Uri GetUrlForPersonHints(string treeId, string personId)
        {
            return TaldaTor.Shared.LocationConfiguration.LocationProvider.Current.GetAncestryPersonHintsWithPersonIDNoStatus(treeId, personId);
        }
        
        public Uri GetUrlForPersonHintsIgnored(string treeId, string personId)
        {
            return TaldaTor.Shared.LocationConfiguration.LocationProvider.Current.GetAncestryPersonHintsWithPersonID(treeId, personId, "Rejected");
        }

        public Uri GetCurrentPageExternalLocation()
        {
            return _currentPageUri;
        }

        /// <summary>
        /// The locator receives the UTF-8 bytes of "1,{dbId}::{recordId}". For example, dbId "5"
        /// and recordId "9" give "1,5::9". The result is null when the locator or its endpoint is
        /// missing.
        /// </summary>
        public Uri GetUrlForHistoricalRecord(string dbId, string recordId)
        {
            var tokenString = string.Format("{0},{1}::{2}", 1, dbId, recordId);
            var tokenBytes = Encoding.UTF8.GetBytes(tokenString);
            var svc = _presenter.WorkItem.Services.Get<ILocatorService>(true);
            if (svc == null)
            {
                return null;
            }
            var endpoint = svc.GetEndpoint(Location.FH, tokenBytes);
            if (endpoint == null)
            {
                return null;
            }

            return new Uri(endpoint.Location);
        }

        /// <summary>
        /// A tree person opens directly on the web, using the first and third parts parsed from
        /// featuresGid. Any other record goes to the local record page with its gid, visibility and
        /// type as JSON. That page's ControlWasInited then calls the private overload with the
        /// JSON.
        /// </summary>
        public void GoToRecordPage(string gid, string featuresGid, bool isPublic, string recordType)
        {
            if (recordType == "TreePerson")
            {
                string personId; string treeId; string databaseId;
                GidHelper.ParseRecordMoniker(featuresGid, out personId, out treeId, out databaseId);

                _presenter.Navigate(GetUrlForPersonTree(databaseId, personId, true).AbsoluteUri);
            }
            else
            {
                var recordInfo = new Dictionary<string, string>();
                recordInfo["gid"] = gid;
                recordInfo["isPublic"] = isPublic.ToString();
                recordInfo["recordType"] = recordType;
                var jsonString = JsonConvert.SerializeObject(recordInfo);

                NavigateToPageWithID(AncestrySearchPageID.AncestryRecordSearchPage, GetUrlQueryForJSONString(jsonString));
            }
        }

        /// <summary>
        /// Sets the external location from the parsed parts, passing the second and then the first.
        /// It records the gid as current before starting two requests, so both callbacks can tell
        /// whether the page is still showing this record.
        /// </summary>
        private void GoToRecordPage(string jsonString)
        {
            var recordInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString);
            var gid = recordInfo["gid"];
            var isPublic = Convert.ToBoolean(recordInfo["isPublic"]);
            var recordType = recordInfo["recordType"];

            string collectionId; string recordId; string databaseId;
            GidHelper.ParseRecordMoniker(gid, out collectionId, out recordId, out databaseId);
            _currentPageUri = GetUrlForHistoricalRecord(recordId, collectionId);

            lock (_sync)
            {
                _currentRecordGid = gid;
            }
            FetchPersonInfo(gid, isPublic, recordType);
            HandleGoToRecordPage2(gid, isPublic, recordType);
        }

        /// <summary>
        /// The extended data (result.Item1) goes to "updateRecordExtendedData" only while this gid
        /// is still the current record; a failure sends nothing.
        /// </summary>
        private void FetchPersonInfo(string gid, bool isPublic, string recordType)
        {
            var searchSvc = _presenter.WorkItem.Services.Get<ISearchService>(true);
            searchSvc.AncestrySearchService.FetchRecord(gid, (success, result) =>
                                                             {
                                                                 bool isValidPage;
                                                                 lock (_sync)
                                                                 {
                                                                     isValidPage = _currentRecordGid == gid;
                                                                 }
                                                                 if (!isValidPage)
                                                                 {
                                                                     return;
                                                                 }
                                                                 if (success)
                                                                 {
                                                                     var jsMethodParams = new object[] { result.Item1 };
                                                                     SendDataBackToJSMethod(jsMethodParams, "updateRecordExtendedData");
                                                                 }
                                                             });
        }

        /// <summary>
        /// Sends a single-document request, with parts that fail to parse becoming 0. It asks for
        /// display fields in the individual record view, collection metadata and the multi-image
        /// table of contents. Without a search service the action is never called.
        /// </summary>
        private void FetchRecordByGid(string gid, Action<bool, string> action)
        {
            API3DocumentsRequest recordsRequest = new API3DocumentsRequest();

            string collectionId; string recordId; string databaseId;
            GidHelper.ParseRecordMoniker(gid, out collectionId, out recordId, out databaseId);

            int collId = 0;
            Int32.TryParse(recordId, out collId);

            long recId = 0;
            Int64.TryParse(collectionId, out recId);

            recordsRequest.Documents = new List<Document>();
            Document documentRequest = new Document(collId, recId);
            recordsRequest.Documents.Add(documentRequest);

            var requestConfig = new RequestedFeature() { Name = "DisplayFields" };

            var configOptions = new DisplayFieldOptions();
            configOptions.DisplayView = "IndividualRecordView";
            requestConfig.Options = configOptions;

            var ic = new RequestedFeature() { Name = "IncludeCollectionMetadata" };
            var iv = new RequestedFeature() { Name = "IncludeMultiImageTOC" };

            recordsRequest.Features = new List<RequestedFeature>() { requestConfig, ic, iv };

            var searchSvc = _presenter.WorkItem.Services.Get<ISearchService>(true);
            if (searchSvc != null)
            {
                searchSvc.AncestrySearchService.GetSearchRecord(recordsRequest, action);
            }
        }

        /// <summary>
        /// Record data goes to "updateRecordData", which completes the page load, as long as the
        /// gid is still current.
        /// </summary>
        private void HandleGoToRecordPage2(string gid, bool isPublic, string recordType)
        {
            FetchRecordByGid(gid, (success, result) =>
                {
                    bool isValidPage;
                    lock (_sync)
                    {
                        isValidPage = _currentRecordGid == gid;
                    }
                    if (!isValidPage)
                    {
                        return;
                    }
                    if (success)
                    {
                        var jsMethodParams = new object[] { result };
                        SendDataBackToJSMethod(jsMethodParams, "updateRecordData", true);
                    }
                });
        }

        /// <summary>
        /// Handles each record in one of three ways: a veiled record opens the local
        /// access-restricted page, a non-public record opens the extended record page with tree
        /// scope, and a public record is fetched from the service and matched against the current
        /// hints. Asking again for the same moniker in a row does nothing.
        /// </summary>
        public void FetchRecord(string moniker, string featuresGid, bool isPublic, string recordType, bool veiledFlag)
        {
            if (_lastFetchedMoniker == moniker)
            {
                return;
            }

            _lastFetchedMoniker = moniker;

            _presenter.ShowHelpFirstTime();
            _presenter.OnFetchingRecord();

            if (veiledFlag)
            {
                var veiledUrl = SearchHTMLCreator.Instance.MakeHTMLPageAncestry(AncestrySearchPageID.AncestryAccessRestricted);
                var veiledRecord = new SearchRecord();
                veiledRecord.View = new FTM.Services.Endpoint(veiledUrl, "GET", null, null, null);
                _presenter.OnFetchedRecord(veiledRecord, null);

                Utils.InstrumentationTracer.TraceEvent(
                                           TraceEventType.Information,
                                           EventId.Research,
                                           "WebSearch.AncestryRecordFetchSuccess",
                                           null);
            }
            else if (!isPublic)
            {
                // featuresGid is preferred over the moniker when it is present. The first and
                // third parsed parts become pid and tid in the query string.
                string pid; string tid; string _;

                if (!string.IsNullOrEmpty(featuresGid))
                {
                    GidHelper.ParseRecordMoniker(featuresGid, out pid, out _, out tid);
                }
                else
                {
                    GidHelper.ParseRecordMoniker(moniker, out pid, out _, out tid);
                }

                var redirectUrl = string.Format(@"pid={0}&tid={1}&_SCOPE=Trees", pid, tid);

                var pageUri = new Uri(SearchHTMLCreator.Instance.MakeHTMLPageAncestry(AncestrySearchPageID.AncestryRecordSearchPageExtended));

                string pageUriStr = null;
                if (!string.IsNullOrEmpty(redirectUrl))
                {
                    var uriBuilder = new UriBuilder(pageUri)
                    {
                        Query = redirectUrl
                    };
                    pageUriStr = uriBuilder.Uri.AbsoluteUri;
                }
                else
                {
                    pageUriStr = pageUri.AbsoluteUri;
                }

                var resultRecord = new SearchRecord();
                resultRecord.View = new FTM.Services.Endpoint(pageUriStr, "GET", null, null, null);

                _presenter.OnFetchedRecord(resultRecord, null);

                Utils.InstrumentationTracer.TraceEvent(
                                           TraceEventType.Information,
                                           EventId.Research,
                                           "WebSearch.AncestryRecordFetchSuccess",
                                           null);
            }
            else
            {
                var svc = _presenter.WorkItem.Services.Get<ISearchService>(true);
                if (_fetchRecordCts != null)
                {
                    _fetchRecordCts.Cancel();
                    _fetchRecordCts = null;
                }

                _fetchRecordCts = new CancellationTokenSource();
                var ct = _fetchRecordCts.Token;

                // The result tuple holds the record JSON (Item1), the parsed record (Item2), the
                // record handed to the presenter (Item3) and the full hint id used for matching
                // (Item4).
                svc.AncestrySearchService.FetchRecord(moniker, (success, result) =>
                {
                    if (ct.IsCancellationRequested)
                    {
                        return;
                    }
                    if (success)
                    {
                        Match selectedHint = null;
                        string fullHintId = result.Item4;
                        Match[] matches = null;

                        lock (_sync)
                        {
                            _fetchRecordResultJson = result.Item1;
                            _fetchRecordResult = result.Item2;
                            if (_currentHints != null)
                            {
                                matches = _currentHints.Matches;
                            }
                        }

                        // Finds the hint that the fetched record belongs to by comparing database
                        // ids and person ids with each match's moniker. The first match that
                        // agrees on both is selected, and none is selected when no match agrees.
                        if (matches != null)
                        {
                            string fetchHintCDBID;
                            string fetchHintPersonID;
                            string fetchHintTreeId;
                            GidHelper.ParseRecordMoniker(fullHintId, out fetchHintCDBID, out fetchHintPersonID, out fetchHintTreeId);
                            long fetchHintCDBIDParsedValue;
                            bool fetchHintCDBIDParsed = Int64.TryParse(fetchHintCDBID, out fetchHintCDBIDParsedValue);

                            foreach (var match in matches)
                            {
                                string currentHintCDBID;
                                string currentHintPersonId;
                                GidHelper.ParseHintMatchMoniker(match.Moniker, out currentHintCDBID, out currentHintPersonId);
                                long currentHintCDBIDParsedValue;
                                bool currentHintCDBIDParsed = Int64.TryParse(currentHintCDBID, out currentHintCDBIDParsedValue);

                                // Ids are equal either as strings or, when both parse as Int64,
                                // after both values are cast to int. So "0042" and "42" count as
                                // the same id.
                                if (fetchHintCDBID == currentHintCDBID || (fetchHintCDBIDParsed && currentHintCDBIDParsed && (int)fetchHintCDBIDParsedValue == (int)currentHintCDBIDParsedValue))
                                {
                                    if (fetchHintPersonID == currentHintPersonId)
                                    {
                                        selectedHint = match;
                                        break;
                                    }
                                }
                            }
                        }

                        // Checked again after the matching, so a fetch superseded in the meantime
                        // does not reach the presenter.
                        if (!ct.IsCancellationRequested)
                        {
                            _presenter.OnFetchedRecord(result.Item3, selectedHint);

                            Utils.InstrumentationTracer.TraceEvent(
                                TraceEventType.Information,
                                EventId.Research,
                                "WebSearch.AncestryRecordFetchSuccess",
                                null);
                        }
                    }
                    else if (!ct.IsCancellationRequested)
                    {
                        _presenter.OnFetchRecordFailed(null);

                        Utils.InstrumentationTracer.TraceEvent(
                            TraceEventType.Error,
                            EventId.Research,
                            "WebSearch.AncestryRecordFetchErrorOccurred",
                            null);
                    }
                });
            }
        }

        /// <summary>
        /// Returns "" for a null or unknown name and before the titles for the current results have
        /// arrived.
        /// </summary>
        public string GetCategoryTitleByName(string categoryName)
        {
            var ret = "";
            lock (_sync)
            {
                if (categoryName != null)
                {
                    if (_searchResultsCategoriesMap != null && _searchResultsCategoriesMap.ContainsKey(categoryName))
                    {
                        ret = _searchResultsCategoriesMap[categoryName];
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the category JSON when it is loaded. Otherwise it returns null, starts a load,
        /// and the page later receives the list through "setCategories".
        /// </summary>
        public string GetCategories()
        {
            string ret = null;
            var needCategoriesInfo = false;
            lock (_sync)
            {
                if (_allCategoryInfo != null)
                {
                    ret = _allCategoryInfo.ToJson();
                }
                else
                {
                    needCategoriesInfo = true;
                }
            }
            if (needCategoriesInfo)
            {
                LoadAllCategoryInfo();
            }
            
            return ret;
        }

        /// <summary>
        /// Each target keeps one cached answer, reused only for identical query terms. Otherwise
        /// the method returns null and, on success, caches the counts and pushes them with the
        /// target to "setCategoriesWithCounts". A null queryTerms returns null without a request.
        /// </summary>
        public string GetCategoriesWithCounts(string queryTerms, string target)
        {
            if (queryTerms == null)
            {
                return null;
            }
            System.Tuple<string, string> hitCount;

            if (_hitCountCache.TryGetValue(target, out hitCount) && queryTerms == hitCount.Item1)
                return hitCount.Item2;
            else
            {
                var svc = _presenter.WorkItem.Services.Get<ISearchService>(true);
                svc.AncestrySearchService.GetHitCountResponse(queryTerms,
                                                              (success, result) =>
                                                              {
                                                                  if (!success || result == null)
                                                                  {
                                                                      return;
                                                                  }
                                                                  _hitCountCache[target] = new System.Tuple<string, string>(queryTerms, result);
                                                                  var jsMethodParams = new object[] { result, target };
                                                                  SendDataBackToJSMethod(jsMethodParams, "setCategoriesWithCounts");
                                                              });
                return null;
            }
        }

        /// <summary>
        /// Returns the cached metadata JSON only for the same category id, or "" if that cached
        /// metadata is null. For any other id it returns null and the metadata arrives later
        /// through "constructEditForm".
        /// </summary>
        public string GetCategorySearchFormMetadata(string categoryId)
        {
            string ret = null;
            var needMetadataRequest = false;
            lock (_sync)
            {
                if (_loadedFormMetadataId != null && _loadedFormMetadataId == categoryId)
                {
                    ret = _categoryFormMetadata != null ? _categoryFormMetadata.ToJson() : string.Empty;
                }
                else
                {
                    needMetadataRequest = true;
                }
            }

            if (needMetadataRequest)
            {
                LoadFormMetadataForCategory(categoryId);
            }
            
            return ret;
        }

        public void NewSearch()
        {
            _presenter.OnNewSearch();
        }

        /// <summary>
        /// JSON of the last public record fetch, or null before any fetch.
        /// </summary>
        public string GetPerson()
        {
            string result;
            lock (_sync)
            {
                result = _fetchRecordResultJson;
            }
            return result;
        }

        public void GoToAllResults()
        {
            _presenter.View.Browser.GoBack();
        }

        private void SendGetCollectionProviderToJs(string providerInfo)
        {
            if (providerInfo != null)
            {
                var jsMethodParams = new object[] { providerInfo };
                SendDataBackToJSMethod(jsMethodParams, "updateCollectionProvider");
            }
        }

        /// <summary>
        /// Sends {"collectionId": id} to the service and returns null. The provider info reaches
        /// the page through "updateCollectionProvider" only on success.
        /// </summary>
        public string GetCollectionProvider(string collectionId)
        {
            var indfoDict = new Dictionary<string, string>() { { "collectionId", collectionId } };
            var jsonString = JsonConvert.SerializeObject(indfoDict, Formatting.Indented);
            if (jsonString == null)
            {
                return null;
            }

            _presenter.WorkItem.Services.Get<ISearchService>(true).AncestrySearchService.GetCollectionProvider(jsonString, 
                (success, result) =>
                    {
                        if (success && result != null)
                        {
                            SendGetCollectionProviderToJs(result);
                        }
                    });
            return null;
            
        }

        /// <summary>
        /// Sends the file path of the image, not its URI string.
        /// </summary>
        private void SendImageUriToJS(Uri imageUri)
        {
            if (imageUri != null)
            {
                var jsMethodParams = new object[] { imageUri.LocalPath };
                SendDataBackToJSMethod(jsMethodParams, "updateImageSource");
            }
        }

        private void SendImagePreviewUriToJS(string imageId, string collectionId, Uri imageUri)
        {
            if (imageUri != null)
            {
                var jsMethodParams = new object[] { imageId, collectionId, imageUri.LocalPath };
                SendDataBackToJSMethod(jsMethodParams, "setImagePreview");
            }
        }

        private Uri GetImageFromCache(string imageId)
        {
            return (Uri)_imagesCache.Get(imageId);
        }

        /// <summary>
        /// Entries expire after one hour. The removal callback deletes the file behind the URI,
        /// unless it is the shared large placeholder, whenever an entry leaves the cache, whether
        /// it expired, was trimmed or was replaced.
        /// Trimming follows the same rule as AddSearchResultToCache: over 50 entries, 20% are
        /// evicted.
        /// </summary>
        private void AddImageToCache(string imageId, Uri imageUri)
        {
            CacheItemPolicy cachePolicy = new CacheItemPolicy();
            cachePolicy.AbsoluteExpiration = DateTimeOffset.Now.AddHours(1);
            cachePolicy.RemovedCallback = (arguments) => { 
                                                            var uri = (Uri)arguments.CacheItem.Value; 
                                                            if(System.IO.File.Exists(uri.LocalPath) && !string.Equals(uri.LocalPath, new Uri(SearchHTMLCreator.Instance.GetAncestryPageImage(JSAncestry404Image)).LocalPath, StringComparison.OrdinalIgnoreCase)) 
                                                            { 
                                                                System.IO.File.Delete(uri.LocalPath); 
                                                            } 
                                                         };

            lock (_sync)
            {
                const int cachetrimLimit = 50;
                var itemsToTrim = 20;
                if (_imagesCache.GetCount() > cachetrimLimit)
                {
                    _imagesCache.Trim(itemsToTrim);
                }
                _imagesCache.Add(imageId, imageUri, cachePolicy);
            }
        }

        /// <summary>
        /// Handles each descriptor in one of three ways: a cached thumbnail is sent at once, a
        /// public image has its thumbnail fetched (the placeholder is used on failure), and a
        /// non-public image gets the placeholder directly. Every outcome is cached under the
        /// descriptor key and sent with the image and collection ids, so the page can place it.
        /// </summary>
        private void LoadImagePreviewFromServer(ImageIDDescriptor[] imageIdList)
        {
            ISearchService svc = _presenter.WorkItem.Services.Get<ISearchService>(true);
            foreach (var imageId in imageIdList)
            {
                var imageKey = imageId.MakeKey();
                Uri imagePreview = GetImagePreviewFromCache(imageKey);
                if (imagePreview != null)
                {
                    SendImagePreviewUriToJS(imageId.ImageId, imageId.CollectionId, imagePreview);
                }
                else if (imageId.IsPublic)
                {
                    svc.FetchImageThumbnail(imageId.ImageId, imageId.CollectionId, (success, result) =>
                    {
                        if (!success || result == null)
                        {
                            result = new Uri(SearchHTMLCreator.Instance.GetAncestryPageImage(JSAncestry404ImageThumbnail));
                        }
                        if (result != null)
                        {
                            AddImagePreviewToCache(imageKey, result);
                            SendImagePreviewUriToJS(imageId.ImageId, imageId.CollectionId, result);
                        }
                    });
                }
                else
                {
                    var imageUri = new Uri(SearchHTMLCreator.Instance.GetAncestryPageImage(JSAncestry404ImageThumbnail));
                    AddImagePreviewToCache(imageKey, imageUri);
                    SendImagePreviewUriToJS(imageId.ImageId, imageId.CollectionId, imageUri);
                }
            }
        }

        /// <summary>
        /// Returns null when there is no thumbnails cache or the key is missing.
        /// </summary>
        private Uri GetImagePreviewFromCache(string imageId)
        {
            string imagePath = _thumbnailsCache?.GetFromCache(imageId);
            {
                if (imagePath != null)
                {
                    return new Uri(imagePath);
                }
            }
            return null;
        }

        private void AddImagePreviewToCache(string imageId, Uri imageUri)
        {
            // The shared placeholder gets a policy without the cache's file-deleting callback.
            bool isPlaceholder = string.Equals(imageUri.LocalPath, new Uri(SearchHTMLCreator.Instance.GetAncestryPageImage(JSAncestry404ImageThumbnail)).LocalPath, StringComparison.OrdinalIgnoreCase);
            _thumbnailsCache?.AddToCache(imageId, imageUri.AbsoluteUri, isPlaceholder ? new CacheItemPolicy() : null);
        }

        /// <summary>
        /// Drops the third part of the gid ("a:b:c" becomes "a:b") and finds the citation with that
        /// gid in the last fetched record. From it comes the collection id (second part of its
        /// Sgid) and its first image id. A cached thumbnail's path is returned at once. Otherwise
        /// it returns null and the thumbnail arrives later through "updateImageSource".
        /// </summary>
        public string GetImageSourceByGid(string personRecordGid)
        {
            string imageKey;
            string imageId = null;
            string jsonCollectionId = null;
            string collectionId;

            string personCitationMedia = string.Empty;

            var gidParts = personRecordGid.Split(new Char[] { ':' });
            if (gidParts.Length == 3)
            {
                personCitationMedia = string.Format("{0}:{1}", gidParts[0], gidParts[1]);
            }
            else
            {
                personCitationMedia = personRecordGid;
            }

            foreach (var cit in _fetchRecordResult.Container.Citations)
            {
                if (cit.Gid.V == personCitationMedia)
                {
                    gidParts = cit.Sgid.V.Split(new Char[] { ':' });
                    if (gidParts.Length > 1)
                    {
                        jsonCollectionId = gidParts[1];
                    }

                    if (cit.Iids != null && cit.Iids.Count > 0)
                    {
                        imageId = cit.Iids[0];
                    }
                    break;
                }
            }

            if (!string.IsNullOrEmpty(imageId) && !string.IsNullOrEmpty(jsonCollectionId))
            {
                collectionId = jsonCollectionId;

                var imageIdDescriptor = new ImageIDDescriptor(imageId, collectionId, true);

                imageKey = imageIdDescriptor.MakeKey();
                Uri imagePreview = GetImagePreviewFromCache(imageKey);
                if (imagePreview != null)
                {
                    return imagePreview.AbsolutePath;
                }

                ISearchService svc = _presenter.WorkItem.Services.Get<ISearchService>(true);
                svc.FetchImageThumbnail(imageIdDescriptor.ImageId, imageIdDescriptor.CollectionId, (success, result) =>
                {
                    if (!success || result == null)
                    {
                        result = new Uri(SearchHTMLCreator.Instance.GetAncestryPageImage(JSAncestry404ImageThumbnail));
                    }
                    if (result != null)
                    {
                        AddImagePreviewToCache(imageKey, result);
                        SendImageUriToJS(result);
                    }
                });
            }

            return null;            
        }

        /// <summary>
        /// Expects a JSON array of ImageIDDescriptor objects; each preview is delivered separately
        /// through "setImagePreview".
        /// </summary>
        public void GetImageUrlsByIds(string imageGidListJson)
        {
            ImageIDDescriptor[] imageIdList = JsonConvert.DeserializeObject<ImageIDDescriptor[]>(imageGidListJson);
            LoadImagePreviewFromServer(imageIdList);            
        }

        #region Search Filters Categoryies
        public void SetInitialCategorySet(string categorySet)
        {
            lock (_sync)
            {
            }
        }

        /// <summary>
        /// Falls back to "{}" so the script always gets parseable JSON.
        /// </summary>
        public string GetInitialCategorySet()
        {
            string ret;
            lock (_sync)
            {
                ret = _categorySet ?? "{}";
            }

            return ret;
        }
        #endregion

        #region Place Comliting
        
        private void SendUpdateCompletionListToJS(string placeList, string completionPrefix)
        {
            if (placeList != null)
            {
                var jsMethodParams = new object[] { placeList, completionPrefix };
                SendDataBackToJSMethod(jsMethodParams, "updatePlaceAutocompleteList");
            }
        }

        public void ResetInFilePlaceList()
        {
            if (_completionProvider != null)
            {
                _completionProvider.ResetInFilePlaceList();
            }
        }

        /// <summary>
        /// Returns null at once in every case. Suggestions are produced only when the fast-fields
        /// setting for places is on. The provider is created once, and its data service is
        /// refreshed on every call. Each list is pushed to "updatePlaceAutocompleteList" together
        /// with the prefix that the provider's callback reports.
        /// </summary>
        public string GetPlaceSuggestions(string uncompletedString)
        {
            if (!FTM.Shared.Settings.Default.DisplayFastFieldsForPlaces)
            {
                return null;
            }

            //get auto complete place list
            if (_completionProvider == null)
            {
                _completionProvider = new PlaceComplitionProvider();
            }
            if (_completionProvider != null)
            {
                _completionProvider.DataService = _presenter.DataManager;

                _completionProvider.GetPlaceSuggestions(uncompletedString, FTM.Shared.Settings.Default.UsePlaceAuthority,
                    (resultList, uncompletedString2) =>
                    {
                        string placesListJson = JsonConvert.SerializeObject(resultList, Formatting.Indented);
                        SendUpdateCompletionListToJS(placesListJson, uncompletedString2);        
                    });
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Returns "" instead of null when no hint records are stored.
        /// </summary>
        public string GetHintsResults()
        {
            string hintsResults;
            lock (_sync)
            {
                hintsResults = _queryTermsResultJson != null ? _queryTermsResultJson : string.Empty;
            }
            return hintsResults;
        }

        /// <summary>
        /// Returns "" until DisplayHints has stored a person.
        /// </summary>
        public string GetSearchNameHints()
        {
            string nameParam = string.Empty;
            lock (_sync)
            {
                if (_hintPerson != null)
                {
                    nameParam = _hintPerson.Name.ToString();
                }
            }
            return nameParam;
        }

        public void GetMoreResultsPossibleMatches()
        {
            _presenter.OnNewSearch();
        }

        /// <summary>
        /// Shows "Ignored records" when the first hint match has Rejected status or ignored hints
        /// are being processed, and "Possible matches" otherwise.
        /// </summary>
        public string GetPageTitle()
        {
            string pageTitle = string.Empty;
            lock (_sync)
            {
                if ((_currentHints != null && _currentHints.Matches.Length > 0 && _currentHints.Matches[0].Status == MatchStatus.Rejected)
                    || _processingIgnoredHints)
                {
                    pageTitle = "Ignored records";
                }
                else
                {
                    pageTitle = "Possible matches";
                }
            }

            return pageTitle;
        }

        public void PrintPage()
        {
            _presenter.PrintSearchResults();
        }

        public void Share(string network)
        {
        }

        #endregion

        #region IAncestrySearchViewAdaptor Members

        /// <summary>
        /// Opens the web media page for the collection and image in the browser.
        /// </summary>
        public void ViewImage(string recordGid , string collectionId, string imageId)
        {
            Uri ancestrySearchUrl = TaldaTor.Shared.LocationConfiguration.LocationProvider.Current.GetAncestryURLForRecordMedia(collectionId, imageId);
            _presenter.Navigate(ancestrySearchUrl.AbsoluteUri);
        }

        /// <summary>
        /// Opens the web media page of the person's image, using the third and first parts parsed
        /// from personGid.
        /// </summary>
        public void ViewImageSimple(string recordGid, string collectionId, string imageId, string personGid)
        {
            string personId;
            string treeId;
            string databaseId;
            GidHelper.ParseRecordMoniker(personGid, out personId, out treeId, out databaseId);
            Uri ancestrySearchUrl = TaldaTor.Shared.LocationConfiguration.LocationProvider.Current.GetAncestryPersonMedia(databaseId, personId, imageId);
            _presenter.Navigate(ancestrySearchUrl.AbsoluteUri);
        }

        /// <summary>
        /// Finds a full-size image, using the fixed collection id 1093 when none is given. A null
        /// imageId reports failure. A failed fetch is replaced by the large placeholder and
        /// reported as a success, so viewers always get an image. Every image that is found is
        /// cached under the descriptor key.
        /// </summary>
        private void LoadImageFromCollection(string collectionId, string imageId, Action<bool, Uri> action)
        {
            if (collectionId == null)
            {
                collectionId = "1093";
            }
            if (imageId != null)
            {
                var image = new ImageIDDescriptor(imageId, collectionId, true);

                var key = image.MakeKey();
                Uri cachedImage = GetImageFromCache(key);
                if (cachedImage != null)
                {
                    action(true, cachedImage);
                    return;
                }

                ISearchService svc = _presenter.WorkItem.Services.Get<ISearchService>(true);
                if (image.IsPublic)
                {
                    svc.FetchImage(image.ImageId, image.CollectionId, (success, result) =>
                    {
                        if (!success || result == null)
                        {
                            result = new Uri(SearchHTMLCreator.Instance.GetAncestryPageImage(JSAncestry404Image));
                            success = true;
                        }
                        if (result != null)
                        {
                            AddImageToCache(key, result);
                        }
                        action(success, result);
                    });
                }
                else
                {
                    var uri = new Uri(SearchHTMLCreator.Instance.GetAncestryPageImage(JSAncestry404Image));
                    AddImageToCache(key, uri);
                    action(true, uri);
                }
            }
            else
            {
                action(false, null);
            }
        }

        /// <summary>
        /// Runs two requests at once from the image viewer's JSON: the record details go to
        /// "imageViewerUpdateRecordInfo", and the image goes to "imageViewerUpdateImage", which
        /// completes the load. Without an image the load is still completed.
        /// </summary>
        private void ViewImage(string jsonObj)
        {
            var viewImageParams = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonObj);
            var recordGid = viewImageParams["recordGid"];
            var collectionId = viewImageParams["collectionId"];
            var imageId = viewImageParams["imageId"];
            _currentPageUri = GetAncestrySearchUrl();

            FetchRecordByGid(recordGid, (success, result) =>
                {
                    if (success)
                    {
                        var jsMethodParams = new object[] { imageId, result };
                        SendDataBackToJSMethod(jsMethodParams, "imageViewerUpdateRecordInfo");
                    }
                });
            
            LoadImageFromCollection(collectionId, imageId, (success, image) =>
                {
                    if (success && image != null)
                    {
                        var jsMethodParams = new object[] { imageId, image.LocalPath };
                        SendDataBackToJSMethod(jsMethodParams, "imageViewerUpdateImage", true);
                    }
                    else
                    {
                        _presenter.CompletePageLoad();
                    }
                });
        }

        /// <summary>
        /// Requests every person field the viewer may show, from names and events to citations,
        /// sources, notes and media references.
        /// </summary>
        private static void InitializeGetPersonRequestOptions(API3GetPersonsRequest api3GetPersonsRequest)
        {
            api3GetPersonsRequest.Options = new GetPersonsOptions();
            api3GetPersonsRequest.Options.Fields = new List<GetPersonsOptions.FieldsEnum>();
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Gender);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Names);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Places);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Events);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Relationships);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Identifiers);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Description);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Childandparentsupport);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Spouseandchildrensupport);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.ExtendedOwnerInfo);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.MergeInformation);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.TreeHints);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.MatchingRecordHints);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.ExtendedCounts);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Vitalinformation);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Facts);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.CitationFacts);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Sources);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Citations);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Sourcereferences);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Repositories);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Notes);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.TreeUserPersonLinks);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.RelationshipEventMetadata);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.MediaRefs);
        }

        /// <summary>
        /// Fetches a tree person on a pool thread, cancelling the previous request. It keeps the
        /// citations that have a Cgid and whose second parsed part is not "1030", then fetches
        /// their media. The completion gets the raw person JSON ("{}" if there was no response) and
        /// the media ids. Errors and cancellations are swallowed.
        /// </summary>
        private void GetPersonInfo(string personGid, Action<string, IList<string>> complition)
        {
            var personGidObject = new MemberTreePersonGid(personGid);
            var api3GetPersonsRequest = new API3GetPersonsRequest();
            api3GetPersonsRequest.PersonGids = new List<MemberTreePersonGid>() { personGidObject };

            InitializeGetPersonRequestOptions(api3GetPersonsRequest);

            GenericRestServiceProvider<GetPersonsRequest> request =
                        new GenericRestServiceProvider<GetPersonsRequest>((IRestRequest)api3GetPersonsRequest, (GetPersonsRequest)api3GetPersonsRequest);

            if (_getPersonInfoCts != null)
            {
                _getPersonInfoCts.Cancel();
                _getPersonInfoCts = null;
            }

            _getPersonInfoCts = new CancellationTokenSource();
            var ct = _getPersonInfoCts.Token;
            Task.Run(() =>
                    {
                        try
                        {
                            ct.ThrowIfCancellationRequested();
                            RestResponse response = request.GetRestResponse();
                            ct.ThrowIfCancellationRequested();
                            string result = "{}";
                            HashSet<global::Sync.ATM3.Model.Gid> filteredCitationList = new HashSet<global::Sync.ATM3.Model.Gid>();
                            if (response != null)
                            {
                                result = response.Content;
                            }
                            if (result != null)
                            {
                                GetPersonsResponse getPersonResponse = JsonConvert.DeserializeObject<GetPersonsResponse>(result);
                                Person fetchedPerson = getPersonResponse.Container?.Persons?.FirstOrDefault();
                                if (fetchedPerson != null)
                                {
                                    foreach (var cit in fetchedPerson.Ep)
                                    {
                                        string tmpPersonId;
                                        string diskCollectionId;
                                        string databaseId;
                                        GidHelper.ParseRecordMoniker(cit.Gid.V != null ? cit.Gid.V : cit.Gid.Value, out tmpPersonId, out diskCollectionId, out databaseId);
                                        if (cit.Cgid != null && diskCollectionId != "1030")
                                        {
                                            filteredCitationList.Add(cit.Gid);
                                        }
                                    }
                                }
                            }
                            FetchmediaForRecords(filteredCitationList.ToList(), citationMediaIdList =>
                            {
                                if (ct.IsCancellationRequested)
                                {
                                    return;
                                }
                                    complition(result, citationMediaIdList);                                
                            });
                        }
                        catch
                        {

                        }
                    }, ct);
        }

        /// <summary>
        /// Skips any gid whose parts do not parse as numbers. The completion receives distinct
        /// "imageId:collectionId" strings: for example, image "abc" in collection "42" becomes
        /// "abc:42". A failed request gives an empty list.
        /// </summary>
        private void FetchmediaForRecords(List<Gid> recordGidList, Action<List<string>> complition)
        {
            API3DocumentsRequest recordsRequest = new API3DocumentsRequest();
            recordsRequest.Documents = new List<Document>();

            foreach (var recordGid in recordGidList)
            {
                string recordId;
                string collectionId;
                string databaseId;
                GidHelper.ParseRecordMoniker(recordGid.V != null ? recordGid.V : recordGid.Value, out recordId, out collectionId, out databaseId);

                bool validData = true;

                int collId = 0;
                if (!Int32.TryParse(collectionId, out collId))
                {
                    validData = false;
                }

                long recId = 0;
                if (!Int64.TryParse(recordId, out recId))
                {
                    validData = false;
                }

                if (validData)
                {
                    Document documentRequest = new Document(collId, recId);
                    recordsRequest.Documents.Add(documentRequest);
                }
            }

            var searchSvc = _presenter.WorkItem.Services.Get<ISearchService>(true);
            if (searchSvc != null)
            {
                searchSvc.AncestrySearchService.GetSearchRecord(recordsRequest, (success, response) =>
                {
                    HashSet<string> imageIdList = new HashSet<string>();

                    if (success)
                    {
                        if (response != null)
                        {
                            QueryTermResponse results = JsonConvert.DeserializeObject<RecordsResponse>(response);
                            var recordResult = results?.RecordView?.Records;

                            if (recordResult != null)
                            {
                                foreach (var record in recordResult)
                                {
                                    string recordId;
                                    string collectionId;
                                    string databaseId;

                                    GidHelper.ParseRecordMoniker(record.Gid.V != null ? record.Gid.V : record.Gid.Value, out recordId, out collectionId, out databaseId);

                                    string iid = null;
                                    foreach (string imageId in record.ImageIds)
                                    {
                                        iid = string.Format("{0}:{1}", imageId, collectionId);
                                        imageIdList.Add(iid);
                                    }
                                }
                            }
                        }
                    }
                    complition(imageIdList.ToList());

                });
            }
        }

        /// <summary>
        /// The "attachedTo" value names the person the image belongs to. The image load and, when
        /// that value is present, the person info load run side by side and reply to separate
        /// script functions.
        /// </summary>
        private void ViewImageSimple(string jsonObj)
        {
            var viewImageParams = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonObj);
            var recordGid = viewImageParams["recordGid"];
            var collectionId = viewImageParams["collectionId"];
            var imageId = viewImageParams["imageId"];
            var personGid = viewImageParams["attachedTo"];
            _currentPageUri = GetAncestrySearchUrl();

            LoadImageFromCollection(collectionId, imageId, (success, image) =>
                {
                    if (success && image != null)
                    {
                        var jsMethodParams = new object[] { imageId, image.LocalPath };
                        SendDataBackToJSMethod(jsMethodParams, "imageViewerUpdateImage", true);
                    }
                    else
                    {
                        _presenter.CompletePageLoad();
                    }
                });

            if (!string.IsNullOrEmpty(personGid))
            {
                GetPersonInfo(personGid, (personInfo, citationMediaList) => 
                                        {
                                            var media = JsonConvert.SerializeObject(citationMediaList);
                                            var jsMethodParams = new object[] { imageId, personInfo, media };
                                            SendDataBackToJSMethod(jsMethodParams, "imageViewerUpdatePersonInfo");
                                        });
            }
        }

        public void GoBackFromIV()
        {          
            _presenter.View.Browser.GoBack();
        }

        /// <summary>
        /// Always returns an empty JSON object.
        /// </summary>
        public string GetImageRects()
        {
            return "{}";
        }

        /// <summary>
        /// Unlike the viewer's first load, this reply does not complete the page load.
        /// </summary>
        public void GetFullSizeImage(string collectionId, string imageId)
        {
            LoadImageFromCollection(collectionId, imageId, (success, image) =>
                {
                    if (success && image != null)
                    {
                        var jsMethodParams = new object[] { imageId, image.LocalPath };
                        SendDataBackToJSMethod(jsMethodParams, "imageViewerUpdateImage");
                    }
                });
        }

        /// <summary>
        /// Uses the first parsed part of imageGid as the image id and the second as the collection.
        /// The reply is keyed by the whole gid so the page can match it.
        /// </summary>
        public void GetFullSizeCollectionImage(string imageGid)
        {
            string recordId;
            string collectionId;
            string databaseId;
            GidHelper.ParseRecordMoniker(imageGid, out recordId, out collectionId, out databaseId);

            LoadImageFromCollection(collectionId, recordId, (success, image) =>
                {
                    if (success && image != null)
                    {
                        var jsMethodParams = new object[] { imageGid, image.LocalPath };
                        SendDataBackToJSMethod(jsMethodParams, "imageViewerUpdateImage");
                    }
                });
        }

        /// <summary>
        /// Prefers Coid over Id as the image id and always uses collection 1093. The reply carries
        /// mp.Id, so the page can match it to the pointer it sent.
        /// </summary>
        public void GetFullSizePersonImage(string jsonMP)
        {
            if (string.IsNullOrEmpty(jsonMP))
            {
                return;
            }
            MediaPointer mp = JsonConvert.DeserializeObject<MediaPointer>(jsonMP);
            string imageId = mp.Id;
            if (mp.Coid != null)
            {
                imageId = mp.Coid;
            }
            
            LoadImageFromCollection("1093", imageId, (success, image) =>
            {
                if (success && image != null)
                {
                    var jsMethodParams = new object[] { mp.Id, image.LocalPath };
                    SendDataBackToJSMethod(jsMethodParams, "imageViewerUpdateImage");
                }
            });
           
        }
        #endregion

        #region session storage adaptor area

        /// <summary>
        /// Returns null for a null key or a key that is not stored.
        /// </summary>
        public string GetSessionStorageItem(string key)
        {
            string ret = null;
            if (key != null)
            {
                _sessionStorage.TryGetValue(key, out ret);
            }

            return ret;
        }

        /// <summary>
        /// A null value removes the key, and a non-null value stored under a null key is ignored.
        /// </summary>
        public void SetSessionStorageItem(string key, string value)
        {
            if (value == null)
            {
                _sessionStorage.Remove(key);
                return;
            }
            if (key != null)
            {
                _sessionStorage[key] = value;
            }
        }

        #endregion

        #region local storage adaptor area

        /// <summary>
        /// Reads the prefixed value from this version's subkey in the 32-bit view of the current
        /// user's registry, defaulting to "". Any registry failure returns null.
        /// </summary>
        public string GetLocalStorageItem(string key)
        {
            string ret = null;
            if (key != null)
            {
                try
                {
                    _registryAccess.OpenSubkey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32, GetJSAncestryLocalStorageSubKey());
                    var value = _registryAccess.GetKeyValue(JSAncestryLSPrefix + key, string.Empty);
                    ret = value?.ToString();
                    _registryAccess.CloseKey();
                }
                catch
                {
                    //local storage is not a required one - continue if it fails
                }
            }

            return ret;
        }

        /// <summary>
        /// The version comes from the executing assembly file's product version, as its major and
        /// minor parts joined with a dot.
        /// </summary>
        private string GetJSAncestryLocalStorageSubKey()
        {
            var type = System.Reflection.Assembly.GetExecutingAssembly().Location;
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(type);            
            var productVer = String.Format("{0}.{1}", info.ProductMajorPart, info.ProductMinorPart);
            return string.Format(JSAncestryLocalStorageSubKeyFormat, productVer);
        }

        /// <summary>
        /// A null value writes an empty string rather than deleting the value, so a later read
        /// returns "". Both branches create the subkey if it is missing and ignore registry
        /// failures.
        /// </summary>
        public void SetLocalStorageItem(string key, string value)
        {
            if (value == null)
            {
                try
                {
                    _registryAccess.CreateSubkey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32, GetJSAncestryLocalStorageSubKey());
                    _registryAccess.SetKeyValue(JSAncestryLSPrefix + key, "", Microsoft.Win32.RegistryValueKind.String);
                    _registryAccess.CloseKey();
                }
                catch
                {
                    //local storage is not a required one - continue if it fails
                }
            }
            else if (key != null)
            {
                try
                {
                    _registryAccess.CreateSubkey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32, GetJSAncestryLocalStorageSubKey());
                    _registryAccess.SetKeyValue(JSAncestryLSPrefix + key, value, Microsoft.Win32.RegistryValueKind.String);
                    _registryAccess.CloseKey();
                }
                catch
                {
                    //local storage is not a required one - continue if it fails
                }
            }
        }

        #endregion

        #region Ad extension

        /// <summary>
        /// Opens the address outside the embedded browser.
        /// </summary>
        public void Browse(string url)
        {
            Utils.OpenUrlInBrowser(url);
        }
        #endregion

        /// <summary>
        /// Trims every cache by 100%. For the images cache this fires the removal callbacks, which
        /// delete the downloaded image files.
        /// </summary>
        ~AncestrySearchAdaptor()
        {
            _imagesCache.Trim(100);
            _requestHistory.Trim(100);
            _resultsHistory.Trim(100);
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing, removes this adaptor from its work item if one is set and disposes its
        /// memory caches.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_workItem != null)
                {
                    _workItem.Items.Remove(this);
                }
                _imagesCache.Dispose();
                _requestHistory.Dispose();
                _resultsHistory.Dispose();
            }
        }

        #endregion
    }
}
