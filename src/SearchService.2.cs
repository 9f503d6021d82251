/*
 * Gives the desktop program one object that serves search providers, templates, records, images
 * and per-person record hints. Each request is forwarded to one of three web service proxies, and
 * results are translated through the injected translator before the caller's callback runs. Hints
 * for provider 1 and provider 2 go through a shared string cache keyed by provider and PID. The
 * cache holds JSON written after each online fetch and expires after one minute to thirty days,
 * depending on the response. While a fetch for a key is pending, later requests for that key
 * attach their callbacks to the pending entry in _inProcess or _inProcess2, and one response fires
 * them all. Initialize must run before the hint methods, which return early or report null while
 * the cache is missing, and WorkItem must be injected before hints are fetched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Caching;
using TaldaTor.Shared.Translators;
using FTM.Services.Research;
using Microsoft.Practices.CompositeUI;
using FTM.Shared;
using FTM.Shared.Services;
using FTM.Connectivity;
using FTM.Data;
using Microsoft.Practices.ObjectBuilder;
using Microsoft.Practices.SmartClient.Library.Commands;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using WebServiceProxies;
using WebServiceProxies.SearchService;
using WebServiceProxies.FamilySearch;
using System.Linq.Expressions;
using FTM.Data.NextDB;
using ResearchBusinessEntities = FTM.Research.BusinessEntities;
using SearchModel = Sync.ATM3;
using AtomModel = Gx.Atom;
using System.Net;

namespace FTM.Research
{
    /// <summary>
    /// Implements every search and hint interface itself; the service-returning properties below
    /// all return this same instance, so the cache, provider table and pending-request tables are
    /// shared by all of them.
    /// </summary>
    public class SearchService : ISearchService, IDisposable, IFamilySearchSearchService, IAncestrySearchService, IAncestryHintService, IFamilySearchHintService
    {
        #region Member Variables

        /// <summary>
        /// Starting expiry for each fetched hint entry; each response branch then keeps it or
        /// replaces it with its own duration.
        /// </summary>
        private TimeSpan _defaultCacheDuration = TimeSpan.FromDays(1);
        /// <summary>
        /// Pending provider-1 hint fetches keyed by GenerateHintKey, each value gathering every
        /// callback waiting on that fetch; all reads and writes happen under a lock on this
        /// dictionary itself.
        /// </summary>
        private Dictionary<string, HintCallback> _inProcess = new Dictionary<string, HintCallback>();
        /// <summary>
        /// Same role as _inProcess for provider-2 fetches, with its own lock so the two providers
        /// never wait on each other.
        /// </summary>
        private Dictionary<string, FamilySearchHintCallback> _inProcess2 = new Dictionary<string, FamilySearchHintCallback>();
        /// <summary>
        /// Timeout passed to every proxy call; only the parameterless constructor sets it from
        /// settings, otherwise it keeps the int default of zero.
        /// </summary>
        int TIMEOUT;
        /// <summary>
        /// The three proxies split the traffic: _serviceProxy for providers, templates, search and
        /// record calls, _hintProxy for hint fetch, push, pull and update, and _mediaProxy for
        /// images.
        /// </summary>
        private ISearchServiceProxy _serviceProxy;
        private ISearchServiceProxy _hintProxy;
        private ISearchServiceProxy _mediaProxy;
        private IFamilySearchSearchServiceProxy _familySearchServiceProxy;
        private IEntityTranslatorService _translator;
        /// <summary>
        /// Hint cache holding JSON strings per key; it stays null until InitializeHintCache
        /// succeeds.
        /// </summary>
        private MyCache<string> _cache;
        /// <summary>
        /// Providers by ID from the last successful GetProviders call; null until then, which makes
        /// GetProvider return null.
        /// </summary>
        private Dictionary<int, ResearchBusinessEntities.SearchProvider> _providers;
        /// <summary>
        /// Injected work item whose Services collection supplies the sync, connection and data
        /// services that the hint paths look up.
        /// </summary>
        private WorkItem _workItem;

        #endregion Member Variables

        #region Constructors

        /// <summary>
        /// Injection constructor: it builds three separate proxy instances through the chained
        /// constructor and only then reads the timeout, which that constructor does not set.
        /// </summary>
        [InjectionConstructor]
        public SearchService() : this(new SearchServiceProxy(), new SearchServiceProxy(), new SearchServiceProxy())
        {
            TIMEOUT = Properties.Settings.Default.SearchServiceTimeout;
        }
        /// <summary>
        /// Used by the parameterless constructor and by callers that supply their own proxies; the
        /// proxies are then owned by this instance, which disposes them in Dispose(bool).
        /// </summary>
        public SearchService(ISearchServiceProxy proxy, ISearchServiceProxy hintProxy, ISearchServiceProxy mediaProxy)
        {
            _serviceProxy = proxy;
            _hintProxy = hintProxy;
            _mediaProxy = mediaProxy;
        }

        /// <summary>
        /// Must run before any hint method; until it does, _cache is null and the hint methods
        /// return without fetching or report null.
        /// </summary>
        public void Initialize()
        {
            InitializeHintCache();
        }

        /// <summary>
        /// Opens the cache manager named "Hint Cache" and wraps it for string values, retrying
        /// after wiping user-scope isolated storage when opening fails.
        /// </summary>
        private void InitializeHintCache()
        {
            int attempts = 0;
            while (true)
            {
                try
                {
                    CacheManager cacheManager = CacheFactory.GetCacheManager("Hint Cache");
                    _cache = new EnterpriseLibraryCache<string>(cacheManager);
                }
                catch
                {
                    // attempts is tested before it grows: failures at attempts 0 and 1 retry, and
                    // the third failure (attempts 2) rethrows, so at most three tries are made.
                    if (attempts++ > 1)
                    {
                        throw;
                    }
                    //The isolated storage backing the cache may be corrupt; clear it and try again
                    try
                    {
                        // Errors from the wipe are ignored, since the next attempt or the final
                        // rethrow decides the outcome.
                        System.IO.IsolatedStorage.IsolatedStorageFile.Remove(System.IO.IsolatedStorage.IsolatedStorageScope.User);
                    }
                    catch
                    {
                    }
                    continue;
                }
                // Reached only when both the cache manager lookup and the wrapper creation
                // succeeded.
                break;
            }
        }

        #endregion Constructors

        #region Dependency Injection

        /// <summary>
        /// Set by the container's service injection; GetProviders, GetTemplate and FetchRecord use
        /// it to convert proxy types, and several calls hand it to _serviceProxy before calling.
        /// </summary>
        [ServiceDependency]
        public IEntityTranslatorService Translator
        {
            get { return _translator; }
            set { _translator = value; }
        }

        /// <summary>
        /// Set by injection; every hint path reaches ISyncService, IConnectionManager or the data
        /// service through it, so it must be set before hints are requested.
        /// </summary>
        [ServiceDependency]
        public WorkItem WorkItem
        {
            get { return _workItem; }
            set { _workItem = value; }
        }

        #endregion Dependency Injection

        #region ISearchService Members

        /// <summary>
        /// Fetches and converts providers. On success it rebuilds _providers from scratch, so
        /// GetProvider sees only the latest list. On failure the callback gets null and the earlier
        /// _providers is kept.
        /// </summary>
        public void GetProviders(Action<bool, SearchProvider[]> callback)
        {
            _serviceProxy.GetProviders(TIMEOUT, delegate(bool success, FTM.Services.SearchProviderType[] returnValue)
            {
                ResearchBusinessEntities.SearchProvider[] providers = null;
                if (success)
                {
                    providers = Translator.Translate<ResearchBusinessEntities.SearchProvider[]>(returnValue);
                    var providerTable = new Dictionary<int, ResearchBusinessEntities.SearchProvider>();
                    foreach (ResearchBusinessEntities.SearchProvider provider in providers)
                    {
                        // Dictionary.Add throws on a repeated key, so the provider IDs in one
                        // response must be distinct.
                        providerTable.Add(provider.ID, provider);
                    }
                    _providers = providerTable;
                }
                callback(success, providers);
            });
        }
        /// <summary>
        /// Task form of GetProviders with the same _providers side effect; the result is set from
        /// inside the proxy callback, and TrySetResult ignores any later attempt instead of
        /// throwing.
        /// </summary>
        public System.Threading.Tasks.Task<Tuple<bool, SearchProvider[]>> GetProvidersAsync()
        {
            var taskCompletion = new System.Threading.Tasks.TaskCompletionSource<Tuple<bool, SearchProvider[]>>();
            System.Threading.Tasks.Task.Run(() =>
            {
                Tuple<bool, SearchProvider[]> providersResult = null;
                try
                {
                    _serviceProxy.GetProviders(TIMEOUT, delegate (bool success, FTM.Services.SearchProviderType[] returnValue)
                    {
                        ResearchBusinessEntities.SearchProvider[] providers = null;
                        if (success)
                        {
                            providers = Translator.Translate<ResearchBusinessEntities.SearchProvider[]>(returnValue);
                            var providerTable = new Dictionary<int, ResearchBusinessEntities.SearchProvider>();
                            foreach (ResearchBusinessEntities.SearchProvider provider in providers)
                            {
                                providerTable.Add(provider.ID, provider);
                            }
                            _providers = providerTable;
                        }
                        providersResult = new Tuple<bool, SearchProvider[]>(success, providers);
                        taskCompletion.TrySetResult(providersResult);
                    });
                }
                catch (Exception ex)
                {
                    // A synchronous exception from the proxy call completes the task with a null
                    // result instead of faulting it, so callers must check for null before reading
                    // the tuple.
                    taskCompletion.TrySetResult(providersResult);
                }
            });

            return taskCompletion.Task;
        }
        /// <summary>
        /// Reads the table filled by GetProviders: null before the first success, and the
        /// dictionary indexer throws KeyNotFoundException for an ID missing from the last list.
        /// </summary>
        public SearchProvider GetProvider(int providerId)
        {
            if (_providers != null)
            {
                return _providers[providerId];
            }
            return null;
        }

        /// <summary>
        /// Hands the translator to the proxy, translates the criteria into the service type, and
        /// translates the template back only on success; on failure the callback gets null.
        /// </summary>
        public void GetTemplate(int providerId, SearchCriteria criteria, Action<bool, SearchTemplate> callback)
        {
            _serviceProxy.SetTranslator(this.Translator);    
            _serviceProxy.GetTemplate(TIMEOUT, providerId, Translator.Translate<FTM.Services.SearchCriteriaType>(criteria), delegate(bool success, FTM.Services.SearchTemplateType returnValue)
            {
                ResearchBusinessEntities.SearchTemplate searchTemplate = null;
                if (success)
                {
                    searchTemplate = Translator.Translate<ResearchBusinessEntities.SearchTemplate>(returnValue);
                }
                callback(success, searchTemplate);
            });
        }

        /// <summary>
        /// The callback runs only when the proxy reports success, and the JSON string reaches it
        /// untouched.
        /// </summary>
        public void GetQueryTermsResponse(string jsonQueryTerms, Action<bool, string> callback)
        {
            _serviceProxy.SetTranslator(this.Translator);
            _serviceProxy.GetQueryTermsResponse(TIMEOUT, jsonQueryTerms, delegate(bool success, string returnValue)
            {
                if (success)
                {
                    callback(success, returnValue);
                }
            });
        }

        /// <summary>
        /// Same success-only pattern as GetQueryTermsResponse, with the response passed on as an
        /// untyped object.
        /// </summary>
        public void GetCategoryInfoResponse(string jsonRequest, Action<bool, object> callback)
        {
            _serviceProxy.SetTranslator(this.Translator);
            _serviceProxy.GetCategoryInfoResponse(TIMEOUT, jsonRequest, delegate(bool success, object returnValue)
            {
                if (success)
                {
                    callback(success, returnValue);
                }
            });
        }

        /// <summary>
        /// Image calls go through _mediaProxy and pass the success flag and URI through unchanged.
        /// </summary>
        public void FetchImage(string imageId, string collectionId, Action<bool, Uri> callback)
        {
            _mediaProxy.FetchImage(TIMEOUT, imageId, collectionId, delegate (bool success, Uri fetchedImageUri)
            {
                callback(success, fetchedImageUri);
            });
        }
        /// <summary>
        /// Thumbnail counterpart of FetchImage with the same pass-through callback.
        /// </summary>
        public void FetchImageThumbnail(string imageId, string collectionId, Action<bool, Uri> callback)
        {
            _mediaProxy.FetchImageThumbnail(TIMEOUT, imageId, collectionId, delegate(bool success, Uri fetchedImageUri)
            {
                callback(success, fetchedImageUri);
            });
        }

        /// <summary>
        /// Answers from the cache only and never fetches. It returns true when the cached entry for
        /// that provider has hints and false when the entry is empty. It returns null when nothing
        /// is cached, the entry is unreadable, or providerId is neither 1 nor 2.
        /// </summary>
        public bool? HasHints(TaldaTor.Shared.Interfaces.IPerson person, int providerId)
        {
            if (providerId == 1)
            {
                return ((IAncestryHintService)this).HasHints(person);
            }
            else if (providerId == 2)
            {
                return ((IFamilySearchHintService)this).HasHints(person);
            }

            return null;
        }

        /// <summary>
        /// Passes the proxy's flag and URL list straight through, including on failure.
        /// </summary>
        public void GetDenyUrls(Action<bool, string[]> callback)
        {
            _serviceProxy.GetDenyUrls(TIMEOUT, delegate(bool success, string[] returnValue)
            {
                callback(success, returnValue);
            });
        }
        
        #region Hint Methods

        /// <summary>
        /// Joins provider and PID as text with no separator, e.g. provider 1 and PID 23 give "123"
        /// and provider 2 and PID 3 give "23"; the fixed first digit keeps provider-1 and
        /// provider-2 keys apart.
        /// </summary>
        private string GenerateHintKey(int providerId, TaldaTor.Shared.Interfaces.IPerson p)
        {
            return providerId.ToString() + p.PID.ToString();
        }


        /// <summary>
        /// Makes the next hint request for this person go online: the cached entry is dropped, and
        /// the pending fetch entry is removed so a new call starts its own request.
        /// </summary>
        public void ResetHint(int providerId, TaldaTor.Shared.Interfaces.IPerson person)
        {
            if (_cache == null)
            {
                return;
            }
            string key = GenerateHintKey(providerId, person);

            _cache.Remove(key);

            // A response still in flight for a removed entry writes the cache but finds no
            // callbacks under the key to fire.
            if (providerId == 1)
            {
                lock (_inProcess)
                {
                    _inProcess.Remove(key);
                }
            }
            else if (providerId == 2)
            {
                lock (_inProcess2)
                {
                    _inProcess2.Remove(key);
                }
            }
        }
        /// <summary>
        /// Empties the whole hint cache for both providers; errors from the flush are swallowed and
        /// never reach the caller.
        /// </summary>
        public void FlushHints()
        {
            if (_cache == null)
            {
                return;
            }
            try
            {
                _cache.Flush();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Drops every pending fetch for both providers, each dictionary under its own lock;
        /// responses that arrive later still write the cache but fire no callbacks.
        /// </summary>
        internal void ClearQueue()
        {
            lock (_inProcess)
            {
                _inProcess.Clear();
            }

            lock (_inProcess2)
            {
                _inProcess2.Clear();
            }
        }

        #region IAncestrySearchService

        /// <summary>
        /// Returns this same instance, as the other service properties below do.
        /// </summary>
        public IAncestrySearchService AncestrySearchService
        {
            get { return this; }
        }

        /// <summary>
        /// Failure always reaches the caller as (false, null), unlike the success-only callbacks
        /// above.
        /// </summary>
        public void GetSearchRecord(SearchModel.JSON.API3DocumentsRequest request, Action<bool, string> callback)
        {
            _serviceProxy.AncestrySearchProxy.GetSearchRecordResponse(TIMEOUT, request, delegate(bool success, string returnValue)
            {
                if (success)
                {
                    callback(success, returnValue);
                }
                else
                {                    
                    callback(false,null);
                }
            });
        }

        /// <summary>
        /// Same handling as GetSearchRecord, but for a list of ids in a single request.
        /// </summary>
        public void GetSearchRecords(IList<string> gidList, Action<bool, string> callback)
        {
            _serviceProxy.AncestrySearchProxy.GetSearchRecordsResponse(TIMEOUT, gidList, delegate (bool success, string returnValue)
            {
                if (success)
                {
                    callback(success, returnValue);
                }
                else
                {
                    callback(false, null);
                }
            });
        }
        
        /// <summary>
        /// The callback runs only on success, with the category response passed through as
        /// returned.
        /// </summary>
        public void GetAllCategories(Action<bool, SearchModel.Model.CategoryNamesResponse> callback)
        {
            _serviceProxy.AncestrySearchProxy.GetAllCategories(TIMEOUT, delegate(bool success, SearchModel.Model.CategoryNamesResponse returnValue)
            {
                if (success)
                {
                    callback(success, returnValue);
                }
            });
        }

        /// <summary>
        /// The callback runs only on success; the metadata response is not converted.
        /// </summary>
        public void GetSearchFormMetadataResponse(SearchModel.Model.CategorySearchFormMetadataRequest request, Action<bool, SearchModel.Model.SearchFormMetadataResponse> callback)
        {
            _serviceProxy.AncestrySearchProxy.GetSearchFormMetadataResponse(TIMEOUT, request, delegate(bool success, SearchModel.Model.SearchFormMetadataResponse returnValue)
            {
                if (success)
                {
                    callback(success, returnValue);
                }
            });
        }

        /// <summary>
        /// Only Item3 is translated, into a Record and only on success. The other three tuple items
        /// are copied into the new tuple as the proxy gave them, and the Record is null when
        /// success is false.
        /// </summary>
        public void FetchRecord(string moniker, Action<bool, Tuple<string, SearchModel.Model.GetPersonResponse, Record, string>> callback)
        {
            _serviceProxy.SetTranslator(this.Translator);
            _serviceProxy.AncestrySearchProxy.FetchRecord(TIMEOUT, moniker, delegate(bool success, Tuple<string,SearchModel.Model.GetPersonResponse, FTM.Services.RecordType, string> returnValue)
            {
                Record record = null;
                if (success)
                {
                    record = Translator.Translate<Record>(returnValue.Item3);
                }
                callback(success, Tuple.Create(returnValue.Item1,returnValue.Item2, record, returnValue.Item4));
            });
        }

        /// <summary>
        /// Passes the raw string result and flag through.
        /// </summary>
        public void GetHitCountResponse(string queryTerms, Action<bool, string> callback)
        {
            _serviceProxy.AncestrySearchProxy.GetHitCountResponse(TIMEOUT, queryTerms, delegate(bool success, string returnValue)
            {
                callback(success, returnValue);
            });
        }
        /// <summary>
        /// Pass-through like GetHitCountResponse.
        /// </summary>
        public void GetCollectionProvider(string query, Action<bool, string> callback)
        {
            _serviceProxy.AncestrySearchProxy.GetCollectionProvider(TIMEOUT, query, delegate(bool success, string returnValue)
            {
                callback(success, returnValue);
            });
        }
        #endregion IAncestrySearchService


        #region IFamilySearchSearchService

        IFamilySearchSearchService ISearchService.FamilySearchService
        {
            get { return this; }
        }

        /// <summary>
        /// These explicit members use _serviceProxy.FamilySearchProxy; search and match responses
        /// reach the callback only on success.
        /// </summary>
        void IFamilySearchSearchService.GetSearchPersonResponse(string searchReqestData, Action<bool, object> callback)
        {
            _serviceProxy.FamilySearchProxy.GetSearchPersonResponse(TIMEOUT, searchReqestData, delegate(bool success, object returnValue)
            {
                if (success)
                {
                    callback(success, returnValue);
                }
            });
        }

        void IFamilySearchSearchService.GetMatchPersonResponse(string searchReqestData, Action<bool, object> callback)
        {
            _serviceProxy.FamilySearchProxy.GetMatchPersonResponse(TIMEOUT, searchReqestData, delegate(bool success, object returnValue)
            {
                if (success)
                {
                    callback(success, returnValue);
                }
            });
        }

        /// <summary>
        /// Unlike the two calls above, this one forwards failures to the callback too.
        /// </summary>
        void IFamilySearchSearchService.GetPersonResponse(string searchReqestData, Action<bool, object> callback)
        {
            _serviceProxy.FamilySearchProxy.GetPersonResponse(TIMEOUT, searchReqestData, delegate(bool success, object returnValue)
            {
                callback(success, returnValue);
            });
        }

        #endregion IFamilySearchSearchService

        #region IAncestryHintService

        IAncestryHintService ISearchService.AncestryHintService
        {
            get { return this; }
        }

        /// <summary>
        /// Turns raw hints into a ResearchBusinessEntities.Hint; null or empty input gives an empty
        /// Hint. Otherwise a hint is kept only if its type is PublicHint or MemberTreeHint, it
        /// passes matchFilter when one is given, and it is not a member-tree hint excluded by the
        /// AutoSearchExcludeMemberTrees setting.
        /// </summary>
        private ResearchBusinessEntities.Hint ConvertHintListToHint(List<SearchModel.Model.Hint> personHintList
                                                        , Predicate<SearchModel.Model.Hint> matchFilter = null)
        {
            ResearchBusinessEntities.Hint researchHintOut = null;
            if (personHintList != null && personHintList.Count > 0)
            {
                List<ResearchBusinessEntities.Match> rmatchList = new List<ResearchBusinessEntities.Match>();
                foreach (SearchModel.Model.Hint hint in personHintList)
                {
                    bool bExclude = false;

                    // A hint with no T is treated as ConfidentialHint and is therefore always
                    // dropped by the type test below.
                    SearchModel.Model.HintType hintType = hint.T.GetValueOrDefault(SearchModel.Model.HintType.ConfidentialHint);
                    ResearchBusinessEntities.Match.MatchStatus status;
                    if (hintType == SearchModel.Model.HintType.PublicHint || hintType == SearchModel.Model.HintType.MemberTreeHint)
                    {
                        if (matchFilter != null)
                        {
                            if (!matchFilter(hint))
                            {
                                bExclude = true;
                            }
                        }
                        if (!bExclude)
                        {
                            //Preferring to keep the filter for the EventMemberTree out of the UI flow.. including it here
                            //so we keep control for the unfiltered match list..
                            if (FTM.Shared.Settings.Default.AutoSearchExcludeMemberTrees && hintType == SearchModel.Model.HintType.MemberTreeHint)
                            {
                                bExclude = true;
                            }
                        }
                        if (!bExclude)
                        {
                            // St maps Merged, NoMatch and Ignored to Merged, None and Ignore; any
                            // other status, or none at all, stays Unknown.
                            status = ResearchBusinessEntities.Match.MatchStatus.Unknown;
                            if (hint.St.HasValue)
                            {
                                switch (hint.St.Value)
                                {

                                    case SearchModel.Model.HintStatus.Merged: status = ResearchBusinessEntities.Match.MatchStatus.Merged; break;
                                    case SearchModel.Model.HintStatus.NoMatch: status = ResearchBusinessEntities.Match.MatchStatus.None; break;
                                    case SearchModel.Model.HintStatus.Ignored: status = ResearchBusinessEntities.Match.MatchStatus.Ignore; break;
                                }
                            }

                            // Arguments in order: the target gid text, Historical for public hints
                            // and MemberTree otherwise, a fixed 1, the score Sc or 0 when missing,
                            // thirty days in seconds (2,592,000), the mapped status and the hint
                            // id.
                            ResearchBusinessEntities.Match rmatch = new ResearchBusinessEntities.Match(hint.Tgid.V, (hintType == Sync.ATM3.Model.HintType.PublicHint) ? ResearchBusinessEntities.Match.MatchType.Historical : ResearchBusinessEntities.Match.MatchType.MemberTree, 1, (hint.Sc.HasValue) ? (int)hint.Sc.Value : 0, (int)TimeSpan.FromDays(30).TotalSeconds, status, hint.Hid);
                            rmatchList.Add(rmatch);
                        }
                    }
                }
                // A non-empty input whose hints were all excluded still gives a Hint built from an
                // empty array, not the parameterless one.
                researchHintOut = new ResearchBusinessEntities.Hint(rmatchList.ToArray());
            }
            else
            {
                researchHintOut = new ResearchBusinessEntities.Hint();
            }

            return researchHintOut;
        }

        /// <summary>
        /// Reads only the provider-1 cache entry. An empty JSON list gives false and any entries
        /// give true. A missing entry gives null, and so does a null _cache or a deserialization
        /// error, through the catch.
        /// </summary>
        bool? IAncestryHintService.HasHints(TaldaTor.Shared.Interfaces.IPerson person)
        {
            string key = GenerateHintKey(1, person);
            string cacheValue;
            try
            {
                cacheValue = _cache[key];
                if (cacheValue == null)
                {
                    return null;
                }

                bool connsider = false;
                // Any text that is not a JSON list of hints throws into the catch below and so
                // also yields null.
                List<SearchModel.Model.Hint> hintList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SearchModel.Model.Hint>>(cacheValue);

                if (hintList != null)
                {
                    if (hintList.Count > 0)
                    {
                        connsider = true;
                    }
                }

                return connsider;
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Dispatches by provider: 1 fetches through GetHintV3 and converts, and 2 delegates to the
        /// provider-2 GetHint. For any other ID the callback is never called, and includeTrees is
        /// used only for provider 2.
        /// </summary>
        public void GetHint(int providerId, TaldaTor.Shared.Interfaces.IPerson personIn, bool includeTrees, Action<bool, FTM.Services.Research.Hint> callback)
        {           
            //Ancestry or FS?
            if (providerId == 1)
            {
                GetHintV3(personIn, delegate(bool success, List<SearchModel.Model.Hint> result)
                {
                    // The predicate keeps only hints whose St is NoMatch, so hints with any other
                    // status, or with no status, are left out of the result.
                    ResearchBusinessEntities.Hint hintResult = ConvertHintListToHint(result, h => (h.St != null) && (h.St == SearchModel.Model.HintStatus.NoMatch));

                    callback(success, hintResult);                
                });                
            }
            else if (providerId == 2)
            {
                ((IFamilySearchHintService)this).GetHint(personIn, includeTrees, delegate(bool success, FTM.Services.Research.Hint result)
                {
                    callback(success, result);                    
                });
            }
        }

        /// <summary>
        /// Task form of GetHint; the result is set from inside whichever provider callback runs,
        /// and TrySetResult ignores any later attempt.
        /// </summary>
        public System.Threading.Tasks.Task<Tuple<bool, FTM.Services.Research.Hint>> GetHintAsync(int providerId, TaldaTor.Shared.Interfaces.IPerson personIn, bool includeTrees)
        {
            System.Threading.Tasks.TaskCompletionSource<Tuple<bool, FTM.Services.Research.Hint>> _hintTaskCompletion = new System.Threading.Tasks.TaskCompletionSource<Tuple<bool, FTM.Services.Research.Hint>>();
            System.Threading.Tasks.Task.Run(() =>
            {
                Tuple<bool, FTM.Services.Research.Hint> hintResult = null;
                try
                {
                    //Ancestry or FS?
                    if (providerId == 1)
                    {
                        GetHintV3(personIn, delegate (bool success, List<SearchModel.Model.Hint> result)
                        {
                            ResearchBusinessEntities.Hint hint = ConvertHintListToHint(result, h => (h.St != null) && (h.St == SearchModel.Model.HintStatus.NoMatch));

                            hintResult = new Tuple<bool, FTM.Services.Research.Hint>(success, hint);
                            _hintTaskCompletion.TrySetResult(hintResult);
                        });
                    }
                    else if (providerId == 2)
                    {
                        ((IFamilySearchHintService)this).GetHint(personIn, includeTrees, delegate (bool success, FTM.Services.Research.Hint result)
                        {
                            hintResult = new Tuple<bool, FTM.Services.Research.Hint>(success, result);
                            _hintTaskCompletion.TrySetResult(hintResult);
                        });
                    }
                    // A call that ended without answering and without a pending fetch never calls
                    // back, so the task completes with a null result as in the catch below.
                    if (!_hintTaskCompletion.Task.IsCompleted && !IsHintPending(providerId, personIn))
                    {
                        _hintTaskCompletion.TrySetResult(null);
                    }
                }
                catch (Exception ex)
                {
                    // A synchronous exception completes the task with a null result rather than a
                    // faulted task.
                    _hintTaskCompletion.TrySetResult(hintResult);
                }
            });

            return _hintTaskCompletion.Task;
        }

        /// <summary>
        /// True when a fetch for this provider and person is waiting in the matching pending
        /// table.
        /// </summary>
        private bool IsHintPending(int providerId, TaldaTor.Shared.Interfaces.IPerson person)
        {
            if (providerId == 1)
            {
                lock (_inProcess)
                {
                    return _inProcess.ContainsKey(GenerateHintKey(1, person));
                }
            }
            if (providerId == 2)
            {
                lock (_inProcess2)
                {
                    return _inProcess2.ContainsKey(GenerateHintKey(2, person));
                }
            }
            return false;
        }

        /// <summary>
        /// Returns provider-1 hints for a person from the cache, or fetches them once per key and
        /// caches the JSON. Several returns end the call without calling the callback: setting off,
        /// not logged in, no cache, no sync state, unreadable cache, not connected, or pending
        /// online changes.
        /// </summary>
        public void GetHintV3(TaldaTor.Shared.Interfaces.IPerson personIn, Action<bool, List<SearchModel.Model.Hint>> callback)
        {

            // The AutoSearch setting and the login are checked before anything else, even the
            // cache.
            if (!FTM.Shared.Settings.Default.AutoSearch || !FTMSecurity.IsLoggedIn)
            {
                return;
            }
            if (_cache == null)
            {
                return;
            }
            // A null person or an invalid external ID is answered at once with success and an
            // empty list, with no cache or network use.
            if (personIn == null || !personIn.ExternalID.IsValid)
            {
                callback(true, new List<SearchModel.Model.Hint>());
                return;
            }

            // The current sync state supplies the TreeId used to build the person gid below; with
            // no state, no request is made.
            ISyncService ss = this.WorkItem.Services.Get<ISyncService>(true);
            FtmSyncState state = ss.GetCurrentState();
            if (state == null)
            {
                return;
            }

            string key = GenerateHintKey(1, personIn);
            string cache = null;
            try
            {
                // A cache read that throws ends the call with no callback, the same as the checks
                // above.
                cache = _cache[key];
            }
            catch
            {
                return;
            }

            if (cache == null)
            {
                //Add a check to see if the PID has already got an AncestryHintsRequest in process..
                IConnectionManager cm = WorkItem.Services.Get<IConnectionManager>();
                // A missing connection manager does not block the request; only a known state
                // other than Succeded does.
                if (cm != null && cm.ConnectionState != ConnectionState.Succeded)
                {
                    return;
                }
                // While the online tree has changes not yet brought down, no request is made and
                // nothing is cached.
                if (ss.OnlineVersionHasChanges)
                {
                    return;
                }

                //We need to queue the Hint requests by service and PID so we don't burn though multiple requests if multiple asks occur quickly
                lock (_inProcess)
                {
                    // Only the first caller for a key sends a request. Later callers append to the
                    // pending entry's event and are answered by the same response; e.g. two views
                    // asking for PID 23 before the reply share one network call.
                    if (_inProcess.ContainsKey(key))
                    {
                        _inProcess[key].Callback += callback;
                        return;
                    }
                    _inProcess.Add(key, new HintCallback(callback));
                }
                // The gid is the external ID, the fixed text 1030 and the tree ID joined by
                // colons; the IsValid test always passes here because invalid IDs returned
                // earlier.
                string personExternalID = string.Format("{0}:{1}:{2}", personIn.ExternalID.IsValid ? personIn.ExternalID.ToString() : string.Empty, "1030", state.TreeId.ToString());
                // Asks for up to 200 hints for this single gid.
                int rows = 200;
                
                SearchModel.Model.GetHintsRequest request = new SearchModel.Model.GetHintsRequest() { Gids = new List<SearchModel.Model.MemberTreePersonGid>(), Rows = rows };
                request.Gids.Add(new SearchModel.Model.MemberTreePersonGid(personExternalID));

                //We want to get the Match versions of the Hint too..
                request.Options = new SearchModel.Model.GetHintOptions() { HintTypes = new List<SearchModel.Model.HintType>() };
                // The two requested hint types are exactly the ones ConvertHintListToHint accepts.
                request.Options.HintTypes.Add(SearchModel.Model.HintType.PublicHint);
                request.Options.HintTypes.Add(SearchModel.Model.HintType.MemberTreeHint);


                _hintProxy.GetHint(TIMEOUT, request, delegate (bool success, SearchModel.Model.GetHintsResponse returnValue)
                {
                    //Add an 'empty' or not responding honkie ed ankle success callback..                    
                    List<SearchModel.Model.Hint> listHints = new List<SearchModel.Model.Hint>();

                    // Expiry by outcome: hints found with HintsInProcess false give 30 days, and
                    // hints found otherwise give 1 minute. No hints with HintsInProcess false give
                    // 1 day, and otherwise 1 minute. No info for this gid, a failure or a null
                    // response give 1 minute.
                    TimeSpan cacheDuration = _defaultCacheDuration;

                    if (success && returnValue != null)
                    {
                        //Hint info retreival was a success..

                        SearchModel.Model.GetHintsInfo hintsInfo = null;
                        // HintsInfo may be null or may lack this gid; either case leaves hintsInfo
                        // null and takes the one-minute branch.
                        if (returnValue.HintsInfo?.ContainsKey(personExternalID) ?? false)
                        {
                            hintsInfo = returnValue.HintsInfo[personExternalID];
                        }

                        if (hintsInfo != null)
                        {
                            if (hintsInfo.TotalCount != null && hintsInfo.TotalCount > 0)
                            {
                                // The list is read from Hints under the same gid used for
                                // HintsInfo, and the indexer throws if Hints lacks that gid.
                                listHints = returnValue.Hints[personExternalID];

                                // A list still being built on the service side is cached for only
                                // a minute, so a call after that picks up the finished list.
                                cacheDuration = (hintsInfo.HintsInProcess == false) ? TimeSpan.FromDays(30) : TimeSpan.FromMinutes(1);
                            }
                            else
                            {
                                //This information isnt valuable enough to hold in cache for more than a short period of time
                                //We reset the Person date in case they've done a detach and a new call needs to happen..
                                if (hintsInfo.HintsInProcess == false)
                                {
                                    cacheDuration = TimeSpan.FromDays(1);
                                }
                                else
                                {
                                    cacheDuration = TimeSpan.FromMinutes(1);
                                }
                            }
                        }
                        else
                        {
                            cacheDuration = TimeSpan.FromMinutes(1);
                        }
                    }
                    else
                    {
                        //Some type of http bamsquatle..
                        cacheDuration = TimeSpan.FromMinutes(1);
                        //this should be what triggers the return of a Null state..

                        if (success && returnValue == null)
                        {
                            // A success with no body is reported to the callbacks as a failure,
                            // though an empty list is still cached below for one minute.
                            success = false;
                        }
                    }

                    try
                    {
                        string cacheValue = null;

                        // Even after a failure an empty list is serialized and cached, so calls
                        // within the next minute get success and an empty list from the cache
                        // branch instead of a new request.
                        if (listHints != null)
                        {
                            cacheValue = Newtonsoft.Json.JsonConvert.SerializeObject(listHints, Newtonsoft.Json.Formatting.Indented);
                        }
                        try
                        {
                            // The old entry is removed first, ignoring any error, so the Add
                            // writes the fresh value; a failing Add goes to the "Warn Policy"
                            // exception policy and does not stop the callbacks.
                            _cache.Remove(key);
                        }
                        catch { }

                        _cache.Add(key,
                                    cacheValue,
                                    CacheItemPriority.High,
                                    null,
                                    new Microsoft.Practices.EnterpriseLibrary.Caching.Expirations.AbsoluteTime(cacheDuration)
                        );
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex, "Warn Policy");
                    }

                    HintCallback hintCallback = null;
                    // The pending entry is taken out under the lock but fired outside it, so a
                    // callback that calls GetHintV3 again can take the lock; if ResetHint or
                    // ClearQueue removed the entry meanwhile, nothing is fired.
                    lock (_inProcess)
                    {
                        if (_inProcess.ContainsKey(key))
                        {
                            hintCallback = _inProcess[key];
                            _inProcess.Remove(key);
                        }
                    }

                    if (hintCallback != null)
                    {
                        // Every merged caller receives the same list instance, so one caller
                        // changing it changes what the others see.
                        hintCallback.Fire(success, listHints);
                    }
                });
            }
            else
            {
                // Cache hit: the stored JSON is turned back into the list and always reported as
                // success, even when it records an earlier failed fetch as an empty list.
                List<SearchModel.Model.Hint> hint = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SearchModel.Model.Hint>>(cache);

                callback(true, hint);
            }
        }

        /// <summary>
        /// Sends people to the hint service for the given provider. Nothing is sent while the
        /// connection is known not to be Succeded, and the reply is ignored.
        /// </summary>
        public void PushHints(int providerId, IEnumerable<TaldaTor.Shared.Interfaces.IPerson> people)
        {
            IConnectionManager cm = WorkItem.Services.Get<IConnectionManager>();
            if (cm != null && cm.ConnectionState != ConnectionState.Succeded)
            {
                return;
            }

            // Each person is reduced to string forms of ID, PID and ExternalID.
            FTM.Services.PersonType[] personCollection = people.Select(p => new FTM.Services.PersonType() { ID = p.ID.ToString(), PID = p.PID.ToString(), ExternalID = p.ExternalID.ToString() }).ToArray();
            _hintProxy.PushHints(TIMEOUT, providerId, personCollection, delegate(bool success, bool returnValue)
            {

            });
        }

        /// <summary>
        /// Asks the hint service to pull for these people. When it answers, successful or not, each
        /// person's provider-1 cache and pending entry are cleared so the next GetHintV3 fetches
        /// again.
        /// </summary>
        public void PullHints(int providerId, IEnumerable<TaldaTor.Shared.Interfaces.IPerson> people)
        {
            IConnectionManager cm = WorkItem.Services.Get<IConnectionManager>();
            if (cm != null && cm.ConnectionState != ConnectionState.Succeded)
            {
                return;
            }

            FTM.Services.PersonType[] personCollection = people.Select(p => new FTM.Services.PersonType() { ID = p.ID.ToString(), PID = p.PID.ToString(), ExternalID = p.ExternalID.ToString() }).ToArray();
            _hintProxy.PullHints(TIMEOUT, providerId, personCollection, delegate(bool success, bool returnValue)
            {
                //Wipe the caches..
                foreach(var p in people)
                {
                    ResetHint(1,p);
                }
            });
        }
        #endregion IAncestryHintService

        /// <summary>
        /// A missing hint proxy or a null or empty moniker list answers (false, null) at once
        /// without a request; a failed request is also reported as (false, null).
        /// </summary>
        void IAncestryHintService.GetHintRecordsResponse(IList<string> monikerList, Action<bool, string> callback)
        {

            if (_hintProxy != null)
            {
                if (monikerList == null || monikerList.Count == 0)
                {
                    callback(false, null);
                    return;
                }

                _hintProxy.GetHintRecordsResponse(TIMEOUT, monikerList, delegate(bool success, string returnValue)
                {
                    if (success)
                    {
                        callback(success, returnValue);
                    }
                    else
                    {
                        //We want to eat all exceptions here because thie method may be called in bulk where an individual error is irrelavent..
                        callback(false,null);
                    }
                });
            }
            else
            {
              callback(false, null);
            }
        }
        /// <summary>
        /// True only when logged in, a local sync state exists, the online attributes for its tree
        /// are available, and the online DateModified is not later than the local TreeModified;
        /// e.g. equal ticks pass, while online being one tick newer fails.
        /// </summary>
        private bool CheckTreeIsSynced()
        {
            if (FTMSecurity.IsLoggedIn == false)
            {
                return false;
            }

            ISyncService ss = WorkItem.Services.Get<ISyncService>(true);
            FtmSyncState local = ss.GetCurrentState();
            if (local == null)
            {
                return false;
            }
            //As per Discussion with Dev, lets allow the HintGathering to proceed only when in a synchronized state..            
            FTM.Services.MemberTreeAttributes mattributes = ss.GetSyncAttributes(local.TreeId, false);
            if (mattributes == null)
            {
                return false;
            }
            if ((mattributes.DateModified.Ticks - local.TreeModified.Ticks) > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the hint for one record. The record moniker is split into record and collection
        /// ids, and only hints whose target gid parses to the same pair survive the filter. The
        /// filter also applies ConvertHintListToHint's type and setting rules.
        /// </summary>
        void IAncestryHintService.GetHintsMatchForRecord(string recordIdIn, TaldaTor.Shared.Interfaces.IPerson personIn, Action<bool, FTM.Services.Research.Match> callback)
        {
            GetHintV3(personIn, delegate(bool success, List<SearchModel.Model.Hint> personHintList)
            {
                if (success && personHintList != null)
                {
                    string recordId;
                    string collectionId;
                    string personId;
                    Sync.ATM3.GidHelper.ParseRecordMoniker(recordIdIn, out recordId, out collectionId, out personId /* N/A*/);

                    ResearchBusinessEntities.Hint hintsForPerson = ConvertHintListToHint(personHintList, h =>
                                                                                            {
                                                                                                string recordMoniker;
                                                                                                string collectionMoniker;
                                                                                                Sync.ATM3.GidHelper.ParseHintMatchMoniker(h.Tgid.V, out recordMoniker, out collectionMoniker);

                                                                                                if (recordId == recordMoniker && collectionId == collectionMoniker)
                                                                                                {
                                                                                                    return true;
                                                                                                }
                                                                                                return false;
                                                                                            });

                    ResearchBusinessEntities.Match matchForRecord = null;

                    // The first surviving match is passed on, or null when none survive; the
                    // callback is reached only when the fetch succeeded and returned a list.
                    if (hintsForPerson != null && hintsForPerson.Matches.Length > 0)
                    {
                        matchForRecord = hintsForPerson.Matches[0]; //Should only be one in the filtered search med..
                    }
                    callback(true, matchForRecord);
                }
            });
        }

        /// <summary>
        /// Same fetch as GetHint, but keeping only hints whose St is Ignored; a null callback is
        /// tolerated.
        /// </summary>
        void IAncestryHintService.GetIgnoredHintsForPerson(TaldaTor.Shared.Interfaces.IPerson personIn, Action<bool, FTM.Services.Research.Hint> callback)
        {
            GetHintV3(personIn, delegate(bool success, List<SearchModel.Model.Hint> personHintList)
            {

                if (callback != null)
                {
                    callback(success, ConvertHintListToHint(personHintList, h => (h.St != null) && (h.St == SearchModel.Model.HintStatus.Ignored)));
                }
            });
        }
        /// <summary>
        /// Sends one status change for one hint. An empty hintId or a missing proxy answers (false,
        /// null) without a request, and a failed update is also reported as (false, null).
        /// </summary>
        void IAncestryHintService.UpdateHintStatus(string hintId, string personGid, SearchModel.Model.HintStatus status, Action<bool, SearchModel.Model.UpdateHintsResponse> callback)
        {
            if (_hintProxy != null)
            {
                if (string.IsNullOrEmpty(hintId))
                {
                    callback(false, null);
                    return;
                }
                SearchModel.Model.Hint hint = new SearchModel.Model.Hint();
                hint.Hid = hintId;
                hint.Pgid = new SearchModel.Model.MemberTreePersonGid(personGid);
                hint.St = status;

                // The cached hint list for the person is not touched, so GetHintV3 keeps returning
                // the old St until the entry expires or ResetHint removes it.
                SearchModel.Model.UpdateHintsRequest request = new SearchModel.Model.UpdateHintsRequest(new List<SearchModel.Model.Hint>() { hint });
                _hintProxy.UpdateHints(TIMEOUT, request, delegate(bool success, SearchModel.Model.UpdateHintsResponse returnValue)
                {
                    if (success)
                    {
                        callback(success, returnValue);
                    }
                    else
                    {
                        //We want to eat all exceptions here because thie method may be called in bulk where an individual error is irrelavent..
                        callback(false, null);
                    }
                });
            }
            else
            {
                callback(false, null);
            }
        }
        #endregion IAncestryHintService

        #region IFamilySearchHintService

        IFamilySearchHintService ISearchService.FamilySearchHintService
        {
            get { return this; }
        }


        /// <summary>
        /// Provider-2 cache check: the entry is JSON for a FamilySearchHint, and its Count decides
        /// true or false; a missing entry or any error gives null.
        /// </summary>
        bool? IFamilySearchHintService.HasHints(TaldaTor.Shared.Interfaces.IPerson person)
        {

            string key = GenerateHintKey(2, person);
            string cacheValue;
            try
            {
                cacheValue = _cache[key];
                if (cacheValue == null)
                {
                    return null;
                }

                bool connsider = false;
                ResearchBusinessEntities.FamilySearchHint fsHints = Newtonsoft.Json.JsonConvert.DeserializeObject<ResearchBusinessEntities.FamilySearchHint>(cacheValue);
                if (fsHints != null)
                {
                    if (fsHints.Count > 0)
                    {
                        connsider = true;
                    }
                }

                return connsider;
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Provider-2 counterpart of GetHintV3. A cache hit answers at once, and a miss fetches a
        /// match feed once per key while later callers wait on _inProcess2. Settings off, not
        /// logged in, no cache, an unreadable cache or no connection end the call silently.
        /// </summary>
        void IFamilySearchHintService.GetHint(TaldaTor.Shared.Interfaces.IPerson personIn, bool includeTrees, Action<bool, FTM.Services.Research.Hint> callback)
        {
            if (!FTM.Shared.Settings.Default.ShowFamilySearchPossibleMatches || !FamilySearchSecurity.IsLoggedIn)
            {
                return;
            }
            if (_cache == null)
            {
                return;
            }
            
            string key = GenerateHintKey(2, personIn);
            string cache = null;
            try
            {
                cache = _cache[key];
            }
            catch
            {
                return;
            }

            if (cache == null)
            {
                //Add a check to see if the PID has already got an AncestryHintsRequest in process..
                IConnectionManager cm = WorkItem.Services.Get<IConnectionManager>();
                if (cm != null && cm.ConnectionState != ConnectionState.Succeded)
                {
                    return;
                }
                // Login is checked again on the miss path, just before the request is queued.
                if (!FamilySearchSecurity.IsLoggedIn)
                {
                    return;
                }

                //We need to queue the Hint requests by service and PID so we don't burn though multiple requests if multiple asks occur quickly
                lock (_inProcess2)
                {
                    // As in GetHintV3, only the first caller for a key sends a request, and later
                    // callers attach to the pending FamilySearchHintCallback.
                    if (_inProcess2.ContainsKey(key))
                    {
                        _inProcess2[key].Callback += callback;
                        return;
                    }
                    _inProcess2.Add(key, new FamilySearchHintCallback(callback));
                }


                // The request text is built from the person by FamilySearchSearchAdaptor and sent
                // through the hint proxy, not _serviceProxy.
                string requestUrl = FamilySearchSearchAdaptor.BuildQueryTermsMatchV2(personIn);

                _hintProxy.FamilySearchProxy.GetMatchPersonResponse(TIMEOUT, requestUrl, delegate(bool success, object response)
                {
                    // Expiry starts at one day and becomes thirty days for OK or NoContent; e.g. a
                    // 404 reported with success caches an empty hint for one day, and a 204 caches
                    // one for thirty days.
                    TimeSpan cacheDuration = _defaultCacheDuration;

                    // A response that is not a RestResponse skips parsing; if success is still
                    // true, an empty FamilySearchHint with its default Count is cached for one
                    // day.
                    SearchModel.RestResponse rresponse = response as SearchModel.RestResponse;
                    ResearchBusinessEntities.FamilySearchHint hintOut = new ResearchBusinessEntities.FamilySearchHint();
                    if (success && rresponse != null)
                    {
                        //HTTP Status of Not Found or Bad Request
                        //Response content is blank. This means that a failure has occurred with the FamilySearch services. No need to try again repeatedly. 
                        //ANC-4605
                        //Not much more we can do here aside from cache this and try as least as possible to conserve resources on both server sides
                        //However we want it to try again eventually b/c Ancestry has their own means of store and forward so it's vital that we keep trying at intervals to retrieve the related FS hint data
                        if (rresponse.StatusCode == System.Net.HttpStatusCode.OK || rresponse.StatusCode == System.Net.HttpStatusCode.NoContent)
                        {
                            cacheDuration = TimeSpan.FromDays(30);
                        }
                        if (rresponse.StatusCode == System.Net.HttpStatusCode.OK
                            && !string.IsNullOrWhiteSpace(rresponse.Content))
                        {
                            AtomModel.Feed feed = null;
                            // A feed that fails to parse turns success false, so nothing is cached
                            // below; the callbacks get false with an empty hint, and the next call
                            // tries again.
                            try
                            {
                                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(AtomModel.Feed));
                                using (System.IO.TextReader reader = new System.IO.StringReader(rresponse.Content))
                                {
                                    feed = (AtomModel.Feed)serializer.Deserialize(reader);
                                }

                            }
                            catch (Exception ex)
                            {
                                success = false;
                            }

                            if (success)
                            {

                                // Count starts from the feed's Results and drops by one for each
                                // entry whose Id the local database has marked for this person.
                                // Each mark is used once, and the loop stops when none are left.
                                // E.g. Results 10, entries A, B, C and marks {B, Z}: B matches, so
                                // Count becomes 9, and Z stays unmatched.
                                int feedResults = feed.Results;
                                //We subtract any FS Hints that are designated as invalid..
                                DataManager ds = WorkItem.Services.Get<TaldaTor.Shared.Interfaces.IDataService>(true) as DataManager;
                                // When the data service is missing or disposed, no marks are
                                // subtracted and Count equals Results.
                                if (ds != null && !ds.IsDisposed)
                                {
                                    List<string> markedHints = ((IDbManagersProvider)ds.NextDB).DbFamilySearchHintManager.GetAllMatchesForPerson((int)personIn.ID);
                                    foreach (AtomModel.Entry entry in feed.Entries)
                                    {
                                        if (markedHints.Contains(entry.Id))
                                        {
                                            markedHints.Remove(entry.Id);

                                            feedResults--;
                                            if (markedHints.Count() == 0)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }

                                hintOut.Count = feedResults;

                                // The raw feed text is stored alongside the count and so goes into
                                // the cached JSON.
                                hintOut.MatchesFeed = rresponse.Content;
                            }

                            //ANC-5193: Standardizing store and forward Hint Caching Duration across FS and Ancestry Match Hints
                            cacheDuration = TimeSpan.FromDays(30);
                        }
                    }
                   
                    // Only successful outcomes are cached; failures leave the key empty, so the
                    // next call fetches again.
                    if (success)
                    {
                        try
                        {
                            string cacheValue = null;

                            if (hintOut != null)
                            {
                                cacheValue = Newtonsoft.Json.JsonConvert.SerializeObject(hintOut, Newtonsoft.Json.Formatting.Indented);
                            }
                            _cache.Add(key,
                                        cacheValue,
                                        CacheItemPriority.High,
                                        null,
                                        new Microsoft.Practices.EnterpriseLibrary.Caching.Expirations.AbsoluteTime(cacheDuration)
                            );
                        }
                        catch (Exception ex)
                        {
                            ExceptionPolicy.HandleException(ex, "Warn Policy");
                        }
                    }


                    // Taken under the lock and fired outside it, as in GetHintV3; every waiting
                    // caller gets the same hintOut object.
                    FamilySearchHintCallback hintCallback = null;
                    lock (_inProcess2)
                    {
                        if (_inProcess2.ContainsKey(key))
                        {
                            hintCallback = _inProcess2[key];
                            _inProcess2.Remove(key);
                        }
                    }

                    if (hintCallback != null)
                    {
                        hintCallback.Fire(success, hintOut);
                    }
                });

                return;
            }
            else
            {

                // Cache hit: the stored JSON becomes the FamilySearchHint and is reported as
                // success.
                ResearchBusinessEntities.FamilySearchHint fsHintCache = Newtonsoft.Json.JsonConvert.DeserializeObject<ResearchBusinessEntities.FamilySearchHint>(cache);


                callback(true, fsHintCache);


            }
        }

        #endregion IFamilySearchHintService
        /// <summary>
        /// Collects every callback waiting on one provider-1 fetch. The constructor adds the first,
        /// GetHintV3 adds later ones under the _inProcess lock, and Fire calls each in registration
        /// order with the same list.
        /// </summary>
        private class HintCallback
        {
            public event Action<bool, List<SearchModel.Model.Hint>> Callback;
            public HintCallback(Action<bool, List<SearchModel.Model.Hint>> cb)
            {
                Callback += cb;
            }

            public void Fire(bool success, List<SearchModel.Model.Hint> hintList)
            {
                // Handlers run one by one, so an exception from one skips the later ones and
                // propagates out of Fire.
                foreach (Delegate d in this.Callback.GetInvocationList())
                {
                    ((Action<bool, List<SearchModel.Model.Hint>>)d)(success, hintList);
                }
            }
        }

        /// <summary>
        /// Provider-2 equivalent of HintCallback, firing every waiting callback in order with the
        /// same FamilySearchHint object.
        /// </summary>
        private class FamilySearchHintCallback
        {
            public event Action<bool, ResearchBusinessEntities.FamilySearchHint> Callback;
            public FamilySearchHintCallback(Action<bool, ResearchBusinessEntities.FamilySearchHint> cb)
            {
                Callback += cb;
            }

            public void Fire(bool success, ResearchBusinessEntities.FamilySearchHint hintResponse)
            {
                foreach (Delegate d in this.Callback.GetInvocationList())
                {
                    ((Action<bool, ResearchBusinessEntities.FamilySearchHint>)d)(success, hintResponse);
                }
            }
        }
        #region IDisposable Members

        /// <summary>
        /// Releases the proxies and cache, then suppresses the finalizer, since the finalizer path
        /// releases nothing anyway.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases anything: the three proxies are cast to IDisposable,
        /// and the cache is disposed only when it implements IDisposable.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ((IDisposable)_serviceProxy).Dispose();
                ((IDisposable)_hintProxy).Dispose();
                ((IDisposable)_mediaProxy).Dispose();

                if (_cache != null && _cache is IDisposable)
                {
                    ((IDisposable)_cache).Dispose();
                }
            }
        }

        /// <summary>
        /// Calls Dispose(false), which releases nothing, so resources are freed only through
        /// Dispose().
        /// </summary>
        ~SearchService()
        {
            Dispose(false);
        }

        #endregion IDisposable Members
        #endregion Hint Methods

    }
}
