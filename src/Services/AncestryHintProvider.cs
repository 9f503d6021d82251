/*
 * Supplies hints for persons by querying a remote hint service through an async proxy, and turns
 * the returned hint lists into match lists. The constructor installs a batch fetch function on
 * HintQueue, subscribes to settings and login changes, and creates a document observer and a count
 * provider; Dispose undoes all of this. GetHintAsync sends activity and document-opening requests,
 * and any count-only request, to the count provider. Every other request goes to the base class,
 * which calls back into GetHintFromWeb or the batch function, and later into ConvertResponse for
 * cached text. Each person is addressed by a gid built from its external id, a fixed segment and
 * the current tree id, so PreparePerson has to fill in a missing external id first.
 */
using Gedcomx.Model;
using Microsoft.Practices.CompositeUI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FTM.Shared.Services;
using TaldaTor.Shared.Interfaces;
using System.Runtime.Caching;
using Sync.ATM3;
using Sync.ATM3.Model;
using FTM.Shared;
using WebServiceProxies;
using WebServiceProxies.SearchAsyncService.Ancestry;
using FTM.Shared.ExMessageBox;
using FTM.Research.Services.ResourceManagers;
using FTM.Research.Services.Internal;
using FTM.Research.Services.DocumentObservers;
using FTM.Research.BusinessEntities;
using Match = FTM.Research.BusinessEntities.Match;
using Settings = FTM.Shared.Settings;
using AtmModel = Sync.ATM3.Model;

namespace FTM.Research.Services
{
    /// <summary>
    /// Shares the base ResourceManager and the hint publisher with the nested count provider, and
    /// disposes that provider in its own Dispose.
    /// </summary>
    public class AncestryHintProvider : BaseHintProvider, IHintResearchProvider
    {
        /// <summary>
        /// Serves count-only requests and hints-activity requests. Set to null in Dispose, which is
        /// why DocumentObservers checks it.
        /// </summary>
        private AncestryHintCountProvider _ancestryHintCountProvider;
        /// <summary>
        /// Holds the value from the most recent IsEnabled call, so Default_PropertyChanged can
        /// raise IsEnabledChanged only when the enabled state flips.
        /// </summary>
        private bool _lastIsEnabledValue;

        /// <summary>
        /// Created once in the constructor and yielded first by DocumentObservers.
        /// </summary>
        private readonly IHintProviderDocumentObserver _documentObserver;

        public override event EventHandler<HintProvider> IsEnabledChanged;

        /// <summary>
        /// Passes a new AncestryResourceManager and false to the base constructor. The base calls
        /// back through HintQueue, so the batch function is installed here before any queued
        /// request can run.
        /// </summary>
        public AncestryHintProvider(WorkItem workItem, IHintPublisher hintPublisher)
            : base(workItem, new AncestryResourceManager(), hintPublisher, false)
        {
            HintProvider = HintProvider.Ancestry;
            WorkItem = workItem;

            // Set the function used for multi gets
            HintQueue.GetMultipleHintFromWebFuncAsync = GetBatchHintsFromWebFuncAsync;

            // These static event subscriptions keep the instance reachable until Dispose removes
            // the same pair.
            Settings.Default.PropertyChanged += Default_PropertyChanged;
            FTMSecurity.LoginChanged += FtmSecurityOnLoginChanged;

            _documentObserver = new AncestryDocumentObserver(this);

            // Created last because it takes WorkItem, which must already be assigned.
            _ancestryHintCountProvider = new AncestryHintCountProvider(WorkItem, ResourceManager, hintPublisher);
        }

        /// <summary>
        /// Login state is one of the IsEnabled conditions. A login change is reported without
        /// checking whether the enabled value actually changed.
        /// </summary>
        private void FtmSecurityOnLoginChanged(object sender, EventArgs eventArgs)
        {
            IsEnabledChanged?.Invoke(this, HintProvider);
        }

        /// <summary>
        /// Becomes null after Dispose. GetHintRecordsResponseAsync and UpdateHintStatusAsync check
        /// it for null before use.
        /// </summary>
        private IAsyncServiceProxy _hintAsyncProxy = new AsyncServiceProxy();

        /// <summary>
        /// A recheck runs on an AutoSearch change, or on a SyncValidate change while the state is
        /// AccessAmt, ReadAmt or WriteAmt. Example: the state moves from ReadAmt to WriteAmt,
        /// IsEnabled now gives false against the stored true, and the event fires.
        /// </summary>
        private void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AutoSearch"
                || (e.PropertyName == "SyncValidate"
                    && (Settings.Default.SyncValidateState == SyncValidateState.AccessAmt
                        || Settings.Default.SyncValidateState == SyncValidateState.ReadAmt
                        || Settings.Default.SyncValidateState == SyncValidateState.WriteAmt)))
            {
                // The field is read before IsEnabled runs and overwrites it, so the comparison is
                // old value against new value.
                if (_lastIsEnabledValue != IsEnabled())
                {
                    IsEnabledChanged?.Invoke(this, HintProvider);
                }
            }
        }

        /// <summary>
        /// Resolved from WorkItem on every access. It is null once Dispose clears WorkItem, or when
        /// no sync service is registered.
        /// </summary>
        private ISyncService SyncService => WorkItem?.Services?.Get<ISyncService>();

        protected override string GetProviderName() => "Ancestry";

        /// <summary>
        /// True only when the sync state is exactly ReadAmt, AutoSearch is on, the user is logged
        /// in, the sync service has a current state, the cache is ready and a data service exists.
        /// Each call also stores the result as a side effect.
        /// </summary>
        public override bool IsEnabled()
        {
            _lastIsEnabledValue = (Settings.Default.SyncValidateState == SyncValidateState.ReadAmt
                                    && Settings.Default.AutoSearch
                                    && FTMSecurity.IsLoggedIn
                                    && SyncService?.GetCurrentState() != null
                                    && Cache.IsCacheReady
                                    && DataService != null);

            return _lastIsEnabledValue;
        }

        /// <summary>
        /// This is called when a person has changed, This can be called multiple times
        /// for different persons in a short timeframe.
        /// </summary>
        protected override async Task PreparePerson(IPerson person)
        {
            // Fills a missing external id from the sync service before hints are requested.
            // Without it, IsEnabledForPerson returns false and the gid would start with an empty
            // segment. A null person or a missing sync service leaves the person unchanged.
            if (person != null)
            {
                //see if we can fetch amt id
                if (person.ExternalID.IsValid == false)
                {
                    if (SyncService != null)
                        person.ExternalID = await SyncService.GetPersonAmtIdAsync(person.ID);
                }
            }
        }

        /// <summary>
        /// Enabled for this person?
        /// </summary>
        /// <param name="person"></param>
        /// <returns></returns>
        public override bool IsEnabledForPerson(IPerson person)
        {
            if (person == null)
                return false;

            // Only persons with a valid external id can be queried, because that id forms the
            // first segment of the gid.
            return person.ExternalID.IsValid;
        }

        protected override bool HasHintsInSerialized(string hintEntry)
        {
            // A JSON null gives a null list, and both that and an empty list give false.
            var personHintList = JsonConvert.DeserializeObject<List<AtmModel.Hint>>(hintEntry);
            return personHintList?.Count > 0;
        }

        private static Research.BusinessEntities.Hint Convert(List<AtmModel.Hint> result, bool ignoredOnly = false)
        {
            // Keeps Ignored hints when ignoredOnly is set, and Active hints otherwise. Pending
            // hints and hints without a status are therefore always dropped here.
            return ConvertHintListToHint(result, (hint) => (hint.St == (ignoredOnly ? AtmModel.HintStatus.Ignored : AtmModel.HintStatus.Active)));
        }

        protected override void RaiseIsEnabledChanged()
        {
            // Raises the same event, with the same provider tag, as the login and settings
            // handlers.
            IsEnabledChanged?.Invoke(this, HintProvider);
        }

        public override Task<FTM.Services.Research.Hint> GetHintAsync(IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource, bool ignoredOnly = false, bool countOnly = false)
        {
            // Activity and document-opening sources always go to the count provider, with
            // countOnly passed through unchanged. Any other source goes to the count provider only
            // when countOnly is set; otherwise it goes to the base cache and web path with
            // countOnly false. Example: ResearchPane with countOnly false reaches
            // base.GetHintAsync.
            switch (hintRequestSource)
            {
                case HintRequestSource.HintsActivity:
                case HintRequestSource.DocumentOpening:
                case HintRequestSource.HintsActivityChangeStatus:
                case HintRequestSource.HintsActivityFetchMore:
                case HintRequestSource.HintsActivityChangeType:

                    return _ancestryHintCountProvider.GetHintAsync(person, hintPriority, hintRequestSource, ignoredOnly, countOnly);

                default:

                    if (countOnly)
                    {
                        return _ancestryHintCountProvider.GetHintAsync(person, hintPriority, hintRequestSource, ignoredOnly, countOnly: true);
                    }

                    return base.GetHintAsync(person, hintPriority, hintRequestSource, ignoredOnly, countOnly: false);
            }
        }


        /// <summary>
        /// Converts a Hint[] to a Hint
        /// </summary>
        /// <param name="personHintList"></param>
        /// <param name="matchFilter"></param>
        /// <returns></returns>
        private static Research.BusinessEntities.Hint ConvertHintListToHint(
            IReadOnlyCollection<AtmModel.Hint> personHintList,
            Predicate<AtmModel.Hint> matchFilter = null)
        {
            // Null or empty input still yields a Hint object built with a null match array, not a
            // null result.
            if (personHintList == null || personHintList.Count <= 0)
                return new Research.BusinessEntities.Hint(null);

            // A null hint type counts as None and is filtered out, so only Record and Person hints
            // pass. Person hints are dropped when AutoSearchExcludeMemberTrees is set, and the
            // rest become Match.MatchType.Tree. A missing score becomes 0, and the match moniker
            // comes from Tgid.V.
            var matchList = personHintList
                .Select(hint => new
                                {
                                    hint,
                                    Type = hint.T ?? AtmModel.HintType.None
                                })
                .Where(b => (b.Type == AtmModel.HintType.Record || b.Type == AtmModel.HintType.Person)
                       && (matchFilter == null || matchFilter(b.hint))
                       && (false == Settings.Default.AutoSearchExcludeMemberTrees || b.Type != AtmModel.HintType.Person))
                .Select(b => new Match(
                        b.hint.Tgid.V,
                        b.Type == AtmModel.HintType.Record ? Match.MatchType.Record : Match.MatchType.Tree,
                        1,
                        b.hint.Sc ?? 0,
                        2592000,
                        GetMatchStatus(b.hint), b.hint.Hid)
                   )
                .ToArray<Match>();

            return new Research.BusinessEntities.Hint(matchList);
        }

        /// <summary>
        /// Maps service statuses to MatchStatus: Ignored to Rejected, Active to Confirmed, Pending
        /// to Dismissed, and null or any other value to None.
        /// </summary>
        private static MatchStatus GetMatchStatus(AtmModel.Hint hint)
        {
            if (hint.St == null)
            {
                return MatchStatus.None;
            }

            switch (hint.St)
            {
                case AtmModel.HintStatus.Ignored:
                    return MatchStatus.Rejected;
                case AtmModel.HintStatus.Active:
                    return MatchStatus.Confirmed;
                case AtmModel.HintStatus.Pending:
                    return MatchStatus.Dismissed;
                default:
                    return MatchStatus.None;
            }
        }

        private static AtmModel.HintStatus GetHintStatus(MatchStatus status)
        {
            // Reverses GetMatchStatus for Rejected, Dismissed and Confirmed. None and any other
            // value fall through to Active, so posting MatchStatus.None marks the hint active.
            switch (status)
            {
                case MatchStatus.Rejected:
                    return AtmModel.HintStatus.Ignored;
                case MatchStatus.Dismissed:
                    return AtmModel.HintStatus.Pending;
                case MatchStatus.Confirmed:
                default:
                    return AtmModel.HintStatus.Active;
            }
        }

        /// <summary>
        /// Gets the search records response for the given record monikers.
        /// </summary>
        public async Task<string> GetHintRecordsResponseAsync(IList<string> monikerList, CancellationToken cancellationToken)
        {
            // Returns null without a call when the proxy is gone or the moniker list is null or
            // empty. The response string is passed back unparsed.
            if (_hintAsyncProxy != null && monikerList?.Any() == true)
            {
                return await _hintAsyncProxy.GetSearchRecordsResponseAsync(Timeout, monikerList, cancellationToken);
            }

            return null;
        }

        /// <summary>
        /// Gets a Hints Matched Hint associated with a Record ID.
        /// </summary>
        public async Task<Shared.Services.Match> GetHintsMatchForRecordAsync(string recordIdIn, IPerson personIn)
        {
            Shared.Services.Match match;

            // Any exception, whether from moniker parsing or from the hint lookup, ends in null,
            // the same as finding no matching hint.
            try
            {
                // Break the record moniker into its various parts
                GidHelper.ParseRecordMoniker(recordIdIn, out var recordId, out var collectionId, out _);

                // ResearchPane with countOnly false takes the base cache and web path, so the
                // result holds full matches rather than counts.
                var result = await GetHintAsync(personIn, HintPriority.Medium, HintRequestSource.ResearchPane);

                // A result of any other type becomes null, and match then stays null.
                var results = result as Research.BusinessEntities.Hint;

                // See if the one we're looking for is in the list if it is then we found a hint
                 match = results?.Matches.FirstOrDefault(x =>
                {
                    // Each match moniker is split into record and collection ids. A match counts
                    // only when both equal the ids parsed from recordIdIn, and the first such
                    // match wins.
                    GidHelper.ParseHintMatchMoniker(x.Moniker, out var hintRecordId, out var hintCollectionId);

                    return (recordId == hintRecordId) && (collectionId == hintCollectionId);
                });

            }
            catch (Exception)
            {
                match = null;
            }

            return match;
        }

        /// <summary>
        /// Flush all of the hints in a case essentially if we roll to a new
        /// profile.
        /// </summary>
        public override void FlushHints()
        {
            // Clears the count provider's results first, then the base ones.
            _ancestryHintCountProvider.FlushHints();

            base.FlushHints();
        }

        /// <summary>
        /// Confirm or reject a hint. (AT-2853)
        /// This will post the flagStatus for a hint id
        /// </summary>
        public async Task<bool> UpdateHintStatusAsync(string hintId, string personGid, MatchStatus status, CancellationToken cancellationToken)
        {
            // Returns false without a request when the proxy is gone or no hint id is given.
            if (_hintAsyncProxy == null || string.IsNullOrEmpty(hintId))
            {
                return false;
            }

            // Sends a single entry carrying the hint id, the person gid wrapped as
            // MemberTreePersonGid, and the status mapped through GetHintStatus.
            var requestHint = new List<AtmModel.Hint>
            {
                new AtmModel.Hint
                {
                    Hid = hintId,
                    Pgid = new MemberTreePersonGid(personGid),
                    St = GetHintStatus(status)
                }
            };

            var request = new UpdateHintsRequest(requestHint);

            try
            {
                // Call AMT to confirm the hint
                await _hintAsyncProxy.UpdateHintsAsync(Timeout, request, cancellationToken);

                // True only means the call finished without throwing; nothing returned by it is
                // read.
                return true;
            }
            catch (TaskCanceledException)
            {
                // Cancellation and every other exception both end in false, so the caller cannot
                // tell a cancelled update from a failed one.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override FTM.Services.Research.Hint ConvertResponse(string response,  PersonID personId, bool ignoredOnly = false)
        {
            // Parses the JSON list that GetWebResult stored in Response, then filters it by status
            // through Convert.
            var personHintList = JsonConvert.DeserializeObject<List<AtmModel.Hint>>(response);

            return Convert(personHintList, ignoredOnly);
        }

        /// <summary>
        /// Batch counterpart of GetHintFromWeb, installed on HintQueue in the constructor. One
        /// service call covers all requests, and the returned dictionary is keyed by each request's
        /// Key.
        /// </summary>
        private async Task<IDictionary<string, WebResult>> GetBatchHintsFromWebFuncAsync(IReadOnlyList<HintWebRequest> requests, CancellationToken requestToken)
        {
            // With no current sync state, every request gets an error result and no service call
            // is made.
            var ftmSyncState = SyncService.GetCurrentState();
            if (ftmSyncState == null)
            {
                return GetBatchErrorWebResults(requests);
            }

            // Maps each request Key to its gid, with an empty string for persons that can no
            // longer be reached.
            var personExternalIds = CreateGroupHintRequest(requests, ftmSyncState, out var hintRequest);

            try
            {
                // Cancellation is checked before and after the call. A cancellation at either
                // point, or one thrown by the proxy, turns every request into an error result.
                requestToken.ThrowIfCancellationRequested();

                var results = await _hintAsyncProxy.GetHintAsync(Timeout, hintRequest, requestToken);

                requestToken.ThrowIfCancellationRequested();

                if (results == null)
                {
                    return GetBatchErrorWebResults(requests);
                }

                // Build a dictionary result of all the persons hints in the group request.
                var webResults = new Dictionary<string, WebResult>();
                // Every request key gets an answer. An empty gid gives an error, a gid found in
                // HintsInfo gives its hints, and a gid missing from HintsInfo gives an empty
                // result cached for one minute. Example: a collected person, a person with hints
                // and a person unknown to the service give error, hint and empty results in that
                // order.
                foreach (var requestId in personExternalIds.Keys)
                {
                    if (personExternalIds[requestId] == string.Empty)
                    {
                        webResults[requestId] = ErrorWebResult();
                    }
                    else
                    {
                        GetHintsInfo personHintsInfo = null;
                        if (results.HintsInfo?.ContainsKey(personExternalIds[requestId]) == true)
                        {
                            personHintsInfo = results.HintsInfo[personExternalIds[requestId]];
                        }

                        if (personHintsInfo != null)
                        {
                            // Hints is indexed with the same gid that HintsInfo contained.
                            var personHintList = results.Hints[personExternalIds[requestId]];
                            webResults[requestId] = GetWebResult(personHintsInfo, personHintList);
                        }
                        else
                        {
                            webResults[requestId] = GetEmptyWebResult();
                        }
                    }
                }

                return webResults;
            }
            catch (OperationCanceledException)
            {
                return GetBatchErrorWebResults(requests);
            }
        }

        /// <summary>
        /// Response keeps the serialized list so ConvertResponse can rebuild the Hint from cache,
        /// while Result is converted now with only Active hints kept. Example: HintsInProcess false
        /// with TotalCount 0 is cached for one day; with TotalCount 5, for 30 days.
        /// </summary>
        private static WebResult GetWebResult(GetHintsInfo personHintsInfo, List<AtmModel.Hint> personHintList)
        {
            var response = new WebResult
            {
                HasError = false,
                HasWebError = false,
                // Adjust the cached interval - we really need to recheck frequently while hints are still in process.
                // Once processing is done we back off, longer for persons with hints than for those with zero results.
                TimeToCache = personHintsInfo.HintsInProcess == false
                    ? (personHintsInfo.TotalCount > 0 ? TimeSpan.FromDays(30) : TimeSpan.FromDays(1))
                    : TimeSpan.FromMinutes(1),
                Response = JsonConvert.SerializeObject(personHintList),
                Result = Convert(personHintList)
            };

            return response;
        }

        /// <summary>
        /// Return an Empty WebResult
        /// </summary>
        private static WebResult GetEmptyWebResult()
        {
            // Used when the service returns no info for the person. The one-minute cache lets a
            // later query pick up hints that appear afterwards.
            var webResult = new WebResult
            {
                HasError = false,
                HasWebError = false,
                TimeToCache = TimeSpan.FromMinutes(1),
                Response = string.Empty,
                Result = new Research.BusinessEntities.Hint(null)
            };

            return webResult;
        }

        /// <summary>
        /// Return an Error Result
        /// </summary>
        private static IDictionary<string, WebResult> GetBatchErrorWebResults(IEnumerable<HintWebRequest> requests)
        {
            // Every request key gets an error result, so the caller has an entry for each request
            // even when the batch fails.
            var webResults = new Dictionary<string, WebResult>();

            foreach (var request in requests)
            {
                webResults[request.Key] = ErrorWebResult();
            }

            return webResults;
        }

        protected override async Task<WebResult> GetHintFromWeb(
            bool isUrgent,
            IPerson person,
            CancellationToken requestCancellationToken)
        {
            // Single-person path. It uses the same request shape as the batch path, with one gid,
            // and maps HintsInfo the same way to a hint, empty or error result.
            var ftmSyncState = SyncService.GetCurrentState();
            if (ftmSyncState == null)
            {
                return ErrorWebResult();
            }

            // The gid has three colon-separated parts: the external id (empty when invalid), the
            // fixed 1030 segment and the current tree id.
            var personExternalId = $"{(person.ExternalID.IsValid ? person.ExternalID.ToString() : string.Empty)}:1030:{ftmSyncState.TreeId}";

            // Take up to 200 hints for person
            var hintRequest = new GetHintsRequest
            {
                Gids = new List<MemberTreePersonGid>() { new MemberTreePersonGid(personExternalId) },
                Rows = 200,
                Options = new GetHintOptions
                {
                    HintTypes = new List<HintType>() { HintType.Record, HintType.Person }
                }
            };

            try
            {
                // Cancellation before or after the call becomes an error result instead of
                // propagating to the caller.
                requestCancellationToken.ThrowIfCancellationRequested();

                var result = await _hintAsyncProxy.GetHintAsync(Timeout, hintRequest, requestCancellationToken);

                requestCancellationToken.ThrowIfCancellationRequested();

                if (result == null)
                {
                    return ErrorWebResult();
                }

                GetHintsInfo hintsInfo = null;
                // If HintsInfo lacks this gid, the response counts as no hints rather than as an
                // error.
                if (result.HintsInfo?.ContainsKey(personExternalId) == true)
                {
                    hintsInfo = result.HintsInfo[personExternalId];
                }

                if (hintsInfo != null)
                {
                    var personHintList = result.Hints[personExternalId];
                    return GetWebResult(hintsInfo, personHintList);
                }

                return GetEmptyWebResult();
            }
            catch (OperationCanceledException)
            {
                return ErrorWebResult();
            }
        }

        /// <summary>
        /// Builds the batch request and returns the Key-to-gid map. Requests whose weak Person
        /// reference is no longer alive map to an empty string; a repeated Key keeps the last gid.
        /// The request asks for up to 200 rows of Record and Person hints.
        /// </summary>
        private IDictionary<string, string> CreateGroupHintRequest(IEnumerable<HintWebRequest> requests, FtmSyncState ftmSyncState,  out GetHintsRequest hintRequest)
        {
            var requestPersons = new Dictionary<string, string>();

            foreach (var request in requests)
            {
                if (request.Person.TryGetTarget(out var person) == false)
                {
                    requestPersons[request.Key] = string.Empty;
                    continue;
                }

                requestPersons[request.Key] = $"{(person.ExternalID.IsValid ? person.ExternalID.ToString() : string.Empty)}:1030:{ftmSyncState.TreeId}";
            }

            // Empty strings are excluded here. A person with an invalid external id still gets a
            // non-empty gid beginning with a colon, so that person is included in Gids.
            var gids = requestPersons.Values.Where(pId => !string.IsNullOrEmpty(pId))
                .Select(pId => new MemberTreePersonGid(pId))
                .ToList();

            hintRequest = new GetHintsRequest
                {
                    Gids = gids,
                    Rows = 200,
                    Options = new GetHintOptions
                    {
                        HintTypes = new List<HintType> { HintType.Record, HintType.Person }
                    }
                };

            return requestPersons;
        }

        protected override void Dispose(bool disposing)
        {
            // Removes the static event handlers first so later settings or login changes no longer
            // reach this instance. It then disposes the proxy if it is disposable, clears WorkItem
            // (which makes SyncService null), and disposes the count provider before calling the
            // base.
            if (disposing)
            {
                Settings.Default.PropertyChanged -= Default_PropertyChanged;
                FTMSecurity.LoginChanged -= FtmSecurityOnLoginChanged;

                (_hintAsyncProxy as IDisposable)?.Dispose();
                _hintAsyncProxy = null;

                WorkItem = null;

                _ancestryHintCountProvider?.Dispose();
                _ancestryHintCountProvider = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// All implementors of <see cref="IHintProvider"/> should allow subscribing to their
        /// respective <see cref="IHintProviderDocumentObserver"/>s
        ///
        /// How they obtain them internally is up to the implementor
        /// </summary>
        internal override IEnumerable<IHintProviderDocumentObserver> DocumentObservers
        {
            get
            {
                // Evaluated lazily on each enumeration. It yields this provider's observer and
                // then every observer of the count provider, so after Dispose only the own
                // observer remains.
                if (_documentObserver != null)
                {
                    yield return _documentObserver;
                }

                if (_ancestryHintCountProvider != null)
                {
                    foreach (var eachSubObserver in _ancestryHintCountProvider.DocumentObservers)
                    {
                        yield return eachSubObserver;
                    }
                }
            }
        }
    }
}
