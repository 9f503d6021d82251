/*
 * Asks the FamilySearch service how many historical records may match a tree person, and turns the
 * answer into a hint that holds that count. The base provider drives the flow. It calls
 * GetHintFromWeb, which builds the key from the person's FamilySearch id, fetches matches through
 * the async proxy and hands the outcome to ParseResult. Stored responses come back later through
 * ConvertResponse, and both paths end in Convert. A settings handler reports when the
 * possible-matches option is switched and flushes hints when it is turned off. Dispose detaches
 * that handler again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using FTM.Data;
using FTM.Research.BusinessEntities;
using FTM.Research.Services.DocumentObservers;
using FTM.Research.Services.Internal;
using FTM.Shared;
using FTM.Shared.Services;
using Microsoft.Practices.CompositeUI;
using TaldaTor.Shared.FamilySearch.Model;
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
        private readonly IAsyncServiceProxy _familyProxyAsync = new AsyncServiceProxy();
        private readonly IHintProviderDocumentObserver _documentObserver;

        public FamilySearchHistoryRecordHintProvider(WorkItem workItem, IHintResourceManager resourceManager,
            IHintPublisher hintPublisher, bool cancelInvisible = false)
            : base(workItem, resourceManager, hintPublisher, cancelInvisible)
        {
            // Identifies which kind of hint this provider reports; the same value is passed as the
            // argument of IsEnabledChanged.
            HintProvider = HintProvider.FsHistoryRecord;
            WorkItem = workItem;
            _documentObserver = new FamilySearchHistoryRecordDocumentObserver(this);

            // Removed again in Dispose; without that, the settings object would keep this provider
            // reachable and keep calling it.
            Settings.Default.PropertyChanged += Default_PropertyChanged;
        }

        private void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this setting matters here; changes to any other setting are ignored.
            if (e.PropertyName == "ShowFamilySearchPossibleMatches")
            {
                IsEnabledChanged?.Invoke(this, HintProvider);

                // Turning the option on only raises the event, while turning it off also drops the
                // hints already held.
                if (!Settings.Default.ShowFamilySearchPossibleMatches)
                    FlushHints();
            }
        }

        protected override string GetProviderName() => "FsHistoryRecord";

        public override event EventHandler<HintProvider> IsEnabledChanged;

        /// <summary>
        /// All four conditions must hold, so logging out or switching the option off disables the
        /// provider at once.
        /// </summary>
        public override bool IsEnabled()
        {
            //we work only with tree persons, so we check for existence of a tree
            return FamilySearchSecurity.IsLoggedIn && Settings.Default.ShowFamilySearchPossibleMatches && Cache.IsCacheReady && DataService != null;
        }

        protected override void RaiseIsEnabledChanged() => IsEnabledChanged?.Invoke(this, HintProvider);

        /// <summary>
        /// True only for IFamilySearchPerson instances with a non-empty Id, because the key is that
        /// Id.
        /// </summary>
        public override bool IsEnabledForPerson(IPerson person) => !string.IsNullOrEmpty(GenerateHintKey(person));

        /// <summary>
        /// An empty or whitespace-only stored entry counts as having no hints.
        /// </summary>
        protected override bool HasHintsInSerialized(string hintEntry) => !string.IsNullOrWhiteSpace(hintEntry);

        /// <summary>
        /// The stored response is the content encoded as a JSON string (see ParseResult), so it is
        /// first decoded back to raw text before Convert parses it.
        /// </summary>
        protected override FTM.Services.Research.Hint ConvertResponse(string response, PersonID personId, bool ignoredOnly = false)
        {
            return Convert(JsonConvert.DeserializeObject<string>(response));
        }

        protected override async Task<WebResult> GetHintFromWeb(bool isUrgent, IPerson person, CancellationToken requestCancellationToken)
        {
            try
            {
                requestCancellationToken.ThrowIfCancellationRequested();

                // A person without a key gets an error result with an empty Response and no
                // Result, cached for one minute.
                if (!IsEnabledForPerson(person))
                    return ParseResult(false, null);

                // b tells whether a response was received and c is that response; both go to
                // ParseResult.
                var (b, c) = await _familyProxyAsync.GetPersonMatchesResponseAsync(Timeout, GenerateHintKey(person),
                    requestCancellationToken, isUrgent);

                // A cancellation that arrives while the call is running discards even a successful
                // response.
                requestCancellationToken.ThrowIfCancellationRequested();

                var result = ParseResult(b, c);
                return result;
            }
            catch (OperationCanceledException)
            {
                var result = ErrorWebResult();
                // A cancelled request is cached for only one second, so it is tried again almost
                // at once; other failures keep ErrorWebResult's own cache time.
                result.TimeToCache = TimeSpan.FromSeconds(1);
                return result;
            }
            catch (Exception)
            {
                return ErrorWebResult();
            }
        }

        protected override string GenerateHintKey(IPerson person) => (person as IFamilySearchPerson)?.Id;                

        private static WebResult ParseResult(bool? isReceived, RestResponse restResponse)
        {
            // Any one of these conditions makes the result an error: nothing received, no
            // response, a status other than 200, or a blank body.
            if (!isReceived.GetValueOrDefault() || restResponse == null || restResponse.StatusCode != HttpStatusCode.OK ||
                string.IsNullOrWhiteSpace(restResponse.Content))
            {
                // Result is an empty hint when a response came back but could not be used, and
                // null when no response exists; both are cached for one minute.
                return new WebResult
                {
                    HasError = true,
                    Response = restResponse == null ? string.Empty : JsonConvert.SerializeObject(restResponse.Content),
                    TimeToCache = TimeSpan.FromMinutes(1),
                    Result = restResponse != null ? new FamilySearchHint() : null,
                };
            }

            // Success is cached for 30 days; if Convert throws on malformed JSON, the catch turns
            // the answer into an error result instead.
            try
            {
                return new WebResult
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

        private static FamilySearchHint Convert(string content)
        {
            var responseCount = JObject.Parse(content);
            // For {"results": 7} the count is 7; if "results" is missing or not a plain value, the
            // Value is null and Convert.ToInt32 gives 0.
            var count = System.Convert.ToInt32((responseCount["results"] as JValue)?.Value);

            return new FamilySearchHint
            {
                HistoricalRecords = count
            };
        }

        internal override IEnumerable<IHintProviderDocumentObserver> DocumentObservers
        {
            get
            {
                // Yields at most one observer, the one created in the constructor.
                if (_documentObserver != null)
                    yield return _documentObserver;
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
