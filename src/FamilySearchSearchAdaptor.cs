/*
 * Connects the browser's local search pages to the remote family-tree service and pushes results
 * back into page script. It works out which local page loaded and keeps each page's JSON
 * parameters in a memory cache under a random token passed as the `xq` query value. It runs name
 * searches, ID searches and hint lookups through the search and hint services. Results reach the
 * page by calling named script functions once the page has finished loading. A detail request
 * builds one Record through chained callbacks: person, parents, spouses, children, then sources,
 * with the last step handing the record to the presenter. A cancellation source lets a newer
 * detail fetch silence an older chain, and a lock guards part of the shared page and person state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using FTM.Data;
using FTM.Data.DF;
using FTM.Data.NextDB;
using FTM.Import;
using FTM.Research.BusinessEntities;
using FTM.Research.Properties;
using FTM.Services.FamilySearch;
using FTM.Shared;
using FTM.Shared.Controls.ResearchService;
using FTM.Shared.JavaScriptObjects;
using FTM.Shared.Services;
using Gx.Common;
using Gx.Conclusion;
using Gx.Fs;
using Gx.Source;
using Microsoft.Practices.CompositeUI;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.LocationConfiguration;
using Newtonsoft.Json;
using SharedFTMSecure;
using Sync.ATM3;
using WebServiceProxies.FamilySearch;
using WebServiceProxies.SearchService;
using WorkItem = Microsoft.Practices.CompositeUI.WorkItem;

namespace FTM.Research
{
    /// <summary>
    /// Visible to COM, which reaches the class through IFamilySearchSearchServiceAdaptor by
    /// default; the public Fs-prefixed members form the surface that the interface exposes.
    /// </summary>
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IFamilySearchSearchServiceAdaptor))]
    public class FamilySearchSearchAdaptor : IFamilySearchSearchServiceAdaptor, ISearchServiceAdaptor
    {
        #region Constructor Methods

        /// <summary>
        /// Every navigation, script call and service lookup goes through the presenter, so the
        /// adaptor cannot work without a presenter. Both caches and the session dictionary belong
        /// to this instance and live exactly as long as it does.
        /// </summary>
        public FamilySearchSearchAdaptor(SearchViewPresenter presenter)
        {
            _presenter = presenter;

            // Creating the caches with the default config settings
            _requestHistory = new System.Runtime.Caching.MemoryCache("FamilySearchNavHistoryCache");
            // The request cache created just above is the one GetUrlQueryForQueryString writes and
            // GetQueryStringFromUrlQuery reads. Entries added through its indexer get no expiry,
            // so they stay until trimmed or evicted under memory pressure.
            _resultsHistory = new System.Runtime.Caching.MemoryCache("FamilySearchSearchResultsCache");
            // A plain dictionary with no lock; the Fs session methods and PrepareSearchParameters
            // read and write it.
            _sessionStorage = new Dictionary<string, string>();
        }
        #endregion

        #region IFamilySearchSearchServiceAdaptor Members
        /// <summary>
        /// Runs when the browser finishes a document. Only file URLs whose local path matches one
        /// of the generated search pages count; every other page just completes the presenter's
        /// page load. With navigated true it only resets hint state and parses parameters. With
        /// navigated false it records the page and acts on it: Find completes at once, Results
        /// starts a search, and Hints starts a hint lookup. For Results and Hints the page load is
        /// completed later, when the script call goes out.
        /// </summary>
        public void DocumentComplete(IMyWebBrowser browser, bool navigated)
        {
            var url = browser.Url2;
            var isFsPageUrl = false;
            // Only a starting value. TryGetFamilySearchSearchPageId overwrites it for any file
            // URL, and for other URLs the method returns before reading it.
            var fsPageId = WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID.Find;
            var queryString = (string)null;

            if (url.IsFile)
            {
                var path = url.LocalPath;
                // Read before the page check, so the cached JSON for this page's xq token is ready
                // for both branches. The result is null when the URL has no token or the cache no
                // longer holds it.
                queryString = GetQueryStringFromUrlQuery(url.Query);
                if (TryGetFamilySearchSearchPageId(path, out fsPageId))
                    isFsPageUrl = true;
            }

            if (!isFsPageUrl)
            {
                _presenter.CompletePageLoad();
                return;
            }
            // In this branch _currentPageId is left unchanged and no script call or page-load
            // completion happens here.
            if (navigated)
            {
                lock (_sync)
                {
                    _searchQueryData = queryString;
                    // Clearing the hints person makes any pending hint callback drop its result,
                    // because that callback compares _hintsPerson with the person it was started
                    // for.
                    _hintsPerson = null;
                }
                // Refills _requestParams or _hintsParams from the cached JSON and republishes
                // _moniker to session storage.
                PrepareSearchParameters(queryString, fsPageId);
            }
            else
            {
                lock (_sync)
                {
                    _searchQueryData = queryString;
                    // _currentPageId is written only here, so CurrentPageId and
                    // CurrentStateIsInitialState describe the last page reached through this
                    // non-navigated branch.
                    _currentPageId = fsPageId;
                }
                switch (fsPageId)
                {
                    case WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID.Find:
                        // The Find page needs no data from the adaptor; the external location is
                        // set to the find-by-name page and the load completes without any script
                        // call.
                        _currentPageUri = LocationProvider.Current.FamilySearchFindByNamePageURL;
                        _presenter.CompletePageLoad();
                        break;

                    case WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID.Results:
                        // The search callbacks call the setResults script function, and that
                        // script call completes the page load. The relogin flag is true only on
                        // this path.
                        SendSearchData(true);
                        break;

                    case WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID.Hints:
                        // Receives the cached ViewHintParams JSON; HandleViewHint parses it, looks
                        // up the tree person and sends the hint results.
                        HandleViewHint(queryString);
                        break;
                }
            }
        }

        /// <summary>
        /// For Find and Results the cached JSON becomes _requestParams, or an empty dictionary when
        /// there was none, so CurrentSearchType then falls back to by-name. For Hints it becomes
        /// _hintsParams. For Unknown neither is touched. In every case the current _moniker is
        /// written to session storage under FTMHintsInitialSelectionKey.
        /// </summary>
        private void PrepareSearchParameters(string queryData, WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID fsPageId)
        {
            if (fsPageId == WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID.Find ||
                fsPageId == WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID.Results)
            {
                // Example: the cached JSON {"requestData":"...","searchType":"BYID"} yields a
                // two-entry dictionary, and CurrentSearchType returns "BYID".
                _requestParams = queryData != null ? JsonConvert.DeserializeObject<Dictionary<String, String>>(queryData) : new Dictionary<String, String>();
            }
            else if (fsPageId == WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID.Hints)
            {
                _hintsParams = JsonConvert.DeserializeObject<ViewHintParams>(queryData);
            }

            // When _moniker is null, FsSetSessionStorageItem removes the key instead of storing
            // it, so a later read of that key returns null.
            FsSetSessionStorageItem(FTMHintsInitialSelectionKey, _moniker);
        }

        /// <summary>
        /// Walks every page id except Unknown, asks SearchHTMLCreator for that page's URL and
        /// compares only its local path with the given path, ignoring case. The first match wins.
        /// On no match the out value is Unknown and the result is false. Every call builds one page
        /// URL per enum value.
        /// </summary>
        private static bool TryGetFamilySearchSearchPageId(string uriPath, out WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID fsPageId)
        {
            foreach (WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID tryFsPageId in Enum.GetValues(typeof(WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID)))
            {
                if (tryFsPageId == WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID.Unknown)
                    continue;
                // Only LocalPath is compared, so query strings on either side never affect the
                // match.
                var fsPageUriPath = new Uri(SearchHTMLCreator.Instance.MakeHTMLPageFamilySearch(tryFsPageId)).LocalPath;
                if (String.Equals(fsPageUriPath, uriPath, StringComparison.OrdinalIgnoreCase))
                {
                    fsPageId = tryFsPageId;
                    return true;
                }
            }

            // Callers must check the return value, since Unknown is also the out value on failure.
            fsPageId = WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID.Unknown;
            return false;
        }

        /// <summary>
        /// Runs for a navigation that is about to happen. Non-file URLs and unrecognized pages are
        /// ignored. A known local page has its cached parameters parsed at once, so the adaptor's
        /// request state matches the page being opened.
        /// </summary>
        public void Navigating(Uri uri)
        {
            if (!uri.IsFile)
            {
                return;
            }

            WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID fsPageId;
            if (!TryGetFamilySearchSearchPageId(uri.LocalPath, out fsPageId)) return;
            string queryData = GetQueryStringFromUrlQuery(uri.Query);

            // Same parsing as DocumentComplete's navigated branch, including the session-storage
            // write of _moniker.
            PrepareSearchParameters(queryData, fsPageId);
        }

        /// <summary>
        /// Goes to the Find page with no query. The initial-state flag lets NavigateToPageWithID
        /// skip a reload when the browser already shows that exact URL.
        /// </summary>
        public void NavigateToInitialState()
        {
            NavigateToPageWithID(WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID.Find, null, true);
        }

        /// <summary>
        /// Reflects only what DocumentComplete recorded on its non-navigated branch.
        /// </summary>
        public WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID CurrentPageId
        {
            get { return _currentPageId; }
        }

        /// <summary>
        /// Builds the local page URL, adds the xq query when one is given and asks the presenter to
        /// navigate. When a query is given it also re-reads the cached JSON and tries to parse it
        /// as ViewHintParams, whatever the target page; on failure _hintsParams keeps its old
        /// value. With navigateToInitialState set, a target equal to the browser's current URL only
        /// notifies the presenter of a person-match change and skips the reload.
        /// </summary>
        private void NavigateToPageWithID(WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID pageId, string urlQuery = null,
            bool navigateToInitialState = false)
        {
            String navigateUrl = null;
            var pageUri = new Uri(SearchHTMLCreator.Instance.MakeHTMLPageFamilySearch(pageId));
            if (!String.IsNullOrEmpty(urlQuery))
            {
                var urlBuilder = new UriBuilder(pageUri);
                // The UriBuilder Query setter adds the leading question mark itself, so "xq=token"
                // becomes "?xq=token".
                urlBuilder.Query = urlQuery;
                navigateUrl = urlBuilder.Uri.AbsoluteUri;
                try
                {
                    if (urlBuilder.Uri.IsFile)
                    {
                        // Round-trips through the built URL to read back the cache entry that
                        // GetUrlQueryForQueryString stored for this navigation.
                        var xqHintsStr = GetQueryStringFromUrlQuery(urlBuilder.Uri.Query);
                        if (!string.IsNullOrWhiteSpace(xqHintsStr))
                            _hintsParams = JsonConvert.DeserializeObject<ViewHintParams>(xqHintsStr);
                    }
                }
                catch (Exception)
                {
                    // if this doesn't work just ignore
                }
            }
            else
            {
                navigateUrl = pageUri.AbsoluteUri;
            }
            if (navigateToInitialState && !String.IsNullOrEmpty(navigateUrl))
            {
                // The null-conditionals on presenter, view and URL make a missing value fall
                // through to a normal navigation.
                if (navigateUrl.Equals(_presenter?.View?.Browser.Url?.AbsoluteUri))
                {
                    // Passing null tells the presenter that no person-match sender data is
                    // involved; the page already shown is kept as it is.
                    _presenter.OnPersonMatchChanged(this, null);
                    return;
                }
            }

            // navigateUrl is always set here, either from the builder or from the bare page URI.
            _presenter.Navigate(navigateUrl);
        }

        /// <summary>
        /// Script calls are queued until the presenter reports the page loaded, so an early call is
        /// not lost. Inside, the call is marshalled to the browser's thread when needed. Any
        /// exception from the script call is swallowed, and CompletePageLoad still runs when
        /// completePageLoad is true.
        /// </summary>
        private void SendDataBackToJSMethod(object[] jsMethodParams,  // Holds the parameters to call the JS method with
                                            string jsMethodName,      // Holds the name of the invoked JS method
                                            bool completePageLoad = false)
        {
            _presenter.RunActionWhenLoadCompleted(pr =>
                                                 {
                                                     Action<string, object[]> invokeJsMethod = (param1, param2) =>
                                                                                                   {
                                                                                                       try
                                                                                                       {
                                                                                                           pr.View.Browser.InvokeScript(param1, param2);
                                                                                                       }
                                                                                                       catch (Exception)
                                                                                                       {
                                                                                                           // do nothing
                                                                                                       }
                                                                                                       if (completePageLoad)
                                                                                                       {
                                                                                                           pr.CompletePageLoad();
                                                                                                       }
                                                                                                   };
                                                     // Service callbacks and code after
                                                     // ConfigureAwait(false) may run off the UI thread,
                                                     // and the browser control must be used from its own
                                                     // thread.
                                                     if (pr.View.Browser.InvokeRequired)
                                                     {
                                                         // The name and the argument array go as two separate
                                                         // arguments so that Invoke's params array matches
                                                         // the two-parameter delegate.
                                                         pr.View.Browser.Invoke(invokeJsMethod, jsMethodName, jsMethodParams);
                                                     }
                                                     else
                                                     {
                                                         invokeJsMethod(jsMethodName, jsMethodParams);
                                                     }
                                                 });
        }


        /// <summary>
        /// Passes straight through to the presenter; the adaptor adds nothing.
        /// </summary>
        public void OnDataPrepare()
        {
            _presenter.OnDataPrepare();
        }

        /// <summary>
        /// Asks the page to refresh its content and completes the page load after the call.
        /// </summary>
        private void SendRefreshPageContentToJS()
        {
            var jsParams = new object[] {};
            SendDataBackToJSMethod(jsParams, "refreshPageContent", true);
        }

        /// <summary>
        /// Used when the service answers BadRequest for an ID lookup; the page shows its invalid-ID
        /// error and the load completes.
        /// </summary>
        private void SendInvalidId()
        {
            var jsParams = new object[] {};
            SendDataBackToJSMethod(jsParams, "setInvalidIdErrorInfo", true);
        }

        /// <summary>
        /// The third script argument is the results text again, so the script gets the same string
        /// in both the first and the third slot.
        /// </summary>
        private void SendSetResults(string resultsData, string searchType)
        {
            var jsParams = new object[] {resultsData, searchType, resultsData};
            SendDataBackToJSMethod(jsParams, "setResults", true);
        }

        /// <summary>
        /// Used when the caller has separate match-person data, or an empty string when there is
        /// none.
        /// </summary>
        private void SendSetResults(string resultsData, string searchType, string matchPerson)
        {
            var jsParams = new object[] {resultsData, searchType, matchPerson};
            SendDataBackToJSMethod(jsParams, "setResults", true);
        }

        /// <summary>
        /// The three-argument form sends no person XML; the four-argument overload below adds it as
        /// a final argument.
        /// </summary>
        private void SendSetHintsResults(string hintsData, bool showOnlySpecified, string handledMatched)
        {
            var jsParams = new object[] {hintsData, showOnlySpecified, handledMatched};
            SendDataBackToJSMethod(jsParams, "setHintsResults", true);
        }

        private void SendSetHintsResults(string hintsData, bool showOnlySpecified, string handledMatched, string matchPerson)
        {
            var jsParams = new object[] { hintsData, showOnlySpecified, handledMatched, matchPerson };
            SendDataBackToJSMethod(jsParams, "setHintsResults", true);
        }

        /// <summary>
        /// Null until DocumentComplete, SendSearchData or HandleViewHint has set it.
        /// </summary>
        public Uri GetCurrentPageExternalLocation()
        {
            return _currentPageUri;
        }

        /// <summary>
        /// Reads "searchType" from _requestParams and falls back to "BYNAME". Example:
        /// _requestParams null, or lacking the key, gives "BYNAME"; {"searchType":"BYID"} gives
        /// "BYID".
        /// </summary>
        private String CurrentSearchType()
        {
            String searchType = null;
            // When _requestParams is null the null-conditional skips TryGetValue, so searchType
            // stays null and the fallback below applies.
            _requestParams?.TryGetValue("searchType", out searchType);
            if (searchType == null)
            {
                searchType = SearchTypeByName;
            }

            return searchType;
        }

        /// <summary>
        /// The initial state is the Find page as recorded by DocumentComplete.
        /// </summary>
        public bool CurrentStateIsInitialState()
        {
            return _currentPageId == WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID.Find;
        }

        /// <summary>
        /// For a by-name search it returns query terms built from the person selected in the root
        /// WorkItem state, or null when nothing is selected. For a by-ID search it returns an empty
        /// string.
        /// </summary>
        public String FsGetInitialData()
        {
            if (CurrentSearchType() == SearchTypeByName)
            {
                IPerson person = (IPerson)_presenter.WorkItem.RootWorkItem.State["SelectedPerson"];
                if (person == null)
                    return null;
                // Example: a selected person named Mary Lee gives
                // "?q.givenName=Mary&q.surname=Lee", plus any further terms the person's data
                // supplies.
                return BuildQueryTermsSearch(person);
            }

            return "";
        }

        /// <summary>
        /// Only BuildQueryTermsMatchV2 uses this; the request comes from the person's own
        /// GetMatchesRequest.
        /// </summary>
        private static GetPersonMatchesRequest GetPersonSearchPropertiesV2(IPerson person)
        {
            return person.GetMatchesRequest();
        }

        /// <summary>
        /// A DateRange writes up to two keys, suffixed ".from" and ".to", taken from the years of
        /// its ends; any other date writes the bare key. Every value is a year prefixed with "+".
        /// Example: a 1850–1860 birth range gives birthLikeDate.from="+1850" and
        /// birthLikeDate.to="+1860", and a plain 1901 date gives birthLikeDate="+1901". The range
        /// ends are assumed to be Date instances.
        /// </summary>
        private static void AddDateOrRange(IDate date, string dictKey, IDictionary<String, String> dict)
        {
            DateRange dateRange = date as DateRange;
            if (dateRange != null)
            {
                if (dateRange.Begin != null)
                {
                    dict[dictKey + ".from"] = String.Format("+{0}", ((Date)dateRange.Begin).Year);
                }
                if (dateRange.End != null)
                {
                    dict[dictKey + ".to"] = String.Format("+{0}", ((Date)dateRange.End).Year);
                }
            }
            else
            {
                dict[dictKey] = String.Format("+{0}", date.Year);
            }
        }

        /// <summary>
        /// Turns a tree person into flat search keys: names, sex, and the dates and places of
        /// birth, death, marriage and the preferred residence fact, plus father, mother and spouse
        /// names. A null person gives an empty map, and keys appear only for data that exists.
        /// Missing name parts become empty strings. BuildQueryTermsSearch drops those empty
        /// strings, while BuildQueryTermsMatch still writes them as "key:".
        /// </summary>
        private static Dictionary<String, String> GetPersonSearchProperties(IPerson person)
        {
            var result = new Dictionary<String, String>();

            if (person != null)
            {
                if (person.Name != null)
                {
                    result["givenName"] = person.Name.GivenName ?? String.Empty;
                    result["surname"] = person.Name.FamilyName ?? String.Empty;
                }

                // Unknown sex writes no key. Any other value that is not Male is sent as "female".
                if (person.Sex != Sex.Unknown)
                {
                    result["sex"] = person.Sex == Sex.Male ? "male" : "female";
                }

                if (person.Birth != null)
                {
                    if (person.Birth.Date != null)
                    {
                        AddDateOrRange(person.Birth.Date, "birthLikeDate", result);
                    }

                    if (person.Birth.Place != null)
                    {
                        result["birthLikePlace"] = person.Birth.Place.Name.ToString();
                    }
                }

                if (person.Death != null)
                {
                    if (person.Death.Date != null)
                    {
                        AddDateOrRange(person.Death.Date, "deathLikeDate", result);
                    }

                    if (person.Death.Place != null)
                    {
                        result["deathLikePlace"] = person.Death.Place.Name.ToString();
                    }
                }

                if (person.Marriage != null)
                {
                    if (person.Marriage.Date != null)
                    {
                        AddDateOrRange(person.Marriage.Date, "marriageLikeDate", result);
                    }

                    if (person.Marriage.Place != null)
                    {
                        result["marriageLikePlace"] = person.Marriage.Place.Name.ToString();
                    }
                }

                // Get residence
                var residenceFact = person.Facts?.GetPreferred(FactTypeID.Residence); // residence
                // The null-conditional on Facts means a person without a fact manager simply gets
                // no residence keys.
                if (residenceFact != null)
                {
                    if (residenceFact.Date != null)
                    {
                        AddDateOrRange(residenceFact.Date, "residenceDate", result);
                    }

                    if (residenceFact.Place != null)
                    {
                        result["residencePlace"] = residenceFact.Place.Name.ToString();
                    }
                }

                // Relatives add keys only when both the relative and the relative's name are
                // present.
                if (person.Father?.Name != null)
                {
                    result["fatherGivenName"] = person.Father.Name.GivenName ?? String.Empty;
                    result["fatherSurname"] = person.Father.Name.FamilyName ?? String.Empty;
                }

                if (person.Mother?.Name != null)
                {
                    result["motherGivenName"] = person.Mother.Name.GivenName ?? String.Empty;
                    result["motherSurname"] = person.Mother.Name.FamilyName ?? String.Empty;
                }

                if (person.Spouse?.Name != null)
                {
                    result["spouseGivenName"] = person.Spouse.Name.GivenName ?? String.Empty;
                    result["spouseSurname"] = person.Spouse.Name.FamilyName ?? String.Empty;
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps only non-empty values and replaces newline, tab and two other control-character
        /// codes with spaces. It then backslash-escapes double quotes, percent-encodes the value
        /// and writes it as a "q."-prefixed parameter. The result always starts with "?", so a
        /// person with no usable data gives just "?".
        /// </summary>
        static public String BuildQueryTermsSearch(IPerson person)
        {
            var terms = GetPersonSearchProperties(person)
                .Where(x => x.Key != null && x.Value?.Length > 0)
                .Select(x =>
                {
                    // Escape spaces and quotes for the queryTerms.js file...
                    return new { Key = x.Key, Value = x.Value.Replace('\n', ' ').Replace('\t', ' ').Replace((char)12, ' ').Replace((char)19, ' ').Replace("\"", "\\\"") };
                })
                .Select(x =>
                {
                    // Example: surname O"Neil becomes O\"Neil after escaping, then
                    // q.surname=O%5C%22Neil after encoding; "Mary Ann" becomes
                    // q.givenName=Mary%20Ann.
                    return "q." + x.Key + "=" + Uri.EscapeDataString(x.Value);
                });
            // Terms are joined with "&" in the map's enumeration order.
            return "?" + String.Join("&", terms);
        }

        /// <summary>
        /// Builds one "q" parameter holding space-separated key:value pairs, with the whole string
        /// percent-encoded once. Empty values are kept as a bare "key:". Example: givenName "Mary
        /// Ann" and surname "Lee" give givenName:"Mary Ann" surname:Lee, which encodes to
        /// q=givenName%3A%22Mary%20Ann%22%20surname%3ALee.
        /// </summary>
        static public String BuildQueryTermsMatch(IPerson person)
        {
            var data = GetPersonSearchProperties(person);
            StringBuilder result = new StringBuilder();
            bool isFirst = true;
            foreach (var x in data)
            {
                if (x.Key != null)
                {
                    if (isFirst) isFirst = false;
                    else result.Append(" ");

                    result.Append(x.Key);
                    result.Append(":");
                    if (x.Value != null)
                    {
                        // Escape quotes for the helper file...
                        var val = x.Value.Replace('\n', ' ').Replace('\t', ' ').Replace((char)12, ' ').Replace((char)19, ' ').Replace("\"", "\\\"");
                        // Quotes are added only when the cleaned value contains a space, so a
                        // value with an escaped quote but no space stays unquoted.
                        bool doAddQuotes = val.IndexOf(' ') != -1;
                        if (doAddQuotes) result.Append('"');
                        result.Append(val);
                        if (doAddQuotes) result.Append('"');
                    }
                }
            }
            // An empty property map gives "q=".
            return String.Format("q={0}", Uri.EscapeDataString(result.ToString()));
        }

        /// <summary>
        /// Serializes the person's matches request as compact JSON and omits null properties, so
        /// only the fields that are set appear.
        /// </summary>
        static public String BuildQueryTermsMatchV2(IPerson person)
        {
            return JsonConvert.SerializeObject(GetPersonSearchPropertiesV2(person), Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        /// <summary>
        /// Replaces _requestParams with the request data and search type, caches the JSON under a
        /// fresh token and opens the Results page. When that page loads, DocumentComplete reads the
        /// same JSON back and SendSearchData runs the search.
        /// </summary>
        public void FsSendSearchData(string searchRequestData, string searchType)
        {
            _requestParams = new Dictionary<String, String> {{"requestData", searchRequestData}, {"searchType", searchType}};
            // The dictionary is serialized after being assigned, so the cache holds exactly what
            // _requestParams holds at this moment.
            NavigateToPageWithID(WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID.Results, GetUrlQueryForQueryString(JsonConvert.SerializeObject(_requestParams, Newtonsoft.Json.Formatting.None)));
        }

        /// <summary>
        /// Sets the external location, picks the search by the current search type and logs the
        /// start. Both searches answer through service callbacks that end in a setResults script
        /// call.
        /// </summary>
        private void SendSearchData(bool useRelogin)
        {
            // Set current page URI (from authority)
            _currentPageUri = LocationProvider.Current.FamilySearchFindByIDPageURL;
            // Any searchType other than "BYNAME" runs the ID search.
            if (this.CurrentSearchType() == SearchTypeByName)
            {
                // Perform Search By Name
                this.DoSearchByName(useRelogin);
            }
            else
            {
                // Perform Search By ID
                this.DoSearchByID(useRelogin);
            }
            // Trace search start
            InstrumentationTracer.TraceEvent(TraceEventType.Information, EventId.WebSearch,
                "WebSearch.FamilySearchSearchStarted");
        }

        /// <summary>
        /// Requires a "requestData" entry in _requestParams; a missing key throws before any
        /// request is sent. On success the results go straight to the page unless the current tree
        /// person already has a remote ID. In that case the ID becomes _moniker and the matched
        /// person is fetched so the page can show both. On failure the page gets empty results.
        /// </summary>
        private void DoSearchByName(Boolean useRelogin)
        {
            // The relogin flag passed in is forwarded to the service call; the follow-up match
            // fetch always passes false.
            _presenter.WorkItem.Services.Get<ISearchService>(true).FamilySearchService.GetSearchPersonResponse(_requestParams["requestData"], delegate (bool success, object result)
            {   // Your callback method, called when you have data...
                if (success)
                {
                    string responseMessage = "";
                    if (result != null)
                    {
                        // A non-null result is assumed to be a RestResponse. An unsuccessful
                        // response leaves responseMessage empty while the person handling below
                        // still runs.
                        var restResponse = result as RestResponse;
                        if (restResponse.IsSuccessful)
                        {
                            responseMessage = restResponse.Content;
                        }

                    }

                    // Looks at the presenter's current person, not at anything in the search
                    // request, to decide whether a match comparison is needed.
                    var personObtained = _presenter.DataManager.People.Get(_presenter.DataManager.CurrentPerson);
                    if ((personObtained as IFamilySearchPerson)?.Id == null)
                    {
                        this.SendSetResults(responseMessage, SearchTypeByName);
                    }
                    else
                    {
                        // This write to _moniker is not under _sync.
                        _moniker = (personObtained as IFamilySearchPerson).Id.ToString();
                        this.SendSetResultsWithMatchedPerson(responseMessage, false);
                    }
                }
                else
                {
                    this.SendSetResults(string.Empty, SearchTypeByName);
                }

            }, useRelogin
            );
        }

        /// <summary>
        /// Appends "?relatives" to the trimmed ID so the response also carries the person's close
        /// relatives. Example: " KWQ7-ABC " becomes "KWQ7-ABC?relatives". Success with content
        /// sends the raw response, BadRequest shows the invalid-ID error, and every other outcome
        /// sends empty results.
        /// </summary>
        private void DoSearchByID(Boolean useRelogin)
        {
            _presenter.WorkItem.Services.Get<ISearchService>(true).FamilySearchService.GetPersonResponse(_requestParams["requestData"].Trim() + "?relatives", delegate (bool success, object result)
            {   // Your callback method, called when you have data...
                if (success && result != null)
                {
                    var restResponse = result as RestResponse;
                    if (restResponse != null && restResponse.IsSuccessful)
                    {
                        if (restResponse.Content != null)
                        {
                            // Returns early so the empty-results fallback at the end is not also
                            // sent.
                            this.SendSetResults(restResponse.Content, SearchTypeByID);
                            return;
                        }
                    }
                    else
                    {
                        // BadRequest is treated as a malformed ID and gets its own page message
                        // rather than an empty list.
                        if (restResponse != null && restResponse.StatusCode == HttpStatusCode.BadRequest)
                        {
                            SendInvalidId();
                            return;
                        }
                        if (restResponse != null)
                        {
                            this.SendSetResults(string.Empty, SearchTypeByID, string.Empty);
                            return;
                        }
                    }
                }
                // Reached on failure, on a null result, or on a successful response whose content
                // is null.
                this.SendSetResults(string.Empty, SearchTypeByID, string.Empty);
            }, useRelogin
            );
        }

        /// <summary>
        /// Fetches the _moniker person with relatives and sends the earlier search response
        /// together with that person's XML. BadRequest shows the invalid-ID error. NotFound and
        /// Forbidden send the search response without person XML, and any other failure sends
        /// empty results. Before sending, the XML gains a
        /// historicalRecords element when the record count is positive, and a searchInfo element
        /// holding the tree person's given and family names.
        /// </summary>
        private void SendSetResultsWithMatchedPerson(string requestResult, Boolean useRelogin)
        {
            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);
            var hintService = _presenter.WorkItem.Services.Get<IHintService>();
            // The tree person is read before the request is sent, so the names and record count
            // come from the person that was current then.
            var person = _presenter.DataManager.People.Get(_presenter.DataManager.CurrentPerson);
            // The callback awaits the record count, so results are sent only after that lookup
            // completes.
            searchService.FamilySearchService.GetPersonResponse(_moniker + "?relatives", async delegate (bool success, object result)
            {   // Your callback method, called when you have data...
                string responseContent = null;
                if (success && result != null)
                {
                    var restResponse = result as RestResponse;
                    if (restResponse != null && restResponse.IsSuccessful)
                    {
                        responseContent = restResponse.Content;
                    }
                    else
                    {
                        // BadRequest is handled here, before the status switch.
                        if (restResponse != null && restResponse.StatusCode == HttpStatusCode.BadRequest)
                        {
                            SendInvalidId();
                            return;
                        }
                        if (restResponse != null)
                        {
                            // Only NotFound and Forbidden return here; other failing codes leave
                            // responseContent null and reach the empty-results branch below.
                            switch (restResponse.StatusCode)
                            {
                                case HttpStatusCode.NotFound:
                                case HttpStatusCode.Forbidden:
                                    SendSetResults(requestResult, SearchTypeByName, string.Empty);
                                    return;
                            }
                        }
                    }                    
                }

                // Both conditions are required; success with no usable content sends empty
                // results.
                if (success && responseContent != null)
                {
                    IHistoricalRecordProvider historicalRecordProvider = hintService?.GetHintProvider(HintProvider.FamilySearch) as IHistoricalRecordProvider;

                    int historicalRecordsCount = 0;
                    if (historicalRecordProvider != null)
                    {
                        // A null count from the provider counts as 0, so no historicalRecords
                        // element is added.
                        historicalRecordsCount = await historicalRecordProvider.GetHistoricalRecordCountAsync(person, HintPriority.Standard, HintRequestSource.WebSearch) ?? 0;
                    }

                    // Built for the matched remote ID in _moniker, not for the tree person.
                    string targetHistoricalRecordUrl = FamilySearchServices.GetFSHistoricalRecordsURL(_moniker);
                    string firstName = person.Name.GivenName;
                    string lastName = person.Name.FamilyName;

                    XmlDocument responseXml = new XmlDocument();
                    // The response content is assumed to be XML; anything else makes LoadXml throw
                    // inside the callback.
                    responseXml.LoadXml(responseContent);

                    // SelectNodes("*") on the document returns only the document element, so
                    // rootElement is the root when its name contains "familysearch" and null
                    // otherwise. When it is null nothing is appended, yet the unchanged XML is
                    // still sent.
                    XmlElement rootElement = responseXml.SelectNodes("*").OfType<XmlNode>().FirstOrDefault(x => (x.Name.Contains("familysearch"))) as XmlElement;
                    if (historicalRecordsCount > 0)
                    {
                        var histRecordsElement = CreateHistoricalRecordsElement(responseXml, historicalRecordsCount, targetHistoricalRecordUrl);
                        rootElement?.AppendChild(histRecordsElement);
                    }

                    var infoElement = CreateSearchInfoElement(responseXml, firstName, lastName);
                    rootElement?.AppendChild(infoElement);
                    
                    // The original search response goes first and the augmented person XML goes in
                    // the match-person slot.
                    this.SendSetResults(requestResult, SearchTypeByName, responseXml.OuterXml);
                }
                else
                {
                    this.SendSetResults(string.Empty, SearchTypeByName, string.Empty);
                }
            }, useRelogin
            );
        }

        /// <summary>
        /// Builds, in the given document so it can be appended there,
        /// &lt;historicalRecords&gt;&lt;count&gt;N&lt;/count&gt;&lt;link rel="records"
        /// href="..."/&gt;&lt;/historicalRecords&gt; with no namespace. Example: a count of 12
        /// gives &lt;count&gt;12&lt;/count&gt;.
        /// </summary>
        private XmlElement CreateHistoricalRecordsElement(XmlDocument xmlDoc, int histRecordsCount, string hrefValue)
        {
            var countElement = xmlDoc.CreateElement("count");
            countElement.InnerText = histRecordsCount.ToString();

            var linkElement = xmlDoc.CreateElement("link");
            var relAttr = xmlDoc.CreateAttribute("rel");
            relAttr.Value = "records";
            linkElement.Attributes.Append(relAttr);
            var hrefAttr = xmlDoc.CreateAttribute("href");
            hrefAttr.Value = hrefValue;
            linkElement.Attributes.Append(hrefAttr);

            var element = xmlDoc.CreateElement("historicalRecords");
            element.AppendChild(countElement);
            element.AppendChild(linkElement);
            return element;
        }

        /// <summary>
        /// Builds
        /// &lt;searchInfo&gt;&lt;firstName&gt;..&lt;/firstName&gt;&lt;lastName&gt;..&lt;/lastName&gt;&lt;/searchInfo&gt;
        /// in the given document, with no namespace.
        /// </summary>
        private XmlElement CreateSearchInfoElement(XmlDocument xmlDoc, string firstNameValue, string lastNameValue)
        {
            var firstElement = xmlDoc.CreateElement("firstName");
            firstElement.InnerText = firstNameValue;

            var lastElement = xmlDoc.CreateElement("lastName");
            lastElement.InnerText = lastNameValue;

            var element = xmlDoc.CreateElement("searchInfo");
            element.AppendChild(firstElement);
            element.AppendChild(lastElement);
            return element;
        }

        /// <summary>
        /// Exposes CurrentSearchType, so the page sees "BYNAME" whenever no type was set.
        /// </summary>
        public string FsGetSearchType()
        {
            return this.CurrentSearchType();
        }

        /// <summary>
        /// Returns the stored request data or an empty string. _requestParams must already be set,
        /// which PrepareSearchParameters does for Find and Results pages and FsSendSearchData does
        /// directly.
        /// </summary>
        public string FsGetResultsRequest()
        {
            string requestDataValue;
            _requestParams.TryGetValue("requestData", out requestDataValue);
            if (requestDataValue == null)
            {
                return "";
            }
            return requestDataValue;
        }

        /// <summary>
        /// Builds the match query for the person named in _hintsParams, which must already be set.
        /// If the lookup yields null, the property map is empty and the result is "q=".
        /// </summary>
        public string FsGetHintsRequest()
        {
            var matchesRequestData = BuildQueryTermsMatch(_presenter.DataManager.People.Get(_hintsParams.PersonID));
            if (matchesRequestData == null)
            {
                return "";
            }
            return matchesRequestData;
        }

        /// <summary>
        /// Picks the localized heading from the IgnoredHints flag of the current hints parameters.
        /// </summary>
        public string FsGetHintsTitle()
        {
            return !_hintsParams.IgnoredHints ? GlobalStrings.PossibleMatches : GlobalStrings.IgnoredRecords;
        }

        /// <summary>
        /// An empty string rather than null when no hints person is set or the person has no name.
        /// </summary>
        public string FsGetSearchNameHints()
        {
            var searchNameFormat = _hintsPerson?.Name?.ToString();
            if (searchNameFormat == null)
            {
                return "";
            }
            return searchNameFormat;
        }

        /// <summary>
        /// A null list is not sent. The page load is not completed here, because an autocomplete
        /// update can arrive at any time.
        /// </summary>
        private void SendUpdateCompletionListToJS(string placeList, string completionPrefix)
        {
            if (placeList != null)
            {
                var jsParams = new object[] {placeList, completionPrefix};
                SendDataBackToJSMethod(jsParams, "updatePlaceAutocompleteList");
            }
        }

        /// <summary>
        /// Does nothing until FsGetPlaceSuggestions has created the provider.
        /// </summary>
        public void ResetInFilePlaceList()
        {
            if (_completionProvider != null)
                _completionProvider.ResetInFilePlaceList();
        }

        /// <summary>
        /// Always returns null to the caller. Suggestions arrive later through the
        /// updatePlaceAutocompleteList script call, with the list as indented JSON plus the prefix
        /// the provider reports back. When the fast-fields setting is off, no request is made and
        /// no callback follows.
        /// </summary>
        public string FsGetPlaceSuggestions(string uncompletedString)
        {
            if (!FTM.Shared.Settings.Default.DisplayFastFieldsForPlaces)
                return null;

            if (_completionProvider == null)
            {
                // Created lazily and then reused for the life of the adaptor.
                _completionProvider = new PlaceComplitionProvider();
            }
            // Reassigned on every call so the provider always reads the presenter's current data
            // manager.
            _completionProvider.DataService = _presenter.DataManager;
            _completionProvider.GetPlaceSuggestions(uncompletedString, FTM.Shared.Settings.Default.UsePlaceAuthority,
                (resultList, uncompletedString2) =>
                {
                    var place = JsonConvert.SerializeObject(resultList, Newtonsoft.Json.Formatting.Indented);
                    SendUpdateCompletionListToJS(place, uncompletedString2);
                });
            // The synchronous answer is deliberately null, because the real list comes through the
            // callback.
            return null;
        }

        /// <summary>
        /// Caches {"searchType":"BYID"} under a new token and opens the Find page. When that page
        /// loads, PrepareSearchParameters makes this the whole _requestParams, so CurrentSearchType
        /// returns "BYID" until another search replaces it.
        /// </summary>
        public void FsGoToNewSearchById()
        {
            var requestParamsLocal = new Dictionary<String, String> {{"searchType", SearchTypeByID}};
            NavigateToPageWithID(WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID.Find, GetUrlQueryForQueryString(JsonConvert.SerializeObject(requestParamsLocal, Newtonsoft.Json.Formatting.None)));
        }

        /// <summary>
        /// Same as the by-ID variant, but leaves the page in by-name mode.
        /// </summary>
        public void FsGoToNewSearchByName()
        {
            var requestParamsLocal = new Dictionary<String, String> { { "searchType", SearchTypeByName } };
            NavigateToPageWithID(WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID.Find, GetUrlQueryForQueryString(JsonConvert.SerializeObject(requestParamsLocal, Newtonsoft.Json.Formatting.None)));
        }

        /// <summary>
        /// Stores the person's remote ID as _moniker, or null for a person without one, then opens
        /// the Hints page with a token for the ViewHintParams JSON. When that page loads,
        /// HandleViewHint receives the same JSON.
        /// </summary>
        public void ViewHint(IPerson person, Boolean ignoredHints = false)
        {
            _moniker = (person as IFamilySearchPerson)?.Id;
            // The tree person's ID is narrowed to int for the parameters, and GetHandledMatches
            // and the hint lookup read it back the same way.
            var hintsParms = new ViewHintParams((int)person.ID, ignoredHints);
            var hintsParamsJson = hintsParms.ToJson();
            NavigateToPageWithID(WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID.Hints, GetUrlQueryForQueryString(hintsParamsJson));
        }

        /// <summary>
        /// Opens the historical-records page for the given remote ID directly in the browser; no
        /// local page or script call is involved.
        /// </summary>
        public void ViewFamilySearchHistoricalRecord(IFamilySearchPerson person)
        {
            var targetHistoricalRecordUrl = FamilySearchServices.GetFSHistoricalRecordsURL(person.Id);
            _presenter.Navigate(targetHistoricalRecordUrl);
        }

        /// <summary>
        /// Builds an ordinance-request URL whose query carries the remote ID and names when
        /// present, and the death date when a death fact exists. A flag key set to "true" is added
        /// for each of six ordinance-related fact types whose preferred fact has a date. Example:
        /// ID AB12-CD3, given name Anna and a dated baptism give
        /// pid=AB12-CD3&amp;fn=Anna&amp;b=true. The person is assumed to have a name and a fact
        /// manager.
        /// </summary>
        public void ViewFamilySearchOrdinanceRequest(IPerson person)
        {
            var nameValueCollection = new Dictionary<String, String>();
            var personFSId = (person as IFamilySearchPerson)?.Id;
            if (!String.IsNullOrEmpty(personFSId))
            {
                nameValueCollection.Add("pid", personFSId);
            }
            if (!string.IsNullOrEmpty(person.Name.GivenName))
            {
                nameValueCollection.Add("fn", person.Name.GivenName);
            }
            if (!string.IsNullOrEmpty(person.Name.FamilyName))
            {
                nameValueCollection.Add("ln", person.Name.FamilyName);
            }
            if (person.Death?.Date != null)
            {
                nameValueCollection.Add("dd", person.Death.Date.ToString());
            }
            if (person.Facts.GetPreferred(FactTypeID.Baptism)?.Date != null)
            {
                nameValueCollection.Add("b", "true");
            }
            if (person.Facts.GetPreferred(FactTypeID.Ordinance)?.Date != null)
            {
                nameValueCollection.Add("c", "true");
            }
            if (person.Facts.GetPreferred(FactTypeID.Endowment)?.Date != null)
            {
                nameValueCollection.Add("i", "true");
            }
            if (person.Facts.GetPreferred(FactTypeID.SealingToSpouse)?.Date != null)
            {
                nameValueCollection.Add("e", "true");
            }
            if (person.Facts.GetPreferred(FactTypeID.SealingOfParentsToChild)?.Date != null)
            {
                nameValueCollection.Add("sp", "true");
            }
            if (person.Facts.GetPreferred(FactTypeID.SealingOfParttakersOfMarriage)?.Date != null)
            {
                nameValueCollection.Add("ss", "true");
            }
            // Keys appear in the order they were added; with no keys the query part is empty.
            var targetOrdinanceRequestUrl = "https://familysearch.org/ask/OrdinanceRequest?" + String.Join("&", nameValueCollection.Select(x => x.Key + "=" + Uri.EscapeDataString(x.Value)));
            _presenter.Navigate(targetOrdinanceRequestUrl);
        }

        /// <summary>
        /// Sets the external location and parses the hint parameters. It then awaits the remote
        /// hint for that tree person and its ignored flag and hands the result on.
        /// ConfigureAwait(false) lets the continuation run off the UI thread, which is why the
        /// script calls go through SendDataBackToJSMethod's Invoke check. Cancellation ends the
        /// lookup quietly.
        /// </summary>
        private async void HandleViewHint(String jsonString)
        {
            // Set current page URI (from authority)
            _currentPageUri = LocationProvider.Current.FamilySearchFindByIDPageURL;

            // The page JSON is parsed again here rather than read from _hintsParams, so this
            // lookup uses the values from this page's own URL.
            var hintsParamsLocal = JsonConvert.DeserializeObject<ViewHintParams>(jsonString);
            var person = _presenter.DataManager.People.Get(hintsParamsLocal.PersonID);

            // Returns without any script call, so the page load is not completed by this path when
            // the service or the person is missing.
            if (HintService == null || person == null)
                return;

            var ignored = hintsParamsLocal.IgnoredHints;
           
            try
            {
                var fsHint = await HintService.GetHintProvider(HintProvider.FamilySearch)
                    .GetHintAsync(person, HintPriority.Standard, HintRequestSource.WebSearch, ignored).ConfigureAwait(false);
                // A hint of another type becomes null, and the page then gets an empty matches
                // feed.
                HandleViewPersonHintsWithMatch(person, fsHint as FamilySearchHint, ignored);
            }
            catch (OperationCanceledException)
            {
                // No need to report if cancelled
                return;
            }
        }

        /// <summary>
        /// Resolved on every access, and null when the presenter, WorkItem or service collection is
        /// missing.
        /// </summary>
        private IHintService HintService => _presenter?.WorkItem?.Services?.Get<IHintService>(true);

        /// <summary>
        /// Records the person as the latest hints person and reads locally handled match IDs. For a
        /// person without a remote ID it sends the hint feed at once. Otherwise it fetches that
        /// remote person and sends the feed, the handled IDs and, when allowed, the person's
        /// augmented XML. A person that does not implement IFamilySearchPerson gets no reply at
        /// all.
        /// </summary>
        private void HandleViewPersonHintsWithMatch(IPerson person, FamilySearchHint hints, bool ignoredHints)
        {
            // Under the lock, so the staleness check in the callback sees the newest request.
            lock (_sync)
            {
                _hintsPerson = person;
            }

            var fsPerson = person as IFamilySearchPerson;
            if (fsPerson == null) return;
            // Read before the remote call, so the list reflects the database at request time.
            List<string> handledMatches = GetHandledMatches(person, ignoredHints);

            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);
            var hintService = _presenter.WorkItem.Services.Get<IHintService>();
            // With no remote ID there is nothing to fetch; the reply carries only the feed and the
            // handled IDs.
            if (string.IsNullOrEmpty(fsPerson.Id))
            {
                // Handled IDs go as a JSON array string, for example ["AB12-CD3","XY9-8ZZ"], or
                // "[]" when there are none.
                SendSetHintsResults(hints?.MatchesFeed ?? string.Empty, ignoredHints, Newtonsoft.Json.JsonConvert.SerializeObject(handledMatches));
                return;
            }

            searchService.FamilySearchService
                .GetPersonResponse(fsPerson.Id + "?relatives", async delegate(bool success, object result)
                {  // Your callback method, called when you have data
                    // fsPerson is the same object as person, so this passes only while
                    // _hintsPerson still refers to it. A newer hint request, or a navigated
                    // DocumentComplete that clears the field, makes an older callback return
                    // without sending anything.
                    if (!ReferenceEquals(_hintsPerson, fsPerson))
                    {
                        // We are not interested in this result
                        return;
                    }

                    string responseContent = null;
                    // BadRequest, Gone, NotFound, Forbidden, any other unsuccessful status and
                    // outright failure all send an empty hints result.
                    if (success && result != null)
                    {
                        var restResponse = result as RestResponse;
                        if (restResponse != null && restResponse.IsSuccessful)
                        {
                            responseContent = restResponse.Content;
                        }
                        else if (restResponse != null && restResponse.StatusCode == HttpStatusCode.BadRequest)
                        {
                            SendSetHintsResults(string.Empty, ignoredHints, string.Empty);
                            return;
                        }
                        else if (restResponse != null && restResponse.StatusCode == HttpStatusCode.Gone)
                        {
                            SendSetHintsResults(string.Empty, ignoredHints, string.Empty);
                            return;
                        }
                        else if (restResponse != null &&
                                 (restResponse.StatusCode == HttpStatusCode.NotFound ||
                                  restResponse.StatusCode == HttpStatusCode.Forbidden))
                        {
                            SendSetHintsResults(string.Empty, ignoredHints, string.Empty);
                            return;
                        }
                        else
                        {
                            SendSetHintsResults(string.Empty, ignoredHints, string.Empty);
                            return;
                        }
                    }
                    else
                    {
                        // Reached when the call failed or returned no result object.
                        SendSetHintsResults(string.Empty, ignoredHints, string.Empty);
                        return;
                    }

                    // Builds the same augmented person XML as SendSetResultsWithMatchedPerson, but
                    // uses the hinted person's own remote ID for the records link.
                    if (success && responseContent != null)
                    {
                        IHistoricalRecordProvider historicalRecordProvider =
                            hintService?.GetHintProvider(HintProvider.FamilySearch) as IHistoricalRecordProvider;

                        int historicalRecordsCount = 0;
                        if (historicalRecordProvider != null)
                        {
                            historicalRecordsCount =
                                await historicalRecordProvider.GetHistoricalRecordCountAsync(person, HintPriority.Standard, HintRequestSource.WebSearch) ?? 0;
                        }

                        string targetHistoricalRecordUrl = FamilySearchServices.GetFSHistoricalRecordsURL(fsPerson.Id);
                        string firstName = person.Name.GivenName;
                        string lastName = person.Name.FamilyName;

                        XmlDocument responseXml = new XmlDocument();
                        responseXml.LoadXml(responseContent);

                        // As in the search path, only a document element whose name contains
                        // "familysearch" receives the extra elements.
                        XmlElement rootElement = responseXml.SelectNodes("*").OfType<XmlNode>().FirstOrDefault(x => (x.Name.Contains("familysearch"))) as XmlElement;
                        if (historicalRecordsCount > 0)
                        {
                            var histRecordsElement = CreateHistoricalRecordsElement(responseXml, historicalRecordsCount, targetHistoricalRecordUrl);
                            rootElement?.AppendChild(histRecordsElement);
                        }

                        var infoElement = CreateSearchInfoElement(responseXml, firstName, lastName);
                        rootElement?.AppendChild(infoElement);

                        // The person XML is sent only when the tree person has a preferred
                        // CitationCount fact; otherwise the three-argument form is used.
                        if (person.Facts.GetPreferred(FactTypeID.CitationCount) != null)
                        {
                            SendSetHintsResults(hints?.MatchesFeed ?? string.Empty, ignoredHints, Newtonsoft.Json.JsonConvert.SerializeObject(handledMatches), responseXml.OuterXml);
                        }
                        else
                        {
                            SendSetHintsResults(hints?.MatchesFeed ?? string.Empty, ignoredHints, Newtonsoft.Json.JsonConvert.SerializeObject(handledMatches));
                        }
                    }
                }, false
                );
        }

        /// <summary>
        /// Reads handled match IDs for the person from the local database: all matches normally, or
        /// the ignore list when showing ignored hints. Returns an empty list when the data manager
        /// is not a DataManager or has been disposed.
        /// </summary>
        List<string> GetHandledMatches(IPerson person, Boolean ignoredHints)
        {
            // The data manager can be disposed between the request and this call, so it is checked
            // before each use.
            var dataManager = _presenter.DataManager as DataManager;
            if (dataManager != null && dataManager.IsDisposed == false) //we can get disposed meanwhile
            {
                if (!ignoredHints)
                    return dataManager.NextDB.DbFamilySearchHintManager.GetAllMatchesForPerson((int)person.ID);
                else
                    return dataManager.NextDB.DbFamilySearchHintManager.GetIgnoreListForPerson((int)person.ID);
            }

            return new List<string>();
        }

        /// <summary>
        /// A null key or a missing key returns null; nothing is created on read.
        /// </summary>
        public string FsGetSessionStorageItem(string key)
        {
            string value = null;
            if (key != null)
                _sessionStorage.TryGetValue(key, out value);

            return value;
        }

        /// <summary>
        /// A null value removes the key, so storing null behaves like deleting it. A null key with
        /// a non-null value is ignored.
        /// </summary>
        public void FsSetSessionStorageItem(string key, string value)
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
        /// Stores the JSON in the request cache under a random token and returns "xq=token" for use
        /// as a URL query. Example: token k3v9qz1m.2fd gives "xq=k3v9qz1m.2fd". Only the token
        /// travels in the URL; the JSON stays in memory. A null input gives null, and the caller
        /// then navigates without a query.
        /// </summary>
        private String GetUrlQueryForQueryString(String queryString)
        {
            if (queryString == null) return null;
            // GetRandomFileName yields a short random name of letters and digits with a dot, which
            // can be used in a query string without encoding.
            var key = System.IO.Path.GetRandomFileName();
            _requestHistory[key] = queryString;
            return String.Format("xq={0}", key);
        }

        /// <summary>
        /// Parses the query, reads its xq value and returns the cached JSON for that token.
        /// Example: "?xq=k3v9qz1m.2fd" returns whatever GetUrlQueryForQueryString stored under that
        /// token. A null query, a missing or empty token, or an evicted entry all give null.
        /// </summary>
        private String GetQueryStringFromUrlQuery(String urlQuery)
        {
            var queryString = (string)null;
            if (urlQuery != null)
            {
                // ParseQueryString accepts the leading question mark that Uri.Query carries and
                // decodes the values.
                var valuesDict = System.Web.HttpUtility.ParseQueryString(urlQuery);
                var key = valuesDict["xq"];
                if (key != null && key.Length > 0)
                {
                    queryString = (string)_requestHistory.Get(key, null);
                }
            }
            return queryString;
        }

        #endregion

        #region FamilySearch Record Load
        /// <summary>
        /// Returns the value of the last Prefix part in the form, or null when there is none or the
        /// form is null.
        /// </summary>
        private String TitleTextFromFSPersonNameForm(NameForm fsNameForm)
        {
            String titleText = null;
            if (fsNameForm != null)
            {
                foreach (NamePart fsNamePart in fsNameForm.Parts)
                {
                    if (fsNamePart.Type == "http://gedcomx.org/Prefix")
                    {
                        titleText = fsNamePart.Value;
                    }
                }
            }

            return titleText;
        }

        /// <summary>
        /// Wraps the form's full text as the AKA value; a null form or null text gives null, which
        /// leaves the AKA fact without text.
        /// </summary>
        private Text GetPersonAKAFromFSPersonNameForm(NameForm fsNameForm)
        {
            String akaText = null;
            if (fsNameForm != null)
            {
                akaText = fsNameForm.FullText;
            }

            if (akaText == null)
            {
                return null;
            }

            return new Text(akaText);
        }

        /// <summary>
        /// Maps Given, Surname and Suffix parts to the name. Any other part becomes the surname
        /// only while no surname has been seen, and a later Surname part overwrites it. Example:
        /// the parts Given "John", Prefix "Dr", Surname "Smith" first set the surname to "Dr" and
        /// then to "Smith", giving John Smith. With only Prefix "Dr" and Given "John", the surname
        /// stays "Dr". A null form gives null.
        /// </summary>
        private PersonName GetPersonNameFromFSPersonNameForm(NameForm fsNameForm)
        {
            PersonName personName = null;
            if (fsNameForm != null)
            {
                String lastNameText = null;
                String firstNameText = null;
                String nameSuffixText = null;
                foreach (NamePart fsNamePart in fsNameForm.Parts)
                {
                    if (fsNamePart.Type == "http://gedcomx.org/Given")
                    {
                        firstNameText = fsNamePart.Value;
                    }
                    else if (fsNamePart.Type == "http://gedcomx.org/Surname")
                    {
                        lastNameText = fsNamePart.Value;
                    }
                    else if (fsNamePart.Type == "http://gedcomx.org/Suffix")
                    {
                        nameSuffixText = fsNamePart.Value;
                    }
                    else if (lastNameText == null)
                    {
                        lastNameText = fsNamePart.Value;
                    }
                }

                // Parts that never appear stay null in the PersonName.
                personName = new PersonName(firstNameText, lastNameText, nameSuffixText);
            }

            return personName;
        }

        /// <summary>
        /// A lazily built static map from GEDCOM X fact types to local fact type numbers, which
        /// callers cast to FactTypeID. It has no lock, so two threads may each build an identical
        /// map. Two keys are raw enum values cast from numbers.
        /// </summary>
        private static Dictionary<Gx.Types.FactType, int> FactTypeMap
        {
            get
            {
                if (_factTypeMap == null)
                {
                    _factTypeMap = new Dictionary<Gx.Types.FactType, int>
                    {
                        {Gx.Types.FactType.Birth, 5},
                        {Gx.Types.FactType.Baptism, 7},
                        {Gx.Types.FactType.Circumcision, 9},
                        {Gx.Types.FactType.Death, 11},
                        {Gx.Types.FactType.Burial, 2},
                        {Gx.Types.FactType.Cremation, 12},
                        {Gx.Types.FactType.Adoption, 13},
                        {Gx.Types.FactType.Immigration, 14},
                        {Gx.Types.FactType.Emigration, 15},
                        {Gx.Types.FactType.Naturalization, 16},
                        {Gx.Types.FactType.MilitaryAward, 66},
                        {Gx.Types.FactType.Marriage, 17},
                        {Gx.Types.FactType.Census, 18},
                        {Gx.Types.FactType.Occupation, 20},
                        {Gx.Types.FactType.Retirement, 3},
                        {Gx.Types.FactType.MilitaryDischarge, 87},
                        {Gx.Types.FactType.Military, 89},
                        {Gx.Types.FactType.Probate, 22},
                        {Gx.Types.FactType.ChristeningAdult, 81},
                        {Gx.Types.FactType.MilitaryDraftRegistration, 23},
                        {Gx.Types.FactType.MilitaryInduction, 25},
                        {Gx.Types.FactType.MilitaryService, 28},
                        {Gx.Types.FactType.MilitaryDischargeMaster, 29},
                        {Gx.Types.FactType.NumberOfChildren, 30},  // in SyncExtensions

                        {Gx.Types.FactType.Description, 31},

                        {Gx.Types.FactType.CensusSchedule, 33},
                        {Gx.Types.FactType.CensusEnumeration, 4},
                        
                        {Gx.Types.FactType.Ordinance, 77},  //can be on individual   http://gedcomx.org/Ordinance  -> LDS
                        {Gx.Types.FactType.Endowment, 76},  //can be on individual   http://gedcomx.org/Endowment  -> ENDL
                        {Gx.Types.FactType.SealingToParents, 75},  //http://gedcomx.org/SealingToParents -> SLGC
                        {Gx.Types.FactType.SealingToSpouse, 78},  //"http://gedcomx.org/SealingToSpouse" -> "SLGS"

                        {Gx.Types.FactType.EducationCertificate, 58},
                        {Gx.Types.FactType.EducationAcceptance, 34},
                        {Gx.Types.FactType.EducationCompletion, 35},
                        {Gx.Types.FactType.EducationGraduation, 60},
                        {Gx.Types.FactType.EducationRegistration, 38},
                        {Gx.Types.FactType.MarriageBanns, 61},

                        {Gx.Types.FactType.Apprenticeship, 39},
                        {Gx.Types.FactType.Appointment, 40},

                        {Gx.Types.FactType.Membership, 41},
                        {Gx.Types.FactType.Learning, 62},
                        {Gx.Types.FactType.Residence, 67},
                        {Gx.Types.FactType.MilitaryPromotion, 42},

                        {Gx.Types.FactType.Arrival, 44},
                        {Gx.Types.FactType.MilitaryCitation, 45},
                        {(Gx.Types.FactType)63, 6},
                        {(Gx.Types.FactType)52, 83},
                    };
                }
                // Fact types missing from this map are treated as custom by
                // GetFactTypeFromFSFactType.
                return _factTypeMap;
            }
        }

        /// <summary>
        /// A lazily built static list of type URIs that get the CustomType flag instead of Show.
        /// List.Contains compares them exactly, including case.
        /// </summary>
        private static List<String> SharedCustomFSFactTypeList
        {
            get
            {
                if (_sharedCustomFSFactTypeList == null)
                {
                    _sharedCustomFSFactTypeList = new List<String> {
                        "http://gedcomx.org/CivilUnion",
                        "http://gedcomx.org/CommonLawMarriage",
                        "http://gedcomx.org/DomesticPartnership",
                        "http://gedcomx.org/NumberOfChildren"
                    };
                }
                return _sharedCustomFSFactTypeList;
            }
        }

        /// <summary>
        /// A "data:" fact type with nothing after its comma has no name. Example: "data:,Hobby" is
        /// false, "data:," is true, and "data:text" with no comma is false. Every caller skips such
        /// facts before conversion.
        /// </summary>
        private bool NonameFSFactType(Gx.Conclusion.Fact fsFact)
        {
            bool nonameType = false;
            
            string fsFactTypeString = fsFact.Type;
            if (fsFactTypeString.StartsWith("data:"))
            {
                int idx = fsFactTypeString.IndexOf(",");
                if (idx != -1)
                {
                    // The comma is the last character, so there is no label to show.
                    if (idx + 1 == fsFactTypeString.Length) //noname fact
                        nonameType = true;
                }
            }
            return nonameType;
        }

        /// <summary>
        /// Parses the URI into the GEDCOM X enum and returns the mapped local ID. Gender and Name
        /// URIs, compared without case, map to Sex and BasicName. Anything else returns 0, which no
        /// fact's type ID is expected to match when source tags are compared.
        /// </summary>
        private FactTypeID GetFactTypeIDFromFSFactTypeID(string fsFactType)
        {
            // Unrecognized URIs come back as FactType.Unknown, which the first test rejects.
            var fsFactTypeId = Gedcomx.Model.Util.XmlQNameEnumUtil.GetEnumValue<Gx.Types.FactType>(fsFactType);
            FactTypeID factTypeId = (FactTypeID)0;
            if (fsFactTypeId != Gx.Types.FactType.Unknown && FactTypeMap.ContainsKey(fsFactTypeId))
            {
                factTypeId = (FactTypeID)FactTypeMap[fsFactTypeId];
            }
            else if (String.Compare(fsFactType, "http://gedcomx.org/Gender", true) == 0)
            {
                factTypeId = FactTypeID.Sex;
            }
            else if (String.Compare(fsFactType, "http://gedcomx.org/Name", true) == 0)
            {
                factTypeId = FactTypeID.BasicName;
            }

            return factTypeId;
        }

        /// <summary>
        /// Known mapped types return the default local fact type. Every other fact gets a new
        /// custom type labeled from its URI, with flags for custom or shown use plus date and place
        /// use. Each such call takes a fresh ID from the static counter, so two facts with the same
        /// custom label get different IDs, such as 1000 and 1001.
        /// </summary>
        private IFactType GetFactTypeFromFSFactType(Gx.Conclusion.Fact fsFact)
        {
            var fsFactTypeId = fsFact.KnownType;
            var fsFactTypeString = fsFact.Type;

            // Validate known type
            var factTypeData = new FactTypeData();
            // KnownType is used here, while GetFactTypeIDFromFSFactTypeID parses the type string;
            // both key into the same map.
            if (fsFactTypeId == Gx.Types.FactType.Unknown || FactTypeMap.ContainsKey(fsFactTypeId) == false)
            {
                // Perform parsing of the ID string itself
                FactTypeInfo typeInfo = FactTypeInfo.Used;
                // An empty type URI falls back to an "OTHER" label.
                if (String.IsNullOrWhiteSpace(fsFactTypeString))
                {
                    factTypeData.Label = "OTHER";  // Default to the Other type
                }
                else if (fsFactTypeString.StartsWith("data:"))
                {
                    string strName = "";
                    int idx = fsFactTypeString.IndexOf(",");
                    if (idx != -1)
                    {
                        strName = fsFactTypeString.Substring(idx + 1);
                    }

                    // The label is the URL-decoded text after the comma. Example:
                    // "data:,Favorite%20Color" gives "Favorite Color".
                    factTypeData.Label = System.Web.HttpUtility.UrlDecode(strName);
                    typeInfo |= FactTypeInfo.Show | FactTypeInfo.Denied;
                }
                else 
                {
                    // Get the actual name from the URI
                    factTypeData.Label = Path.GetFileName(System.Web.HttpUtility.UrlDecode(fsFactTypeString));
                    // After taking the last path segment, for example "CivilUnion" from the GEDCOM
                    // X CivilUnion URI, known segments are renamed through FSSyncImportProvider's
                    // map.
                    if (FSSyncImportProvider.FactTypeNameMap.ContainsKey(factTypeData.Label))
                    {
                        factTypeData.Label = FSSyncImportProvider.FactTypeNameMap[factTypeData.Label];
                    }

                    //extensions ----------------
                    if (SharedCustomFSFactTypeList.Contains(fsFactTypeString))
                    {
                        // URIs in the shared list become custom types instead of shown ones; both
                        // kinds carry Denied.
                        typeInfo |= FactTypeInfo.CustomType | FactTypeInfo.Denied;
                    }
                    else
                    {
                        typeInfo |= FactTypeInfo.Show | FactTypeInfo.Denied;
                    }
                }

                // Date and place flags follow this particular fact, so the same label can get
                // different flags on different facts.
                if (fsFact.Date != null)
                {
                    typeInfo |= FactTypeInfo.DateValue;
                }

                if (fsFact.Place != null)
                {
                    typeInfo |= FactTypeInfo.PlaceValue;
                }

                factTypeData.Info = typeInfo;
            }
            else // If we know the type (from the exceptional list) then simply use the associated value
            {
                // Known types need no new ID or name; the shared default definition is used.
                return new TaldaTor.Shared.Data.FactType(FactTypeData.GetDefault((FactTypeID)FactTypeMap[fsFactTypeId]));
            }

            // The static counter starts at 1000, is shared by all instances and is never reset, so
            // IDs keep rising for the life of the process.
            factTypeData.ID = (FactTypeID)(_nextId++);
            // Every custom type gets the same name "EVEN" and is told apart by its ID and label.
            factTypeData.Name = "EVEN";

            return new TaldaTor.Shared.Data.FactType(factTypeData);
        }

        /// <summary>
        /// Decodes the place text. When the decoded name has no code and the place authority
        /// recognizes the text, the authority's name replaces it. The result is always a new Place
        /// wrapping the chosen name.
        /// </summary>
        private IPlace GetPlaceFromFSPlace(string placeRef)
        {
            PlaceName placeName = placeRef.DecodePlaceName();

            IPlace rp;
            if (!placeName.Code.HasValue && _pauth.TryParsePlace(placeName.ToString(), out rp))
            {
                placeName = rp.Name as PlaceName;
            }

            return new Place() {Name = placeName};
        }

        /// <summary>
        /// Builds local fact data from a remote fact: type, value text, date and place. For the
        /// date, the first normalized form is tried first. When that gives no date, the
        /// original text is parsed, and on failure it is kept as a raw Date. The
        /// place comes from the original place text.
        /// </summary>
        private FactData GetFactDataFromFSFact(Gx.Conclusion.Fact fsFact)
        {
            FactData factData = new FactData();
            factData.Type = new FactTypeData(GetFactTypeFromFSFactType(fsFact));

            if (!String.IsNullOrEmpty(fsFact.Value))
            {
                factData.Text = new Text(fsFact.Value);
            }
            IDate date = null;
            if (fsFact.Date != null)
            {
                // Normalized forms take priority over the original text even when both exist.
                if (fsFact.Date.NormalizedExtensions != null && fsFact.Date.NormalizedExtensions.Count() > 0)
                {
                    try { date = s_dauth.ParseDate(fsFact.Date.NormalizedExtensions.FirstOrDefault().Value); }
                    catch { }
                }
                if (date == null && fsFact.Date.Original != null)
                {
                    // Unlike the normalized branch, a failed parse here still keeps the text as a
                    // raw Date, so the user-entered value is not lost.
                    try { date = s_dauth.ParseDate(fsFact.Date.Original); }
                    catch { date = Date.CreateInstance(fsFact.Date.Original); }
                }

                factData.Date = date;
            }

            IPlace place = null;
            // A place without original text is treated as no place.
            if (fsFact.Place != null && fsFact.Place.Original != null)
                place = GetPlaceFromFSPlace(fsFact.Place.Original);

            factData.Place = place;

            return factData;
        }

        /// <summary>
        /// Creates a local person whose ID is the remote ID, with sex taken from the gender URI. It
        /// adds a CitationCount fact holding that ID as text, which later receives citations. Name
        /// and title facts come from every name form, then the remaining facts are converted. The
        /// person's Gender must not be null.
        /// </summary>
        private TaldaTor.Shared.Data.Person GetPersonFromFSPerson(Person fsPerson)
        {
            PersonData pd = new PersonData
            {
                ID = fsPerson.Id, 
                Name = new PersonName("", "", null)
            };

            Sex sex = Sex.Unknown;
            // Any gender URI other than Male or Female leaves Sex.Unknown.
            if (fsPerson.Gender.Type == "http://gedcomx.org/Male")
            {
                sex = Sex.Male;
            }
            else if (fsPerson.Gender.Type == "http://gedcomx.org/Female")
            {
                sex = Sex.Female;
            }

            pd.Sex = sex;

            TaldaTor.Shared.Data.Person person = new TaldaTor.Shared.Data.Person(pd);
            var factManager = person.Facts;


            // Created before names so that GetRecordFromFSPerson and AddSourcesForPersonWithID can
            // attach citations to it through GetPreferred.
            FactData fd = new FactData
            {
                Type = FactTypeData.GetDefault(FactTypeID.CitationCount),
                Text = new Text(fsPerson.Id)
            };
            factManager.Create(fd);

            // Any BasicName fact present before names are read is removed once the first
            // non-nickname form is added, so the person keeps only names from the response.
            IFact existingNameFact = factManager.FindAll(FactTypeID.BasicName).FirstOrDefault();
            TaldaTor.Shared.Data.FactType NameFactType = new TaldaTor.Shared.Data.FactType(FactTypeData.GetDefault(FactTypeID.BasicName));
            foreach (Name personName in fsPerson.Names)
            {
                // Nicknames become AKA facts with full text; every other name type becomes a
                // BasicName with parsed parts.
                bool isNickName = (personName.KnownType == Gx.Types.NameType.Nickname);
                bool isPreferred = true;
                foreach (NameForm fsNameForm in personName.NameForms)
                {
                    // Each form with a prefix adds its own Title fact and makes it preferred, so
                    // the last such form ends up preferred.
                    String titleText = TitleTextFromFSPersonNameForm(fsNameForm);
                    if (titleText != null)
                    {
                        // Set another fact for prefix 
                        var titleFD = new FactData();
                        TaldaTor.Shared.Data.FactType titleFactType = new TaldaTor.Shared.Data.FactType(FactTypeData.GetDefault(FactTypeID.Title));
                        titleFD.Type = new FactTypeData(titleFactType);
                        titleFD.Text = new Text(titleText);

                        var fact = factManager.Create(titleFD);
                        factManager.SetPreferred(fact.Type.ID, fact);
                    }

                    FactData nfData = new FactData();
                    if (isNickName)
                    {
                        TaldaTor.Shared.Data.FactType akaFactType = new TaldaTor.Shared.Data.FactType(FactTypeData.GetDefault(FactTypeID.Aka));
                        nfData.Type = new FactTypeData(akaFactType);
                        nfData.Text = GetPersonAKAFromFSPersonNameForm(fsNameForm);
                    }
                    else
                    {
                        nfData.Type = new FactTypeData(NameFactType);
                        nfData.Text = GetPersonNameFromFSPersonNameForm(fsNameForm);
                    }

                    if (nfData != null)
                    {
                        var nfact = factManager.Create(nfData);
                        // Only the first form of each Name can become preferred, and only when
                        // that Name is marked Preferred; later forms are added but never
                        // preferred.
                        if (isPreferred)
                        {
                            isPreferred = false;
                            if (personName.Preferred)
                            {
                                factManager.SetPreferred(nfact.Type.ID, nfact);
                            }
                        }
                        // Nickname forms never remove the earlier name fact.
                        if (!isNickName && existingNameFact != null)
                        {
                            factManager.Delete(existingNameFact);
                            existingNameFact = null;
                        }
                    }
                }
            }

            foreach (Gx.Conclusion.Fact fsFact in fsPerson.Facts)
            {
                // Facts with an empty data: label are skipped.
                if (NonameFSFactType(fsFact))
                    continue;
                FactData fData = GetFactDataFromFSFact(fsFact);
                if (fData != null)
                    factManager.Create(fData);
            }            

            return person;
        }

        /// <summary>
        /// Uses the first person in the response as the focus person of a new SearchRecord keyed by
        /// that person's ID, and returns null when the response has no persons. With source
        /// descriptions, each description gets a citation under a master source shared by title,
        /// attached to the person and its CitationCount fact. Without any, one default citation is
        /// attached to the person and every one of its facts. The collected master sources are then
        /// added to the record.
        /// </summary>
        private TaldaTor.Shared.Data.Record GetRecordFromFSPerson(FamilySearchPlatform fs)
        {
            Person familySearchPerson = fs.Persons.FirstOrDefault();
            if (familySearchPerson == null)
                return null;
            SearchRecord searchRecord = new SearchRecord(familySearchPerson.Id)
            {
                ID = familySearchPerson.Id,
            };

            TaldaTor.Shared.Data.Person p = GetPersonFromFSPerson(familySearchPerson);
            if (searchRecord.People.Get(p.ID) == null)
            {
                searchRecord.People.Attach(p);
                searchRecord.FocusPerson = p;
                // This first clan is the primary clan that the parent and child steps later find
                // as record.Clans.FirstOrDefault().
                searchRecord.AddClan();
            }

            IRepository fsRepository = AddFamilySearchRepositoryIntoRecord(searchRecord.Repositories);
            // Seeded with any sources the record already has, keyed by the MD5 of the title, so
            // descriptions with the same title share one master source.
            Dictionary<String, IMasterSource> sourceDict = GetMasterSourceDictFromRecord(searchRecord.Sources); // Filled with already loaded unique sources
            // The two branches differ: described sources attach only to the CitationCount fact,
            // while the default citation attaches to every fact.
            if (fs.SourceDescriptions != null && fs.SourceDescriptions.Count > 0)
            {
                foreach (SourceDescription fsSourceDescription in fs.SourceDescriptions)
                {
                    IMasterSource defaultMasterSource = CreateDefaultMasterSource(sourceDict, fsRepository, fsSourceDescription);
                    ICitation citation = CreateCitationFromSourceDescription(fsSourceDescription, searchRecord, defaultMasterSource);
                    if (citation != null)
                    {
                        TaldaTor.Shared.Data.SourceCitationReference citationReference = new TaldaTor.Shared.Data.SourceCitationReference((TaldaTor.Shared.Data.SourceCitation)citation);
                        citationReference.PID = citation.PID;
                        // The same reference object goes on the person and on the CitationCount
                        // fact.
                        p.Citations.Attach(citationReference);
                        (p.Facts?.GetPreferred(FactTypeID.CitationCount) as ICitationContainer)?.Citations.Attach(citationReference);
                    }
                }
            }
            else
            {
                IMasterSource defaultMasterSource = CreateDefaultMasterSource(sourceDict, fsRepository, null);
                ICitation citation = CreateDefaultCitation(searchRecord, p, defaultMasterSource);
                if (citation != null)
                {
                    TaldaTor.Shared.Data.SourceCitationReference citationReference = new TaldaTor.Shared.Data.SourceCitationReference((TaldaTor.Shared.Data.SourceCitation)citation);
                    citationReference.PID = citation.PID;
                    p.Citations.Attach(citationReference);
                    foreach (IFact fact in p.Facts.GetAll())
                    {
                        (fact as ICitationContainer)?.Citations.Attach(citationReference);
                    }
                }
            }

            // Master sources exist only in the dictionary until here, so citations created above
            // already point at them.
            foreach (IMasterSource masterSource in sourceDict.Values)
            {
                searchRecord.Sources.Create(new MasterSourceData(masterSource));
            }
            return searchRecord;
        }

        /// <summary>
        /// Keys every master source in the manager by the MD5 hash of its title, matching
        /// CreateDefaultMasterSource. Two existing sources with the same title would make Add
        /// throw, so titles must be unique here.
        /// </summary>
        private Dictionary<String, IMasterSource> GetMasterSourceDictFromRecord(SourceManager sources)
        {
            Dictionary<String, IMasterSource> sourceDict = new Dictionary<String, IMasterSource>();
            if (sources == null || sources.Count == 0)
                return sourceDict;

            foreach (IMasterSource masterSource in sources.GetAll())
            {
                // Same key scheme as CreateDefaultMasterSource, which lets that method find these
                // sources.
                String hashKey = HashUtil.GetHash(masterSource.Title, HashUtil.HashType.MD5);
                sourceDict.Add(hashKey, masterSource);
            }

            return sourceDict;
        }

        /// <summary>
        /// The spouses step of the detail chain. It fetches gid/spouses, adds new spouses and
        /// starts a separate source fetch for each, and adds one clan per Couple relationship with
        /// the partner and the relationship facts. It then always moves on to the children step,
        /// even when the fetch or parsing failed. Cancellation is checked before the request and
        /// again in the callback.
        /// </summary>
        private void AddSpousesForPersonWithID(string gid, TaldaTor.Shared.Data.Record record, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
                return;

            // Spouse source fetches started here pass no refresh flag, so only the final source
            // step of the chain hands the record to the presenter.
            _presenter.WorkItem.Services.Get<ISearchService>(true).FamilySearchService.GetPersonResponse($"{gid}/spouses", delegate (bool success, object result)
            {   // Your callback method, called when you have data...
                // A cancelled token stops the whole rest of the chain, because the next step is
                // only started at the end of this callback.
                if (ct.IsCancellationRequested)
                    return;
                string responseMessage = null;
                if (success && result != null)
                {
                    var restResponse = result as RestResponse;
                    if (restResponse != null && restResponse.IsSuccessful)
                    {
                        responseMessage = restResponse.Content;
                    }
                }

                if (success && responseMessage != null)
                {
                    FamilySearchPlatform fs = null;
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(FamilySearchPlatform));

                        using (TextReader reader = new StringReader(responseMessage))
                        {
                            fs = (FamilySearchPlatform)serializer.Deserialize(reader);
                        }
                    }
                    catch 
                    {
                    }

                    if (fs != null)
                    {
                        // Spouses already in the record are neither re-added nor fetched again.
                        foreach (Person fsSpouse in fs.Persons)
                        {
                            TaldaTor.Shared.Data.Person spouse = GetPersonFromFSPerson(fsSpouse);
                            if (record.People.Get(spouse.ID) == null)
                            {
                                record.People.Attach(spouse);
                                AddSourcesForPersonWithID(fsSpouse.Id, record, ct);
                            }

                        }

                        // Every Couple relationship adds a new clan; parent-child relationships in
                        // this response are ignored.
                        foreach (Relationship rs in fs.Relationships)
                        {
                            if (rs.Type == "http://gedcomx.org/Couple")
                            {
                                var couple = record.AddClan();
                                var spousegid = rs.Person2.ResourceId;
                                // Takes whichever side is not the focus person. Example: Person1
                                // is the focus AAA and Person2 is BBB, so BBB joins; if the focus
                                // is Person2, Person1 joins.
                                if (spousegid == record.FocusPerson.ID)
                                    spousegid = rs.Person1.ResourceId;
                                // Only the partner is added with role "E";
                                // AddChildrenForPersonWithID later finds this clan by the
                                // partner's ID.
                                couple.AddMember(new TaldaTor.Shared.Data.ClanMember("E", spousegid));

                                // Relationship facts such as a marriage go on the clan, not on
                                // either person.
                                foreach (Gx.Conclusion.Fact fsFact in rs.Facts)
                                {
                                    if (NonameFSFactType(fsFact))
                                        continue;
                                    FactData fd = GetFactDataFromFSFact(fsFact);
                                    if (fd != null)
                                        couple.Facts.Create(fd);
                                }
                            }
                        }
                    }
                
                }

                // Runs whether or not this step found anything, so the chain always reaches its
                // final source step unless cancelled.
                this.AddChildrenForPersonWithID(gid, record, ct);

            }, false
            );
        }


        private IRepository AddFamilySearchRepositoryIntoRecord(RepositoryManager repositoryManager)
        {
            return null;
        }

        /// <summary>
        /// Returns the master source already keyed by the description's title hash, or creates one
        /// with that hash as ID, the title and the fixed download author, and adds it to the
        /// dictionary. A null description gets the default title, so all such citations share one
        /// master source.
        /// </summary>
        private IMasterSource CreateDefaultMasterSource(Dictionary<String, IMasterSource> sourceDict, IRepository repository, SourceDescription sourceDescription)
        {
            String masterSourceTitle = GetMasterSourceTitleBySourceDescription(sourceDescription);
            // The hash key doubles as the master source ID, which AddSourcesForPersonWithID uses
            // to avoid creating it twice.
            String hashKey = HashUtil.GetHash(masterSourceTitle, HashUtil.HashType.MD5);
            IMasterSource masterSource;
            if (sourceDict.TryGetValue(hashKey, out masterSource))
            {
                return masterSource;
            }

            masterSource = new TaldaTor.Shared.Data.Source(new MasterSourceData() {ID = hashKey, Title = masterSourceTitle, Author = FTM.Shared.GlobalStrings.FSDownloadSourceAuthor});

            masterSource.Repository = repository;
            // Adding to the dictionary here is what makes later descriptions with the same title
            // reuse this source.
            sourceDict.Add(hashKey, masterSource);

            return masterSource;
        }

        /// <summary>
        /// Only descriptions of resource type "FSREADONLY" get a title of their own: the text
        /// between the first two double quotes of the first citation, without a trailing comma.
        /// Example: Smith, "Ohio Births, 1800-1900," index gives Ohio Births, 1800-1900. Anything
        /// else, including empty quotes or citation text of two characters or fewer, gives the
        /// default title.
        /// </summary>
        private string GetMasterSourceTitleBySourceDescription(SourceDescription sourceDescription)
        {
            if (sourceDescription?.ResourceType != "FSREADONLY")
                return FTM.Shared.GlobalStrings.FSDownloadSourceTitle;

            var firstCitation = sourceDescription.Citations?.FirstOrDefault();
            var firstCitationString = firstCitation?.Value;
            if (!String.IsNullOrEmpty(firstCitationString) && (firstCitationString.Length > 2))
            {
                int fi = firstCitationString.IndexOf('\"');
                if (fi >= 0)
                {
                    int si = firstCitationString.IndexOf('\"', fi + 1);
                    if (si >= 0)
                    {
                        string title = firstCitationString.Substring(fi + 1, si - fi - 1);
                        if (title.Length > 0)
                        {
                            // Only one trailing comma is removed.
                            if (title[title.Length - 1] == ',')
                                title = title.Remove(title.Length - 1);
                            return title;
                        }
                    }
                }
            }
            return FTM.Shared.GlobalStrings.FSDownloadSourceTitle;
        }

        /// <summary>
        /// Returns the citation with ID "s" plus the person's ID, creating it when missing.
        /// Example: person AB12-CD3 gives ID sAB12-CD3 and PID 2,sAB12-CD3, with a location
        /// formatted from the person's name. Its master source is set only when it is created; an
        /// existing citation keeps its own.
        /// </summary>
        private ICitation CreateDefaultCitation(ICitationContainer citationContainer, IPerson person, IMasterSource source)
        {
            string sId = "s" + person.ID.ToString();
            ICitation citation = citationContainer.Citations.Get(sId);
            if (citation == null)
            {
                var citationData = new CitationData();
                citationData.ID = sId;
                citationData.PID = "2," + "s" + person.ID.ToString();
                citationData.Location = String.Format(GlobalStrings.FSWebMergeDefaultCitationPageFormat, person.Name.ToString());
                citation = citationContainer.Citations.Create(citationData);
                if (citation != null)
                {
                    citation.Master = source;
                }
            }
            return citation;
        }

        /// <summary>
        /// Reuses a citation already stored under the description's ID, so several people sharing a
        /// source share one citation. Otherwise it creates one whose ID and PID are the description
        /// ID. The URL comes from the first identifier or else the About value, and the location
        /// from the first citation text. Flags record whether a link and a location exist, and the
        /// description's first note is copied onto the citation.
        /// </summary>
        private ICitation CreateCitationFromSourceDescription(SourceDescription fsSourceDescription, ICitationContainer citationContainer, IMasterSource defaultMasterSource)
        {
            ICitation citation = citationContainer.Citations.Get(fsSourceDescription.Id);
            if (citation == null && fsSourceDescription != null)
            {
                CitationData citationData = new CitationData();
                citationData.ID = fsSourceDescription.Id;
                citationData.PID = fsSourceDescription.Id;
                citationData.Info = 0;
                // Identifiers take priority over About for the link.
                if (fsSourceDescription.Identifiers != null && fsSourceDescription.Identifiers.Count > 0)
                {
                    citationData.Url = fsSourceDescription.Identifiers.FirstOrDefault().Value;
                }
                else
                {
                    citationData.Url = fsSourceDescription.About;
                }
                // HasLink is set only for a non-empty URL, so About values that are empty add no
                // link flag.
                if (!String.IsNullOrEmpty(citationData.Url))
                {
                    citationData.Info |= CitationInfo.HasLink;
                }
                if (fsSourceDescription.Citations != null && fsSourceDescription.Citations.Count > 0)
                {
                    citationData.Location = fsSourceDescription.Citations.FirstOrDefault()?.Value;
                    citationData.Info |= CitationInfo.HasLocation;
                }
                citation = citationContainer.Citations.Create(citationData);
                if (citation != null)
                {
                    citation.Master = defaultMasterSource;

                    // The note is attached only when the description has notes; the citation is
                    // assumed to be an INoteContainer.
                    INoteContainer noteContainer = citation as INoteContainer;
                    if (fsSourceDescription.Notes != null && fsSourceDescription.Notes.Count > 0)
                    {
                        TaldaTor.Shared.Interfaces.NoteData noteData = new TaldaTor.Shared.Interfaces.NoteData();
                        noteData.Text = fsSourceDescription.Notes.FirstOrDefault().Text;
                        TaldaTor.Shared.Data.Note note = new TaldaTor.Shared.Data.Note(citation, noteData);
                        noteContainer.Notes.Attach(note);
                    }
                }
            }
            return citation;
        }

        /// <summary>
        /// The sources step for one person. It fetches gid/sources and maps each source reference
        /// to the fact types its tags name. It attaches a citation per description to the person,
        /// to that person's matching facts and to matching facts on every clan, then adds any new
        /// master sources. With refreshSearchDetail set, this is the chain's final step: it works
        /// out the match status and hands the record to the presenter.
        /// </summary>
        private void AddSourcesForPersonWithID(string gid, TaldaTor.Shared.Data.Record record, CancellationToken ct, Boolean refreshSearchDetail = false)
        {
            if (ct.IsCancellationRequested)
                return;
            // Parent and spouse fetches also call this step for each new person without the
            // refresh flag, so several source fetches for one record may be in flight at once.
            _presenter.WorkItem.Services.Get<ISearchService>(true).FamilySearchService.GetPersonResponse($"{gid}/sources", delegate (bool success, object result)
            {   // Your callback method, called when you have data...
                if (ct.IsCancellationRequested)
                    return;
                string responseMessage = null;
                if (success && result != null)
                {
                    var restResponse = result as RestResponse;
                    if (restResponse != null && restResponse.IsSuccessful)
                    {
                        responseMessage = restResponse.Content;
                    }
                }

                if (success && responseMessage != null)
                {
                    FamilySearchPlatform fs = null;
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(FamilySearchPlatform));

                        using (TextReader reader = new StringReader(responseMessage))
                        {
                            fs = (FamilySearchPlatform)serializer.Deserialize(reader);
                        }
                    }
                    catch
                    {
                    }

                    // Keyed by DescriptionRef, a local reference of the form "#id". The lookup
                    // below adds "#" to the description ID to match.
                    Dictionary<String, List<FactTypeID>> fsReferencingFactTypeMap = new Dictionary<String, List<FactTypeID>>();
                    // Only the first person's source references are read; the response is assumed
                    // to be about gid.
                    if (fs != null && fs.Persons != null && fs.Persons.Count > 0 && fs.Persons[0].Sources != null && fs.Persons[0].Sources.Count > 0)
                    {
                        foreach (SourceReference sourceReference in fs.Persons[0].Sources)
                        {
                            List<FactTypeID> factTypes = new List<FactTypeID>();
                            var extensionElements = sourceReference.ExtensionElementsXml;
                            if (extensionElements != null)
                            {
                                foreach (XmlElement extensionElement in extensionElements)
                                {
                                    // Tags can arrive both as raw fs:tag extension elements and as
                                    // parsed Tags, and both are collected.
                                    if (String.Compare(extensionElement.Name, "fs:tag", true) == 0)
                                    {
                                        factTypes.Add(GetFactTypeIDFromFSFactTypeID(extensionElement.GetAttribute("resource")));
                                    }
                                }
                            }
                            var tags = sourceReference.Tags;
                            if (tags?.Count > 0)
                            {
                                foreach (var tag in tags)
                                {
                                    factTypes.Add(GetFactTypeIDFromFSFactTypeID(tag.Resource));
                                }
                            }
                            else
                            {
                                // A reference without parsed tags also gets CitationCount, so it
                                // reaches the person's CitationCount fact. This happens even when
                                // fs:tag elements added types above.
                                factTypes.Add(FactTypeID.CitationCount);
                            }

                            if (factTypes.Count > 0)
                            {
                                // A repeated DescriptionRef replaces the earlier list.
                                fsReferencingFactTypeMap[sourceReference.DescriptionRef] = factTypes;
                            }
                        }
                    }
                    // The person is looked up by gid, so sources are attached only when this
                    // person is already in the record.
                    IPerson person = record.People.Find(b => b.ID == gid);
                    if (person != null && fs?.SourceDescriptions != null && fs.SourceDescriptions.Count > 0)
                    {
                        IRepository fsRepository = AddFamilySearchRepositoryIntoRecord(record.Repositories);
                        // Rebuilt from the record on every call, so titles added by earlier steps
                        // are reused.
                        Dictionary<String, IMasterSource> sourceDict = GetMasterSourceDictFromRecord(record.Sources); // Filled with already loaded unique sources
                        foreach (SourceDescription fsSourceDescription in fs.SourceDescriptions)
                        {
                            IMasterSource defaultMasterSource = CreateDefaultMasterSource(sourceDict, fsRepository, fsSourceDescription);
                            ICitation citation = CreateCitationFromSourceDescription(fsSourceDescription, record, defaultMasterSource);
                            if (citation != null)
                            {
                                TaldaTor.Shared.Data.SourceCitationReference citationReference = new TaldaTor.Shared.Data.SourceCitationReference((TaldaTor.Shared.Data.SourceCitation)citation);
                                citationReference.PID = citation.PID;
                                (person as ICitationContainer).Citations.Attach(citationReference);

                                List<FactTypeID> factTypes = null;
                                // When no reference points at this description, factTypes stays
                                // null and the citation goes on every fact of the person and of
                                // every clan.
                                fsReferencingFactTypeMap.TryGetValue("#" + fsSourceDescription.Id, out factTypes);
                                foreach (IFact fact in person.Facts.GetAll())
                                {
                                    // Example: with the list [Birth] only birth facts get the
                                    // citation; all other facts are skipped.
                                    if (factTypes != null)
                                    {
                                        FactTypeID factTypeID = fact.Type.ID;
                                        if (!factTypes.Contains(factTypeID))
                                            continue;
                                    }
                                    
                                    var citationContainer = fact as ICitationContainer;
                                    citationContainer?.Citations.Attach(citationReference);
                                }

                                // Every clan in the record is scanned, so a tagged source for any
                                // person can also land on matching couple or family facts.
                                foreach (var couple in record.Clans)
                                {
                                    foreach (IFact fact in couple.Facts.GetAll())
                                    {
                                        if (factTypes != null)
                                        {
                                            FactTypeID factTypeID = fact.Type.ID;
                                            if (!factTypes.Contains(factTypeID))
                                                continue;
                                        }
                                        var citationContainer = fact as ICitationContainer;
                                        citationContainer?.Citations.Attach(citationReference);
                                    }
                                }
                            }
                        }

                        foreach (IMasterSource masterSource in sourceDict.Values)
                        {
                            MasterSourceData masterSourceData = new MasterSourceData(masterSource);
                            // Master source IDs are title hashes, so a title already added by an
                            // earlier step is not created again.
                            if (record.Sources.Get(masterSourceData.ID) == null)
                            {
                                record.Sources.Create(masterSourceData);
                            }                            
                        }
                    }
                }

                // Set only by the children step, which makes this the hand-off to the presenter.
                if (refreshSearchDetail)
                {
                    FTM.Research.BusinessEntities.Match hintsMatch = null;
                    lock (_sync)
                    {
                        // Uses the hints person when there is one, otherwise the presenter's
                        // current person; 0 means neither exists and no match is built.
                        long matchedPersonId = (int)(_hintsPerson?.ID ?? (PersonID)0);
                        if (matchedPersonId == 0)
                            matchedPersonId = (int)_presenter.DataManager.CurrentPerson;
                        if (matchedPersonId != 0)
                        {
                            // The stored status for this remote ID against the local person
                            // becomes a MatchStatus. Any status other than Ignored, Starred or
                            // Merged keeps the initial out-of-range value.
                            DataObjectProvider.SearchServiceMatchStatusType matchStatusType = (_presenter.DataManager as DataManager).NextDB.DbFamilySearchHintManager.StatusForMatch(gid, matchedPersonId);
                            MatchStatus matchStatus = (MatchStatus)(-1);
                            switch (matchStatusType)
                            {
                                case DataObjectProvider.SearchServiceMatchStatusType.Ignored:
                                    matchStatus = MatchStatus.Ignored; break;
                                case DataObjectProvider.SearchServiceMatchStatusType.Starred:
                                    matchStatus = MatchStatus.Starred; break;
                                case DataObjectProvider.SearchServiceMatchStatusType.Merged:
                                    matchStatus = MatchStatus.Merged; break;
                            }
                            // A Tree-type match for the fetched remote ID is built here and passed
                            // to the presenter along with the record.
                            hintsMatch = new FTM.Research.BusinessEntities.Match(gid, FTM.Research.BusinessEntities.Match.MatchType.Tree, 4,
                                0, 0, matchStatus, string.Empty);
                        }
                    }
                    // Checked again after the lock, so a newer fetch started meanwhile prevents
                    // this stale record from reaching the presenter.
                    if (ct.IsCancellationRequested)
                        return;
                    // The record given here is the same object that every earlier step of this
                    // chain filled in.
                    _presenter.OnFetchedRecord(record, hintsMatch);
                    // Trace record fetch success
                    InstrumentationTracer.TraceEvent(TraceEventType.Information, EventId.WebSearch,
                        "WebSearch.FamilySearchRecordFetchSuccess");
                }

            }, false
            );
        }

        /// <summary>
        /// The children step. It fetches gid/children and adds new children without fetching their
        /// sources. For each ParentChild relationship the child is added to the set when seen. A
        /// relationship from a parent other than the focus person, whose clan is found, adds the
        /// child to that clan with the relationship facts and removes it from the set. Children
        /// left in the set join the primary clan. The final sources step always follows.
        /// </summary>
        private void AddChildrenForPersonWithID(string gid, TaldaTor.Shared.Data.Record record, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
                return;
            
            // Cancellation is checked before the request and again in the callback, as in the
            // other steps.
            _presenter.WorkItem.Services.Get<ISearchService>(true).FamilySearchService.GetPersonResponse($"{gid}/children", delegate(bool success, object result) {   // Your callback method, called when you have data...
                if (ct.IsCancellationRequested)
                    return;
                string responseMessage = null;
                if (success && result != null)
                {
                    var restResponse = result as RestResponse;
                    if (restResponse != null && restResponse.IsSuccessful)
                    {
                        responseMessage = restResponse.Content;
                    }
                }

                if (success && responseMessage != null)
                {
                    FamilySearchPlatform fs = null;
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(FamilySearchPlatform));

                        using (TextReader reader = new StringReader(responseMessage))
                        {
                            fs = (FamilySearchPlatform)serializer.Deserialize(reader);
                        }
                    }
                    catch
                    {                        
                    }

                    if (fs != null)
                    {
                        foreach (Person fsChild in fs.Persons)
                        {
                            TaldaTor.Shared.Data.Person child = GetPersonFromFSPerson(fsChild);
                            if (record.People.Get(child.ID) == null)
                            {
                                record.People.Attach(child);
                            }

                        }

                        // Membership here depends on the order of relationships, because a later
                        // Add can put a removed child back.
                        HashSet<String> allChildren = new HashSet<String>();
                        foreach (Relationship rs in fs.Relationships)
                        {
                            if (rs.Type == "http://gedcomx.org/ParentChild")
                            {
                                String childgid = rs.Person2.ResourceId;
                                allChildren.Add(childgid);
                                // A relationship whose Person1 is the focus person only records
                                // the child in the set.
                                if (rs.Person1.ResourceId != record.FocusPerson.ID)
                                {
                                    // The clan is the first one GetClans returns for that other
                                    // parent, such as a couple clan built in the spouses step.
                                    var clan = record.GetClans(rs.Person1.ResourceId).FirstOrDefault();
                                    if (clan != null)
                                    {
                                        clan.AddMember(new TaldaTor.Shared.Data.ClanMember("C", childgid));
                                        allChildren.Remove(childgid);

                                        foreach (Gx.Conclusion.Fact fsFact in rs.Facts)
                                        {
                                            if (NonameFSFactType(fsFact))
                                                continue;
                                            FactData fd = GetFactDataFromFSFact(fsFact);
                                            if (fd != null)
                                                clan.Facts.Create(fd);
                                        }
                                    }
                                }
                            }
                        }

                        // Without a primary clan the leftover children are not added to any clan.
                        var primaryClan = record.Clans.FirstOrDefault();
                        if (primaryClan != null)
                        {
                            foreach (string childId in allChildren)
                            {
                                primaryClan.AddMember(new TaldaTor.Shared.Data.ClanMember("C", childId));
                            }
                        }
                    }
                }

                // Always passes true, so this sources call is the one that hands the finished
                // record to the presenter.
                this.AddSourcesForPersonWithID(gid, record, ct, true);

            }, false
            );
        }

        /// <summary>
        /// The parents step. It fetches gid/parents, adds new parents and starts a source fetch for
        /// each. Every ParentChild relationship adds Person1 to the primary clan with role "M" when
        /// that parent is female and "F" otherwise, plus the relationship facts. The spouses step
        /// follows.
        /// </summary>
        private void GetParentsForPersonWithID(string gid, TaldaTor.Shared.Data.Record record, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
                return;
            // The record must already have a primary clan, which GetRecordFromFSPerson creates.
            _presenter.WorkItem.Services.Get<ISearchService>(true).FamilySearchService.GetPersonResponse($"{gid}/parents", delegate (bool success, object result)
            {   // Your callback method, called when you have data...
                if (ct.IsCancellationRequested)
                    return;
                string responseMessage = null;
                if (success && result != null)
                {
                    var restResponse = result as RestResponse;
                    if (restResponse != null && restResponse.IsSuccessful)
                    {
                        responseMessage = restResponse.Content;
                    }
                }

                if (success && responseMessage != null)
                {
                    FamilySearchPlatform fs = null;
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(FamilySearchPlatform));

                        using (TextReader reader = new StringReader(responseMessage))
                        {
                            fs = (FamilySearchPlatform)serializer.Deserialize(reader);
                        }
                    }
                    catch
                    {                        
                    }

                    if (fs != null)
                    {
                        foreach (Person fsParent in fs.Persons)
                        {
                            TaldaTor.Shared.Data.Person parent = GetPersonFromFSPerson(fsParent);
                            // Parents already present are not re-added and their sources are not
                            // fetched again.
                            if (record.People.Get(parent.ID) == null)
                            {
                                record.People.Attach(parent);
                                this.AddSourcesForPersonWithID(fsParent.Id, record, ct);
                            }

                        }

                        // Taken once before the loop, so all parents go into the clan created with
                        // the focus person.
                        TaldaTor.Shared.Data.Clan primaryClan = record.Clans.FirstOrDefault();
                        foreach (Relationship rs in fs.Relationships)
                        {
                            if (rs.Type == "http://gedcomx.org/ParentChild")
                            {
                                var parentgid = rs.Person1.ResourceId;
                                // The parent is assumed to be in the record, which the loop above
                                // ensures for persons in this response.
                                TaldaTor.Shared.Data.ClanMember member = new TaldaTor.Shared.Data.ClanMember(record.People.Get(parentgid).Sex == Sex.Female ? "M" : "F", parentgid);
                                primaryClan.AddMember(member);
                                foreach (Gx.Conclusion.Fact fsFact in rs.Facts)
                                {
                                    if (NonameFSFactType(fsFact))
                                        continue;
                                    FactData fd = GetFactDataFromFSFact(fsFact);
                                    if (fd != null)
                                        primaryClan.Facts.Create(fd);
                                }
                            }
                        }
                    }
                }

                // Continues the chain whether or not parents were found.
                this.AddSpousesForPersonWithID(gid, record, ct);

            }, false
            );
        }
#endregion

#region FamilySearch Record Action

        /// <summary>
        /// Starts a record-detail fetch for a remote ID. It signals the presenter, stores the ID as
        /// _moniker, cancels any earlier chain and fetches the person. A parsed response becomes a
        /// Record and starts the chain of parents, spouses, children and sources. NotFound passes a
        /// not-found message to OnFetchRecordFailed, and other failures pass null.
        /// </summary>
        public void FsSendIdForResultsDetail(string gid)
        {
            _presenter.ShowHelpFirstTime();
            _presenter.OnFetchingRecord();
            // _moniker is written under the lock here, although other writes to it are not.
            lock (_sync)
            {
                _moniker = gid;
            }
            // Cancelling the old source makes every pending callback of the old chain return at
            // its next check, so its record never reaches the presenter.
            if (_fetchRecordCts != null)
            {
                _fetchRecordCts.Cancel();
                _fetchRecordCts = null;
            }
            // Each chain captures its own token, so cancelling later does not affect the chain
            // started here.
            _fetchRecordCts = new CancellationTokenSource();
            var ct = _fetchRecordCts.Token;
            // No "?relatives" suffix here; relatives come from the separate parents, spouses and
            // children requests.
            _presenter.WorkItem.Services.Get<ISearchService>(true).FamilySearchService.GetPersonResponse(gid, delegate(bool success, object result) { 
                if (ct.IsCancellationRequested)
                    return;
                bool fetchSuccess = false;
                String fetchMessage = null;

                String responseMessage = null;
                if (success && result != null)
                {
                    var restResponse = result as RestResponse;
                    if (restResponse != null)
                    {
                        if (restResponse.IsSuccessful)
                        {
                            responseMessage = restResponse.Content;
                        }
                        else
                        {
                            // Only NotFound gets a specific message; other statuses fail with a
                            // null message.
                            if (restResponse.StatusCode == HttpStatusCode.NotFound)
                                fetchMessage = Resources.FamilySearchPersonNotFound;
                        }
                    }
                } 

                if (responseMessage != null)
                {
                    FamilySearchPlatform fs = null;
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(FamilySearchPlatform));

                        using (TextReader reader = new StringReader(responseMessage))
                        {
                            fs = (FamilySearchPlatform)serializer.Deserialize(reader);
                        }
                    }
                    catch
                    {
                    }

                    // Parse failures leave fs null and count as a failed fetch.
                    if (fs != null)
                    {
                        if (ct.IsCancellationRequested)
                            return;
                        // Returns null when the response lists no persons.
                        TaldaTor.Shared.Data.Record searchRecord = GetRecordFromFSPerson(fs);
                        if (searchRecord != null)
                        {
                            GetParentsForPersonWithID(gid, searchRecord, ct);
                            // Success means only that the chain has started. Later failures in the
                            // chain do not call OnFetchRecordFailed; they leave less data in the
                            // record.
                            fetchSuccess = true;
                        }
                    }
                }

                if (ct.IsCancellationRequested)
                    return;
                // A cancelled fetch reports neither success nor failure.
                if (!fetchSuccess)
                {
                    _presenter.OnFetchRecordFailed(fetchMessage);                    

                    // Trace record fetch error
                    InstrumentationTracer.TraceEvent(TraceEventType.Error, EventId.WebSearch,
                        "WebSearch.FamilySearchRecordFetchErrorOccurred");
                }

            }, false
            );
        }
#endregion

#region IFamilySearchSearchServiceAdaptor New Search
        /// <summary>
        /// Only forwards to the presenter; no adaptor state is reset here.
        /// </summary>
        public void NewSearch()
        {
            _presenter.OnNewSearch();
        }
#endregion  

        #region Private Fields

        /// <summary>
        /// The two values stored under "searchType" in the request JSON and compared by
        /// CurrentSearchType.
        /// </summary>
        private static readonly String SearchTypeByName = "BYNAME";
        private static readonly String SearchTypeByID = "BYID";
        /// <summary>
        /// The session-storage key under which PrepareSearchParameters publishes _moniker.
        /// </summary>
        private static readonly String FTMHintsInitialSelectionKey = "FTM.Hints.InitialSelection";  // Must be kept in sync with SearchUtil.js (FTM_HINTS_INITIAL_SELECTION)

        /// <summary>
        /// Static, so all adaptor instances share one sequence of custom fact type IDs.
        /// </summary>
        private static int _nextId = 1000;  // starting point for unique fact type ID
        private WebServiceProxies.SearchService.ClientSearchServiceAPI3.FamilySearchSearchPageID _currentPageId;
        /// <summary>
        /// The remote person ID in focus. DoSearchByName, ViewHint and FsSendIdForResultsDetail set
        /// it, and SendSetResultsWithMatchedPerson and PrepareSearchParameters read it.
        /// </summary>
        private string _moniker;
        private string _searchQueryData;
        /// <summary>
        /// Null until FsSendSearchData or PrepareSearchParameters assigns it; methods that index it
        /// directly rely on that.
        /// </summary>
        private Dictionary<String, String> _requestParams;
        /// <summary>
        /// Set from cached page JSON; the hints getters read it without a null check.
        /// </summary>
        private ViewHintParams _hintsParams;
        /// <summary>
        /// The newest hints person, used to drop stale hint callbacks and to choose the local
        /// person for match status; a navigated DocumentComplete clears it.
        /// </summary>
        private IPerson _hintsPerson;
        /// <summary>
        /// The external page location the presenter can ask for through
        /// GetCurrentPageExternalLocation.
        /// </summary>
        private Uri _currentPageUri;

        /// <summary>
        /// Token-to-JSON store that keeps request data out of page URLs; only the xq token travels
        /// with a navigation.
        /// </summary>
        private System.Runtime.Caching.MemoryCache _requestHistory;
        private System.Runtime.Caching.MemoryCache _resultsHistory;

        /// <summary>
        /// Set once by the constructor and used for navigation, script calls, services and data
        /// access.
        /// </summary>
        private SearchViewPresenter _presenter;

        /// <summary>
        /// Key-value storage the page reads and writes through the Fs session methods; not shared
        /// between instances.
        /// </summary>
        private Dictionary<String, String> _sessionStorage;

        /// <summary>
        /// The place authority belongs to each instance, while the date authority is static and
        /// shared by all instances.
        /// </summary>
        private PlaceAuthority _pauth = new PlaceAuthority();
        private static DateAuthority s_dauth = new DateAuthority();

        /// <summary>
        /// Injected through the WorkItem property; Dispose uses it to remove the adaptor from the
        /// WorkItem's items.
        /// </summary>
        private WorkItem _workItem;

        /// <summary>
        /// Guards the writes to _searchQueryData, _currentPageId and _hintsPerson, the _moniker
        /// write in FsSendIdForResultsDetail and the match-status read in the sources step.
        /// </summary>
        private readonly object _sync = new object();

        /// <summary>
        /// The Composite UI framework fills this in when it builds the adaptor with dependency
        /// injection.
        /// </summary>
        [ServiceDependency]
        public WorkItem WorkItem
        {
            get { return _workItem; }
            set { _workItem = value; }
        }

        /// <summary>
        /// Belongs to the latest detail fetch only; FsSendIdForResultsDetail cancels it and
        /// replaces it.
        /// </summary>
        private CancellationTokenSource _fetchRecordCts;
        #endregion

        #region Private Methods

        // Destructor Method (Finalizer)
        ~FamilySearchSearchAdaptor()
        {
            // Trim(100) asks each cache to remove all of its entries.
            _requestHistory.Trim(100); //percent
            _resultsHistory.Trim(100); //percent

            // With false, Dispose(bool) does nothing in the code shown, so the work item is left
            // alone here.
            this.Dispose(false);
        }
        #endregion
        #region Implementation of IDisposable

        /// <summary>
        /// Removing the adaptor from its WorkItem happens only on this explicit call, never from
        /// the finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Acts only when called with disposing true and a WorkItem has been injected; otherwise it
        /// returns without effect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing&&_workItem!=null)
            {
                _workItem.Items.Remove(this);
            }
        }
        #endregion

        /// <summary>
        /// Created on the first place-suggestion request and reused afterwards.
        /// </summary>
        private PlaceComplitionProvider _completionProvider;
        /// <summary>
        /// Backing field for FactTypeMap, built on first access.
        /// </summary>
        private static Dictionary<Gx.Types.FactType, int> _factTypeMap;
        /// <summary>
        /// Backing field for SharedCustomFSFactTypeList, built on first access.
        /// </summary>
        private static List<String> _sharedCustomFSFactTypeList;
    }
}
