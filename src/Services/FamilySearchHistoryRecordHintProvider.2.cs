/*
 * Gives a hint provider for FamilySearch historical record matches, keyed by the FamilySearch
 * person id. It fetches match counts through an async service proxy and stores the raw JSON in the
 * base cache. The cache entry is that JSON encoded a second time as a JSON string. Whether the
 * provider is enabled depends on login state, a user setting, cache readiness and the data
 * service. The constructor subscribes to setting changes, and Dispose removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using FTM.Research.BusinessEntities;
using FTM.Research.Services.DocumentObservers;
using FTM.Research.Services.Internal;
using FTM.Services.Research;
using FTM.Shared;
using FTM.Shared.Services;
using Microsoft.Practices.CompositeUI;
using TaldaTor.Shared.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sync.ATM3;
using WebServiceProxies.FamilySearch;
using WebServiceProxies.SearchAsyncService.FamilySearch;

namespace FTM.Research.Services
{
    public class FamilySearchHistoryRecordHintProvider : BaseHintProvider
    {
        private readonly IHintProviderDocumentObserver _documentObserver;
        private readonly IAsyncServiceProxy _familyProxyAsync = new AsyncServiceProxy();

        public FamilySearchHistoryRecordHintProvider(WorkItem workItem, IHintResourceManager resourceManager, IHintPublisher hintPublisher, bool cancelInvisible = false)
            : base(workItem, resourceManager, hintPublisher, cancelInvisible)
        {
            HintProvider = HintProvider.FamilySearchHistoricalRecords;

            WorkItem = workItem;
            _documentObserver = new FamilySearchHistoryRecordDocumentObserver(this);

            Settings.Default.PropertyChanged += Default_PropertyChanged;
        }

        /// <summary>
        /// Turning the possible-matches setting off flushes the cached hints as well as announcing
        /// the change, so results from before are not shown again if it is later turned back on.
        /// </summary>
        private void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Settings.Default.ShowFamilySearchPossibleMatches))
            {
                IsEnabledChanged?.Invoke(this, HintProvider);

                if (!Settings.Default.ShowFamilySearchPossibleMatches)
                {
                    FlushHints();
                }
            }
        }

        protected override string GetProviderName()
        {
            return "FsHistoryRecord";
        }

        public override event EventHandler<HintProvider> IsEnabledChanged;

        public override bool IsEnabled()
        {
            // The && chain short-circuits, so DataService, whose getter can resolve the service
            // and raise IsEnabledChanged, is read only when the first three conditions hold.
            return FamilySearchSecurity.IsLoggedIn && Settings.Default.ShowFamilySearchPossibleMatches && Cache.IsCacheReady && DataService != null;
        }

        protected override void RaiseIsEnabledChanged()
        {
            IsEnabledChanged?.Invoke(this, HintProvider);
        }

        /// <summary>
        /// Persons that are not FamilySearch persons get a null key, so the base flow returns an
        /// empty Hint for them and never queues a request.
        /// </summary>
        public override bool IsEnabledForPerson(IPerson person)
        {
            return !string.IsNullOrEmpty(GenerateHintKey(person));
        }

        protected override bool HasHintsInSerialized(string hintEntry)
        {
            return !string.IsNullOrWhiteSpace(hintEntry);
        }

        /// <summary>
        /// The cache holds the content serialized as a JSON string. For example, the content
        /// {"results":3} is stored as "{\"results\":3}", so it is deserialized back to the raw
        /// string before Convert parses it.
        /// </summary>
        protected override FTM.Services.Research.Hint ConvertResponse(string response, PersonID personId, bool ignoredOnly = false)
        {
            return Convert(JsonConvert.DeserializeObject<string>(response));
        }

        protected override async Task<WebResult> GetHintFromWeb(bool isUrgent, IPerson person, CancellationToken requestCancellationToken)
        {
            try
            {
                // Cancellation is checked before and after the proxy call. A request cancelled
                // while it is still in flight therefore ends up in the one-second error result
                // below, and its response is not parsed.
                requestCancellationToken.ThrowIfCancellationRequested();

                if (!IsEnabledForPerson(person))
                {
                    return ParseResult(false, null);
                }

                var (isCompleted, result) = await
                    _familyProxyAsync.GetPersonMatchesResponseAsync(Timeout, GenerateHintKey(person), requestCancellationToken, isUrgent);

                requestCancellationToken.ThrowIfCancellationRequested();

                return ParseResult(isCompleted, result);
            }
            catch (OperationCanceledException)
            {
                var result = ErrorWebResult();
                result.TimeToCache = TimeSpan.FromSeconds(1);
                return result;
            }
            catch (Exception)
            {
                return ErrorWebResult();
            }
        }

        protected override string GenerateHintKey(IPerson person)
        {
            return (person as FTM.Data.IFamilySearchPerson)?.Id;
        }

        /// <summary>
        /// Only a completed call with a 200 status and non-blank content counts as a success,
        /// cached for 30 days. Anything else sets HasError but leaves HasWebError clear, so the
        /// base class still caches it, with a lifetime of one minute. Its Result is an empty
        /// FamilySearchHint when a response arrived, and null when none did.
        /// </summary>
        private static WebResult ParseResult(bool? isReceived, RestResponse restResponse)
        {
            if (isReceived == true && restResponse?.StatusCode == HttpStatusCode.OK && !string.IsNullOrWhiteSpace(restResponse.Content))
            {
                try
                {
                    return new WebResult()
                    {
                        HasError = false,
                        Response = JsonConvert.SerializeObject(restResponse.Content),
                        TimeToCache = TimeSpan.FromDays(30),
                        Result = Convert(restResponse.Content)
                    };
                }
                catch
                {
                    return ErrorWebResult();
                }
            }

            return new WebResult
            {
                HasError = true,
                Response = restResponse == null ? string.Empty : JsonConvert.SerializeObject(restResponse.Content),
                TimeToCache = TimeSpan.FromMinutes(1),
                Result = restResponse != null ? new FamilySearchHint() : null
            };
        }

        /// <summary>
        /// A missing "results" field, or one that is not a plain value, leaves jResults null, and
        /// Convert.ToInt32(null) gives 0. Content that is not valid JSON throws, and ParseResult
        /// turns that into an error result.
        /// </summary>
        private static FamilySearchHint Convert(string content)
        {
            var jResults = JObject.Parse(content)["results"] as JValue;
            var results = System.Convert.ToInt32(jResults?.Value);

            return new FamilySearchHint()
            {
                HistoricalRecords = results
            };
        }

        internal override IEnumerable<IHintProviderDocumentObserver> DocumentObservers
        {
            get
            {
                if (_documentObserver != null)
                {
                    yield return _documentObserver;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Settings.Default.PropertyChanged -= Default_PropertyChanged;
                WorkItem = null;
            }

            base.Dispose(disposing);
        }
    }
}
