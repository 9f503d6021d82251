// Stand-in for the host's background hint proxies (WebServiceProxies.SearchAsyncService.Ancestry and .Findmypast): answers from the local record file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Sync.ATM3;
using Sync.ATM3.FMP.Model;
using Sync.ATM3.Model;

namespace WebServiceProxies
{
    /// <summary>Answers shared by the Ancestry proxies.</summary>
    internal static class AncestryRecords
    {
        public const string Provider = "ancestry";

        /// <summary>The historical records that match the tree person named by the first part of a person gid ("person:1030:tree").</summary>
        public static List<StoredRecord> HintsFor(string personGid)
        {
            GidHelper.ParseRecordMoniker(personGid, out var personId, out _, out _);
            var person = RecordStore.Get(Provider, personId);
            if (person == null) return new List<StoredRecord>();
            var q = new RecordQuery { GivenName = person.GivenName, Surname = person.Surname, Sex = person.Sex, BirthYear = person.BirthYear, DeathYear = person.DeathYear, BirthPlace = person.BirthPlace };
            return RecordStore.Search(Provider, q, "record");
        }

        public static RecordsResponse ToResponse(IEnumerable<StoredRecord> records)
        {
            var list = records.Select(r => new ResultRecord
            {
                Gid = new Gid(r.Id),
                Features = string.IsNullOrEmpty(r.Category) ? new List<Feature>() : new List<Feature> { new Feature { GlobalSearchCategory = r.Category } },
                ImageIds = r.ImageIds ?? new List<string>()
            }).ToList();
            return new RecordsResponse { TotalResults = list.Count, RecordView = new RecordView { Records = list } };
        }

        /// <summary>Hint statuses set through UpdateHints, by hint id.</summary>
        public static readonly Dictionary<string, HintStatus> Statuses = new Dictionary<string, HintStatus>();
    }
}

namespace WebServiceProxies.SearchAsyncService.Ancestry
{
    public interface IAsyncServiceProxy : IDisposable
    {
        Task<GetPersonHintCountsResponse> GetHintCountAsync(int timeout, GetPersonHintCountsRequest request, CancellationToken ct);
        Task<GetHintsResponse> GetHintAsync(int timeout, GetHintsRequest request, CancellationToken ct);
        Task<string> GetSearchRecordsResponseAsync(int timeout, IList<string> monikers, CancellationToken ct);
        Task UpdateHintsAsync(int timeout, UpdateHintsRequest request, CancellationToken ct);
    }

    /// <summary>Ancestry hint requests, answered from the record file.</summary>
    public class AsyncServiceProxy : IAsyncServiceProxy
    {
        /// <summary>
        /// This stub ignores the timeout argument of every method and builds each answer locally on
        /// a thread-pool task, so no request can run out of time; an early end comes only through
        /// the cancellation token.
        /// </summary>
        public Task<GetPersonHintCountsResponse> GetHintCountAsync(int timeout, GetPersonHintCountsRequest request, CancellationToken ct) => Task.Run(() =>
        {
            if (!RecordStore.Available) return null;
            var counts = new Dictionary<string, PersonHintCountsInfo>();
            foreach (var gid in request?.PersonGids ?? new List<MemberTreePersonGid>())
            {
                ct.ThrowIfCancellationRequested();
                var hints = AncestryRecords.HintsFor(gid.V);
                counts[gid.V] = new PersonHintCountsInfo
                {
                    TotalCount = hints.Count,
                    HintTypeCounts = new List<HintTypeCount> { new HintTypeCount { T = HintType.Record, Hc = hints.Count } }
                };
            }
            return new GetPersonHintCountsResponse { HintCounts = counts };
        }, ct);

        public Task<GetHintsResponse> GetHintAsync(int timeout, GetHintsRequest request, CancellationToken ct) => Task.Run(() =>
        {
            if (!RecordStore.Available) return null;
            var response = new GetHintsResponse { HintsInfo = new Dictionary<string, GetHintsInfo>(), Hints = new Dictionary<string, List<Hint>>() };
            foreach (var gid in request?.Gids ?? new List<MemberTreePersonGid>())
            {
                ct.ThrowIfCancellationRequested();
                var hints = AncestryRecords.HintsFor(gid.V).Take(request.Rows > 0 ? request.Rows : int.MaxValue).Select((r, i) =>
                {
                    var hid = gid.V + "|" + r.Id;
                    return new Hint
                    {
                        Hid = hid,
                        Pgid = gid,
                        Tgid = new Gid(r.Id),
                        T = string.Equals(r.Kind, "person", StringComparison.OrdinalIgnoreCase) ? HintType.Person : HintType.Record,
                        St = AncestryRecords.Statuses.TryGetValue(hid, out var st) ? st : HintStatus.Active,
                        Sc = 100 - i
                    };
                }).ToList();
                response.Hints[gid.V] = hints;
                response.HintsInfo[gid.V] = new GetHintsInfo { TotalCount = hints.Count };
            }
            return response;
        }, ct);

        public Task<string> GetSearchRecordsResponseAsync(int timeout, IList<string> monikers, CancellationToken ct) => Task.Run(() =>
        {
            var ids = new HashSet<string>((monikers ?? new List<string>()).Select(m => m.Split(':')[0]));
            var records = RecordStore.Records(AncestryRecords.Provider).Where(r => ids.Contains(r.Id.Split(':')[0]));
            return RecordStore.Available ? AncestryRecords.ToResponse(records).ToJson() : null;
        }, ct);

        public Task UpdateHintsAsync(int timeout, UpdateHintsRequest request, CancellationToken ct) => Task.Run(() =>
        {
            lock (AncestryRecords.Statuses)
                foreach (var hint in request?.Hints ?? new List<Hint>())
                    AncestryRecords.Statuses[hint.Hid] = hint.St ?? HintStatus.None;
        }, ct);

        /// <summary>
        /// Dispose does nothing in this stub, because no connection or other resource is held.
        /// </summary>
        public void Dispose() { }
    }
}

namespace WebServiceProxies.SearchAsyncService.Findmypast
{
    public interface IAsyncServiceProxy : IDisposable
    {
        Task<Tuple<bool, RestResponse>> GetHintsResponseAsync(int timeout, string requestId, CancellationToken ct);
        Task<Tuple<bool, RestResponse>> GetMatchPersonResponseAsync(int timeout, Tuple<string, string> request, CancellationToken ct);
    }

    /// <summary>Findmypast hint requests, answered from the record file.</summary>
    public class AsyncServiceProxy : IAsyncServiceProxy
    {
        public Task<Tuple<bool, RestResponse>> GetHintsResponseAsync(int timeout, string requestId, CancellationToken ct) =>
            Answer(ct, () => FindmypastRecords.HintList(requestId));

        public Task<Tuple<bool, RestResponse>> GetMatchPersonResponseAsync(int timeout, Tuple<string, string> request, CancellationToken ct) =>
            Answer(ct, () => FindmypastRecords.MatchPerson(request?.Item2));

        /// <summary>
        /// The timeout is likewise ignored here; a false first item means only that the record file
        /// is unavailable.
        /// </summary>
        private static Task<Tuple<bool, RestResponse>> Answer(CancellationToken ct, Func<string> answer) => Task.Run(() =>
        {
            ct.ThrowIfCancellationRequested();
            if (!RecordStore.Available) return Tuple.Create(false, (RestResponse)null);
            var content = answer();
            return Tuple.Create(true, new RestResponse { StatusCode = content == null ? HttpStatusCode.NotFound : HttpStatusCode.OK, Content = content });
        }, ct);

        public void Dispose() { }
    }

    /// <summary>Answers shared by the Findmypast proxies. A hint-list request id carries the match request itself.</summary>
    internal static class FindmypastRecords
    {
        public const string Provider = "findmypast";
        public const string HintsLink = "https://www.findmypast.co.uk/hints/";
        public static readonly Dictionary<string, string> Statuses = new Dictionary<string, string>();

        public static string MatchPerson(string request)
        {
            if (string.IsNullOrWhiteSpace(request)) return null;
            var id = Convert.ToBase64String(Encoding.UTF8.GetBytes(request)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return JsonConvert.SerializeObject(new FMPMatchPersonResponse { Link = HintsLink + id });
        }

        public static string HintList(string requestId)
        {
            string request;
            try
            {
                var b64 = (requestId ?? string.Empty).Replace('-', '+').Replace('_', '/');
                request = Encoding.UTF8.GetString(Convert.FromBase64String(b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=')));
            }
            catch (FormatException) { return null; }
            var q = RecordQuery.FromRequest(request);
            // A hint is a record of the person: beyond the search's fit, the given name and the birth year (within 5 years) fit too.
            var hints = RecordStore.Search(Provider, q).Where(r => (q.GivenName == null || (r.GivenName ?? "").StartsWith(q.GivenName.Split(' ')[0], StringComparison.OrdinalIgnoreCase))
                && (r.BirthYear == null || q.BirthYear == null || Math.Abs(r.BirthYear.Value - q.BirthYear.Value) <= 5)).Select(r => new FMPHint
            {
                UppId = r.Id,
                Status = Statuses.TryGetValue(r.Id, out var st) ? st : r.Status ?? "New"
            }).ToList();
            return JsonConvert.SerializeObject(new FMPListHintResponse { Hints = hints });
        }
    }
}
