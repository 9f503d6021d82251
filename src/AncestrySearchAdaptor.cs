/*
 * Connects script running in browser-hosted local HTML search pages to the search, hint, record
 * and image services, and hands the results back to those pages. Script calls the COM-visible
 * public members. Members that start a page store their payload in an in-memory request history
 * under a random key and navigate to a local page whose query carries only that key.
 * DocumentComplete then finds which page loaded by comparing its local path with the page built
 * for each page id, fetches the payload and starts the service calls. Callbacks push their results
 * into named script functions through SendDataBackToJSMethod, which waits for the page load to
 * finish and runs on the browser's thread. Shared state is read and written under _sync, while
 * cancellation tokens and the current record gid make late replies to superseded requests drop
 * out.
 */
using FTM.Research.BusinessEntities;
using FTM.Shared;
using FTM.Shared.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Win32;
using TaldaTor.Shared;
using InstallerLib;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using Sync.ATM3;
using Sync.ATM3.JSON;
using Sync.ATM3.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using FTM.Services.Research;
using Search = WebServiceProxies.SearchService;
using ATM3 = WebServiceProxies.API3.ServiceProvider;
using IO = System.IO;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using Web = System.Web;

namespace FTM.Research
{
    /// <summary>
    /// COM-visible with a default interface so the hosted page's script can call the public members
    /// below; most of them either return cached data at once or return null and deliver the answer
    /// later through a script callback.
    /// </summary>
    [ComVisible(true)]
    [ComDefaultInterface(typeof(FTM.Shared.JavaScriptObjects.IAncestrySearchServiceAdaptor))]
    public class AncestrySearchAdaptor : FTM.Shared.JavaScriptObjects.IAncestrySearchServiceAdaptor, FTM.Shared.JavaScriptObjects.ISearchServiceAdaptor, IDisposable
    {
        /// <summary>
        /// JSON query terms of the current search: the first item of the list stored under an "xl"
        /// key. GetRequestData returns it, and the QueryTerms page sends it as the request body.
        /// </summary>
        private string _queryData;
        /// <summary>
        /// The "xq=key" query of the search form page built by NavigateToInitialState;
        /// SaveCurrentSearchFormState rewrites the history entry behind this key.
        /// </summary>
        private string _lastSearchFormUrlQuery;
        /// <summary>
        /// Hint results parsed as records; DisplayHints sets it together with the raw JSON in the
        /// next field, and the Hints page clears it.
        /// </summary>
        private QueryTermResponse _queryTermsResult;
        private string _queryTermsResultJson;
        /// <summary>
        /// Last fetched record in parsed form; GetImageSourceByGid searches its citations, so that
        /// method needs a record fetch to have succeeded first.
        /// </summary>
        private GetPersonResponse _fetchRecordResult;
        /// <summary>
        /// Raw JSON of the same record, returned to the page by GetPerson.
        /// </summary>
        private string _fetchRecordResultJson;
        /// <summary>
        /// Category info for every category, filled lazily by the first GetCategories call; it
        /// stays null until the two-step load finishes.
        /// </summary>
        private GetCategoryInfoResponse _allCategoryInfo;
        /// <summary>
        /// Form metadata and the category id it was loaded for are written together under the lock,
        /// so GetCategorySearchFormMetadata can serve the cached copy only when the ids match.
        /// </summary>
        private SearchFormMetadataResponse _categoryFormMetadata;
        /// <summary>
        /// External web address of what the local page is showing, returned by
        /// GetCurrentPageExternalLocation; it is null when the locator has no endpoint.
        /// </summary>
        private Uri _currentPageUri;
        private string _loadedFormMetadataId;
        /// <summary>
        /// Category name to display title map for the current results, built by
        /// RequestCategoryNamesAsync and cleared whenever new search parameters are prepared.
        /// </summary>
        private Dictionary<string, string> _searchResultsCategoriesMap;
        /// <summary>
        /// Page id from the last DocumentComplete call with navigated false; it holds the enum's
        /// default value until then.
        /// </summary>
        private Search.ClientSearchServiceAPI3.AncestrySearchPageID _currentPageId;
        /// <summary>
        /// Gid of the record page now on screen; record callbacks compare against it and drop their
        /// reply once another record has replaced it.
        /// </summary>
        private string _currentRecordGid;
        private BusinessEntities.Hint _currentHints;
        private IPerson _hintPerson;
        /// <summary>
        /// Second item of the "xl" query list; GetInitialCategorySet returns it, or "{}" when null.
        /// </summary>
        private string _categorySet;
        /// <summary>
        /// Full-size image files, an hour per entry; removing an entry deletes its downloaded file
        /// unless it is the placeholder image.
        /// </summary>
        private MemoryCache _imagesCache;
        /// <summary>
        /// Thumbnail files, kept on the same terms as the full-size images but with a larger size
        /// limit.
        /// </summary>
        private MemoryCache _previewImagesCache;
        /// <summary>
        /// Payloads for page navigation keyed by GetRandomFileName; entries are stored with no
        /// expiration policy, so they leave only when trimmed or evicted.
        /// </summary>
        private MemoryCache _requestHistory;
        /// <summary>
        /// Search results JSON keyed by the exact query terms JSON, five minutes per entry.
        /// </summary>
        private MemoryCache _resultsHistory;
        /// <summary>
        /// Each of these sources guards one kind of request: starting a new request cancels the
        /// previous one, and the earlier callback then returns without acting.
        /// </summary>
        private CancellationTokenSource _getPersonInfoCts;
        private CancellationTokenSource _queryTermsCts;
        private CancellationTokenSource _queryTermsInTreesCts;
        private CancellationTokenSource _fetchRecordCts;
        /// <summary>
        /// Hit counts per script target, holding the query terms and the answer for that target;
        /// written from service callbacks and read from script calls.
        /// </summary>
        private readonly IDictionary<String, Tuple<String, String>> _hitCountCache = new ConcurrentDictionary<String, Tuple<String, String>>();
        /// <summary>
        /// Lock for the page state fields; Monitor is re-entrant, so methods that already hold it
        /// can call helpers that take it again.
        /// </summary>
        private object _sync = new Object();

        /// <summary>
        /// Registry subkey format for script local storage; {0} becomes the major.minor product
        /// version, so each version keeps its own values.
        /// </summary>
        private readonly string JSAncestryLocalStorageSubKeyFormat = @"SOFTWARE\Software GarriVik\Family Tree Maker\{0}\JSAncestryLS";
        /// <summary>
        /// Prepended to each script key to form the registry value name, e.g. key "theme" is stored
        /// as "jsLocalStorage_theme".
        /// </summary>
        private readonly string JSAncestryLSPrefix = @"jsLocalStorage_";

        /// <summary>
        /// Placeholder image file names used when an image cannot be fetched; the cache removal
        /// callbacks compare against these paths so the placeholders are never deleted.
        /// </summary>
        private readonly string JSAncestry404ImageThumbnail = "404imageThumbnail.png";
        private readonly string JSAncestry404Image = "404imageLarge.png";

        /// <summary>
        /// Query JSON handed to the search form through GetSearchData; the navigated pass of
        /// DocumentComplete clears it, and the following pass sets it from the page's "xq" entry.
        /// </summary>
        private string _searchQueryData;
        /// <summary>
        /// Script session storage held in memory for the life of this object; nothing persists it.
        /// </summary>
        private Dictionary<string, string> _sessionStorage;
        private readonly IRegistryAccess _registryAccess;
        private PlaceAuthority _pauth;


        /// <summary>
        /// Creates the four named caches and the registry helper; the presenter supplies services,
        /// the view, the browser and navigation for every other member.
        /// </summary>
        public AncestrySearchAdaptor(SearchViewPresenter presenter)
        {
            _presenter = presenter;
            _imagesCache = new MemoryCache("AncestrySearchImagesCache");
            _previewImagesCache = new MemoryCache("AncestrySearchPreviewImagesCache");
            _requestHistory = new MemoryCache("AncestryNavHistoryCache");
            _resultsHistory = new MemoryCache("AncestrySearchResultsCache");
            _sessionStorage = new Dictionary<string, string>();
            _registryAccess = RegistryAccessHelper.CreateInstance();
        }

        /// <summary>
        /// Published at WorkItem scope through the event broker; raised when a query terms request
        /// fails so subscribers can react.
        /// </summary>
        [EventPublication("QueryTermsRequestFailed", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> QueryTermsRequestFailed;

        /// <summary>
        /// Raised when loading category titles for result records fails; the page refresh still
        /// runs afterwards.
        /// </summary>
        [EventPublication("GetCategoryInfoRequestFailed", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> GetCategoryInfoRequestFailed;

        /// <summary>
        /// Carries the raw results object after it has been sent to the page.
        /// </summary>
        [EventPublication("QueryTermsResponseGotten", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<Object>> QueryTermsResponseGotten;

        #region JS Method Access

        /// <summary>
        /// Resets the search state from a query list under the lock: item 0 becomes the query data
        /// and item 1 the category set. E.g. ["{json}", "cats"] sets both; a one-item list leaves
        /// the category set null; a null or empty list leaves both null. The category map and hints
        /// are cleared so new results are not labelled with the old ones.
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

                // Runs while the page id still reads SearchForm when called on the way from the
                // form, so the form's history entry gets the query just submitted.
                SaveCurrentSearchFormState();
            }
        }

        /// <summary>
        /// Runs ahead of a navigation. Only local file pages are checked; when the target is the
        /// QueryTerms page, its parameters are loaded early so they are ready when the page's
        /// script asks for them.
        /// </summary>
        public void Navigating(Uri uri)
        {
            if (!uri.IsFile)
                return;

            // Builds the local page address for every page id; FirstOrDefault takes the first
            // whose local path matches, ignoring case.
            var urls = Enum.GetValues(typeof(Search.ClientSearchServiceAPI3.AncestrySearchPageID))
                .Cast<Search.ClientSearchServiceAPI3.AncestrySearchPageID>()
                .Select(x => new { PageId = x, PageUri = new Uri(Search.SearchHTMLCreator.Instance.MakeHTMLPageAncestry(x)) });

            var navigationInfo = urls.FirstOrDefault(x => string.Equals(x.PageUri.LocalPath, uri.LocalPath, StringComparison.OrdinalIgnoreCase));
            if (navigationInfo != null && navigationInfo.PageId == Search.ClientSearchServiceAPI3.AncestrySearchPageID.QueryTerms)
            {
                PrepeaSearchParametrs(this.GetQueryListFromUrlQuery(uri.Query));
            }
        }

        /// <summary>
        /// Handles a finished page load in two passes. With navigated true it only resets state for
        /// the page about to be shown. With navigated false it records the page id and query data,
        /// then starts the loading for that page. Pages that are not local search pages just
        /// complete the load.
        /// </summary>
        public void DocumentComplete(FTM.Shared.IMyWebBrowser browser, bool navigated)
        {
            var uri = browser.Url2;

            bool isSearchPage = false;
            Search.ClientSearchServiceAPI3.AncestrySearchPageID pageId = Search.ClientSearchServiceAPI3.AncestrySearchPageID.SearchForm;
            string urlQuery = null;
            if (uri.IsFile)
            {
                string localPath = uri.LocalPath;
                urlQuery = uri.Query;

                // The loop does not break, so if two page ids shared a path the later one would
                // win; without any match pageId keeps SearchForm but isSearchPage stays false.
                foreach (Search.ClientSearchServiceAPI3.AncestrySearchPageID pageIdRes in Enum.GetValues(typeof(Search.ClientSearchServiceAPI3.AncestrySearchPageID)))
                {
                    var pageUri = new Uri(Search.SearchHTMLCreator.Instance.MakeHTMLPageAncestry(pageIdRes));
                    if (string.Equals(pageUri.LocalPath, localPath, StringComparison.OrdinalIgnoreCase))
                    {
                        pageId = pageIdRes;
                        isSearchPage = true;
                    }
                }
            }

            string jsonString = null;
            IList<string> queryList = null;

            // Any non-search page, including external sites, needs no data from this object, so
            // the load is marked complete at once.
            if (!isSearchPage)
            {
                _presenter.CompletePageLoad();
                return;
            }
            else if (urlQuery != null)
            {
                // The QueryTerms page carries its payload as a list under "xl"; every other page
                // carries a JSON string under "xq".
                if (pageId == Search.ClientSearchServiceAPI3.AncestrySearchPageID.QueryTerms)
                {
                    queryList = this.GetQueryListFromUrlQuery(urlQuery);
                }
                else
                {
                    jsonString = this.GetJSONStringFromUrlQuery(urlQuery);
                }
            }

            if (navigated)
            {
                lock (_sync)
                {
                    // Cleared here so a script call made before the second pass cannot read the
                    // previous page's data.
                    _searchQueryData = null;
                }

                switch (pageId)
                {
                    case Search.ClientSearchServiceAPI3.AncestrySearchPageID.SearchForm:
                        break;
                    case Search.ClientSearchServiceAPI3.AncestrySearchPageID.QueryTerms:
                        this.PrepeaSearchParametrs(queryList);
                        break;
                    // Entering hints drops the search query, categories and results so none of the
                    // previous search appears beside the hints.
                    case Search.ClientSearchServiceAPI3.AncestrySearchPageID.Hints:
                        lock (_sync)
                        {
                            _queryData = null;
                            _categorySet = null;
                            _searchResultsCategoriesMap = null;
                            _queryTermsResult = null;
                        }
                        break;
                    case Search.ClientSearchServiceAPI3.AncestrySearchPageID.Person:
                    case Search.ClientSearchServiceAPI3.AncestrySearchPageID.Record:
                    case Search.ClientSearchServiceAPI3.AncestrySearchPageID.Image:
                    case Search.ClientSearchServiceAPI3.AncestrySearchPageID.ImageSimple:
                    case Search.ClientSearchServiceAPI3.AncestrySearchPageID.PersonInfo:
                    default:
                        break;
                }
                return;
            }

            // Page id and payload are published under the lock before any loading starts, so
            // script getters called during the load already see this page.
            lock (_sync)
            {
                _searchQueryData = jsonString;
                _currentPageId = pageId;
            }

            switch (pageId)
            {
                case Search.ClientSearchServiceAPI3.AncestrySearchPageID.SearchForm:
                    // Search form: point the external location at the search site, ask the page to
                    // refresh its content, then complete the load.
                    _currentPageUri = GetAncestrySearchUrl();
                    SendRefreshPageContentToJS();
                    _presenter.CompletePageLoad();
                    break;
                case Search.ClientSearchServiceAPI3.AncestrySearchPageID.QueryTerms:
                    // Uses the query data prepared by PrepeaSearchParametrs during Navigating or
                    // the navigated pass, not the URL payload.
                    string requestBody = _queryData;
                    this.SendQueryTerms(requestBody);
                    break;
                case Search.ClientSearchServiceAPI3.AncestrySearchPageID.Record:
                    this.GoToRecordPage(jsonString);
                    break;
                case Search.ClientSearchServiceAPI3.AncestrySearchPageID.Image:
                    // The load is completed here without waiting for the image; ViewImage's own
                    // callbacks report progress to the page later.
                    this.ViewImage(jsonString);
                    _presenter.CompletePageLoad();
                    break;
                case Search.ClientSearchServiceAPI3.AncestrySearchPageID.ImageSimple:
                    this.ViewImageSimple(jsonString);
                    _presenter.CompletePageLoad();
                    break;
                case Search.ClientSearchServiceAPI3.AncestrySearchPageID.Hints:
                    // HandleViewHint completes the load from its service callbacks.
                    HandleViewHint(jsonString);
                    break;
                case Search.ClientSearchServiceAPI3.AncestrySearchPageID.Person:
                default:
                    break;
            }
        }

        /// <summary>
        /// Points the form's history key at the query just submitted, so going back to the form's
        /// address shows that query instead of the one built from the selected person. It only acts
        /// while the search form is the current page and both values exist.
        /// </summary>
        private void SaveCurrentSearchFormState()
        {
            if (_currentPageId == Search.ClientSearchServiceAPI3.AncestrySearchPageID.SearchForm &&
                _lastSearchFormUrlQuery != null && _queryData != null)
            {
                UpdateJSONStringForUrlQuery(_lastSearchFormUrlQuery, _queryData);
            }
        }

        /// <summary>
        /// Builds query terms from the selected person, stores them under a new "xq" key and
        /// navigates to the search form. With no person selected the data and query are null, the
        /// form opens without a query, and GetSearchData returns "{}".
        /// </summary>
        public void NavigateToInitialState()
        {
            _searchQueryData = this.GetSearchDataPrivate();
            string urlQuery = GetUrlQueryForJSONString(_searchQueryData);
            _lastSearchFormUrlQuery = urlQuery;

            this.NavigateToPageWithID(Search.ClientSearchServiceAPI3.AncestrySearchPageID.SearchForm, urlQuery);
        }

        /// <summary>
        /// True only while the page last loaded with navigated false is the search form.
        /// </summary>
        public bool CurrentStateIsInitialState()
        {
            bool result = false;
            lock (_sync)
            {
                result = _currentPageId == Search.ClientSearchServiceAPI3.AncestrySearchPageID.SearchForm;
            }
            return result;
        }

        /// <summary>
        /// Read under the lock because DocumentComplete writes the page id.
        /// </summary>
        public Search.ClientSearchServiceAPI3.AncestrySearchPageID CurrentPageId
        {
            get
            {
                Search.ClientSearchServiceAPI3.AncestrySearchPageID result;
                lock (_sync)
                {
                    result = _currentPageId;
                }
                return result;
            }
        }

        /// <summary>
        /// Turns a page id into the local page's address and appends the query, e.g. "xq=k1" gives
        /// the page path followed by "?xq=k1"; an empty query yields the bare page address.
        /// </summary>
        private void NavigateToPageWithID(Search.ClientSearchServiceAPI3.AncestrySearchPageID pageId, string urlQuery = null)
        {
            string url = null;
            var pageUri = new Uri(Search.SearchHTMLCreator.Instance.MakeHTMLPageAncestry(pageId));
            if (!string.IsNullOrEmpty(urlQuery))
            {
                var uriBuilder = new UriBuilder(pageUri);
                uriBuilder.Query = urlQuery;

                url = uriBuilder.Uri.AbsoluteUri;
            }
            else
            {
                url = pageUri.AbsoluteUri;
            }

            _presenter.Navigate(url);
        }

        /// <summary>
        /// Puts the person's id (cast to int) and the ignored flag into JSON and opens the Hints
        /// page; HandleViewHint does the loading when that page completes.
        /// </summary>
        public void ViewHint(FTM.Research.BusinessEntities.Hint hint, IPerson person, bool ignoredHints = false)
        {
            var param = new ViewHintParams((int)person.ID, ignoredHints);
            String jsonString = param.ToJson();

            this.NavigateToPageWithID(Search.ClientSearchServiceAPI3.AncestrySearchPageID.Hints, GetUrlQueryForJSONString(jsonString));
        }

        /// <summary>
        /// Reports the number of ignored matches; a result that is not a Hint, or null, counts as
        /// 0.
        /// </summary>
        public void GetGetIgnoredHintsCountForPerson(IPerson person, Action<bool, int> action)
        {
            _presenter.WorkItem.Services.Get<ISearchService>(true).AncestryHintService.GetIgnoredHintsForPerson(
                person, (success, hintBase) =>
                {
                    var hint = hintBase as BusinessEntities.Hint;
                    action(success, hint?.Matches.Length ?? 0);
                });
        }

        /// <summary>
        /// Loads hints for the person named in the page payload. Without a current sync state it
        /// returns at once. The external location becomes the person's hints page, or its
        /// rejected-hints variant. Ignored hints show a message when there are none or the call
        /// fails; normal hints go through GetHint.
        /// </summary>
        private void HandleViewHint(string jsonString)
        {
            var param = JsonConvert.DeserializeObject<ViewHintParams>(jsonString);
            // The person is looked up by the integer id that ViewHint stored in the payload.
            var person = _presenter.DataManager.People.Get(param.PersonID);

            bool ignoredHints = param.IgnoredHints;

            var currentState = _presenter.WorkItem.Services.Get<ISyncService>(true).GetCurrentState();
            if (currentState == null)
                return;

            if (ignoredHints)
            {
                // The tree id comes from the sync state and the person id from the person's
                // external id.
                _currentPageUri = GetUrlForPersonHintsIgnored(currentState.TreeId.ToString(), person.ExternalID.ToString());
            }
            else
            {
                _currentPageUri = GetUrlForPersonHints(currentState.TreeId.ToString(), person.ExternalID.ToString());
            }

            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);
            if (searchService != null)
            {
                if (ignoredHints)
                {
                    searchService.AncestryHintService.GetIgnoredHintsForPerson(person, (success, hintBase) =>
                    {
                        if (success)
                        {
                            var hints = hintBase as BusinessEntities.Hint;
                            if (hints.Matches.Length > 0)
                            {
                                HandleViewPersonHints(person, hints);
                            }
                            else
                            {
                                _presenter.View.ShowMessage(Properties.Resources.NoIgnoredRecordsTitle, Properties.Resources.NoIgnoredRecords);
                                _presenter.CompletePageLoad();
                            }
                        }
                        else
                        {
                            _presenter.View.ShowMessage(Properties.Resources.ErrorTitle, Properties.Resources.IgnoredRecordsError);
                            _presenter.CompletePageLoad();
                        }
                    });
                }
                else
                {

                    // Asks for one hint set; member trees are included unless the setting that
                    // excludes them is on.
                    searchService.GetHint(1, person, !Shared.Settings.Default.AutoSearchExcludeMemberTrees, (success, hint) =>
                    {
                        if (success)
                        {
                            HandleViewPersonHints(person, hint as BusinessEntities.Hint);
                        }
                        else
                        {
                            _presenter.CompletePageLoad();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Collects the monikers of all matches. With no record or tree counts, or no monikers,
        /// hints are shown with empty results; otherwise the records for those monikers are fetched
        /// and passed to DisplayHints. Failure or a null result only completes the load.
        /// </summary>
        private void HandleViewPersonHints(IPerson person, BusinessEntities.Hint hints)
        {
            var monikerList = new List<string>();
            foreach (var match in hints.Matches)
            {
                monikerList.Add(match.Moniker);
            }

            if ((hints.RecordCount == 0 && hints.TreeCount == 0) || monikerList.Count == 0)
            {
                this.DisplayHints(person, hints, string.Empty);
            }
            else
            {
                var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);
                if (searchService != null)
                {
                    searchService.AncestryHintService.GetHintRecordsResponse(monikerList, (success, result) =>
                    {
                        if (success)
                        {
                            if (result != null)
                            {
                                DisplayHints(person, hints, result);
                            }
                            else
                            {
                                _presenter.CompletePageLoad();
                            }
                        }
                        else
                        {
                            _presenter.CompletePageLoad();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Stores hints, person and both forms of the results under the lock, then works from a
        /// local copy so the category request runs outside the lock.
        /// </summary>
        private void DisplayHints(IPerson person, BusinessEntities.Hint hints, string hintResults)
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

            // Load the category names for all the records.
            // When the names come back, load both the results and the person page.
            this.RequestCategoryNamesAsync(queryTerms, () =>
            {
                this.SendRefreshPageContentToJS();
            });
        }

        private string GetSearchDataPrivate()
        {
            // The selected person is read from the root work item's state; null when nothing is
            // selected.
            IPerson person = _presenter.WorkItem.RootWorkItem.State["SelectedPerson"] as IPerson;
            if (person == null)
                return null;

            return ATM3.SearchQueryTermProvider.BuildQueryTermsSearch(person);
        }

        /// <summary>
        /// Stores the JSON under a random file-style key and returns "xq=key", e.g. key
        /// "a1b2c3d4.e5f" gives "xq=a1b2c3d4.e5f". The key is opaque, so the JSON itself never
        /// appears in the page address; null input yields null.
        /// </summary>
        private string GetUrlQueryForJSONString(string jsonString)
        {
            if (jsonString == null)
                return null;

            string key = IO.Path.GetRandomFileName();
            _requestHistory.Set(key, jsonString, null);

            string urlQueryString = String.Format("xq={0}", key);
            return urlQueryString;
        }

        /// <summary>
        /// Replaces the payload behind the "xq" key in an existing query; returns false when the
        /// query is null or has no key, leaving the history untouched.
        /// </summary>
        private bool UpdateJSONStringForUrlQuery(string urlQuery, string jsonString)
        {
            if (urlQuery == null)
                return false;

            string key = Web.HttpUtility.ParseQueryString(urlQuery)["xq"];
            if (key == null || key.Length == 0)
                return false;

            _requestHistory.Set(key, jsonString, null);

            return true;
        }

        /// <summary>
        /// Reverse of GetUrlQueryForJSONString; null when the query, the key or the history entry
        /// is missing, such as after a trim.
        /// </summary>
        private string GetJSONStringFromUrlQuery(string urlQuery)
        {
            string jsonString = null;

            if (urlQuery != null)
            {
                string key = Web.HttpUtility.ParseQueryString(urlQuery)["xq"];
                if (key != null && key.Length > 0)
                {
                    jsonString = _requestHistory.Get(key, null) as string;
                }
            }

            return jsonString;
        }

        /// <summary>
        /// Same as the JSON variant but stores the whole list under an "xl" key.
        /// </summary>
        private string GetUrlQueryForQueryList(IList<string> queryList)
        {
            if (queryList == null)
                return null;

            string key = IO.Path.GetRandomFileName();
            _requestHistory.Set(key, queryList, null);

            string urlQueryString = String.Format("xl={0}", key);
            return urlQueryString;
        }

        private IList<string> GetQueryListFromUrlQuery(string urlQuery)
        {
            IList<string> queryList = null;

            if (urlQuery != null)
            {
                string key = Web.HttpUtility.ParseQueryString(urlQuery)["xl"];
                if (key != null && key.Length > 0)
                {
                    // The "as" cast makes a non-list entry come back as null.
                    queryList = _requestHistory.Get(key, null) as IList<string>;
                }
            }

            return queryList;
        }

        /// <summary>
        /// Sends arguments to a named script function. The call is deferred by the presenter until
        /// the page load is completed, then marshalled onto the browser's thread when needed.
        /// Script errors are swallowed, and with completePageLoad set the load is still marked
        /// complete afterwards.
        /// </summary>
        private void SendDataBackToJSMethod(object[] jsMethodParams, string jsMethodName, bool completePageLoad = false)
        {
            Action<SearchViewPresenter> runWhenLoadCompleted = (pr) =>
            {
                Action<string, object[]> invokeScript = (param1, param2) =>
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

                // Invoke runs the delegate on the browser control's thread and waits for it.
                if (pr.View.Browser.InvokeRequired)
                {
                    pr.View.Browser.Invoke(invokeScript, new object[] { jsMethodName, jsMethodParams });
                }
                else
                {
                    invokeScript(jsMethodName, jsMethodParams);
                }
            };

            _presenter.RunActionWhenLoadCompleted(runWhenLoadCompleted);
        }

        private void SendRefreshPageContentToJS()
        {
            // No arguments are sent; the page then pulls its data back through the getters.
            object[] scriptArguments = { };
            this.SendDataBackToJSMethod(scriptArguments, "refreshPageContent", completePageLoad: true);
        }

        public string GetSearchData()
        {
            String result;
            lock (_sync)
            {
                // The page always receives JSON; "{}" stands in when there is no query.
                result = _searchQueryData != null ? _searchQueryData : "{}";
            }
            return result;
        }

        /// <summary>
        /// Picks the language id in order: the settings value, then the installer's registry entry
        /// when the setting is -1. An exception, including a code that does not convert, leaves -1,
        /// which the finally block replaces.
        /// </summary>
        public string GetLocalization()
        {
            int lcid = -1;
            try
            {
                lcid = Shared.Settings.Default.LanguageLCID;

                if (lcid == -1)
                {
                    var config = InstallerLib.RegistryManager.Default.GetFTMInstallEntry(false);
                    lcid = Convert.ToInt32(config.LanguageCode);
                }
            }
            catch { }
            finally
            {
                if (lcid == -1)
                {
                    // Default to English (United States)
                    lcid = 1033;
                }
            }

            return lcid.ToString();
        }

        public string GetLocalizedHost()
        {
            return Shared.Utils.GetLocalizedAncestryHost();
        }

        /// <summary>
        /// Read under the lock because navigation can reset it.
        /// </summary>
        public string GetRequestData()
        {
            String requestData;
            lock (_sync)
            {
                requestData = _queryData;
            }
            return requestData;
        }

        /// <summary>
        /// Stores the query JSON and the filter (null becomes empty, so the list always has two
        /// items) under a new "xl" key. If credentials cannot be refreshed it shows the login. When
        /// the user is logged in it opens the QueryTerms page with that key; otherwise it starts a
        /// new search instead.
        /// </summary>
        public void SendSearchData(String jsonString, String filterCriteria)
        {
            if (filterCriteria == null)
            {
                filterCriteria = string.Empty;
            }
            string urlQuery = GetUrlQueryForQueryList(new List<string> { jsonString, filterCriteria });

            if (!WebServiceProxies.FTMSecurity.UpdateCredentialsWithCurrentContext())
            {
                WebServiceProxies.FTMSecurity.EnableLoginDialog();
                WebServiceProxies.FTMSecurity.Login(false);
            }

            if (WebServiceProxies.FTMSecurity.IsLoggedIn)
            {
                this.NavigateToPageWithID(Search.ClientSearchServiceAPI3.AncestrySearchPageID.QueryTerms, urlQuery);
            }
            else
            {
                _presenter.OnNewSearch();
            }
        }

        /// <summary>
        /// Runs a search. A result cached for the same query JSON is shown at once. Otherwise any
        /// earlier search is cancelled and the service is called. Success caches and shows the
        /// result, a null result only completes the load, and failure raises
        /// QueryTermsRequestFailed and completes the load.
        /// </summary>
        public void SendQueryTerms(String jsonQueryTerms)
        {
            string cachedResult = null;
            // The external location is set before the cache check, so a cached result and a fresh
            // one report the same location.
            _currentPageUri = GetAncestrySearchUrl();

            lock (_sync)
            {
                if (jsonQueryTerms != null)
                {
                    cachedResult = _resultsHistory.Get(jsonQueryTerms, null) as string;
                }
            }

            if (cachedResult != null)
            {
                LoadSearchResultsPage(cachedResult);
                return;
            }

            if (_queryTermsCts != null)
            {
                _queryTermsCts.Cancel();
                _queryTermsCts = null;
            }
            _queryTermsCts = new CancellationTokenSource();
            var ct = _queryTermsCts.Token;

            var context = SynchronizationContext.Current;

            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);
            searchService.GetQueryTermsResponse(jsonQueryTerms,
                (success, result) =>
                {
                    // A reply from a superseded search returns here, before it can be cached.
                    if (ct.IsCancellationRequested)
                        return;

                    if (success)
                    {
                        if (result != null)
                        {
                            lock (_sync)
                            {
                                AddSearchResultToCache(jsonQueryTerms, result);
                            }
                        }
                    }

                    // Checked again because cancellation can happen while the result is being
                    // cached; the cached copy is kept either way.
                    if (ct.IsCancellationRequested)
                        return;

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
                        this.QueryTermsRequestFailed.Raise(this, EventArgs.Empty);
                        _presenter.CompletePageLoad();
                    }
                });
        }

        /// <summary>
        /// Entries expire five minutes after being added. Once the cache holds more than 50 items,
        /// Trim(20) removes about 20 percent, e.g. 51 items lose about 10. Add does not replace an
        /// entry already stored under the same query.
        /// </summary>
        private void AddSearchResultToCache(string request, string result)
        {
            var cip = new CacheItemPolicy();
            cip.AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(5);

            lock (_sync)
            {
                if (_resultsHistory.GetCount() > 50)
                {
                    _resultsHistory.Trim(20);
                }
                _resultsHistory.Add(request, result, cip);
            }
        }

        /// <summary>
        /// Requests the search form metadata for a category. On success it stores the metadata and
        /// the id together and sends the JSON to constructEditForm; on failure nothing is stored,
        /// so the next request for the category asks again.
        /// </summary>
        private void LoadFormMetadataForCategory(string filterCategoryId)
        {
            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);

            var formMetadataRequest = new CategorySearchFormMetadataRequest(null, null, null, null) { Category = filterCategoryId };
            searchService.AncestrySearchService.GetSearchFormMetadataResponse(formMetadataRequest, (success, result) =>
            {
                if (success && result != null)
                {
                    lock (_sync)
                    {
                        _categoryFormMetadata = (SearchFormMetadataResponse)result;
                        _loadedFormMetadataId = filterCategoryId;
                    }
                    this.SendCategoryFormMetadataToJS((SearchFormMetadataResponse)result);

                }
            });
        }

        private void SendCategoryFormMetadataToJS(SearchFormMetadataResponse metadataResponse)
        {
            //*** this is called when loading of metadata is completed

            if (metadataResponse != null)
            {
                // The whole metadata object goes as one JSON string argument.
                var scriptArguments = new object[] { metadataResponse.ToJson() };
                this.SendDataBackToJSMethod(scriptArguments, "constructEditForm");
            }
        }

        /// <summary>
        /// Two chained requests: all category names, then their info without database ids. On
        /// success the info is stored and sent to setCategories. A failure at either step leaves
        /// the field null, so the next GetCategories call starts over.
        /// </summary>
        private void LoadAllCategoryInfo()
        {
            var svc = _presenter.WorkItem.Services.Get<ISearchService>(true);

            svc.AncestrySearchService.GetAllCategories((success, categoryNamesResult) =>
            {
                if (success && categoryNamesResult != null)
                {
                    var request = new GetCategoryInfoRequest();
                    request.CategoryNames = categoryNamesResult.CategoryNames;
                    request.IncludeDbids = false;

                    svc.GetCategoryInfoResponse(request.ToJson(), (success2, categoryInfoResult) =>
                    {
                        if (success2 && categoryInfoResult != null)
                        {
                            GetCategoryInfoResponse info;
                            lock (_sync)
                            {
                                // The "as" cast stores null if the response is another type, and
                                // the send that follows skips a null.
                                _allCategoryInfo = categoryInfoResult as GetCategoryInfoResponse;
                                info = _allCategoryInfo;
                            }

                            this.SendAllCategoryInfoToJS(info);
                        }
                    });
                }
            });
        }

        private void SendAllCategoryInfoToJS(GetCategoryInfoResponse categoryInfo)
        {
            //*** this is called when loading of category info is completed

            if (categoryInfo != null)
            {
                var scriptArguments = new object[] { categoryInfo.ToJson() };
                this.SendDataBackToJSMethod(scriptArguments, "setCategories");
            }
        }

        /// <summary>
        /// Asks for display titles of the distinct categories used by the result records. E.g.
        /// features "A", "B", "A" request ["A", "B"]. completeAction runs on every path: no
        /// results, success or failure, so the page always refreshes.
        /// </summary>
        private void RequestCategoryNamesAsync(QueryTermResponse queryTerms, Action completeAction)
        {
            //*** request titles for each category

            if (queryTerms != null && queryTerms.TotalResults > 0)
            {
                var records = queryTerms.RecordView.Records;

                var categoryNames = new HashSet<string>();
                foreach (var record in records)
                {
                    foreach (var feature in record.Features)
                    {
                        if (!string.IsNullOrEmpty(feature.GlobalSearchCategory))
                        {
                            categoryNames.Add(feature.GlobalSearchCategory);
                        }
                    }
                }

                var request = new API3GetCategoryInfoRequest();
                request.CategoryNames = categoryNames.ToList();
                request.IncludeDbids = false;

                _presenter.WorkItem.Services.Get<ISearchService>(true).GetCategoryInfoResponse(request.ToJson(), (success, categoryInfoResult) =>
                {
                    if (success)
                    {
                        if (categoryInfoResult != null)
                        {
                            var categoryInfo = categoryInfoResult as GetCategoryInfoResponse;
                            var categoriesMap = new Dictionary<string, string>();
                            // A repeated category name keeps the title seen last.
                            foreach (var category in categoryInfo.Categories)
                            {
                                categoriesMap[category.CategoryName] = category.Title;
                            }

                            lock (_sync)
                            {
                                _searchResultsCategoriesMap = categoriesMap;
                            }
                        }
                    }
                    else
                    {
                        // On failure the previous map stays as it was; PrepeaSearchParametrs or
                        // the hints flow may already have cleared it.
                        this.GetCategoryInfoRequestFailed.Raise(this, EventArgs.Empty);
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
        /// Passes the results unchanged to setMatchingRecords, completes the load, then raises the
        /// event with the same object.
        /// </summary>
        private void LoadSearchResultsPage(object result)
        {
            var scriptArguments = new object[] { result };
            this.SendDataBackToJSMethod(scriptArguments, "setMatchingRecords", completePageLoad: true);

            this.QueryTermsResponseGotten.Raise(this, new EventArgs<object>(result));
        }

        /// <summary>
        /// Searches for a matching person with its own cancellation source, so it never cancels the
        /// main search. It returns null at once and later sends a successful non-null result to
        /// setMatchingPerson; failures send nothing.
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

            var context = SynchronizationContext.Current;

            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);
            searchService.GetQueryTermsResponse(jsonString,
                (success, result) =>
                {
                    if (ct.IsCancellationRequested)
                        return;

                    if (success)
                    {
                        if (result != null)
                        {
                            var scriptArguments = new object[] { result };
                            this.SendDataBackToJSMethod(scriptArguments, "setMatchingPerson");
                        }
                    }
                });

            return null;
        }

        /// <summary>
        /// Reorders a three-part moniker, moving the last part to the front: "a:b:c" becomes
        /// "c:a:b". It then fetches that record as public and not veiled; monikers with any other
        /// number of parts are ignored.
        /// </summary>
        public void SelectRecord(String moniker)
        {
            string[] parts = moniker.Split(':');
            if (parts.Length == 3)
            {
                string convertedGid = string.Format("{0}:{1}:{2}", parts[2], parts[0], parts[1]);
                FetchRecord(convertedGid, string.Empty, true, string.Empty, false);
            }
        }

        public void SendGidForResultsDetail(String gid, string featuresGid, bool isPublic, string recordType, bool veiledFlag)
        {
            //*** user clicked record detail link
            //*** load record detail page

            this.FetchRecord(gid, featuresGid, isPublic, recordType, veiledFlag);
        }

        /// <summary>
        /// Null when the locator service or its endpoint is missing; callers store that null as the
        /// current external location.
        /// </summary>
        public Uri GetAncestrySearchUrl()
        {
            var locator = this._presenter.WorkItem.Services.Get<FTM.Services.ILocatorService>();
            var endpoint = locator?.GetEndpoint(FTM.Services.Location.AncestrySearchPage);
            if (endpoint == null)
                return null;

            return new Uri(endpoint.Location);
        }

        /// <summary>
        /// Without a person id it builds the tree page on the localized host's trees subdomain.
        /// With one it builds the person page on the person subdomain with path
        /// /tree/{treeId}/person/{personId}, and adds /facts when showFacts is true.
        /// </summary>
        public Uri GetUrlForPersonTree(string treeId, string personId, bool showFacts)
        {
            string url = null;
            if (personId == null)
            {
                url = "http://trees." + Shared.Utils.GetLocalizedAncestryHost() + "/tree/" + treeId;
            }
            else
            {
                url = "http://person." + Shared.Utils.GetLocalizedAncestryHost() + "/tree/" + treeId + "/person/" + personId;
                if (showFacts)
                {
                    url += "/facts";
                }
            }

            return new Uri(url);
        }

        /// <summary>
        /// Uses a fixed host rather than the localized one.
        /// </summary>
        public Uri GetUrlForPersonHints(string treeId, string personId)
        {
            return new Uri($"https://www.ancestry.com/family-tree/person/tree/{treeId}/person/{personId}/hints");
        }

        /// <summary>
        /// Same as the hints page plus a query that filters to rejected hints.
        /// </summary>
        public Uri GetUrlForPersonHintsIgnored(string treeId, string personId)
        {
            return new Uri($"https://www.ancestry.com/family-tree/person/tree/{treeId}/person/{personId}/hints?Hints.hintStatus=Rejected");
        }

        public Uri GetCurrentPageExternalLocation()
        {
            return _currentPageUri;
        }

        /// <summary>
        /// Encodes "1,{dbId}::{recordId}" as UTF-8 for the locator, e.g. dbId "7" and recordId "9"
        /// give the text "1,7::9"; null when there is no endpoint.
        /// </summary>
        public Uri GetUrlForHistoricalRecord(string dbId, string recordId)
        {
            byte[] secureIdentifier = System.Text.Encoding.UTF8.GetBytes($"1,{dbId}::{recordId}");
            var locator = _presenter.WorkItem.Services.Get<FTM.Services.ILocatorService>(true);
            var endpoint = locator?.GetEndpoint(FTM.Services.Location.AncestrySearchRecordPage, secureIdentifier);
            if (endpoint == null)
                return null;

            return new Uri(endpoint.Location);
        }

        /// <summary>
        /// Tree person records go straight to the external person facts page, using the person and
        /// tree parts of featuresGid. Any other record type is serialized into gid, isPublic and
        /// recordType and opens the local Record page, whose load calls the private overload.
        /// </summary>
        public void GoToRecordPage(string gid, string featuresGid, bool isPublic, string recordType)
        {
            if (recordType == "TreePerson")
            {
                string treeId, personId, recordId;
                GidHelper.ParseRecordMoniker(featuresGid, out personId, out recordId, out treeId);

                this._presenter.Navigate(this.GetUrlForPersonTree(treeId, personId, showFacts: true).AbsoluteUri);
            }
            else
            {
                var parameters = new Dictionary<String, String>();
                parameters["gid"] = gid;
                parameters["isPublic"] = isPublic.ToString();
                parameters["recordType"] = recordType;

                string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(parameters);

                this.NavigateToPageWithID(Search.ClientSearchServiceAPI3.AncestrySearchPageID.Record, GetUrlQueryForJSONString(jsonString));
            }
        }

        /// <summary>
        /// Reads the three values written by the public overload, whose indexer requires each key
        /// to be present. It sets the current record gid before starting two parallel requests, so
        /// both callbacks accept results only while this record stays current. The extended data
        /// and the main record data arrive separately; only the latter completes the load.
        /// </summary>
        private void GoToRecordPage(string jsonString)
        {
            var parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<String, String>>(jsonString);

            string gid = parameters["gid"].ToString();
            // The flag was written with bool.ToString, so "True" or "False" converts back.
            var isPublic = Convert.ToBoolean(parameters["isPublic"]);
            string recordType = parameters["recordType"].ToString();

            string recordId, collectionId, personId;
            GidHelper.ParseRecordMoniker(gid, out recordId, out collectionId, out personId);

            // The collection and record parts of the gid locate the external record page.
            _currentPageUri = GetUrlForHistoricalRecord(collectionId, recordId);

            lock (_sync)
            {
                _currentRecordGid = gid;
            }

            this.FetchPersonInfo(gid, isPublic, recordType);
            this.HandleGoToRecordPage2(gid, isPublic, recordType);
        }

        private void FetchPersonInfo(string gid, bool isPublic, string recordType)
        {
            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);
            searchService.AncestrySearchService.FetchRecord(gid, (success, result) =>
                {
                    bool requestClosed = false;
                    lock (_sync)
                    {
                        requestClosed = _currentRecordGid != gid;
                    }

                    if (requestClosed)
                        return;

                    if (success)
                    {
                        // Item1 of the fetch result is the raw record JSON sent for the extended
                        // data.
                        var scriptArguments = new object[] { result.Item1 };
                        this.SendDataBackToJSMethod(scriptArguments, "updateRecordExtendedData");
                    }
                });
        }

        /// <summary>
        /// Builds a documents request for one record: the second moniker part is parsed as the int
        /// database id and the first as the long record id, each left at 0 when it does not parse.
        /// It asks for display fields in the individual record view, collection metadata and the
        /// multi-image table of contents. The action runs only if the search service exists.
        /// </summary>
        private void FetchRecordByGid(string gid, Action<bool, string> action)
        {
            string personId, recordId, treeId;
            GidHelper.ParseRecordMoniker(gid, out treeId, out personId, out recordId);

            bool isNumbers = true;
            int dbID = 0;
            if (!int.TryParse(personId, out dbID))
            {
                isNumbers = false;
            }
            long recordID = 0;
            if (!long.TryParse(treeId, out recordID))
            {
                isNumbers = false;
            }

            API3DocumentsRequest request = new API3DocumentsRequest();

            request.Documents = new List<Document>();
            var document = new Document(dbID, recordID);
            request.Documents.Add(document);

            var requestedFeatureDisplayFields = new RequestedFeature();
            requestedFeatureDisplayFields.Name = "DisplayFields";
            var displayFieldOptions = new DisplayFieldOptions();
            displayFieldOptions.DisplayView = "IndividualRecordView";
            requestedFeatureDisplayFields.Options = displayFieldOptions;

            var requestedFeatureIncludeCollectionMetadata = new RequestedFeature();
            requestedFeatureIncludeCollectionMetadata.Name = "IncludeCollectionMetadata";

            var requestedFeatureIncludeMultiImageTOC = new RequestedFeature();
            requestedFeatureIncludeMultiImageTOC.Name = "IncludeMultiImageTOC";

            request.Features = new List<RequestedFeature>() { requestedFeatureDisplayFields, requestedFeatureIncludeCollectionMetadata, requestedFeatureIncludeMultiImageTOC };

            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);

            if (searchService != null)
            {
                searchService.AncestrySearchService.GetSearchRecord(request, action);
            }
        }

        private void HandleGoToRecordPage2(string gid, bool isPublic, string recordType)
        {
            // The same stale-gid check as FetchPersonInfo, so a record the user has left is never
            // drawn.
            this.FetchRecordByGid(gid, (success, result) =>
                {
                    bool requestClosed = false;
                    lock (_sync)
                    {
                        requestClosed = _currentRecordGid != gid;
                    }

                    if (requestClosed)
                        return;

                    if (success)
                    {
                        var scriptArguments = new object[] { result };
                        this.SendDataBackToJSMethod(scriptArguments, "updateRecordData", true);
                    }
                });
        }

        /// <summary>
        /// Starts showing a record in one of three ways. Veiled records show the local
        /// MissingRecord page. Non-public tree records open the local PersonOld page with pid, tid
        /// and a Trees scope. Public records are fetched with cancellation of any earlier fetch,
        /// matched to the current hints, and passed to the presenter.
        /// </summary>
        public void FetchRecord(string moniker, string featuresGid, bool isPublic, string recordType, bool veiledFlag)
        {
            this._presenter.ShowHelpFirstTime();

            this._presenter.OnFetchingRecord();

            if (veiledFlag)
            {
                string url = Search.SearchHTMLCreator.Instance.MakeHTMLPageAncestry(Search.ClientSearchServiceAPI3.AncestrySearchPageID.MissingRecord);
                var record = new Research.BusinessEntities.SearchRecord();
                record.View = new FTM.Services.Endpoint(url, "GET");

                this._presenter.OnFetchedRecord(record, null);
                return;
            }

            // handle ancestry trees records
            if (!isPublic)
            {
                string personId, recordId, treeId;
                // The features gid is preferred when present because it identifies the tree
                // person; the moniker is used otherwise.
                if (!string.IsNullOrEmpty(featuresGid))
                {
                    GidHelper.ParseRecordMoniker(featuresGid, out personId, out recordId, out treeId);
                }
                else
                {
                    GidHelper.ParseRecordMoniker(moniker, out personId, out recordId, out treeId);
                }
                // E.g. person "34" in tree "12" gives "pid=34&tid=12&_SCOPE=Trees".
                string urlQuery = string.Format("pid={0}&tid={1}&_SCOPE=Trees", personId, treeId);

                var pageUri = new Uri(Search.SearchHTMLCreator.Instance.MakeHTMLPageAncestry(Search.ClientSearchServiceAPI3.AncestrySearchPageID.PersonOld));

                string url = null;
                if (!string.IsNullOrEmpty(urlQuery))
                {
                    var uriBuilder = new UriBuilder(pageUri);
                    uriBuilder.Query = urlQuery;

                    url = uriBuilder.Uri.AbsoluteUri;
                }
                else
                {
                    url = pageUri.AbsoluteUri;
                }

                var record = new Research.BusinessEntities.SearchRecord();
                record.View = new FTM.Services.Endpoint(url, "GET");

                this._presenter.OnFetchedRecord(record, null);
                return;
            }

            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);
            if (_fetchRecordCts != null)
            {
                _fetchRecordCts.Cancel();
                _fetchRecordCts = null;
            }
            _fetchRecordCts = new CancellationTokenSource();
            var ct = _fetchRecordCts.Token;

            searchService.AncestrySearchService.FetchRecord(moniker,
                (success, result) =>
                {
                    if (ct.IsCancellationRequested)
                        return;

                    if (success)
                    {
                        Research.BusinessEntities.Match curentHintMatch = null;
                        // Item4 is the record's gid, used to find the hint match; Item1 and Item2
                        // are the raw and parsed record, and Item3 is what the presenter shows.
                        string recordGid = result.Item4;

                        Research.BusinessEntities.Match[] hintMatches = null;
                        // Only the matches array is taken under the lock; the comparison loop runs
                        // outside it.
                        lock (_sync)
                        {
                            _fetchRecordResultJson = result.Item1;
                            _fetchRecordResult = result.Item2;

                            if (_currentHints != null)
                            {
                                hintMatches = _currentHints.Matches;
                            }
                        }

                        if (hintMatches != null)
                        {
                            string currTreeId;
                            string currPersonId;
                            string currRecordId;

                            Sync.ATM3.GidHelper.ParseRecordMoniker(recordGid, out currTreeId, out currPersonId, out currRecordId);

                            long currTreeIdAsLong;
                            bool parseRes = long.TryParse(currTreeId, out currTreeIdAsLong);

                            foreach (var match in hintMatches)
                            {
                                string hintCurrTreeId;
                                string hintCurrPersonId;

                                Sync.ATM3.GidHelper.ParseHintMatchMoniker(match.Moniker, out hintCurrTreeId, out hintCurrPersonId);

                                long hintCurrTreeIdAsLong;
                                bool hintParseRes = long.TryParse(hintCurrTreeId, out hintCurrTreeIdAsLong);

                                // Tree ids match as equal strings, or when both parse and agree in
                                // their low 32 bits: "4294967297" and "1" both cast to int 1 and
                                // match. The person ids must also be equal strings; the first such
                                // match is used.
                                if (currTreeId == hintCurrTreeId || (parseRes && hintParseRes && (int)currTreeIdAsLong == (int)hintCurrTreeIdAsLong))
                                {
                                    if (currPersonId == hintCurrPersonId)
                                    {
                                        curentHintMatch = match;
                                        break;
                                    }
                                }
                            }
                        }

                        if (!ct.IsCancellationRequested)
                        {
                            this._presenter.OnFetchedRecord(result.Item3, curentHintMatch);
                        }
                    }
                    else
                    {
                        if (!ct.IsCancellationRequested)
                        {
                            this._presenter.OnFetchRecordFailed();
                        }
                    }
                });
        }

        /// <summary>
        /// Returns "" for a null name, an unknown name or before any titles have loaded.
        /// </summary>
        public string GetCategoryTitleByName(string categoryName)
        {
            string result = "";

            lock (_sync)
            {
                if (categoryName != null &&
                    _searchResultsCategoriesMap != null &&
                    _searchResultsCategoriesMap.ContainsKey(categoryName))
                {
                    result = _searchResultsCategoriesMap[categoryName];
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the cached JSON once loaded; the first call returns null and starts the load,
        /// whose result arrives through setCategories. Calls made before the load finishes each
        /// start another load.
        /// </summary>
        public string GetCategories()
        {
            string result = null;
            bool doLoadCategories = false;

            lock (_sync)
            {
                doLoadCategories = _allCategoryInfo == null;
                if (!doLoadCategories)
                {
                    result = _allCategoryInfo.ToJson();
                }
            }

            if (doLoadCategories)
            {
                this.LoadAllCategoryInfo();
            }

            return result;
        }

        /// <summary>
        /// Returns the cached counts synchronously when the target's last query equals this one.
        /// Otherwise it returns null and, on success, stores the pair for the target and sends the
        /// counts with the target to setCategoriesWithCounts. Each target keeps only its latest
        /// query.
        /// </summary>
        public string GetCategoriesWithCounts(string queryTerms, string target)
        {
            if (queryTerms == null)
            {
                return null;
            }

            Tuple<String, String> value;
            if (_hitCountCache.TryGetValue(target, out value) && queryTerms == value.Item1)
            {
                return value.Item2;
            }

            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);

            searchService.AncestrySearchService.GetHitCountResponse(queryTerms, (success, result) =>
                {
                    if (!success || result == null)
                    {
                        return;
                    }

                    _hitCountCache[target] = new Tuple<string, string>(queryTerms, result);

                    this.SendDataBackToJSMethod(new object[] { result, target }, "setCategoriesWithCounts");
                });

            return null;
        }

        /// <summary>
        /// Serves cached metadata JSON only for the category loaded last; any other id returns null
        /// and starts a load whose reply goes to constructEditForm.
        /// </summary>
        public string GetCategorySearchFormMetadata(string categoryId)
        {
            string result = null;
            bool doLoadFormMetadata = false;

            lock (_sync)
            {
                if (_loadedFormMetadataId != null && _loadedFormMetadataId == categoryId)
                {
                    result = _categoryFormMetadata != null ? _categoryFormMetadata.ToJson() : string.Empty;
                }
                else
                {
                    doLoadFormMetadata = true;
                }
            }

            if (doLoadFormMetadata)
            {
                this.LoadFormMetadataForCategory(categoryId);
            }

            return result;
        }

        public void NewSearch()
        {
            _presenter.OnNewSearch();
        }

        /// <summary>
        /// Raw JSON from the last successful public record fetch, or null before one.
        /// </summary>
        public string GetPerson()
        {
            String result;
            lock (_sync)
            {
                result = _fetchRecordResultJson;
            }
            return result;
        }

        public void GoToAllResults()
        {
            // Returns to the results by going back in the browser's history rather than rebuilding
            // the results page.
            _presenter.View.Browser.GoBack();
        }

        private void SendGetCollectionProviderToJs(string providerInfo)
        {
            if (providerInfo != null)
            {
                var scriptArguments = new object[] { providerInfo };
                this.SendDataBackToJSMethod(scriptArguments, "updateCollectionProvider");
            }
        }

        /// <summary>
        /// Sends {"collectionId": id} as indented JSON to the provider service. It returns null at
        /// once; a successful non-null answer goes to updateCollectionProvider.
        /// </summary>
        public string GetCollectionProvider(string collectionId)
        {
            var param = new Dictionary<String, String>();
            param["collectionId"] = collectionId;

            string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(param, Newtonsoft.Json.Formatting.Indented);
            if (jsonString == null)
                return null;

            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);

            searchService.AncestrySearchService.GetCollectionProvider(jsonString, (success, result) =>
                {
                    if (success && result != null)
                    {
                        this.SendGetCollectionProviderToJs(result);
                    }
                });

            return null;
        }

        private void SendImageUriToJS(Uri imageUri)
        {
            if (imageUri != null)
            {
                // The page receives the local file path of the image, not a URI.
                var scriptArguments = new object[] { imageUri.LocalPath };
                this.SendDataBackToJSMethod(scriptArguments, "updateImageSource");
            }
        }

        private void SendImagePreviewUriToJS(string imageId, string collectionId, Uri imageUri)
        {
            if (imageUri != null)
            {
                var scriptArguments = new object[] { imageId, collectionId, imageUri.LocalPath };
                this.SendDataBackToJSMethod(scriptArguments, "setImagePreview");
            }
        }

        /// <summary>
        /// Null on a miss, an expired entry or a value that is not a Uri.
        /// </summary>
        private Uri GetImageFromCache(string imageId)
        {
            return _imagesCache.Get(imageId, null) as Uri;
        }

        /// <summary>
        /// Caches a downloaded image for one hour. When the entry is removed for any reason, such
        /// as expiry or trim, its file is deleted unless it is the shared placeholder or no longer
        /// exists. Past 50 entries the cache is trimmed by 20 percent before adding.
        /// </summary>
        private void AddImageToCache(string imageId, Uri imageUri)
        {
            var cip = new CacheItemPolicy();
            cip.AbsoluteExpiration = DateTimeOffset.Now.AddHours(1);
            // Resolved once here so the removal callback compares plain paths.
            var placeholderPath = new Uri(Search.SearchHTMLCreator.Instance.GetAncestryPageImage(JSAncestry404Image)).LocalPath;

            cip.RemovedCallback = (arguments) =>
            {
                var objectInMemoryCache = arguments.CacheItem.Value as Uri;
                if (!string.Equals(objectInMemoryCache.LocalPath, placeholderPath, StringComparison.OrdinalIgnoreCase) && IO.File.Exists(objectInMemoryCache.LocalPath))
                {
                    IO.File.Delete(objectInMemoryCache.LocalPath);
                }
            };

            lock (_sync)
            {
                if (_imagesCache.GetCount() > 50)
                {
                    _imagesCache.Trim(20);
                }
                _imagesCache.Add(imageId, imageUri, cip);
            }
        }

        /// <summary>
        /// Handles each descriptor on its own. A cached thumbnail is sent at once. A non-public
        /// image gets the placeholder without a request. A public one is fetched, with the
        /// placeholder replacing a failed or empty result. Every reply goes to setImagePreview with
        /// the image and collection ids so the page can place it.
        /// </summary>
        private void LoadImagePreviewFromServer(ImageIDDescriptor[] imageIdList)
        {
            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);

            foreach (var imageId in imageIdList)
            {
                var imageKey = imageId.MakeKey();

                var imageUriCached = GetImagePreviewFromCache(imageKey);
                if (imageUriCached != null)
                {
                    SendImagePreviewUriToJS(imageId.ImageId, imageId.CollectionId, imageUriCached);
                }
                else
                {
                    if (imageId.IsPublic)
                    {
                        searchService.FetchImageThumbnail(imageId.ImageId, imageId.CollectionId,
                            (success, result) =>
                            {
                                //*** for example, thumbnail for 80-meg census image is missing

                                if (!success || result == null)
                                {
                                    result = new Uri(Search.SearchHTMLCreator.Instance.GetAncestryPageImage(JSAncestry404ImageThumbnail));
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
                        var result = new Uri(Search.SearchHTMLCreator.Instance.GetAncestryPageImage(JSAncestry404ImageThumbnail));
                        AddImagePreviewToCache(imageKey, result);
                        SendImagePreviewUriToJS(imageId.ImageId, imageId.CollectionId, result);
                    }
                }
            }
        }

        private Uri GetImagePreviewFromCache(string imageId)
        {
            return _previewImagesCache.Get(imageId, null) as Uri;
        }

        /// <summary>
        /// Same rules as AddImageToCache, except that the threshold for trimming by 20 percent is
        /// 250 entries.
        /// </summary>
        private void AddImagePreviewToCache(string imageId, Uri imageUri)
        {
            var cip = new CacheItemPolicy();
            cip.AbsoluteExpiration = DateTimeOffset.Now.AddHours(1);
            var placeholderPath = new Uri(Search.SearchHTMLCreator.Instance.GetAncestryPageImage(JSAncestry404ImageThumbnail)).LocalPath;

            cip.RemovedCallback = (arguments) =>
            {
                var objectInMemoryCache = arguments.CacheItem.Value as Uri;
                if (!string.Equals(objectInMemoryCache.LocalPath, placeholderPath, StringComparison.OrdinalIgnoreCase) && IO.File.Exists(objectInMemoryCache.LocalPath))
                {
                    IO.File.Delete(objectInMemoryCache.LocalPath);
                }
            };

            if (_previewImagesCache.GetCount() > 250)
            {
                _previewImagesCache.Trim(20);
            }
            _previewImagesCache.Add(imageId, imageUri, cip);
        }

        /// <summary>
        /// Finds the first image of the citation whose gid matches, in the last fetched record. A
        /// three-part gid is cut to its first two parts: "a:b:c" becomes "a:b". The collection id
        /// is the second part of the citation's source gid. A cached thumbnail's path is returned
        /// at once; otherwise null is returned and the fetched or placeholder thumbnail goes to
        /// updateImageSource.
        /// </summary>
        public string GetImageSourceByGid(string personRecordGid)
        {
            string imageId = null;
            string collectionId = null;

            string recordGid = string.Empty;
            String[] citationGidElements = personRecordGid.Split(':');

            if (citationGidElements.Length == 3)
            {
                recordGid = string.Format("{0}:{1}", citationGidElements[0], citationGidElements[1]);
            }
            else
            {
                recordGid = personRecordGid;
            }
            foreach (var citation in _fetchRecordResult.Container.Citations)
            {
                if (citation.Gid.V == recordGid)
                {
                    citationGidElements = citation.Sgid.V.Split(':');
                    if (citationGidElements.Length > 1)
                    {
                        collectionId = citationGidElements[1];
                    }
                    if (citation.Iids != null && citation.Iids.Count > 0)
                    {
                        imageId = citation.Iids[0];
                    }
                    break;
                }
            }

            // Without both an image id and a collection id nothing is fetched and null is
            // returned.
            if (!string.IsNullOrEmpty(imageId) && !string.IsNullOrEmpty(collectionId))
            {
                var imageIdObject = new ImageIDDescriptor(imageId, collectionId, true);
                var imageKey = imageIdObject.MakeKey();

                var imageUriCached = GetImagePreviewFromCache(imageKey);
                if (imageUriCached != null)
                {
                    return imageUriCached.AbsolutePath;
                }
                else
                {
                    var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);
                    searchService.FetchImageThumbnail(imageIdObject.ImageId, imageIdObject.CollectionId,
                        (success, result) =>
                        {
                            //*** for example, thumbnail for 80-meg census image is missing

                            if (!success || result == null)
                            {
                                result = new Uri(Search.SearchHTMLCreator.Instance.GetAncestryPageImage(JSAncestry404ImageThumbnail));
                            }

                            if (result != null)
                            {
                                AddImagePreviewToCache(imageKey, result);
                                SendImageUriToJS(result);
                            }
                        });
                }
            }

            return null;
        }

        public void GetImageUrlsByIds(string imageGidListJson)
        {
            // Expects a JSON array of image descriptors.
            var imageGidList = JsonConvert.DeserializeObject<ImageIDDescriptor[]>(imageGidListJson);

            this.LoadImagePreviewFromServer(imageGidList);
        }

        public void SetInitialCategorySet(String categorySet)
        {
            lock (_sync)
            {
            }
        }

        /// <summary>
        /// The page always gets a string; "{}" stands in when no category set is held.
        /// </summary>
        public string GetInitialCategorySet()
        {
            String result;
            lock (_sync)
            {
                result = _categorySet != null ? _categorySet : "{}";
            }
            return result;
        }

        private void SendUpdateCompletionListToJS(string placeList, string completionPrefix)
        {
            if (placeList != null)
            {
                var scriptArguments = new object[] { placeList, completionPrefix };
                this.SendDataBackToJSMethod(scriptArguments, "updatePlaceAutocompleteList");
            }
        }

        /// <summary>
        /// Does nothing until GetPlaceSuggestions has created the provider.
        /// </summary>
        public void ResetInFilePlaceList()
        {
            if (_completionProvider != null)
            {
                _completionProvider.ResetInFilePlaceList();
            }
        }

        private PlaceComplitionProvider _completionProvider;
        /// <summary>
        /// Returns null at once when fast place fields are off. Otherwise the provider is created
        /// once and given the current data manager on every call. Suggestions arrive later at
        /// updatePlaceAutocompleteList as indented JSON, together with the prefix they answer.
        /// </summary>
        public string GetPlaceSuggestions(string uncompletedString)
        {
            if (!Shared.Settings.Default.DisplayFastFieldsForPlaces)
            {
                return null;
            }

            //*** work asynchronously and update uncompleted place list via javascript

            if (_completionProvider == null)
            {
                _completionProvider = new PlaceComplitionProvider();
            }
            if (_completionProvider != null)
            {
                _completionProvider.DataService = _presenter.DataManager;
                _completionProvider.GetPlaceSuggestions(uncompletedString, Shared.Settings.Default.UsePlaceAuthority,
                    (resultList, uncompletedString2) =>
                    {
                        string completeListToJson = JsonConvert.SerializeObject(resultList, Formatting.Indented);

                        this.SendUpdateCompletionListToJS(completeListToJson, uncompletedString2);
                    });
            }

            return null;
        }

        /// <summary>
        /// Raw hint results JSON, or "" when no hints are loaded.
        /// </summary>
        public string GetHintsResults()
        {
            String result;
            lock (_sync)
            {
                result = _queryTermsResultJson != null ? _queryTermsResultJson : string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Name of the person whose hints are shown, or "" when there is none.
        /// </summary>
        public string GetSearchNameHints()
        {
            string result = string.Empty;
            lock (_sync)
            {
                if (_hintPerson != null)
                {
                    result = _hintPerson.Name.ToString();
                }
            }

            return result;
        }

        public void GetMoreResultsPossibleMatches()
        {
            _presenter.OnNewSearch();
        }

        /// <summary>
        /// Only the first match's status decides the title; ignored hints show "Ignored records",
        /// and anything else, including no hints, shows "Possible matches".
        /// </summary>
        public string GetPageTitle()
        {
            var result = string.Empty;
            lock (_sync)
            {
                if (_currentHints != null && _currentHints.Matches.Length > 0 && _currentHints.Matches[0].Status == BusinessEntities.Match.MatchStatus.Ignore)
                {
                    result = "Ignored records";
                }
                else
                {
                    result = "Possible matches";
                }
            }

            return result;
        }

        public void PrintPage()
        {
            _presenter.PrintSearchResults();
        }

        public void Share(string network)
        {
        }

        /// <summary>
        /// Opens the external interactive image viewer at /interactive/{collectionId}/{imageId} on
        /// the localized host.
        /// </summary>
        public void ViewImage(string recordGid, string collectionId, string imageId)
        {
            string url;

            url = "https://www." + Shared.Utils.GetLocalizedAncestryHost() + "/interactive/" + collectionId + "/" + imageId;
            _presenter.Navigate(url);
        }

        /// <summary>
        /// Takes the tree and person ids from the person gid and opens the external media viewer
        /// for that image with src=em.
        /// </summary>
        public void ViewImageSimple(string recordGid, string collectionId, string imageId, string personGid)
        {
            string treeId, personId, r_id;
            Sync.ATM3.GidHelper.ParseRecordMoniker(personGid, out personId, out r_id, out treeId);
            string url;

            url = "https://www." + Shared.Utils.GetLocalizedAncestryHost() + "/mediaui-viewer/tree/" + treeId + "/person/" + personId + "/media/" + imageId + "?src=em";

            _presenter.Navigate(url);
        }

        /// <summary>
        /// Resolves an image to a local file and reports it through the action. A null collection
        /// id falls back to "1093"; a null image id reports failure with null. A cached file is
        /// reported at once. Otherwise failed or empty fetches are replaced by the placeholder
        /// image and reported as success, so viewers always show something.
        /// </summary>
        private void LoadImageFromCollection(string collectionId, string imageId, Action<bool, Uri> action)
        {
            if (collectionId == null)
            {
                collectionId = "1093";
            }

            if (imageId != null)
            {
                var imageIdObject = new ImageIDDescriptor(imageId, collectionId, true);
                var key = imageIdObject.MakeKey();

                var imageUriCached = GetImageFromCache(key);
                if (imageUriCached != null)
                {
                    action(true, imageUriCached);
                    return;
                }

                var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);

                if (imageIdObject.IsPublic)
                {
                    searchService.FetchImage(imageIdObject.ImageId, imageIdObject.CollectionId,
                        (success, result) =>
                        {
                            //*** we usualy get 404 on non-existing image, but in some cases we get empty success result
                            //*** wich is not success actualy

                            if (!success || result == null)
                            {
                                result = new Uri(Search.SearchHTMLCreator.Instance.GetAncestryPageImage(JSAncestry404Image));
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
                    var result = new Uri(Search.SearchHTMLCreator.Instance.GetAncestryPageImage(JSAncestry404Image));
                    AddImageToCache(key, result);
                    action(true, result);
                }
            }
            else
            {
                action(false, null);
            }
        }

        /// <summary>
        /// Reads recordGid, collectionId and imageId from the page payload and starts two requests
        /// in parallel. The record info goes to imageViewerUpdateRecordInfo. The image goes to
        /// imageViewerUpdateImage, which completes the load, and a failed image completes it
        /// directly.
        /// </summary>
        private void ViewImage(string jsonObj)
        {
            var parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<String, String>>(jsonObj);

            string recordGid = parameters["recordGid"];
            string collectionId = parameters["collectionId"];
            string imageId = parameters["imageId"];

            _currentPageUri = GetAncestrySearchUrl();

            //*** fetch record to render search info in image viewing

            this.FetchRecordByGid(recordGid, (success, result) =>
            {
                if (success)
                {
                    var scriptArguments = new object[] { imageId, result };
                    this.SendDataBackToJSMethod(scriptArguments, "imageViewerUpdateRecordInfo");
                }
            });

            //*** load image

            this.LoadImageFromCollection(collectionId, imageId, (success, image) =>
            {
                if (success && image != null)
                {
                    var scriptArguments = new object[] { imageId, image.LocalPath };
                    this.SendDataBackToJSMethod(scriptArguments, "imageViewerUpdateImage", true);
                }
                else
                {
                    _presenter.CompletePageLoad();
                }
            });
        }

        /// <summary>
        /// Asks for every person field listed, from names and family links to media, citations and
        /// views; the options object is replaced each time.
        /// </summary>
        private static void InitializeGetPersonRequestOptions(API3GetPersonsRequest api3GetPersonsRequest)
        {

            api3GetPersonsRequest.Options = new GetPersonsOptions(null, null, null);
            api3GetPersonsRequest.Options.Fields = new List<GetPersonsOptions.FieldsEnum>();
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Names);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.NamesFirst);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.NamesLast);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.NamesMiddle);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.NamePrefix);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.NameSuffix);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Gender);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Biography);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Living);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Family);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Parent);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Child);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Spouse);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.ChildOf);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Facts);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.EventsPerson);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Media);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Links);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Citations);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Notes);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Tags);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.Suggestions);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.FamilyView);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.PersonView);
            api3GetPersonsRequest.Options.Fields.Add(GetPersonsOptions.FieldsEnum.SearchableSummary);
        }

        /// <summary>
        /// Fetches one tree person on a worker task, cancelling any earlier request. The
        /// synchronous REST call sits between two cancellation checks. Media entries that carry a
        /// citation gid are collected and their records looked up. complition then gets the person
        /// JSON and the media ids unless the request was cancelled. Any exception, cancellation
        /// included, ends the task without calling complition.
        /// </summary>
        private void GetPersonInfo(string personGid, System.Action<string, IList<string>> complition)
        {
            if (_getPersonInfoCts != null)
            {
                _getPersonInfoCts.Cancel();
                _getPersonInfoCts = null;
            }
            _getPersonInfoCts = new CancellationTokenSource();
            var ct = _getPersonInfoCts.Token;

            Task.Run(() =>
                {
                    MemberTreePersonGid memberTreePersonGid = new MemberTreePersonGid(personGid);

                    API3GetPersonsRequest api3GetPersonsRequest = new API3GetPersonsRequest();
                    api3GetPersonsRequest.PersonGids = new List<MemberTreePersonGid>() { memberTreePersonGid };

                    InitializeGetPersonRequestOptions(api3GetPersonsRequest);

                    var requestProvider = new ATM3.GenericRestServiceProvider<GetPersonsRequest>(api3GetPersonsRequest, api3GetPersonsRequest);

                    try
                    {
                        ct.ThrowIfCancellationRequested();
                        var result = requestProvider.GetRestResponse();
                        ct.ThrowIfCancellationRequested();

                        // Starts as "{}" so a null response still yields valid JSON; a response
                        // with null content skips the parsing.
                        string resultString = "{}";
                        HashSet<Gid> citationGidList = new HashSet<Gid>();

                        if (result != null)
                        {
                            resultString = result.Content;
                        }

                        if (resultString != null)
                        {
                            var personsResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<GetPersonsResponse>(resultString);
                            var person = personsResponse?.Container?.Persons?.FirstOrDefault();
                            if (person != null)
                            {
                                foreach (var epImageInfo in person.Ep)
                                {
                                    string treeId, personId, recordId;
                                    // Uses the V form of the gid when present and falls back to
                                    // Value.
                                    GidHelper.ParseRecordMoniker(epImageInfo.Gid.V ?? epImageInfo.Gid.Value, out treeId, out personId, out recordId);

                                    if (epImageInfo.Cgid != null && personId != "1030") // we are not interested of audio here
                                    {
                                        citationGidList.Add(epImageInfo.Gid);
                                    }
                                }
                            }
                        }
                        
                        //result of running FetchmediaForRecords method was not returned here, because the method is completed
                        //after the complete method. So we placed complete action into FetchmediaForRecords method
                        
                        FetchmediaForRecords(citationGidList.ToList(), (citationMediaIdList) =>
                        {
                            if (ct.IsCancellationRequested)
                                return;

                            complition(resultString, citationMediaIdList);
                        });
                    }
                    catch
                    {                            
                    }
                }, ct);
        }

        /// <summary>
        /// Requests the records behind the citation gids, keeping only gids whose second part
        /// parses as int and first as long. Each returned image is listed as "imageId:part", e.g.
        /// images "5" and "6" on a record whose second gid part is "42" give "5:42" and "6:42". The
        /// set removes duplicates. complition runs even on failure with an empty list, but not when
        /// the search service is missing.
        /// </summary>
        private void FetchmediaForRecords(List<Gid> recordGidList, Action<List<string>> complition)
        {
            API3DocumentsRequest request = new API3DocumentsRequest();
            request.Documents = new List<Document>();

            foreach (var recordGid in recordGidList)
            {
                string treeId, personId, recordId;
                GidHelper.ParseRecordMoniker(recordGid.V != null ? recordGid.V : recordGid.Value, out treeId, out personId, out recordId);

                bool isNumbers = true;
                int dbID = 0;
                if (!int.TryParse(personId, out dbID))
                {
                    isNumbers = false;
                }
                long recordID = 0;
                if (!long.TryParse(treeId, out recordID))
                {
                    isNumbers = false;
                }
                if (isNumbers)
                {
                    var document = new Document(dbID, recordID);
                    request.Documents.Add(document);
                }
            }
            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);

            if (searchService != null)
            {
                searchService.AncestrySearchService.GetSearchRecord(request,
                    (success, response) =>
                {

                    HashSet<string> citationMediaIdList = new HashSet<string>();
                    if (success && response != null)
                    {
                        RecordsResponse recordsResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<RecordsResponse>(response);
                        var records = recordsResponse?.RecordView?.Records;

                        if (records != null)
                        {
                            foreach (var record in records)
                            {
                                string treeId, personId, recordId;
                                GidHelper.ParseRecordMoniker(record.Gid.V != null ? record.Gid.V : record.Gid.Value, out treeId, out personId, out recordId);

                                foreach (var imageId in record.ImageIds)
                                {
                                    citationMediaIdList.Add(string.Format("{0}:{1}", imageId, personId));
                                }
                            }
                        }
                    }

                    complition(citationMediaIdList.ToList());
                });
            }
        }
        
        /// <summary>
        /// Like ViewImage but without record info. When the payload names the person the image is
        /// attached to, it also fetches that person and sends the person JSON and the media id list
        /// to imageViewerUpdatePersonInfo.
        /// </summary>
        private void ViewImageSimple(string jsonObj)
        {
            var parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<String, String>>(jsonObj);

            string recordGid = parameters["recordGid"];
            string collectionId = parameters["collectionId"];
            string imageId = parameters["imageId"];
            string attachedTo = parameters["attachedTo"];

            _currentPageUri = GetAncestrySearchUrl();

            this.LoadImageFromCollection(collectionId, imageId, (success, image) =>
            {
                if (success && image != null)
                {
                    var scriptArguments = new object[] { imageId, image.LocalPath };
                    this.SendDataBackToJSMethod(scriptArguments, "imageViewerUpdateImage", true);
                }
                else
                {
                    _presenter.CompletePageLoad();
                }
            });

            if (!string.IsNullOrEmpty(attachedTo))
            {
                this.GetPersonInfo(attachedTo, (personInfo, citationMediaList) =>
                    {
                        string citationMediaIdListJson = Newtonsoft.Json.JsonConvert.SerializeObject(citationMediaList);
                        var scriptArguments = new object[] { imageId, personInfo, citationMediaIdListJson };
                        this.SendDataBackToJSMethod(scriptArguments, "imageViewerUpdatePersonInfo");
                    });
            }
        }

        public void GoBackFromIV()
        {
            _presenter.View.Browser.GoBack();
        }

        public string GetImageRects()
        {
            // Always an empty JSON object.
            return "{}";
        }

        /// <summary>
        /// Loads an image on request from the viewer; the reply does not complete a page load, and
        /// failures send nothing.
        /// </summary>
        public void GetFullSizeImage(string collectionId, string imageId)
        {
            this.LoadImageFromCollection(collectionId, imageId, (success, image) =>
            {
                if (success && image != null)
                {
                    var scriptArguments = new object[] { imageId, image.LocalPath };
                    this.SendDataBackToJSMethod(scriptArguments, "imageViewerUpdateImage");
                }
            });
        }

        public void GetFullSizeCollectionImage(string imageGid)
        {
            string collectionId, imageId, r_id;
            // Here the first gid part is the image id and the second the collection id; the reply
            // is keyed by the whole image gid.
            Sync.ATM3.GidHelper.ParseRecordMoniker(imageGid, out imageId, out collectionId, out r_id);

            this.LoadImageFromCollection(collectionId, imageId, (success, image) =>
                {
                    if (success && image != null)
                    {
                        var scriptArguments = new object[] { imageGid, image.LocalPath };
                        this.SendDataBackToJSMethod(scriptArguments, "imageViewerUpdateImage");
                    }
                });
        }

        public void GetFullSizePersonImage(string jsonMP)
        {
            if (string.IsNullOrEmpty(jsonMP))
            {
                return;
            }

            // The collection image id is used for the lookup when present, but the reply is keyed
            // by the pointer's own id so the page can match its request.
            var mp = Newtonsoft.Json.JsonConvert.DeserializeObject<MediaPointer>(jsonMP);
            var imageId = mp.Id;
            if (mp.Coid != null)
                imageId = mp.Coid;

            this.LoadImageFromCollection("1093", imageId, (success, image) =>
                {
                    if (success && image != null)
                    {
                        var scriptArguments = new object[] { mp.Id/*OriginalImageId*/, image.LocalPath };
                        this.SendDataBackToJSMethod(scriptArguments, "imageViewerUpdateImage");
                    }
                });
        }

        /// <summary>
        /// Null for a null key or a missing entry.
        /// </summary>
        public string GetSessionStorageItem(string key)
        {
            string value = null;
            if (key != null)
            {
                _sessionStorage.TryGetValue(key, out value);
            }
            return value;
        }

        /// <summary>
        /// A null value removes the key; otherwise a non-null key is stored or replaced.
        /// </summary>
        public void SetSessionStorageItem(string key, string value)
        {
            if (value == null)
            {
                _sessionStorage.Remove(key);
            }
            else if (key != null)
            {
                _sessionStorage[key] = value;
            }
        }

        /// <summary>
        /// Reads the value from the 32-bit registry view under the current user. A missing value
        /// comes back as "", while any registry error returns null.
        /// </summary>
        public string GetLocalStorageItem(string key)
        {
            string value = null;
            if (key != null)
            {
                try
                {
                    _registryAccess.OpenSubkey(RegistryHive.CurrentUser, RegistryView.Registry32, GetJSAncestryLocalStorageSubKey());
                    value = _registryAccess.GetKeyValue(JSAncestryLSPrefix + key, string.Empty).ToString();
                    _registryAccess.CloseKey();
                }
                catch { }
            }
            return value;
        }

        /// <summary>
        /// Reads the major and minor product version of this assembly's file, e.g. 24.2, and fills
        /// it into the subkey format.
        /// </summary>
        private string GetJSAncestryLocalStorageSubKey()
        {
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string productVersion = string.Format("{0}.{1}", fileVersion.ProductMajorPart, fileVersion.ProductMinorPart);
            return string.Format(this.JSAncestryLocalStorageSubKeyFormat, productVersion);
        }

        /// <summary>
        /// Creates the subkey if needed and writes the value as a string. A null value is written
        /// as "" rather than deleted, so a later read returns "". Registry errors are swallowed.
        /// </summary>
        public void SetLocalStorageItem(string key, string value)
        {
            if (value == null)
            {
                try
                {
                    _registryAccess.CreateSubkey(RegistryHive.CurrentUser, RegistryView.Registry32,
                        GetJSAncestryLocalStorageSubKey());
                    _registryAccess.SetKeyValue(JSAncestryLSPrefix + key, string.Empty, RegistryValueKind.String);
                    _registryAccess.CloseKey();
                }
                catch { }
            }
            else if (key != null)
            {
                try
                {
                    _registryAccess.CreateSubkey(RegistryHive.CurrentUser, RegistryView.Registry32,
                        GetJSAncestryLocalStorageSubKey());
                    _registryAccess.SetKeyValue(JSAncestryLSPrefix + key, value, RegistryValueKind.String);
                    _registryAccess.CloseKey();
                }
                catch { }
            }
        }

        public void Browse(string url)
        {
            // Opens the address outside the hosted browser.
            Utils.OpenUrlInBrowser(url);
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Trims every cache by 100 percent, which fires the image removal callbacks that delete
        /// downloaded files, then runs the non-disposing cleanup.
        /// </summary>
        ~AncestrySearchAdaptor()
        {
            _previewImagesCache.Trim(100);
            _imagesCache.Trim(100);
            _requestHistory.Trim(100);
            _resultsHistory.Trim(100);

            Dispose(false);
        }

        public void Dispose()
        {
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose removes this object from its work item and disposes the caches;
        /// the finalizer path does neither.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _workItem != null)
            {
                _workItem.Items.Remove(this);
            }
            if (disposing)
            {
                _imagesCache.Dispose();
                _previewImagesCache.Dispose();
                _requestHistory.Dispose();
                _resultsHistory.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Set only by the constructor; every service, view and navigation call goes through it.
        /// </summary>
        private SearchViewPresenter _presenter;

        Microsoft.Practices.CompositeUI.WorkItem _workItem;
        /// <summary>
        /// Injected by the CompositeUI container; used only so Dispose can remove this object from
        /// the work item's items.
        /// </summary>
        [ServiceDependency]
        public Microsoft.Practices.CompositeUI.WorkItem WorkItem
        {
            get
            {
                return _workItem;
            }
            set
            {
                _workItem = value;
            }
        }
    }
}
