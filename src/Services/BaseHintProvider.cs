/*
 * Serves per-person research hints through a shared flow that derived providers fill in: check
 * whether the provider is enabled, look in a per-provider SQLite cache, optionally resolve from
 * relatives, and otherwise queue a web request. HintQueue runs the requests and calls back into
 * the provider through a delegate set in the constructor. Successful web results are written back
 * to the cache with a lifetime picked by AddToCache. Availability changes, from the cache becoming
 * ready or the data service appearing or being disposed, are reported through the abstract
 * RaiseIsEnabledChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FTM.Connectivity;
using FTM.Import.BusinessEntities;
using FTM.Research.Properties;
using FTM.Research.Services.HintStorage;
using FTM.Research.Services.Internal;
using FTM.Services.Research;
using FTM.Shared.Services;
using Microsoft.Practices.CompositeUI;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Services
{
    public abstract class BaseHintProvider : IHintProvider
    {
        private readonly IConnectionManager _connectionManager;
        private IDataService _dataService;
        protected HintQueue HintQueue;
        protected WorkItem WorkItem;
        private readonly IHintPublisher _hintPublisher;

        public abstract event EventHandler<HintProvider> IsEnabledChanged;

        protected abstract void RaiseIsEnabledChanged();

        protected abstract bool HasHintsInSerialized(string hintEntry);
        
        protected abstract Hint ConvertResponse(string response, PersonID personId, bool ignoredOnly = false);
        protected abstract Task<WebResult> GetHintFromWeb(bool isUrgent, IPerson person, CancellationToken requestCancellationToken);
        internal abstract IEnumerable<IHintProviderDocumentObserver> DocumentObservers { get; }

        protected BaseHintProvider(WorkItem workItem, IHintResourceManager resourceManager, IHintPublisher hintPublisher, bool cancelInvisible = false)
        {
            WorkItem = workItem;
            ResourceManager = resourceManager;
            _hintPublisher = hintPublisher;

            // ProviderName goes through the virtual GetProviderName, so a derived override already
            // applies here, even though the derived constructor body has not run yet; the cache
            // name therefore follows the concrete provider.
            Cache = new HintSqliteCache(ProviderName, true);
            Cache.IsCacheReadyChanged += CacheOnIsCacheReadyChanged;

            _connectionManager = WorkItem?.Services?.Get<IConnectionManager>();
            // The queue does not call GetHintFromWeb directly; it goes through
            // HintFromWebFuncAsync, which unwraps the weakly held person first.
            HintQueue = new HintQueue(Timeout, ProviderName, cancelInvisible) { GetHintFromWebFuncAsync = HintFromWebFuncAsync };
        }

        private void CacheOnIsCacheReadyChanged(object sender, EventArgs e)
        {
            RaiseIsEnabledChanged();
        }

        protected virtual int Timeout
        {
            get { return Settings.Default.SearchServiceTimeout; }
        }

        /// <summary>
        /// The request holds the person only weakly, so a queued request does not keep the person
        /// alive; if the person has been collected by the time the queue runs the request, an error
        /// result is returned and no web call is made.
        /// </summary>
        private async Task<WebResult> HintFromWebFuncAsync(HintWebRequest request, CancellationToken cancellationToken)
        {
            if (request.Person.TryGetTarget(out var person))
            {
                return await GetHintFromWebFuncAsync(request.Priority == HintPriority.Urgent, person, cancellationToken);
            }
            else
            {
                return ErrorWebResult();
            }
        }

        #region IHintProvider Members

        #region Public

        public HintProvider HintProvider { get; protected set; }

        public string ProviderName => GetProviderName();

        protected int ProviderId => (int)HintProvider;

        public virtual bool IsEnabled()
        {
            return true;
        }

        public virtual bool IsEnabledForPerson(IPerson person)
        {
            return true;
        }

        #endregion

        #region Protected

        protected virtual string GetProviderName()
        {
            return "Base";
        }

        /// <summary>
        /// Resolved lazily from the work item's services on first access. When the service is
        /// found, it also subscribes to Disposing and raises IsEnabledChanged, so merely reading
        /// this property can fire that event once. After the service is disposed, the next read
        /// resolves it again.
        /// </summary>
        protected IDataService DataService
        {
            get
            {
                if (_dataService == null)
                {
                    _dataService = WorkItem?.Services?.Get<IDataService>();

                    if (_dataService != null)
                    {
                        _dataService.Disposing += _dataService_Disposing;
                        RaiseIsEnabledChanged();
                    }
                }

                return _dataService;
            }
        }

        /// <summary>
        /// Drops the disposed service so DataService looks it up again, reports the change in
        /// availability, and cancels every queued web request, since they can no longer be served.
        /// </summary>
        private void _dataService_Disposing(object sender, EventArgs e)
        {
            if (_dataService != null)
            {
                _dataService.Disposing -= _dataService_Disposing;
            }

            _dataService = null;
            RaiseIsEnabledChanged();
            HintQueue.CancelAllHintRequests();
        }

        /// <summary>
        /// Returns null when the person has no cache entry or the cache throws. Only a cached entry
        /// gives true or false, as decided by the derived HasHintsInSerialized.
        /// </summary>
        public bool? HasHints(IPerson person)
        {
            try
            {
                var fromCache = Cache.GetFromCache(GenerateHintKey(person));

                return fromCache != null
                    ? HasHintsInSerialized(fromCache)
                    : (bool?)null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Both clear variants are handled the same way here: the cache entry is removed and the
        /// publisher is notified. NotifyOnly leaves the cache alone. Any other value throws.
        /// </summary>
        internal virtual void ResetHint(IPerson person, ResetType resetType)
        {
            switch (resetType)
            {
                case ResetType.ClearAndNotify:
                case ResetType.ClearAndNotifyOnlySelf:
                {
                    var key = GenerateHintKey(person);
                    // An empty key means the person has no key for this provider, so nothing is
                    // removed and no notification is sent.
                    if (!string.IsNullOrEmpty(key))
                    {
                        Cache.RemoveFromCache(key);
                        if (person != null)
                        {
                            _hintPublisher.OnHintChanged(HintProvider, person.ID);
                        }
                    }
                }
                    break;

                case ResetType.NotifyOnly:
                {
                    if (person != null)
                    {
                        _hintPublisher.OnHintChanged(HintProvider, person.ID);
                    }
                }
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(resetType), resetType, null);
            }
        }

        public virtual void FlushHints()
        {
            Cache?.FlushHints();
        }

        protected virtual string GenerateHintKey(IPerson p)
        {
            return p.PID.ToString();
        }

        protected IHintCache Cache { get; private set; }

        /// <summary>
        /// A priority change only matters for a hint that is not cached yet, because only those can
        /// still be waiting in the queue.
        /// </summary>
        public virtual void HintPriorityChange(IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource)
        {
            string key = GenerateHintKey(person);
            if (Cache.GetFromCache(key) == null)
            {
                HintQueue.ChangePriority(key, hintPriority, hintRequestSource);
            }
        }

        public IHintResourceManager ResourceManager { get; }

        public virtual Task<Hint> GetHintAsync(IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource, bool ignoredOnly = false, bool countOnly = false)
        {
           return  GetHintAsyncInternal(person, hintPriority, hintRequestSource, ignoredOnly);
        }

        /// <summary>
        /// The steps run in this order: provider enabled, PreparePerson, per-person check, cache,
        /// relatives, connection state, web queue. A disabled provider or a cache error gives null,
        /// while a person the provider cannot handle gives an empty Hint, so callers can tell these
        /// two cases apart.
        /// </summary>
        private async Task<Hint> GetHintAsyncInternal(IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource, bool ignoredOnly = false)
        {
            if (!IsEnabled())
            {
                return null;
            }

            await PreparePerson(person);

            if (!IsEnabledForPerson(person))
            {
                return new FTM.Research.BusinessEntities.Hint(null);
            }

            string hintKey = GenerateHintKey(person);

            CacheResult cacheResult = GetHintFromCache(hintKey, person.ID, ignoredOnly);

            if (cacheResult.HasCacheError)
            {
                return null;
            }

            if (cacheResult.IsFounded)
            {
                return cacheResult.Result;
            }

            // A hint worked out from relatives is cached under this person's key, so the next call
            // for this person is answered by the cache.
            if (TryResolveHintFromCachedRelatives(person, hintKey, out WebResult result))
            {
                AddToCache(hintKey, result.Result, result.Response, result.TimeToCache);
                return ignoredOnly ? ConvertResponse(result.Response, person.ID, true) : result.Result;
            }

            // When offline, the request is never queued, and nothing is cached, so a later call
            // will try again.
            if (_connectionManager.ConnectionState != ConnectionState.Online)
            {
                return null;
            }

            result = await GetWebResultTaskByHintPriority(person, hintPriority, hintKey, hintRequestSource);

            // Results flagged HasWebError are not cached, so failures are retried on the next
            // request. Relative hints that come back with the same response are cached under their
            // own keys.
            if (!result.HasWebError)
            {
                AddToCache(hintKey, result.Result, result.Response, result.TimeToCache);
                foreach (var relativeHint in ResolveRelativeHintsFromWebResult(person, result) ?? new Dictionary<string, WebResult>())
                {
                    AddToCache(relativeHint.Key, relativeHint.Value.Result, relativeHint.Value.Response, relativeHint.Value.TimeToCache);
                }
            }

            return ignoredOnly ? ConvertResponse(result.Response, person.ID, true) : result.Result;
        }

        protected static readonly TimeSpan DefaultCacheDuration = TimeSpan.FromDays(30);

        /// <summary>
        /// The TreeCount plus RecordCount sum decides the lifetime. A null hint gives (null + null)
        /// ?? 0 = 0 and counts as empty, so it is cached for GetEmptyResultCacheTimeout, which is
        /// 30 days by default whatever timeToCache was passed in. A hint with, for example, 2 trees
        /// and 0 records keeps timeToCache.
        /// </summary>
        protected void AddToCache(string key, Hint hint, string response, TimeSpan timeToCache)
        {
            bool isEmpty = ((hint?.TreeCount + hint?.RecordCount) ?? 0) == 0;
            Cache.AddToCache(key, response, isEmpty ? GetEmptyResultCacheTimeout(timeToCache) : timeToCache);
        }

        protected virtual TimeSpan GetEmptyResultCacheTimeout(TimeSpan timeToCache) => DefaultCacheDuration;

        protected virtual bool TryResolveHintFromCachedRelatives(IPerson person, string hintKey, out WebResult result)
        {
            result = default(WebResult);
            return false;
        }

        protected virtual IReadOnlyDictionary<string, WebResult> ResolveRelativeHintsFromWebResult(IPerson person, WebResult result) => null;

        private Task<WebResult> GetWebResultTaskByHintPriority(IPerson person, HintPriority hintPriority, string hintKey, HintRequestSource hintRequestSource)
        {
            return HintQueue.AddRequest(new HintWebRequest()
            {
                Key = hintKey, Person = new WeakReference<IPerson>(person), Priority = hintPriority, RequestSource = hintRequestSource
            });
        }

        /// <summary>
        /// A cancelled request becomes an error result with a one-second lifetime, so cancellation
        /// does not propagate to the queue as an exception.
        /// </summary>
        private async Task<WebResult> GetHintFromWebFuncAsync(bool isUrgent, IPerson person, CancellationToken cancellationToken)
        {
            try
            {
                return await GetHintFromWeb(isUrgent, person, cancellationToken);
            }
            catch (TaskCanceledException)
            {
                WebResult result = ErrorWebResult();
                result.TimeToCache = TimeSpan.FromSeconds(1);
                return result;
            }
        }

        protected struct CacheResult
        {
            public bool HasCacheError { get; set; }
            public bool IsFounded { get; set; }
            public Hint Result { get; set; }
        }

        /// <summary>
        /// GetHintAsyncInternal checks only HasWebError to decide whether to cache, so a result
        /// with HasError set and HasWebError clear is still stored.
        /// </summary>
        public struct WebResult
        {
            public bool HasError { get; set; }
            public bool HasWebError { get; set; }
            public string Response { get; set; }
            public TimeSpan TimeToCache { get; set; }
            public Hint Result { get; set; }
        }

        internal class HintWebRequest
        {
            public string Key { get; set; }
            public WeakReference<IPerson> Person { get; set; }
            public HintPriority Priority { get; set; }
            public HintRequestSource RequestSource { get; set; }
        }

        /// <summary>
        /// A null entry is a cache miss. An entry that is exactly a JSON-encoded empty string ("")
        /// is treated as a cache error, which makes GetHintAsync return null for as long as that
        /// entry lives. Any other entry is converted by the derived ConvertResponse, and an
        /// exception from either step is also reported as a cache error.
        /// </summary>
        protected virtual CacheResult GetHintFromCache(string key, PersonID personId, bool ignoredOnly = false)
        {
            CacheResult result;

            try
            {
                string serializedHints = Cache.GetFromCache(key);

                if (serializedHints == null)
                {
                    result = new CacheResult() { IsFounded = false };
                }
                else if (serializedHints == "\"\"")
                {
                    result = new CacheResult() { HasCacheError = true };
                }
                else
                {
                    result = new CacheResult()
                    {
                        IsFounded = true,
                        Result = ConvertResponse(serializedHints, personId, ignoredOnly)
                    };
                }
            }
            catch
            {
                result = new CacheResult() { HasCacheError = true };
            }

            return result;
        }

        /// <summary>
        /// Both error flags are set, so GetHintAsyncInternal does not cache this result. The
        /// one-minute lifetime is kept in case a caller stores it anyway.
        /// </summary>
        internal static WebResult ErrorWebResult()
        {
            return new WebResult()
            {
                HasError = true,
                HasWebError = true,
                TimeToCache = TimeSpan.FromMinutes(1),
                Response = string.Empty,
                Result = null
            };
        }

        #endregion

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribes from the data service and cache events before disposing the cache and the
        /// queue, so no handler runs on a half-disposed provider. Setting the fields to null makes
        /// a second call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_dataService != null)
                {
                    _dataService.Disposing -= _dataService_Disposing;
                    _dataService = null;
                }

                if (Cache != null) Cache.IsCacheReadyChanged -= CacheOnIsCacheReadyChanged;

                Cache?.Dispose();
                Cache = null;

                HintQueue?.Dispose();
                HintQueue = null;
            }
        }

        #endregion

        protected virtual Task PreparePerson(IPerson person)
        {
#pragma warning disable 618
            return Task.CompletedTask;
#pragma warning restore 618
        }
    }
}
