/*
 * Connects script running in the embedded search browser to the FindMyPast search service, over
 * COM. Script calls the Fmp methods to get JSON built from the person stored under
 * "SelectedPerson" in the root work item state and to send search or hint requests. Service
 * callbacks then make the presenter navigate, either to a returned result URL or back to the local
 * hints page. Hints take two service calls: the match-person response yields a request id, the
 * hints list fetched with that id is stored in _hintsResult, and the hints page is reloaded so
 * script can read it through FmpGetHintsResults.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using FTM.Shared;
using FTM.Shared.JavaScriptObjects;
using FTM.Shared.Controls.ResearchService;
using WebServiceProxies.SearchService;
using WebServiceProxies.SearchService.ClientSearchServiceAPI3;
using FTM.Research.Views.SearchView;
using TaldaTor.Shared.Interfaces;
using Sync.ATM3.FMP.Model;
using Newtonsoft.Json;
using TaldaTor.Shared.Data;
using FTM.Data;
using IPerson = TaldaTor.Shared.Interfaces.IPerson;

namespace FTM.Research
{
    /// <summary>
    /// COM clients see IFindMyPastSearchServiceAdaptor as the default interface, which is how page
    /// script reaches the public Fmp members.
    /// </summary>
    [ComVisible(true), ComDefaultInterface(typeof(IFindMyPastSearchServiceAdaptor))]
    public class FindMyPastSearchAdaptor : IFindMyPastSearchServiceAdaptor, ISearchServiceAdaptor
    {
        #region Public Constructors

        /// <summary>
        /// The presenter is required because every service lookup, every navigation and the
        /// selected-person state go through it.
        /// </summary>
        public FindMyPastSearchAdaptor(SearchViewPresenter presenter)
        {
            if (presenter == null)
            {
                throw new ArgumentNullException("presenter");
            }

            _presenter = presenter;
        }

        #endregion Public Constructors

        #region Private Fields

        string _searchResult;
        /// <summary>
        /// Holds the hints JSON from the last successful hints fetch and is reset to null on any
        /// failure; readers get an empty string instead of null.
        /// </summary>
        string _hintsResult;
        private readonly SearchViewPresenter _presenter;

        #endregion Private Fields

        #region ISearchServiceAdaptor Members

        /// <summary>
        /// The presenter is told the load finished whatever the value of navigated.
        /// </summary>
        void ISearchServiceAdaptor.DocumentComplete(FTM.Shared.IMyWebBrowser browser, bool navigated)
        {
            _presenter.CompletePageLoad();
        }

        void ISearchServiceAdaptor.NavigateToInitialState()
        {
            NavigateToPageWithID(FindMyPastSearchPageID.InitialState);
        }

        bool ISearchServiceAdaptor.CurrentStateIsInitialState()
        {
            return true;
        }

        Uri ISearchServiceAdaptor.GetCurrentPageExternalLocation()
        {
            return null;
        }

        void ISearchServiceAdaptor.Navigating(Uri uri)
        {
            // Only local file URIs can be one of the generated FindMyPast pages, so other
            // navigations stop here.
            if (!uri.IsFile)
            {
                return;
            }

            FindMyPastSearchPageID fsPageId;
            TryGetFindMyPastSearchPageId(uri.LocalPath, out fsPageId);
        }

        #endregion ISearchServiceAdaptor Members

        #region IFindSearchServiceAdaptor Members
        public string FmpGetInitialSearchData()
        {
            var person = (IPerson)_presenter.WorkItem.RootWorkItem.State["SelectedPerson"]; ;

            // With no selected person, script receives null rather than JSON.
            if (person == null)
            {
                return null;
            }

            // BuildQueryTermsSearch returns null when conversion throws, so the null-conditional
            // call passes null on to script.
            var searchTerms = BuildQueryTermsSearch(person);
            return searchTerms?.ToJson();
        }

        public string FmpGetInitialSearchRequest()
        {
            var person = (IPerson)_presenter.WorkItem.RootWorkItem.State["SelectedPerson"]; ;

            if (person == null)
            {
                return null;
            }

            var searchRequest = person.ToFMPSearchRequest();
            return searchRequest?.ToJson();
        }

        public void FmpSendSearchRequest(string request)
        {
            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);
            searchService.FindMyPastSearchService.GetSearchPersonReaponse(request, (success, result) =>
            {
                // Failed or empty responses leave the browser where it is; only a successful
                // result moves it to ResultUrl.
                if (success && result != null)
                {
                    _presenter.Navigate(result.ResultUrl);
                }
            });
        }

        public string FmpGetResults()
        {
            return _searchResult ?? string.Empty;
        }

        public void FmpSendIdForResultsDetail(string request)
        {
            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);
            searchService.FindMyPastSearchService.GetHintResponse(request, (success, result) =>
            {
            });
        }

        public void FmpSendHintsSearchRequest(string request)
        {
            try
            {
                // The script JSON is parsed and serialized again through ToJson, so the service
                // receives the FMPMatchPersonRequest form; unparsable input clears the hints and
                // reloads the hints page.
                var matchPersonRequest = JsonConvert.DeserializeObject<FMPMatchPersonRequest>(request);
                request = matchPersonRequest.ToJson();
            }
            catch (Exception)
            {
                _hintsResult = null;
                NavigateToPageWithID(FindMyPastSearchPageID.Hints);
                return;
            }

            var searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);
            searchService.FindMyPastSearchService.GetMatchPersonResponse(new Tuple<string, string>(null, request), (success, result) =>
            {
                // A failed call skips parsing; an empty or null id is treated as failure and also
                // shows the hints page with no results.
                var hintrequestId = success ? ParseHintsListRequestId(result) : null;
                if (!string.IsNullOrEmpty(hintrequestId))
                {
                    GetHintsList(hintrequestId);
                }
                else
                {
                    _hintsResult = null;
                    NavigateToPageWithID(FindMyPastSearchPageID.Hints);
                }
            });
        }

        public string FmpGetHintsResults()
        {
            return _hintsResult ?? string.Empty;
        }

        public static string ParseHintsListRequestId(string matchPersonResponse)
        {
            try
            {
                var matchPersonResult = JsonConvert.DeserializeObject<FMPMatchPersonResponse>(matchPersonResponse);
                // The id is the last path segment of Link: "lists/abc" gives "abc". A trailing
                // slash yields an empty string, and a null Link throws and is caught, giving null.
                return matchPersonResult.Link.Split('/').Last();
            }
            catch (Exception)
            {
                return null;
            }
        }

        void GetHintsList(string hintListRequestId)
        {
            var m_searchService = _presenter.WorkItem.Services.Get<ISearchService>(true);
            m_searchService.FindMyPastSearchService.GetHintsResponse(hintListRequestId, (success, result) =>
            {
                // Both branches reload the hints page, so script re-reads _hintsResult whether the
                // fetch worked or not.
                if (success)
                {
                    _hintsResult = result;
                    NavigateToPageWithID(FindMyPastSearchPageID.Hints);
                }
                else
                {
                    _hintsResult = null;
                    NavigateToPageWithID(FindMyPastSearchPageID.Hints);
                }
            });
        }
        #endregion

        #region Private Methods

        static bool TryGetFindMyPastSearchPageId(string uriPath, out FindMyPastSearchPageID fsPageId)
        {
            // Each page ID except Invalid is turned into its generated page path and compared
            // without regard to case; the first match wins, and with no match the out value is
            // Invalid and the result false.
            foreach (FindMyPastSearchPageID val in Enum.GetValues(typeof(FindMyPastSearchPageID)))
            {
                if (val == FindMyPastSearchPageID.Invalid)
                {
                    continue;
                }

                var pagePath = new Uri(SearchHTMLCreator.Instance.MakeHTMLPageFindMyPast(val));
                if (string.Equals(pagePath.LocalPath, uriPath, StringComparison.OrdinalIgnoreCase))
                {
                    fsPageId = val;
                    return true;
                }
            }

            fsPageId = FindMyPastSearchPageID.Invalid;
            return false;
        }

        void NavigateToPageWithID(FindMyPastSearchPageID pageId, string urlQuery = null)
        {
            string fullPath = null;

            var fmpHtmlUrl = new Uri(SearchHTMLCreator.Instance.MakeHTMLPageFindMyPast(pageId));
            if (!string.IsNullOrEmpty(urlQuery))
            {
                // UriBuilder replaces any query the generated page URL already had with urlQuery.
                fullPath = new UriBuilder(fmpHtmlUrl)
                {
                    Query = urlQuery
                }.Uri.AbsoluteUri;
            }
            else
            {
                fullPath = fmpHtmlUrl.AbsoluteUri;
            }

            _presenter.Navigate(fullPath);
        }

        public static FMPMatchPersonRequest BuildQueryTermsSearch(IPerson person)
        {
            if (person == null)
            {
                return null;
            }

            try
            {
                // Person and Parent come from extension conversions; any exception in this block
                // makes the whole method return null.
                FMPMatchPersonRequest request = new FMPMatchPersonRequest(null, null, null)
                {
                    Person = person.ToFmpPerson(),
                    Parent = person.ToFmpParent()
                };
                // For each spouse relationship the partner is whichever side is not this person,
                // found by comparing Primary's ID. Partners that convert to null are dropped.
                var spouses = person.GetRelationships(false)?.Where(r => r.Nature == RelationshipNature.Spouse)
                              .Select(r => (r.Primary?.ID == person.ID ? r.Secondary : r.Primary).ToFmpSpouse(r))
                              .Where(x => x != null).ToList();
                // An empty spouse list is stored as null, not as an empty list.
                request.Spouses = spouses?.Any() == true ? spouses : null;
                return request;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public void ViewHint(IPerson person, bool ignoredHints = false)
        {
            // Only people that are IFindmypastPerson have a hint to show; any other person is
            // ignored.
            var FMPHint = person as FTM.Data.IFindmypastPerson;
            if (FMPHint == null)
            {
                return;
            }
            // The person's Id is appended to the online hints list route, and the browser goes
            // there directly.
            string hint = "https://www.findmypast.com/hints-ui/#/list/" + $"{FMPHint.Id}";
            _presenter.Navigate(hint);
        }
        #endregion Private Methods
    }
}
