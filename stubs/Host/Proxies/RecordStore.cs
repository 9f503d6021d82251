// Stand-in for the online search and hint servers: a local record file (stubs/data/records.json) that the proxies in this folder query by the criteria sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebServiceProxies
{
    /// <summary>One person record of the record file.</summary>
    internal class StoredRecord
    {
        public string Id { get; set; }
        /// <summary>"ancestry", "familysearch" or "findmypast".</summary>
        public string Provider { get; set; }
        /// <summary>"person" (a tree person) or "record" (a historical record).</summary>
        public string Kind { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string Sex { get; set; }
        public string BirthDate { get; set; }
        public string BirthPlace { get; set; }
        public string DeathDate { get; set; }
        public string DeathPlace { get; set; }
        public string Category { get; set; }
        public string Status { get; set; }
        public string FatherId { get; set; }
        public string MotherId { get; set; }
        public List<string> SpouseIds { get; set; } = new List<string>();
        public List<string> ImageIds { get; set; } = new List<string>();

        public int? BirthYear => Year(BirthDate);
        public int? DeathYear => Year(DeathDate);
        public string FullName => (GivenName + " " + Surname).Trim();

        internal static int? Year(string date)
        {
            // The first run of at least four digits starts with the year: "3 Mar 1850", "1850-1900", "18500300".
            var run = System.Text.RegularExpressions.Regex.Match(date ?? string.Empty, @"\d{4,}");
            return run.Success ? int.Parse(run.Value.Substring(0, 4)) : (int?)null;
        }
    }

    /// <summary>What a request asks for, read from the names, dates and places it carries.</summary>
    internal class RecordQuery
    {
        public string GivenName, Surname, Sex, BirthPlace, DeathPlace;
        public int? BirthYear, DeathYear;

        /// <summary>Reads the criteria out of a JSON (or query-string) request by its member names.</summary>
        public static RecordQuery FromRequest(string request)
        {
            var q = new RecordQuery();
            if (string.IsNullOrWhiteSpace(request)) return q;
            JToken token = null;
            try { token = JToken.Parse(request); } catch (JsonException) { }
            var pairs = new List<KeyValuePair<string, string>>();
            if (token != null)
                Collect(token, string.Empty, pairs);
            else
                foreach (var part in request.TrimStart('?').Split('&'))
                {
                    var kv = part.Split(new[] { '=' }, 2);
                    if (kv.Length == 2) pairs.Add(new KeyValuePair<string, string>(kv[0], Uri.UnescapeDataString(kv[1].Replace('+', ' '))));
                }
            foreach (var p in pairs)
            {
                var k = p.Key.ToLowerInvariant();
                var v = p.Value;
                if (string.IsNullOrWhiteSpace(v)) continue;
                // Only the first (the focus person's) value of each kind counts; relatives come later in requests.
                if (k.Contains("father") || k.Contains("mother") || k.Contains("spouse") || k.Contains("parent") || k.Contains("child") || k.Contains("sibling")) continue;
                if ((k.EndsWith("given") || k.Contains("givenname") || k.Contains("firstname") || k.EndsWith("fn") || k.EndsWith("first")) && q.GivenName == null) q.GivenName = v;
                else if ((k.Contains("surname") || k.Contains("lastname") || k.Contains("familyname") || k.EndsWith("ln") || k.EndsWith("last")) && q.Surname == null) q.Surname = v;
                else if ((k.EndsWith("sex") || k.EndsWith("gender")) && q.Sex == null) q.Sex = v == "1" ? "M" : v == "2" ? "F" : v == "0" ? null : v;
                else if (k.Contains("birth") && k.Contains("place") || k.EndsWith("where")) q.BirthPlace = q.BirthPlace ?? v;
                else if (k.Contains("death") && k.Contains("place")) q.DeathPlace = q.DeathPlace ?? v;
                else if (k.Contains("birth") && q.BirthYear == null) q.BirthYear = StoredRecord.Year(v);
                else if (k.Contains("death") && q.DeathYear == null) q.DeathYear = StoredRecord.Year(v);
            }
            return q;
        }

        /// <summary>Reads the focus person of search criteria: names, sex, and the years and places of birth and death.</summary>
        public static RecordQuery FromCriteria(FTM.Services.SearchCriteriaType criteria)
        {
            var p = criteria?.People?.FirstOrDefault(x => x?.ID == criteria.Focus) ?? criteria?.People?.FirstOrDefault();
            var q = new RecordQuery { GivenName = p?.Name?.GivenName, Surname = p?.Name?.LastName };
            if (p != null && p.Sex != FTM.Services.SexType.Unknown) q.Sex = p.Sex.ToString();
            foreach (var f in p?.Facts ?? new FTM.Services.FactType[0])
            {
                var year = StoredRecord.Year(f?.Date?.Code ?? f?.Date?.Begin?.Code);
                if (f?.Type?.Name == FTM.Services.FactTypeTypeName.Birth) { q.BirthYear = q.BirthYear ?? year; q.BirthPlace = q.BirthPlace ?? f.Place?.Name?.Text; }
                if (f?.Type?.Name == FTM.Services.FactTypeTypeName.Death) { q.DeathYear = q.DeathYear ?? year; q.DeathPlace = q.DeathPlace ?? f.Place?.Name?.Text; }
            }
            return q;
        }

        private static void Collect(JToken token, string path, List<KeyValuePair<string, string>> pairs)
        {
            switch (token)
            {
                case JObject o:
                    foreach (var p in o.Properties()) Collect(p.Value, path + "." + p.Name, pairs);
                    break;
                case JArray a:
                    foreach (var t in a) Collect(t, path, pairs);
                    break;
                case JValue v when v.Value != null:
                    pairs.Add(new KeyValuePair<string, string>(path, Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture)));
                    break;
            }
        }
    }

    /// <summary>The record file, read once (and again when it changes).</summary>
    internal static class RecordStore
    {
        private static JObject _data;
        private static DateTime _stamp;
        private static readonly object _lock = new object();

        /// <summary>FTM_RECORDS names the file; otherwise stubs/data/records.json is looked for from the program folder upwards.</summary>
        public static string FilePath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("FTM_RECORDS");
                if (!string.IsNullOrEmpty(env)) return env;
                for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    foreach (var candidate in new[] { Path.Combine(dir.FullName, "stubs", "data", "records.json"), Path.Combine(dir.FullName, "data", "records.json"), Path.Combine(dir.FullName, "records.json") })
                        if (File.Exists(candidate)) return candidate;
                }
                return null;
            }
        }

        public static JObject Data
        {
            get
            {
                lock (_lock)
                {
                    var path = FilePath;
                    if (path == null || !File.Exists(path)) return _data = new JObject();
                    var stamp = File.GetLastWriteTimeUtc(path);
                    if (_data == null || stamp != _stamp)
                    {
                        try { _data = JObject.Parse(File.ReadAllText(path)); } catch (JsonException) { _data = new JObject(); }
                        _stamp = stamp;
                    }
                    return _data;
                }
            }
        }

        public static bool Available => FilePath != null;

        public static T Section<T>(string name) where T : class => Data[name]?.ToObject<T>();

        public static List<StoredRecord> Records(string provider, string kind = null) =>
            (Section<List<StoredRecord>>("records") ?? new List<StoredRecord>())
                .Where(r => provider == null || string.Equals(r.Provider, provider, StringComparison.OrdinalIgnoreCase))
                .Where(r => kind == null || string.Equals(r.Kind ?? "record", kind, StringComparison.OrdinalIgnoreCase))
                .ToList();

        public static StoredRecord Get(string provider, string id) =>
            Records(provider).FirstOrDefault(r => string.Equals(r.Id, id, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The record as the search service sends it: its person (name, sex, birth and death with date code and place), the
        /// collection (its category's title) as source, and one citation of it (PID = record id) that the facts cite.
        /// </summary>
        public static FTM.Services.RecordType ToRecordType(StoredRecord r)
        {
            var facts = new List<FTM.Services.FactType>();
            void Add(FTM.Services.FactTypeTypeName type, string date, string place)
            {
                if (string.IsNullOrEmpty(date) && string.IsNullOrEmpty(place)) return;
                var d = string.IsNullOrEmpty(date) ? null : TaldaTor.Shared.Date.CreateInstance(date);
                facts.Add(new FTM.Services.FactType
                {
                    ID = r.Id + ":" + type, Type = new FTM.Services.FactTypeType { Name = type, Label = type.ToString() },
                    Date = d == null || d is TaldaTor.Shared.TextDate ? null : new FTM.Services.DateType { Code = TaldaTor.Shared.Date.Encode(d).ToString() },
                    Place = string.IsNullOrEmpty(place) ? null : new FTM.Services.PlaceType { Name = new FTM.Services.PlaceNameType { Text = place } },
                    Evidence = new[] { new FTM.Services.EvidenceType { CitationReference = "C1", PID = r.Id } }
                });
            }
            Add(FTM.Services.FactTypeTypeName.Birth, r.BirthDate, r.BirthPlace);
            Add(FTM.Services.FactTypeTypeName.Death, r.DeathDate, r.DeathPlace);
            var sex = (r.Sex ?? "").StartsWith("M", StringComparison.OrdinalIgnoreCase) ? FTM.Services.SexType.Male
                : (r.Sex ?? "").StartsWith("F", StringComparison.OrdinalIgnoreCase) ? FTM.Services.SexType.Female : FTM.Services.SexType.Unknown;
            var title = (Data["categories"] as JArray)?.FirstOrDefault(c => (string)c["CategoryName"] == r.Category)?["Title"]?.ToString() ?? r.Category ?? r.Provider;
            return new FTM.Services.RecordType
            {
                ID = r.Id, Focus = r.Id,
                People = new[] { new FTM.Services.PersonType { ID = r.Id, PID = r.Id, Sex = sex, Facts = facts.ToArray(),
                    Name = new FTM.Services.PersonNameType { GivenName = r.GivenName, LastName = r.Surname, Text = r.FullName } } },
                Source = new[] { new FTM.Services.SourceType { ID = "S1", Title = title } },
                Citation = new[] { new FTM.Services.CitationType { ID = "C1", PID = r.Id, SourceID = "S1", Text = r.FullName } }
            };
        }

        /// <summary>Records of the provider that match the query, best first.</summary>
        public static List<StoredRecord> Search(string provider, RecordQuery q, string kind = null) =>
            Records(provider, kind).Select(r => new { r, s = Score(r, q) }).Where(x => x.s > 0)
                .OrderByDescending(x => x.s).Select(x => x.r).ToList();

        /// <summary>Names weigh most, then sex (a different sex excludes), years (closer scores higher) and places.</summary>
        public static int Score(StoredRecord r, RecordQuery q)
        {
            int score = 0;
            bool named = false;
            if (!string.IsNullOrWhiteSpace(q.Surname))
            {
                if (Same(r.Surname, q.Surname)) { score += 40; named = true; }
                else if (Starts(r.Surname, q.Surname)) { score += 20; named = true; }
                else return 0;
            }
            if (!string.IsNullOrWhiteSpace(q.GivenName))
            {
                var first = q.GivenName.Split(' ')[0];
                if (Same(r.GivenName, q.GivenName)) { score += 30; named = true; }
                else if (Starts(r.GivenName, first)) { score += 15; named = true; }
                else if (!named) return 0;
            }
            if (!named) return 0;
            if (!string.IsNullOrEmpty(q.Sex) && !string.IsNullOrEmpty(r.Sex))
            {
                if (char.ToUpperInvariant(q.Sex[0]) != char.ToUpperInvariant(r.Sex[0])) return 0;
                score += 5;
            }
            score += YearScore(r.BirthYear, q.BirthYear) + YearScore(r.DeathYear, q.DeathYear);
            if (Contains(r.BirthPlace, q.BirthPlace)) score += 5;
            if (Contains(r.DeathPlace, q.DeathPlace)) score += 5;
            return Math.Max(score, 1);
        }

        private static int YearScore(int? a, int? b) => a.HasValue && b.HasValue ? Math.Max(-10, 10 - 2 * Math.Abs(a.Value - b.Value)) : 0;
        private static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
        private static bool Starts(string a, string b) => !string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b) && a.StartsWith(b.Trim(), StringComparison.OrdinalIgnoreCase);
        private static bool Contains(string a, string b) => !string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b) &&
            (a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0 || b.IndexOf(a, StringComparison.OrdinalIgnoreCase) >= 0);
    }
}
