/*
 * Forwards the program's search requests to online genealogy providers through web service proxies
 * and hands each answer back through the caller's callback. Most requests go through one proxy,
 * which exposes per-provider sub-proxies; image and thumbnail fetches go through a second proxy.
 * Answers that need the program's own objects are converted by the injected Translator; the rest
 * are passed on as they arrive. The provider list from the last successful GetProviders or
 * GetProvidersAsync is cached by ID, and GetProvider reads only that cache. Both proxies are owned
 * here and released by Dispose.
 */
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.ObjectBuilder;
using Microsoft.Practices.SmartClient.Library;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Translators;
using Newtonsoft.Json;
using Sync.ATM3.JSON;
using Sync.ATM3.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FTM.Shared.Controls.ResearchService;
using static FTM.Research.BusinessEntities.QueryTerms;
using ISearchServiceProxy = WebServiceProxies.SearchService.ISearchServiceProxy;
using SearchServiceProxy = WebServiceProxies.SearchService.SearchServiceProxy;
using Sync.ATM3.FMP.Model;

namespace FTM.Research
{
    /// <summary>
    /// acts as a proxy to the SearchService Web service.
    /// To use a service created in a WorkItem, just include the following
    /// property:
    /// 
    /// [ServiceDependency]
    /// public ISearchService Proxy {
    ///  get;
    ///  set;
    ///}
    /// </summary>
    public class SearchService : ISearchService, IDisposable
    {
        #region Data
        /// <summary>
        /// Passed as the first argument to every proxy call; only the parameterless constructor
        /// sets it, from application settings.
        /// </summary>
        private readonly int _timeout;
        /// <summary>
        /// Carries every non-image request, including the Ancestry, FamilySearch and FindMyPast
        /// sub-proxies.
        /// </summary>
        private readonly ISearchServiceProxy _serviceProxy;
        /// <summary>
        /// Used only by FetchImage and FetchImageThumbnail, so image traffic does not share the
        /// main proxy instance.
        /// </summary>
        private readonly ISearchServiceProxy _mediaProxy;
        /// <summary>
        /// Cache keyed by provider ID; null until a provider request succeeds and again after
        /// RemoveProviders.
        /// </summary>
        private Dictionary<int, BusinessEntities.SearchProvider> _providers;
        #endregion
        #region Properties
        /// <summary>
        /// Supplied by the container and used to convert proxy data into business entities; methods
        /// that translate pass it to the proxy first with SetTranslator.
        /// </summary>
        [ServiceDependency]
        public IEntityTranslatorService Translator { get; set; }

        [ServiceDependency]
        public WorkItem WorkItem { get; set; }
        #endregion
        #region Interface
        /// <summary>
        /// On success the translated providers replace the cache before the callback runs, so a
        /// GetProvider call made inside the callback already sees them. On failure the cache keeps
        /// its previous contents and the callback gets null.
        /// </summary>
        public void GetProviders(Action<bool, SearchProvider[]> callback)
        {
            _serviceProxy.GetProviders(_timeout, (success, returnValue) =>
            {
                BusinessEntities.SearchProvider[] businessEntities = null;
                if (success)
                {
                    businessEntities = Translator.Translate<BusinessEntities.SearchProvider[]>(returnValue);

                    // A fresh dictionary is built rather than updated in place, so providers
                    // missing from the new list drop out. Two providers with the same ID would
                    // make Add throw ArgumentException.
                    var providers = new Dictionary<int, BusinessEntities.SearchProvider>();
                    foreach (var provider in businessEntities)
                    {
                        providers.Add(provider.ID, provider);
                    }
                    _providers = providers;
                }

                callback(success, businessEntities);
            });
        }

        public void RemoveProviders()
        {
            _providers = null;
        }

        /// <summary>
        /// Wraps the callback form in a task. The proxy call is started on the thread pool and the
        /// task finishes only when the proxy callback fires.
        /// </summary>
        public Task<Tuple<bool, SearchProvider[]>> GetProvidersAsync()
        {
            Tuple<bool, SearchProvider[]> providersResult = null;

            var taskCompletion = new TaskCompletionSource<Tuple<bool, SearchProvider[]>>();

            Task.Run(() =>
            {
                try
                {
                    _serviceProxy.GetProviders(_timeout, (success, returnValue) =>
                    {
                        BusinessEntities.SearchProvider[] businessEntities = null;
                        if (success)
                        {
                            businessEntities = Translator.Translate<BusinessEntities.SearchProvider[]>(returnValue);

                            var providers = new Dictionary<int, BusinessEntities.SearchProvider>();

                            foreach (var provider in businessEntities)
                            {
                                providers.Add(provider.ID, provider);
                            }

                            _providers = providers;
                        }

                        // The callback's result is recorded here, before the task is completed, so
                        // the catch block can report it if anything afterwards throws.
                        providersResult = new Tuple<bool, SearchProvider[]>(success, businessEntities);
                        taskCompletion.TrySetResult(providersResult);
                    });
                }
                catch (Exception)
                {
                    // TrySetResult completes the task only once. If the proxy call throws before
                    // the callback runs, providersResult is still null, so the task completes with
                    // a null tuple rather than faulting. If the callback already set the result,
                    // this call changes nothing.
                    taskCompletion.TrySetResult(providersResult);
                }
            });

            return taskCompletion.Task;
        }

        /// <summary>
        /// Returns null when no provider list has been loaded. Once a list is loaded, an ID that is
        /// not in it makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public SearchProvider GetProvider(int providerId)
        {
            return
                _providers?[providerId];
        }

        /// <summary>
        /// The criteria are translated to the service's SearchCriteriaType before the call. The
        /// returned template is translated back only on success; otherwise the callback gets null.
        /// </summary>
        public void GetTemplate(int providerId, SearchCriteria criteria, Action<bool, SearchTemplate> callback)
        {
            _serviceProxy.SetTranslator(Translator);
            _serviceProxy.GetTemplate(_timeout,
                                      providerId,
                                      Translator.Translate<FTM.Services.SearchCriteriaType>(criteria),
                                      (success, returnValue) =>
                                      {
                                          BusinessEntities.SearchTemplate businessEntity = null;
                                          if (success)
                                          {
                                              businessEntity =
                                                  Translator.Translate<BusinessEntities.SearchTemplate>(returnValue);
                                          }

                                          callback(success, businessEntity);
                                      });
        }

        /// <summary>
        /// The JSON query terms go through unchanged and the raw response string comes back. On
        /// success the callback gets true and that string.
        /// </summary>
        public void GetQueryTermsResponse(string jsonQueryTerms, Action<bool, string> callback)
        {
            _serviceProxy.SetTranslator(Translator);
            _serviceProxy.GetQueryTermsResponse(_timeout, jsonQueryTerms, (success, returnValue) =>
            {
                if (success)
                {
                    callback(true, returnValue);
                }
            });
        }

        /// <summary>
        /// Same pattern as GetQueryTermsResponse, but the response is passed on as an untyped
        /// object.
        /// </summary>
        public void GetCategoryInfoResponse(string jsonRequest, Action<bool, object> callback)
        {
            _serviceProxy.SetTranslator(Translator);
            _serviceProxy.GetCategoryInfoResponse(_timeout, jsonRequest, (success, returnValue) =>
            {
                if (success)
                {
                    callback(true, returnValue);
                }
            });
        }
        /// <summary>
        /// No input check is made here; the ID pair goes straight to the media proxy along with its
        /// outcome.
        /// </summary>
        public void FetchImage(string imageId, string collectionId, Action<bool, Uri> callback)
        {
            _mediaProxy.FetchImage(_timeout, imageId, collectionId, (success, fetchedImageUri) =>
            {
                callback(success, fetchedImageUri);
            });
        }

        /// <summary>
        /// The thumbnail request is checked first. A blank ID or collection "0" reports failure at
        /// once, without any network call.
        /// </summary>
        public void FetchImageThumbnail(string imageId, string collectionId, Action<bool, Uri> callback)
        {
            if (!IsAncestryImageCollectionAndIDValid(imageId, collectionId))
            {
                callback(false, null);
                return;
            }
            _mediaProxy.FetchImageThumbnail(_timeout, imageId, collectionId, (success, fetchedImageUri) =>
            {
                callback(success, fetchedImageUri);
            });
        }

        public void GetDenyUrls(Action<bool, string[]> callback)
        {

            _serviceProxy.GetDenyUrls(_timeout, (success, returnValue) =>
            {
                callback(success, returnValue);
            });
        }

        /// <summary>
        /// Example: ("123", "0") and (" ", "5") both give false, while ("123", "5") gives true.
        /// Only blankness and the literal "0" are checked, not number format.
        /// </summary>
        public static bool IsAncestryImageCollectionAndIDValid(string imageId, string collectionId)
        {
            if (String.IsNullOrWhiteSpace(imageId) || String.IsNullOrWhiteSpace(collectionId)) { return false; }

            if (collectionId == "0")
            {
                return false;
            }

            return true;
        }
        #endregion
        #region Ancestry Tree Search

        /// <summary>
        /// Returns this same instance under its Ancestry interface, so those calls share the same
        /// proxies and timeout.
        /// </summary>
        public IAncestrySearchService AncestrySearchService
        {
            get { return this; }
        }
        
        /// <summary>
        /// On failure the callback gets null instead of whatever the proxy returned, so callers can
        /// test the string alone.
        /// </summary>
        public void GetSearchRecord(API3DocumentsRequest request, Action<bool, string> callback)
        {
            _serviceProxy.AncestrySearchProxy.GetSearchRecordResponse(_timeout, request, (success, returnValue) =>
            {
                callback(success, success ? returnValue : null);
            });
        }

        /// <summary>
        /// Same null-on-failure rule as GetSearchRecord, for a batch of record IDs.
        /// </summary>
        public void GetSearchRecords(IList<string> gidList, Action<bool, string> callback)
        {
            _serviceProxy.AncestrySearchProxy.GetSearchRecordsResponse(_timeout, gidList, (success, returnValue) =>
            {
                callback(success, success ? returnValue : null);
            });
        }

        /// <summary>
        /// On success the category names response is passed through untranslated.
        /// </summary>
        public void GetAllCategories(Action<bool, CategoryNamesResponse> callback)
        {
            _serviceProxy.AncestrySearchProxy.GetAllCategories(_timeout, (success, returnValue) =>
            {
                if (success)
                {
                    callback(true, returnValue);
                }
            });
        }

        public void GetSearchFormMetadataResponse(CategorySearchFormMetadataRequest request, Action<bool, SearchFormMetadataResponse> callback)
        {
            _serviceProxy.AncestrySearchProxy.GetSearchFormMetadataResponse(_timeout, request, (success, returnValue) =>
            {
                if (success)
                {
                    callback(true, returnValue);
                }
            });
        }

        /// <summary>
        /// The proxy returns four items. Only the third is translated into a Record, and only on
        /// success; the first, second and fourth are repackaged unchanged into a new tuple.
        /// </summary>
        public void FetchRecord(string moniker, Action<bool, Tuple<string, GetPersonResponse, Record, string>> callback)
        {
            _serviceProxy.SetTranslator(Translator);
            _serviceProxy.AncestrySearchProxy.FetchRecord(_timeout, moniker, (success, returnValue) =>
            {
                var record = success ? Translator.Translate<Record>(returnValue.Item3) : null;
                callback(success, Tuple.Create(returnValue.Item1, returnValue.Item2, record, returnValue.Item4));
            });
        }

        /// <summary>
        /// The query terms string and the proxy's answer both pass through unchanged, with no
        /// translation.
        /// </summary>
        public void GetHitCountResponse(string queryTerms, Action<bool, string> callback)
        {
            _serviceProxy.AncestrySearchProxy.GetHitCountResponse(_timeout, queryTerms, (success, returnValue) =>
            {
                callback(success, returnValue);
            });
        }
        public void GetCollectionProvider(string query, Action<bool, string> callback)
        {
            _serviceProxy.AncestrySearchProxy.GetCollectionProvider(_timeout, query, (success, returnValue) =>
            {
                callback(success, returnValue);
            });
        }
        #endregion
        #region FamilySearch interface

        /// <summary>
        /// FamilySearch members are explicit interface implementations, reachable only through this
        /// property or a cast to IFamilySearchSearchService.
        /// </summary>
        IFamilySearchSearchService ISearchService.FamilySearchService => this;

        /// <summary>
        /// useRelogin is forwarded to the proxy; on success the callback gets the untyped response.
        /// </summary>
        void IFamilySearchSearchService.GetSearchPersonResponse(string searchReqestData, Action<bool, object> callback, bool useRelogin)
        {
            _serviceProxy.FamilySearchProxy.GetSearchPersonResponse(_timeout, searchReqestData, (success, returnValue) =>
            {
                if (success)
                {
                    callback(true, returnValue);
                }
            }, useRelogin);
        }

        void IFamilySearchSearchService.GetMatchPersonResponse(string searchReqestData, Action<bool, object> callback)
        {
            _serviceProxy.FamilySearchProxy.GetMatchPersonResponse(_timeout, searchReqestData, (success, returnValue) =>
            {
                if (success)
                {
                    callback(true, returnValue);
                }
            });
        }

        /// <summary>
        /// Unlike the search and match calls, this one forwards the success flag as is, so the
        /// callback also runs with false.
        /// </summary>
        void IFamilySearchSearchService.GetPersonResponse(string searchReqestData, Action<bool, object> callback, bool useRelogin)
        {
            _serviceProxy.FamilySearchProxy.GetPersonResponse(_timeout, searchReqestData, (success, returnValue) =>
            {
                callback(success, returnValue);
            }, useRelogin);
        }

        #endregion
        #region FindMyPast interface
        /// <summary>
        /// FindMyPast members are explicit interface implementations, reachable through this
        /// property.
        /// </summary>
        IFindMyPastSearchService ISearchService.FindMyPastSearchService => this;

        /// <summary>
        /// The tuple of request strings goes to the proxy unchanged; the response string and
        /// success flag are passed through.
        /// </summary>
        void IFindMyPastSearchService.GetMatchPersonResponse(Tuple<string, string> searchRequestData, Action<bool, string> callback)
        {
            _serviceProxy.FindMyPastProxy.GetMatchPersonResponse(_timeout, searchRequestData, (success, returnValue) =>
            {
                callback(success, returnValue);
            });
        }
        void IFindMyPastSearchService.GetHintsResponse(string searchRequestData, Action<bool,string> callback)
        {
                _serviceProxy.FindMyPastProxy.GetHintsResponse(_timeout, searchRequestData,(success, returnValue) =>
                {
                    callback(success, returnValue);
                });
            
        }

        void IFindMyPastSearchService.GetHintResponse(string searchRequestData, Action<bool,string> callback)
        {
                _serviceProxy.FindMyPastProxy.GetHintResponse(_timeout, searchRequestData, (success, returnValue) =>
                {
                    callback(success, returnValue);
                });
            
        }

        /// <summary>
        /// Forwarded to the proxy's GetUpdateStatusResponse; the names differ but the request tuple
        /// and response string pass through unchanged.
        /// </summary>
        void IFindMyPastSearchService.GetUpdateHintStateResponse(Tuple<string, string> searchRequestData, Action<bool,string> callback)
        {
            _serviceProxy.FindMyPastProxy.GetUpdateStatusResponse(_timeout, searchRequestData, (success, returnValue) =>
            {
                callback(success, returnValue);
            });
        }

        /// <summary>
        /// Returns the proxy's typed FMPSearchResponse without going through Translator.
        /// </summary>
        void IFindMyPastSearchService.GetSearchPersonReaponse(string searchRequestData, Action<bool, FMPSearchResponse> callback)
        {
            _serviceProxy.FindMyPastProxy.GetSearchPersonResponse(_timeout, searchRequestData, (success, returnValue) =>
            {
                callback(success, returnValue);
            });
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// SuppressFinalize skips the finalizer, because the proxies have already been released
        /// here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose releases the proxies. The finalizer path passes false and does
        /// nothing, since other managed objects may already be finalized at that point.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _serviceProxy.Dispose();
                _mediaProxy.Dispose();
            }
        }

        ~SearchService()
        {
            Dispose(false);
        }
        #endregion
        #region Constructor
        /// <summary>
        /// The container builds the service through this constructor, which creates two separate
        /// proxy instances and then reads the timeout from settings.
        /// </summary>
        [InjectionConstructor]
        public SearchService() : this(new SearchServiceProxy(), new SearchServiceProxy())
        {
            _timeout = Properties.Settings.Default.SearchServiceTimeout;
        }

        /// <summary>
        /// Lets callers supply the proxies. This constructor does not set _timeout, so when it is
        /// called directly every proxy call gets 0.
        /// </summary>
        public SearchService(ISearchServiceProxy proxy, ISearchServiceProxy mediaProxy)
        {
            _serviceProxy = proxy;
            _mediaProxy = mediaProxy;
        }
        #endregion
    }
}
