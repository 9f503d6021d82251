/*
 * Fetches per-person hint counts from a web service proxy and turns them into HintCount values: a
 * family tree count and a collection count. The constructor gives the hint queue this class's
 * batch fetch method and creates the document observer. Each person is identified to the service
 * by a gid made of the person's external ID, a fixed 1030 segment and the tree ID from the current
 * sync state. PreparePerson fills in a missing external ID, and IsEnabledForPerson only accepts
 * people whose ID is valid. The single-person and batch paths share the result builders, which
 * choose cache lifetimes from the service's answer, and Dispose releases the proxy and clears
 * WorkItem.
 */
using FTM.Research.Services.DocumentObservers;
using FTM.Research.Services.Internal;
using FTM.Services.Research;
using FTM.Shared;
using FTM.Shared.Services;
using Microsoft.Practices.CompositeUI;
using TaldaTor.Shared.Interfaces;
using Newtonsoft.Json;
using Sync.ATM3.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WebServiceProxies;
using WebServiceProxies.SearchAsyncService.Ancestry;
using Hint = FTM.Services.Research.Hint;

namespace FTM.Research.Services
{
    public class AncestryHintCountProvider : BaseHintProvider
    {
        public override event EventHandler<HintProvider> IsEnabledChanged;

        /// <summary>
        /// Used by both fetch paths; it is not readonly because Dispose disposes it and sets it to
        /// null.
        /// </summary>
        private IAsyncServiceProxy _hintAsyncProxy = new AsyncServiceProxy();
        /// <summary>
        /// Created once in the constructor and handed out through DocumentObservers.
        /// </summary>
        private readonly IHintProviderDocumentObserver _documentObserver;

        public AncestryHintCountProvider(WorkItem workItem, IHintResourceManager resourceManager, IHintPublisher hintPublisher)
            : base(workItem, resourceManager, hintPublisher, false)
        {
            HintProvider = HintProvider.AncestryCount;
            WorkItem = workItem;

            // Lets the queue send groups of requests through GetBatchHintsFromWebFuncAsync instead
            // of one call per person.
            HintQueue.GetMultipleHintFromWebFuncAsync = GetBatchHintsFromWebFuncAsync;

            _documentObserver = new AncestryHintCountDocumentObserver(this);
        }

        /// <summary>
        /// Looked up from WorkItem on every access, so it becomes null once Dispose clears WorkItem
        /// or if no ISyncService is registered.
        /// </summary>
        private ISyncService SyncService
        {
            get { return WorkItem?.Services?.Get<ISyncService>(); }
        }

        protected override string GetProviderName()
        {
            return "AncestryCount";
        }

        public override bool IsEnabled()
        {
            // Every condition must hold; a missing sync state or a cache that isn't ready disables
            // the provider.
            return Settings.Default.SyncValidateState == SyncValidateState.Valid &&
                 Settings.Default.AutoSearch &&
                 FTMSecurity.IsLoggedIn &&
                 SyncService?.GetCurrentState() != null &&
                 Cache.IsCacheReady &&
                 DataService != null;
        }

        protected override async Task PreparePerson(IPerson person)
        {
            if (person != null)
            {
                // The lookup runs only when the external ID is not yet valid and a sync service
                // exists; otherwise the person stays without an ID and IsEnabledForPerson rejects
                // them.
                if (!person.ExternalID.IsValid && SyncService != null)
                {
                    long personId = (int)person.ID; // The same in DB

                    var externalId = await SyncService.GetPersonAmtIdAsync(personId);
                    person.ExternalID = (PersonID)externalId;
                }
            }
        }

        public override bool IsEnabledForPerson(IPerson person)
        {
            if (person == null)
                return false;

            return person.ExternalID.IsValid;
        }

        protected override bool HasHintsInSerialized(string hintEntry)
        {
            var hintEntryAsList = JsonConvert.DeserializeObject<List<Hint>>(hintEntry);

            // A JSON null yields a null list, and null?.Count > 0 is false, so it is treated as
            // having no hints.
            return hintEntryAsList?.Count > 0;
        }

        /// <summary>
        /// Only the first SearchMetadata entry and the first Record entry are read. For example,
        /// [{SearchMetadata, 3}, {Record, 5}] gives HintCount(3, 5), or HintCount(3, 0) when
        /// AutoSearchExcludeMemberTrees is set; a null list gives (0, 0).
        /// </summary>
        private static HintCount Convert(List<HintTypeCount> result)
        {
            if (result == null)
            {
                return new HintCount(0, 0);
            }

            var searchMetadataCount = result.FirstOrDefault(x => x.T == HintType.SearchMetadata);
            var recordHintsData = result.FirstOrDefault(x => x.T == HintType.Record);

            int countByFamilyTree = searchMetadataCount?.Hc ?? 0;
            int countByCollection =
                (Settings.Default.AutoSearchExcludeMemberTrees
                    ? 0
                    : (recordHintsData?.Hc ?? 0));

            return new HintCount(countByFamilyTree, countByCollection);
        }

        protected override void RaiseIsEnabledChanged()
        {
            IsEnabledChanged?.Invoke(this, HintProvider);
        }

        /// <summary>
        /// Rebuilds the count from a stored Response string, which GetWebResult fills with the
        /// serialized HintTypeCounts, so a cached entry converts the same way as a fresh one.
        /// </summary>
        protected override Hint ConvertResponse(string response, PersonID personId, bool ignoredOnly = false)
        {
            var rawResult = JsonConvert.DeserializeObject<List<HintTypeCount>>(response);

            return Convert(rawResult);
        }

        private async Task<IDictionary<string, WebResult>> GetBatchHintsFromWebFuncAsync(IReadOnlyList<HintWebRequest> requests, CancellationToken requestToken)
        {
            // With no sync state there is no tree ID to build gids from, so every request in the
            // batch gets an error result.
            var ftmSyncState = SyncService.GetCurrentState();
            if (ftmSyncState == null)
            {
                return GetBatchErrorWebResults(requests);
            }

            GetPersonHintCountsRequest hintRequest;
            // The returned map pairs each request key with its gid, or an empty string when the
            // person is gone; hintRequest holds only the non-empty gids.
            var personExternalIds = CreateGroupHintRequest(requests, ftmSyncState, out hintRequest);

            try
            {
                // Checking both before and after the await turns a cancellation that arrives
                // during the call into error results instead of a dictionary.
                requestToken.ThrowIfCancellationRequested();
                var response = await _hintAsyncProxy.GetHintCountAsync(Timeout, hintRequest, requestToken);
                requestToken.ThrowIfCancellationRequested();

                if (response == null)
                {
                    return GetBatchErrorWebResults(requests);
                }

                var dictionary = new Dictionary<string, WebResult>();
                // The loop runs over the map rather than the response, so every request key gets
                // an entry even when the service omits a person.
                foreach (var key in personExternalIds.Keys)
                {
                    // Empty means the person object was no longer alive, so there was nothing to
                    // ask for.
                    if (personExternalIds[key] == string.Empty)
                    {
                        dictionary[key] = ErrorWebResult();
                    }
                    else
                    {
                        PersonHintCountsInfo personHintsInfo = null;
                        // A gid that is missing from the response gets an empty result cached for
                        // one minute, not an error.
                        if (response.HintCounts?.ContainsKey(personExternalIds[key]) ?? false)
                        {
                            personHintsInfo = response.HintCounts[personExternalIds[key]];
                        }
                        dictionary[key] = (personHintsInfo != null ? GetWebResult(personHintsInfo) : GetEmptyWebResult());
                    }
                }

                return dictionary;
            }
            catch (OperationCanceledException)
            {
                // Only cancellation is caught here; any other exception from the proxy leaves this
                // method.
                return GetBatchErrorWebResults(requests);
            }
        }

        /// <summary>
        /// Cache time when searching is done: 30 days if TotalCount &gt; 0, otherwise 1 day; while
        /// HintsInProcess is not false, 1 minute.
        /// </summary>
        private static WebResult GetWebResult(PersonHintCountsInfo personHintsInfo)
        {
            var result = new WebResult
                         {
                             HasError = false,
                             HasWebError = false,
                             TimeToCache = (personHintsInfo.HintsInProcess == false
                                               ? (personHintsInfo.TotalCount > 0
                                                     ? TimeSpan.FromDays(30)
                                                     : TimeSpan.FromDays(1))
                                               : TimeSpan.FromMinutes(1)), //if searching in process then only cache for 1 minute, if there are no hints then for 1 day
                             Response = JsonConvert.SerializeObject(personHintsInfo.HintTypeCounts),
                             Result = Convert(personHintsInfo.HintTypeCounts)
                         };
            return result;
        }

        /// <summary>
        /// Reports zero hints without an error, but with a short cache so the person is asked about
        /// again soon.
        /// </summary>
        private static WebResult GetEmptyWebResult()
        {
            return new WebResult
            {
                HasError = false,
                HasWebError = false,
                TimeToCache = TimeSpan.FromMinutes(1),
                Response = String.Empty,
                Result = new HintCount(0, 0) //if result return nothing then put 0 means no hint needs to display
            };
        }

        /// <summary>
        /// Every request key maps to an error result; requests sharing a key end up with a single
        /// entry.
        /// </summary>
        private static IDictionary<string, WebResult> GetBatchErrorWebResults(IEnumerable<HintWebRequest> requests)
        {
            var result = new Dictionary<string, WebResult>();
            foreach (var request in requests)
            {
                result[request.Key] = ErrorWebResult();
            }
            return result;
        }

        protected override async Task<WebResult> GetHintFromWeb(bool isUrgent, IPerson person, CancellationToken requestCancellationToken)
        {
            // Same guard as the batch path, returning one error result.
            var ftmSyncState = SyncService.GetCurrentState();
            if (ftmSyncState == null)
            {
                return ErrorWebResult();
            }

            // With external ID text A and tree ID B the gid is "A:1030:B"; an invalid ID leaves A
            // empty, and the gid is still sent.
            var personExternalId = string.Format("{0}:1030:{1}", person.ExternalID.IsValid ? person.ExternalID.ToString() : string.Empty, ftmSyncState.TreeId);
            // Asks for Record and AddConnectedTrees counts, the same options the batch request
            // uses.
            var hintRequest = new GetPersonHintCountsRequest
            {
#pragma warning disable CS0618 // Type or member is obsolete
                PersonGids = new List<MemberTreePersonGid> { new MemberTreePersonGid(personExternalId) },
#pragma warning restore CS0618 // Type or member is obsolete
                Options = new HintOptions { HintTypes = new List<HintType> { HintType.Record, HintType.AddConnectedTrees } }
            };
            try
            {
                // Cancellation is checked on both sides of the await, as in the batch path.
                requestCancellationToken.ThrowIfCancellationRequested();
                var response = await _hintAsyncProxy.GetHintCountAsync(Timeout, hintRequest, requestCancellationToken);
                requestCancellationToken.ThrowIfCancellationRequested();

                if (response == null)
                {
                    return ErrorWebResult();
                }


                PersonHintCountsInfo personHintsInfo = null;
                // The response is keyed by the exact gid string sent, so the lookup must use the
                // same formatted value.
                if (response.HintCounts?.ContainsKey(personExternalId) ?? false)
                {
                    personHintsInfo = response.HintCounts[personExternalId];
                }
                return (personHintsInfo != null ? GetWebResult(personHintsInfo) : GetEmptyWebResult());
            }
            catch (OperationCanceledException)
            {
                return ErrorWebResult();
            }
        }

        private IDictionary<string, string> CreateGroupHintRequest(IEnumerable<HintWebRequest> requests, FtmSyncState ftmSyncState, out GetPersonHintCountsRequest hintRequest)
        {
            var personExternalIds = new Dictionary<string, string>();
            foreach (var request in requests)
            {
                IPerson person;
                // People are held by weak reference; a collected person gets an empty string,
                // which is left out of PersonGids but kept in the map so the caller can report an
                // error for that key.
                personExternalIds[request.Key] = request.Person.TryGetTarget(out person)
                    ? string.Format("{0}:1030:{1}", person.ExternalID.IsValid ? person.ExternalID.ToString() : string.Empty,
                        ftmSyncState.TreeId)
                    : string.Empty;
            }

            hintRequest = new GetPersonHintCountsRequest
                          {
#pragma warning disable CS0618 // Type or member is obsolete
                              PersonGids = personExternalIds.Values.Where(pId => !string.IsNullOrEmpty(pId)).Select(pId => new MemberTreePersonGid(pId)).ToList(),
#pragma warning restore CS0618 // Type or member is obsolete
                              Options = new HintOptions { HintTypes = new List<HintType> { HintType.Record, HintType.AddConnectedTrees } }
                          };
            return personExternalIds;
        }

        /// <summary>
        /// The proxy is disposed and cleared first; clearing WorkItem makes SyncService return
        /// null, and then the base class disposes its own state.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _hintAsyncProxy?.Dispose();
                _hintAsyncProxy = null;
                this.WorkItem = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Yields at most one observer, the one built in the constructor.
        /// </summary>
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
    }
}
