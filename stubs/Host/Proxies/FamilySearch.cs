// Stand-in for the host's FamilySearch web service proxies (WebServiceProxies.FamilySearch, WebServiceProxies.SearchAsyncService.FamilySearch): answers from the local record file as GEDCOM X documents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Gx.Atom;
using Gx.Conclusion;
using Gx.Fs;
using Gx.Source;
using Gx.Types;
using Newtonsoft.Json;
using Sync.ATM3;

namespace WebServiceProxies.FamilySearch
{
    /// <summary>Told when a logged request is sent and how it ended.</summary>
    public interface IRequestLogging
    {
        void RequestWillSend();
        void RequestDidComplete(HttpWebResponse response);
        void RequestDidFail(WebException e);
    }

    /// <summary>Builds the GEDCOM X answers of the FamilySearch service from the record file.</summary>
    internal static class FsDocuments
    {
        public const string Provider = "familysearch";

        public static RestResponse Ok(string content) => new RestResponse { StatusCode = HttpStatusCode.OK, Content = content };
        public static RestResponse NotFound() => new RestResponse { StatusCode = HttpStatusCode.NotFound, Content = string.Empty };

        /// <summary>Answers "ID", "ID?relatives", "ID/spouses", "ID/children", "ID/parents" and "ID/sources".</summary>
        public static RestResponse PersonResponse(string path)
        {
            path = (path ?? string.Empty).Trim();
            bool relatives = path.EndsWith("?relatives", StringComparison.OrdinalIgnoreCase);
            if (relatives) path = path.Substring(0, path.Length - "?relatives".Length);
            var parts = path.Split('/');
            var focus = RecordStore.Get(Provider, parts[0]);
            if (focus == null) return NotFound();
            return Ok(Serialize(Document(focus, parts.Length > 1 ? parts[1].ToLowerInvariant() : (relatives ? "relatives" : "person"))));
        }

        /// <summary>The person ("person"), with the records citing him ("sources"), or with his "parents", "spouses", "children" (all three: "relatives").</summary>
        static FamilySearchPlatform Document(StoredRecord focus, string what)
        {
            var all = RecordStore.Records(Provider);
            var doc = new FamilySearchPlatform();
            if (what == "person" || what == "relatives" || what == "sources") doc.Persons.Add(ToGx(focus));
            if (what == "sources")
                foreach (var record in HistoricalRecords(focus))
                {
                    doc.SourceDescriptions.Add(new SourceDescription
                    {
                        Id = record.Id,
                        About = FamilySearchServices.FSLink + "ark:/61903/1:1:" + record.Id,
                        ResourceType = "FSREADONLY",
                        Citations = new List<SourceCitation> { new SourceCitation { Value = "\"" + (record.Category ?? "Historical Records") + ",\" " + record.FullName } }
                    });
                    doc.Persons[0].Sources.Add(new SourceReference { DescriptionRef = "#" + record.Id });
                }
            if (what == "parents" || what == "relatives")
                foreach (var parent in new[] { focus.FatherId, focus.MotherId }.Select(id => all.FirstOrDefault(r => r.Id == id)).Where(p => p != null))
                {
                    doc.Persons.Add(ToGx(parent));
                    doc.Relationships.Add(new Relationship { KnownType = RelationshipType.ParentChild }.SetPerson1(ToGx(parent)).SetPerson2(ToGx(focus)));
                }
            if (what == "spouses" || what == "relatives")
                foreach (var spouse in all.Where(r => focus.SpouseIds.Contains(r.Id) || r.SpouseIds.Contains(focus.Id)))
                {
                    doc.Persons.Add(ToGx(spouse));
                    doc.Relationships.Add(new Relationship { KnownType = RelationshipType.Couple }.SetPerson1(ToGx(focus)).SetPerson2(ToGx(spouse)));
                }
            if (what == "children" || what == "relatives")
                foreach (var child in all.Where(r => r.FatherId == focus.Id || r.MotherId == focus.Id))
                {
                    doc.Persons.Add(ToGx(child));
                    doc.Relationships.Add(new Relationship { KnownType = RelationshipType.ParentChild }.SetPerson1(ToGx(focus)).SetPerson2(ToGx(child)));
                }
            return doc;
        }

        /// <summary>An Atom feed with one entry per person matching the request, best first.</summary>
        public static RestResponse SearchResponse(string request) => FeedOf(RecordStore.Search(Provider, RecordQuery.FromRequest(request), "person"));

        /// <summary>
        /// The possible matches of a GEDCOM X matches request, whose first person is the one to match: the tree persons of the
        /// record file with that given name, surname and sex, born and died within two years of the dates sent (where both are
        /// known), as an Atom feed, best first (places weigh in the order), each entry with the match's relatives.
        /// </summary>
        public static RestResponse MatchResponse(string request)
        {
            var sent = JsonConvert.DeserializeObject<FTM.Services.FamilySearch.GetPersonMatchesRequest>(request)?.persons?.FirstOrDefault();
            if (sent == null) return FeedOf(new List<StoredRecord>());
            string Part(NamePartType type) => sent.Names.FirstOrDefault()?.NameForm?.Parts.FirstOrDefault(p => p.Type == Gedcomx.Model.Util.XmlQNameEnumUtil.GetNameValue(type))?.Value;
            Fact Of(FactType type) => sent.Facts.FirstOrDefault(f => f.KnownType == type);
            var q = new RecordQuery
            {
                GivenName = Part(NamePartType.Given), Surname = Part(NamePartType.Surname),
                Sex = sent.Gender?.KnownType == GenderType.Male ? "M" : sent.Gender?.KnownType == GenderType.Female ? "F" : null,
                BirthYear = StoredRecord.Year(Of(FactType.Birth)?.Date?.Original), BirthPlace = Of(FactType.Birth)?.Place?.Original,
                DeathYear = StoredRecord.Year(Of(FactType.Death)?.Date?.Original), DeathPlace = Of(FactType.Death)?.Place?.Original
            };
            bool Near(int? a, int? b) => a == null || b == null || Math.Abs(a.Value - b.Value) <= 2;
            return FeedOf(RecordStore.Search(Provider, q, "person").Where(r => string.Equals(r.GivenName, q.GivenName, StringComparison.OrdinalIgnoreCase)
                && Near(r.BirthYear, q.BirthYear) && Near(r.DeathYear, q.DeathYear)).ToList(), true);
        }

        static RestResponse FeedOf(List<StoredRecord> found, bool relatives = false)
        {
            var feed = new Feed { Results = found.Count, Entries = new List<Entry>() };
            foreach (var r in found)
            {
                var g = new Gx.Gedcomx();
                if (relatives) g.Embed(Document(r, "relatives")); else g.Persons.Add(ToGx(r));
                feed.Entries.Add(new Entry { Id = r.Id, Published = DateTime.UtcNow, Content = new Content { Type = "application/x-gedcomx-v1+xml", Gedcomx = g } });
            }
            return Ok(Serialize(feed));
        }

        /// <summary>{"results": n}: the historical records that match the FamilySearch person with this ID.</summary>
        public static RestResponse HistoricalRecordCount(string personId)
        {
            var person = RecordStore.Get(Provider, personId);
            if (person == null) return NotFound();
            return Ok(JsonConvert.SerializeObject(new { results = HistoricalRecords(person).Count }));
        }

        /// <summary>The historical records that match a tree person by name, sex and years.</summary>
        public static List<StoredRecord> HistoricalRecords(StoredRecord person) =>
            RecordStore.Search(Provider, new RecordQuery { GivenName = person.GivenName, Surname = person.Surname, Sex = person.Sex, BirthYear = person.BirthYear, DeathYear = person.DeathYear }, "record");

        public static Person ToGx(StoredRecord r)
        {
            var p = new Person().SetId(r.Id);
            var form = new NameForm().SetFullText(r.FullName).SetPart(NamePartType.Given, r.GivenName).SetPart(NamePartType.Surname, r.Surname);
            p.SetName(new Name { Preferred = true }.SetNameForm(form).SetType(NameType.BirthName));
            var sex = (r.Sex ?? string.Empty).ToUpperInvariant();
            p.Gender = new Gender(sex.StartsWith("M") ? GenderType.Male : sex.StartsWith("F") ? GenderType.Female : GenderType.Unknown);
            if (r.BirthDate != null || r.BirthPlace != null)
                p.SetFact(new Fact(FactType.Birth, r.BirthDate == null ? null : new DateInfo().SetOriginal(r.BirthDate), r.BirthPlace == null ? null : new PlaceReference().SetOriginal(r.BirthPlace)));
            if (r.DeathDate != null || r.DeathPlace != null)
                p.SetFact(new Fact(FactType.Death, r.DeathDate == null ? null : new DateInfo().SetOriginal(r.DeathDate), r.DeathPlace == null ? null : new PlaceReference().SetOriginal(r.DeathPlace)));
            return p;
        }

        public static string Serialize<T>(T value)
        {
            using (var w = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(w, value);
                return w.ToString();
            }
        }
    }
}

namespace WebServiceProxies.SearchAsyncService.FamilySearch
{
    using WebServiceProxies.FamilySearch;

    public interface IAsyncServiceProxy : IDisposable
    {
        Task<Tuple<bool, RestResponse>> GetPersonResponseAsync(int timeout, string personPath, CancellationToken ct);
        Task<Tuple<bool, RestResponse>> GetMatchPersonResponseAsync2(int timeout, string request, IRequestLogging log, CancellationToken ct, bool isUrgent);
        Task<Tuple<bool, RestResponse>> GetPersonMatchesResponseAsync(int timeout, string personId, CancellationToken ct, bool isUrgent);
    }

    /// <summary>FamilySearch requests made in the background, answered from the record file.</summary>
    public class AsyncServiceProxy : IAsyncServiceProxy
    {
        public Task<Tuple<bool, RestResponse>> GetPersonResponseAsync(int timeout, string personPath, CancellationToken ct) =>
            Answer(ct, () => FsDocuments.PersonResponse(personPath));

        /// <summary>
        /// The log is told RequestWillSend only; RequestDidComplete and RequestDidFail are never
        /// called in this stub, because no HTTP request is sent. isUrgent and timeout have no
        /// effect.
        /// </summary>
        public Task<Tuple<bool, RestResponse>> GetMatchPersonResponseAsync2(int timeout, string request, IRequestLogging log, CancellationToken ct, bool isUrgent)
        {
            log?.RequestWillSend();
            return Answer(ct, () => FsDocuments.MatchResponse(request));
        }

        public Task<Tuple<bool, RestResponse>> GetPersonMatchesResponseAsync(int timeout, string personId, CancellationToken ct, bool isUrgent) =>
            Answer(ct, () => FsDocuments.HistoricalRecordCount(personId));

        /// <summary>
        /// The timeout is ignored and the answer is built locally; a false first item means only
        /// that the record file is unavailable.
        /// </summary>
        private static Task<Tuple<bool, RestResponse>> Answer(CancellationToken ct, Func<RestResponse> answer) =>
            Task.Run(() =>
            {
                ct.ThrowIfCancellationRequested();
                if (!RecordStore.Available) return Tuple.Create(false, (RestResponse)null);
                return Tuple.Create(true, answer());
            }, ct);

        /// <summary>
        /// Dispose does nothing in this stub, because no connection or other resource is held.
        /// </summary>
        public void Dispose() { }
    }
}
