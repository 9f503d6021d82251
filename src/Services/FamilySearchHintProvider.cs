/*
 * Supplies FamilySearch possible-match hints for a person in the tree. On a cache miss it first
 * tries to build a "resolved" hint from the cached match feeds of the person's spouse, parents and
 * children, and queries the service only if that fails. The query queue runs one task at a time.
 * Hints are either a full Atom feed of GEDCOM X entries or a comma-separated list of matched ids,
 * and an id list is later inflated into a feed by fetching each person. Counts leave out ids
 * already matched in the local database. Some request sources are routed to an owned
 * historical-record provider and answered with counts only.
 */
namespace FTM.Research.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Serialization;

    using Gedcomx.Model.Atom;

    using Gx.Atom;
    using Gx.Conclusion;
    using Gx.Fs;
    using Gx.Types;

    using Microsoft.Practices.CompositeUI;

    using TaldaTor.Shared;
    using TaldaTor.Shared.Interfaces;

    using Newtonsoft.Json;

    using global::Sync.ATM3;

    using FTM.Data;
    using FTM.Data.NextDB;
    using FTM.Research.BusinessEntities;
    using FTM.Research.Services.DocumentObservers;
    using FTM.Research.Services.Internal;
    using FTM.Research.Services.ResourceManagers;
    using FTM.Shared;
    using FTM.Shared.Services;

    using WebServiceProxies;
    using WebServiceProxies.FamilySearch;
    using WebServiceProxies.SearchAsyncService.FamilySearch;
    using Hint = FTM.Services.Research.Hint;

    /// <summary>
    /// Tree-match hints go through the base class queue and cache, and historical-record hints are
    /// delegated to _familySearchHistoryRecordHintProvider, which this class creates and disposes.
    /// </summary>
    public class FamilySearchHintProvider : BaseHintProvider, IHistoricalRecordProvider
    {
        public override event EventHandler<HintProvider> IsEnabledChanged;

        /// <summary>
        /// One proxy serves both the match queries in GetHintFromWeb and the per-person fetches in
        /// InflateResolvedHintAsync.
        /// </summary>
        private IAsyncServiceProxy _familyProxyAsync = new AsyncServiceProxy();

        /// <summary>
        /// Together with _doNotRequestTill this throttles urgent requests: ResetHint sets a time
        /// five seconds ahead when it resets the last requested person, and GetHintFromWeb waits
        /// until then before repeating a request for that same person.
        /// </summary>
        private PersonID _lastRequestedPersonId = PersonID.None;

        /// <summary>
        /// MinValue means no wait; GetHintFromWeb sets it back whenever an urgent request names a
        /// different person.
        /// </summary>
        private DateTime _doNotRequestTill = DateTime.MinValue;

        private readonly TimeSpan _delayTimeAfterReset = TimeSpan.FromSeconds(5);

        private FamilySearchHistoryRecordHintProvider _familySearchHistoryRecordHintProvider;

        /// <summary>
        /// Returned by GetEmptyResultCacheTimeout, so every empty result is cached for five minutes
        /// whatever duration the base class proposes.
        /// </summary>
        private readonly TimeSpan FSEmptyResponseTimeToCache = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Set as the queue's pre-delay in the constructor, so each queued query waits five minutes
        /// before it runs.
        /// </summary>
        private readonly TimeSpan FamilySearchQueryDelay = TimeSpan.FromMinutes(5);

        private const int FamilySearchMaxQueries = 1;

        private readonly IHintProviderDocumentObserver _documentObserver;

        /// <summary>
        /// Subscribes to the settings change and the login change because IsEnabled depends on
        /// both; Dispose removes both handlers. The historical-record provider shares this
        /// provider's WorkItem, resource manager and publisher.
        /// </summary>
        public FamilySearchHintProvider(
            WorkItem workItem,
            IHintPublisher hintPublisher)
            : base(
                workItem,
                new FamilySearchResourceManager(),
                hintPublisher,
                false)
        {
            // A single running task plus the pre-delay spaces service queries at least five
            // minutes apart.
            this.HintQueue.MaxRunningTasks = 1;
            this.HintQueue.OneTaskPreDelay = FamilySearchQueryDelay;
            HintProvider = HintProvider.FamilySearch;
            WorkItem = workItem;
            Shared.Settings.Default.PropertyChanged += new PropertyChangedEventHandler(Default_PropertyChanged);
            FamilySearchSecurity.LoginChanged += FamilySearchSecurityOnLoginChanged;

            _documentObserver = new FamilySearchDocumentObserver(this);

            _familySearchHistoryRecordHintProvider = new FamilySearchHistoryRecordHintProvider(WorkItem, ResourceManager, hintPublisher, false);
        }

        /// <summary>
        /// 30 minutes, which is 1,800,000 ms, passed to every proxy call.
        /// </summary>
        protected override int Timeout => (int)TimeSpan.FromMinutes(30).TotalMilliseconds;

        /// <summary>
        /// Resolved content is a comma-separated id list, so "a,b" gives ["a","b"]. A null input
        /// gives null.
        /// </summary>
        private static string[] ParseResolvedContent(string content) => content?.Split(',');

        /// <summary>
        /// Fetches each resolved id with "?relatives" so that every entry carries its
        /// relationships, which EnumerateRelatives needs when this feed later serves as a source
        /// for relatives. Failed fetches are skipped. If none succeeds the result is null and the
        /// caller keeps the resolved hint. Count is the number of fetched entries and is not
        /// reduced by ids that are already matched.
        /// </summary>
        private async Task<FamilySearchHint> InflateResolvedHintAsync(FamilySearchHint fsHint, CancellationToken ct)
        {
            var ids = ParseResolvedContent(fsHint.MatchesFeed);
            var feedBuilder = new FeedBuilder<FamilySearchPlatform>();
            foreach (var id in ids)
            {
                var (success, response) = await _familyProxyAsync.GetPersonResponseAsync(Timeout, id + "?relatives", ct);
                if (success)
                {
                    feedBuilder.AddEntryContent(id, response.Content);
                }
            }
            return feedBuilder.Count < 1 ? null : new FamilySearchHint
            {
                Count = feedBuilder.Count,
                MatchesFeed = feedBuilder.ToString()
            };
        }

        /// <summary>
        /// A cached resolved hint is reported as a miss. A derived hint is therefore never a source
        /// for deriving another hint, and relatives that hold only a resolved hint are tried again
        /// by ResolveRelativeHintsFromWebResult.
        /// </summary>
        private CacheResult GetNotResolvedHintFromCache(string key, PersonID personId)
        {
            var cacheRes = GetHintFromCache(key, personId, false);
            if (cacheRes.IsFounded && cacheRes.Result is FamilySearchHint fsHint && fsHint.Resolved)
            {
                return new CacheResult { IsFounded = false };
            }
            return cacheRes;
        }

        /// <summary>
        /// Derives hints without a query. In each relative's cached service feed, every entry is a
        /// candidate match for that relative, and the entry's relationships name that candidate's
        /// own relatives. The people on the right side of those relationships whose name and gender
        /// match this person become the hint. The result is cached for the shortest remaining
        /// duration among the source feeds, capped at 30 days, so it never outlives its sources.
        /// </summary>
        protected override bool TryResolveHintFromCachedRelatives(IPerson person, string hintKey, out WebResult result)
        {
            var globalCacheDuration = TimeSpan.FromDays(30);
            var foundPersons = new List<Person>();
            if (person?.Spouse != null)
            {
                // Each callback can only lower the duration. Sources with 12 and 3 days left give
                // 3 days.
                void SpousePersonCallback(TimeSpan cd)
                {
                    if (cd < globalCacheDuration)
                    {
                        globalCacheDuration = cd;
                    }
                }
                // Couple relationships from the spouse's candidates, taking Person2.
                foundPersons.AddRange(CollectPersonsFromRelation("http://gedcomx.org/Couple", person.Spouse, SpousePersonCallback));
            }
            if (person?.Father != null)
            {
                void FatherCallback(TimeSpan cd)
                {
                    if (cd < globalCacheDuration)
                    {
                        globalCacheDuration = cd;
                    }
                }
                // In GEDCOM X ParentChild, Person1 is the parent and Person2 the child, so a
                // father's candidates yield their children.
                foundPersons.AddRange(CollectPersonsFromRelation("http://gedcomx.org/ParentChild", person.Father, FatherCallback));
            }
            if (person?.Mother != null)
            {
                void MotherCallback(TimeSpan cd)
                {
                    if (cd < globalCacheDuration)
                    {
                        globalCacheDuration = cd;
                    }
                }
                foundPersons.AddRange(CollectPersonsFromRelation("http://gedcomx.org/ParentChild", person.Mother, MotherCallback));
            }
            // Children are gathered from every relationship of the person, and null relationships
            // or child lists are skipped.
            var childrenRelationships = person.GetRelationships(false);
            var childrenSet = childrenRelationships?.SelectMany(r => r?.GetChildren(true) ?? Enumerable.Empty<IChild>());
            if (childrenSet != null)
            {
                foreach (var otherChild in childrenSet)
                {
                    void ChildrenCallback(TimeSpan cd)
                    {
                        if (cd < globalCacheDuration)
                        {
                            globalCacheDuration = cd;
                        }
                    }
                    // takePerson1 is true for children, so a child's candidates yield their
                    // parents.
                    foundPersons.AddRange(CollectPersonsFromRelation("http://gedcomx.org/ParentChild", otherChild.Person, ChildrenCallback, true));
                }
            }

            if (foundPersons.Count > 0)
            {
                // Deduplicates by id, so a candidate reached through both father and mother is
                // counted once.
                var foundPersonIds = new HashSet<string>();
                foreach (var otherPerson in foundPersons)
                {
                    if (!foundPersonIds.Contains(otherPerson.Id) && MatchPerson(person, otherPerson))
                    {
                        foundPersonIds.Add(otherPerson.Id);
                    }
                }
                if (foundPersonIds.Count > 0)
                {
                    // The joined ids have no "<?xml" prefix, so Convert builds a resolved hint and
                    // subtracts ids already matched. Response holds the ids as a JSON string, the
                    // form that ConvertResponse unwraps.
                    var resolvedContent = string.Join(",", foundPersonIds);
                    var hint = Convert(person.ID, resolvedContent);
                    result = new WebResult
                    {
                        HasError = false,
                        Response = JsonConvert.SerializeObject(resolvedContent),
                        TimeToCache = globalCacheDuration,
                        Result = hint
                    };
                    try
                    {
                        // Hands the result to the hint queue under this key. Any exception from
                        // the call is ignored, and true is still returned.
                        this.HintQueue.MarkTaskAsCached(hintKey, result);
                    }
                    catch { }
                    return true;
                }
            }

            result = default(WebResult);
            return false;
        }

        /// <summary>
        /// Runs after a service result arrives for a person. It tries to derive hints for each
        /// close relative that has no cached service feed yet and returns them keyed by hint key.
        /// It returns null when nothing is derived, including for error results and resolved
        /// results.
        /// </summary>
        protected override IReadOnlyDictionary<string, WebResult> ResolveRelativeHintsFromWebResult(IPerson person, WebResult result)
        {
            IDictionary<string, WebResult> relatedHints = null;
            // Only a real service feed triggers derivation. Resolved or failed results do not.
            if (!result.HasWebError && !result.HasError && result.Result is FamilySearchHint fsResult && !fsResult.Resolved)
            {
                var relativesPersons = new List<IPerson>();
                if (person.Spouse != null)
                {
                    relativesPersons.Add(person.Spouse);
                }

                if (person.Father != null)
                {
                    relativesPersons.Add(person.Father);
                }

                if (person.Mother != null)
                {
                    relativesPersons.Add(person.Mother);
                }

                var childrenRelationships = person.GetRelationships(false);
                var childrenSet = childrenRelationships?.SelectMany(r => r?.GetChildren(true) ?? Enumerable.Empty<IChild>());
                if (childrenSet != null)
                {
                    relativesPersons.AddRange(childrenSet.Select(c => c.Person));
                }

                foreach (var relativePerson in relativesPersons)
                {
                    var relativeHintKey = GenerateHintKey(relativePerson);
                    var relativeCacheRes = GetNotResolvedHintFromCache(relativeHintKey, relativePerson.ID);
                    // Relatives that already hold a cached service feed are left alone.
                    if (!relativeCacheRes.IsFounded)
                    {
                        if (TryResolveHintFromCachedRelatives(relativePerson, relativeHintKey, out WebResult relatedResult))
                        {
                            if (relatedHints == null)
                            {
                                relatedHints = new Dictionary<string, WebResult>();
                            }
                            relatedHints.Add(relativeHintKey, relatedResult);
                        }
                    }
                }
            }
            // Stays null when nothing was derived, and the cast of null is null.
            return (IReadOnlyDictionary<string, WebResult>)relatedHints;
        }

        /// <summary>
        /// Names are compared exactly and case-sensitively against the first Given and Surname
        /// parts of each name form, and a missing part counts as an empty string. A form with Given
        /// "Ann" and no Surname matches only a person with given name "Ann" and an empty family
        /// name. Gender is checked only when the other person has a known type.
        /// </summary>
        private bool MatchPerson(IPerson person, Person otherPerson)
        {
            var matched = otherPerson.Names?.Select(name => name?.NameForm).Any(nameForm =>
            {
                if (nameForm == null)
                {
                    return false;
                }
                var otherName = nameForm.Parts.FirstOrDefault(p => p.Type == "http://gedcomx.org/Given")?.Value ?? string.Empty;
                var otherSurname = nameForm.Parts.FirstOrDefault(p => p.Type == "http://gedcomx.org/Surname")?.Value ?? string.Empty;
                return person.Name.GivenName == otherName && person.Name.FamilyName == otherSurname;
            }) == true;
            if (!matched)
            {
                return false;
            }
            if (otherPerson.Gender?.KnownType is GenderType otherGenderType)
            {
                switch (otherGenderType)
                {
                    case GenderType.Male:
                        matched &= person.Sex == Sex.Male;
                        break;
                    case GenderType.Female:
                        matched &= person.Sex == Sex.Female;
                        break;
                    default:
                        // Any other known gender type requires Sex.Unknown.
                        matched &= person.Sex == Sex.Unknown;
                        break;
                }
            }
            return matched;
        }

        private IEnumerable<Person> CollectPersonsFromRelation(string relType, IPerson relPerson, Action<TimeSpan> reportTimeToCacheCallback, bool takePerson1 = false)
        {
            return EnumeratePersonEntries(relPerson, reportTimeToCacheCallback)
                            .SelectMany(e => EnumerateRelatives(e, relType, takePerson1));
        }

        /// <summary>
        /// Returns the entries of the relative's cached service feed, and reports that feed's cache
        /// duration before returning them. If there is no unresolved cached hint, the result is
        /// empty. XML errors, which XmlSerializer wraps in InvalidOperationException, also give no
        /// entries, while other exceptions propagate.
        /// </summary>
        private IEnumerable<Entry> EnumeratePersonEntries(IPerson person, Action<TimeSpan> reportTimeToCacheCallback)
        {
            var key = GenerateHintKey(person);
            var cacheRes = GetNotResolvedHintFromCache(key, person.ID);
            if (!cacheRes.IsFounded || !(cacheRes.Result is FamilySearchHint fsHint))
            {
                return Enumerable.Empty<Entry>();
            }
            try
            {
                var feed = DeserializeFeed(fsHint.MatchesFeed);
                var value = Cache.GetCacheDuration(key);
                if (reportTimeToCacheCallback != null && value.HasValue)
                {
                    reportTimeToCacheCallback(value.Value);
                }
                return feed.Entries;
            }
            catch (InvalidOperationException ex) when (ex.InnerException is System.Xml.XmlException)
            {
                return Enumerable.Empty<Entry>();
            }
        }

        /// <summary>
        /// Lazy iterator. The id lookup is built only when the first relationship of the wanted
        /// type appears. Relationships that point to people absent from the entry yield nothing.
        /// </summary>
        private IEnumerable<Person> EnumerateRelatives(Entry entry, string relType, bool takePerson1 = false)
        {
            var gedcomx = entry.Content?.Gedcomx;
            if (gedcomx?.Persons == null)
            {
                yield break;
            }
            if (gedcomx.Persons.Count < 1 || gedcomx.Relationships == null)
            {
                yield break;
            }

            Dictionary<string, Person> personById = null;
            foreach (var relationship in gedcomx.Relationships)
            {
                if (relationship.Type != relType)
                {
                    continue;
                }
                if (personById == null)
                {
                    personById = new Dictionary<string, Person>();
                    foreach (var person in gedcomx.Persons)
                    {
                        personById[person.Id] = person;
                    }
                }
                // ResourceId of the chosen side is compared with each Person.Id in the same entry.
                var selectedPersonId = takePerson1 ? relationship.Person1.ResourceId : relationship.Person2.ResourceId;
                if (personById.TryGetValue(selectedPersonId, out var otherPerson))
                {
                    yield return otherPerson;
                }
            }
        }

        private void FamilySearchSecurityOnLoginChanged(object sender, EventArgs eventArgs)
        {
            IsEnabledChanged?.Invoke(this, HintProvider);
        }

        private void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShowFamilySearchPossibleMatches")
            {
                IsEnabledChanged?.Invoke(this, HintProvider);
            }
        }

        protected override string GetProviderName()
        {
            return "FamilySearch";
        }

        /// <summary>
        /// Any non-blank serialized entry counts as containing hints.
        /// </summary>
        protected override bool HasHintsInSerialized(string hintEntry)
        {
            return !string.IsNullOrWhiteSpace(hintEntry);
        }

        /// <summary>
        /// All four conditions must hold. Login or setting changes raise IsEnabledChanged through
        /// the handlers above.
        /// </summary>
        public override bool IsEnabled()
        {
            return FamilySearchSecurity.IsLoggedIn && Shared.Settings.Default.ShowFamilySearchPossibleMatches && Cache.IsCacheReady && DataService != null;
        }

        protected override void RaiseIsEnabledChanged()
        {
            IsEnabledChanged?.Invoke(this, HintProvider);
        }

        /// <summary>
        /// Responses are stored as JSON-encoded strings by ParseResult and
        /// TryResolveHintFromCachedRelatives, so the string is unwrapped before Convert decides
        /// between an id list and a feed.
        /// </summary>
        protected override Hint ConvertResponse(string response, PersonID personId, bool ignoredOnly = false)
        {
            var serviceResult = JsonConvert.DeserializeObject<string>(response);
            return Convert(personId, serviceResult);
        }

        /// <summary>
        /// Builds a match query from the person and sends it through the proxy. An empty query
        /// skips the call and yields a failure tuple. Cancellation returns an error result cached
        /// for one second, so the person is soon eligible again, and any other exception returns a
        /// plain ErrorWebResult.
        /// </summary>
        protected override async Task<WebResult> GetHintFromWeb(bool isUrgent, IPerson person, CancellationToken requestToken)
        {
            try
            {
                if (isUrgent)
                {
                    if (_lastRequestedPersonId != person.ID)
                    {
                        _doNotRequestTill = DateTime.MinValue;
                        _lastRequestedPersonId = person.ID;
                    }
                    else
                    {
                        // A reset at 12:00:00 sets 12:00:05, so an urgent repeat at 12:00:02 waits
                        // three seconds.
                        var waitTillRequestAllowedTimeSpan = _doNotRequestTill - DateTime.UtcNow;
                        if (waitTillRequestAllowedTimeSpan.TotalMilliseconds > 0)
                        {
                            requestToken.ThrowIfCancellationRequested();
                            await Task.Delay(waitTillRequestAllowedTimeSpan, requestToken);
                        }
                    }
                }
                requestToken.ThrowIfCancellationRequested();
                var perFsQ = FamilySearchSearchAdaptor.BuildQueryTermsMatchV2(person);
                Tuple<bool, RestResponse> restResult;
                if (string.IsNullOrEmpty(perFsQ))
                {
                    restResult = new Tuple<bool, RestResponse>(false, null);
                }
                else
                {
                    var logInfo = person != null ? new HintLogObject(person) : null;
                    restResult = await _familyProxyAsync.GetMatchPersonResponseAsync2(Timeout, perFsQ, logInfo, requestToken, isUrgent);
                }
                requestToken.ThrowIfCancellationRequested();
                // The token is checked again so that a response arriving after cancellation is
                // discarded.
                return ParseResult(person, restResult);
            }
            catch (OperationCanceledException)
            {
                var canceledWebResult = ErrorWebResult();
                canceledWebResult.TimeToCache = TimeSpan.FromSeconds(1);
                return canceledWebResult;
            }
            catch (Exception)
            {
                return ErrorWebResult();
            }
        }

        /// <summary>
        /// Success needs the flag, status 200 and non-blank content. If Convert returns null for
        /// unreadable content, the result still has no error but a null Result. Failures are cached
        /// for one minute, with an empty hint when a response existed and null when none did.
        /// </summary>
        private WebResult ParseResult(IPerson person, Tuple<bool, RestResponse> restResult)
        {
            var response = restResult?.Item2;
            if (restResult?.Item1 == true && response != null && response.StatusCode == HttpStatusCode.OK && !string.IsNullOrWhiteSpace(response.Content))
            {
                try
                {
                    var hint = Convert(person.ID, response.Content);
                    return new WebResult
                    {
                        HasError = false,
                        Response = JsonConvert.SerializeObject(response.Content),
                        TimeToCache = DefaultCacheDuration,
                        Result = hint
                    };
                }
                catch (Exception)
                {
                    return ErrorWebResult();
                }
            }
            return new WebResult
            {
                HasError = true,
                Response = response == null ? string.Empty : JsonConvert.SerializeObject(response.Content),
                TimeToCache = TimeSpan.FromMinutes(1),
                Result = response != null ? new FamilySearchHint() : null
            };
        }

        /// <summary>
        /// Any reset of the last requested person delays the next urgent request for it by five
        /// seconds.
        /// </summary>
        internal override void ResetHint(IPerson person, ResetType resetType)
        {
            if (_lastRequestedPersonId == person.ID)
            {
                _doNotRequestTill = DateTime.UtcNow + _delayTimeAfterReset;
            }
            switch (resetType)
            {
                case ResetType.ClearAndNotify:
                    {
                        // ClearAndNotify clears and notifies every person returned by
                        // GetFamilySearchLinkedPersons. ClearAndNotifyOnlySelf clears only this
                        // person.
                        var linkedPersons = person.GetFamilySearchLinkedPersons();
                        foreach (var linkedPerson in linkedPersons)
                        {
                            base.ResetHint(linkedPerson, ResetType.ClearAndNotify);
                        }
                        break;
                    }
                case ResetType.ClearAndNotifyOnlySelf:
                    base.ResetHint(person, ResetType.ClearAndNotify);
                    break;
                case ResetType.NotifyOnly:
                    base.ResetHint(person, ResetType.NotifyOnly);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(resetType), resetType, null);
            }
        }

        /// <summary>
        /// Null gives null. Non-blank content without an XML prolog is a resolved id list: "a,b,c"
        /// with "b" already matched gives Count 2. Anything else, including blank content, is
        /// parsed as an Atom feed, and a failed parse gives null.
        /// </summary>
        private FamilySearchHint Convert(PersonID personId, string content)
        {
            Feed feed = null;
            if (content == null)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(content) && !content.StartsWith("<?xml", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    var ids = ParseResolvedContent(content);
                    return new FamilySearchHint(true)
                    {
                        Count = ids.Length - GetMatchedHintCount(ids, personId),
                        MatchesFeed = content
                    };
                }
                catch
                {
                    return null;
                }
            }
            try
            {
                feed = DeserializeFeed(content);
            }
            catch (Exception)
            {
                // Conversion fail
            }

            // Count starts from the feed's reported Results, not from the number of entries.
            // Results 10 with two already matched entries gives 8.
            return feed == null
                ? null
                : new FamilySearchHint
                {
                    Count = feed.Results - GetMatchedHintCount(feed, personId),
                    MatchesFeed = content
                };
        }

        private int GetMatchedHintCount(Feed feed, PersonID personId)
        {
            return GetMatchedHintCount(feed.Entries.Select(e => e.Id), personId);
        }

        /// <summary>
        /// Returns 0 unless DataService is a DataManager that is not disposed. It counts ids found
        /// in the person's stored match list or equal to the person's own FamilySearch id.
        /// </summary>
        private int GetMatchedHintCount(IEnumerable<string> ids, PersonID personId)
        {
            var personData = DataService as DataManager;
            if (personData == null || personData.IsDisposed)
            {
                return 0;
            }
            var fsPerson = personData.People.Get(personId) as IFamilySearchPerson;
            var matchList = personData.NextDB.DbFamilySearchHintManager.GetAllMatchesForPerson((int)personId);
            return ids.Count(id => matchList.Contains(id) || id == fsPerson?.Id);
        }

        private static Feed DeserializeFeed(string content)
        {
            var xml = new XmlSerializer(typeof(Feed));
            using (TextReader reader = new StringReader(content))
            {
                return (Feed)xml.Deserialize(reader);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removal uses a new delegate, which compares equal to the one added because it
                // has the same method and target.
                Shared.Settings.Default.PropertyChanged -= new PropertyChangedEventHandler(Default_PropertyChanged);
                FamilySearchSecurity.LoginChanged -= FamilySearchSecurityOnLoginChanged;
                WorkItem = null;

                _familySearchHistoryRecordHintProvider?.Dispose();
                _familySearchHistoryRecordHintProvider = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The listed sources receive only counts from GetHintWithHistoricalRecords. Other sources
        /// go through the base class, and a resolved result is inflated into a full feed without
        /// cancellation. The inflated hint is then re-cached under the same key for the key's
        /// remaining duration or DefaultCacheDuration, with the feed stored as a JSON string.
        /// </summary>
        public override async Task<Hint> GetHintAsync(IPerson person,
            HintPriority hintPriority,
            HintRequestSource hintRequestSource,
            bool ignoredOnly = false, bool countOnly = false)
        {
            InstrumentationTracer.TraceEvent(TraceEventType.Information, EventId.WebSearchFamilySearchHintsRequested, "WebSearch.FamilySearchHintsRequested");
            switch (hintRequestSource)
            {
                case HintRequestSource.FamilySearchHints:
                case HintRequestSource.ContentDomainHintsByTab:
                case HintRequestSource.HintsIgnored:
                case HintRequestSource.RefreshHints:
                case HintRequestSource.Background:
                    return await GetHintWithHistoricalRecords(person, hintPriority, hintRequestSource, ignoredOnly, countOnly);
                default:
                    var result = await base.GetHintAsync(person, hintPriority, hintRequestSource, ignoredOnly, countOnly);
                    if (result is FamilySearchHint fsHint && fsHint.Resolved)
                    {
                        var inflatedHint = await InflateResolvedHintAsync(fsHint, CancellationToken.None);
                        if (inflatedHint != null)
                        {
                            var inflateKey = GenerateHintKey(person);
                            var cacheDuration = Cache.GetCacheDuration(inflateKey) ?? DefaultCacheDuration;
                            AddToCache(inflateKey, inflatedHint, JsonConvert.SerializeObject(inflatedHint.MatchesFeed), cacheDuration);
                            result = inflatedHint;
                        }
                    }
                    return result;
            }
        }

        /// <summary>
        /// Reports a tree count or a record count, never both. When historical records are enabled
        /// for the person, tree hints are not requested at all and the tree count is 0.
        /// </summary>
        private async Task<Hint> GetHintWithHistoricalRecords(IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource, bool ignoredOnly, bool countOnly)
        {
            if (!_familySearchHistoryRecordHintProvider.IsEnabledForPerson(person))
            {
                var result = await base.GetHintAsync(person, hintPriority, hintRequestSource, ignoredOnly, countOnly);
                return new FamilySearchHintCount(result?.TreeCount ?? 0, 0);
            }

            var historicalHint = await _familySearchHistoryRecordHintProvider.GetHintAsync(person, hintPriority, hintRequestSource, ignoredOnly, countOnly);
            return new FamilySearchHintCount(0, historicalHint?.RecordCount ?? 0);
        }

        /// <summary>
        /// Null means historical records are disabled for the person, which callers can tell apart
        /// from a count of 0.
        /// </summary>
        public async Task<int?> GetHistoricalRecordCountAsync(IPerson person, HintPriority hintPriority, HintRequestSource hintRequestSource)
        {
            if (!_familySearchHistoryRecordHintProvider.IsEnabledForPerson(person))
            {
                return null;
            }

            var historicalHint = await _familySearchHistoryRecordHintProvider.GetHintAsync(person, hintPriority, hintRequestSource, false, false);
            return historicalHint?.RecordCount ?? 0;
        }

        /// <summary>
        /// Yields this provider's observer first, then those of the historical-record provider.
        /// </summary>
        internal override IEnumerable<IHintProviderDocumentObserver> DocumentObservers
        {
            get
            {
                if (_documentObserver != null)
                {
                    yield return _documentObserver;
                }

                foreach (var o in _familySearchHistoryRecordHintProvider?.DocumentObservers ?? Enumerable.Empty<IHintProviderDocumentObserver>())
                {
                    yield return o;
                }
            }
        }

        /// <summary>
        /// Ignores the proposed duration and always uses the five-minute empty-result timeout.
        /// </summary>
        protected override TimeSpan GetEmptyResultCacheTimeout(TimeSpan timeToCache) => FSEmptyResponseTimeToCache;
    }
}
