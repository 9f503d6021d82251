// Stand-in for the host's record-linking library (RecordLinkingFramework, RecordLinkingFramework.Cache): person profiles, an XML-configured component manager and a comparison engine that scores two people 0..1000 by names, sex, dates, places and parents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace RecordLinkingFramework
{
    /// <summary>Undetermined and Unknown are the same value: both mean "sex not known".</summary>
    public enum Gender { Unknown = 0, Undetermined = Unknown, Male, Female, Other }

    /// <summary>
    /// Person profiles are compared in three steps: a ComponentManager is built from XML, a
    /// ConsolidationTable is built on it, and profiles from that table go to ComparePeople. The
    /// ComponentManager creates the normalizer, the person manager and the comparison engine named
    /// in the XML, and uses ProbabilisticComparisonEngine when no comparisonEngine element is
    /// given. The ConsolidationTable asks the person manager for each profile once, stores it, and
    /// uses an empty profile when the manager has none. ComparePeople turns matching evidence into
    /// weighted parts: names weigh 50, sexes known on both sides 5, each event type's dates 10 and
    /// places 5, and parents 10. Only evidence present on both sides counts, and the score is 1000
    /// times the points earned over the weight counted. For example, equal names give 50 of 50, the
    /// same known sex gives 5 of 5, and matching birth dates give 10 of 10, so the score is 65 of
    /// 65 scaled to 1000.
    /// </summary>
    public enum EventType { Birth, Marriage, Death, Occupation }

    /// <summary>A person of one database: "pid:db".</summary>
    public class SourceRecord
    {
        public SourceRecord(string id)
        {
            var parts = (id ?? string.Empty).Split(':');
            int.TryParse(parts[0], out var pid);
            Pid = pid;
            DbId = parts.Length > 1 && int.TryParse(parts[1], out var db) ? db : 1;
        }
        public SourceRecord(long pid, int dbId) { Pid = (int)pid; DbId = dbId; }
        /// <summary>The person's number in its database (person ids are ints).</summary>
        public int Pid { get; }
        public int DbId { get; }
        public override bool Equals(object obj) => obj is SourceRecord s && s.Pid == Pid && s.DbId == DbId;
        public override int GetHashCode() => Pid * 31 + DbId;
        public override string ToString() => Pid + ":" + DbId;
    }

    public class FamilyId
    {
        public FamilyId(SourceRecord primary, SourceRecord secondary) { Primary = primary; Secondary = secondary; }
        public SourceRecord Primary { get; }
        public SourceRecord Secondary { get; }
    }

    public class FamilyRelation
    {
        public FamilyRelation(FamilyId family) { Family = family; }
        public FamilyId Family { get; }
    }

    public abstract class PersonAttribute { }
    public class NameAttribute : PersonAttribute { public string GivenName { get; set; } public string Surname { get; set; } }
    public class GenderAttribute : PersonAttribute { public bool Male { get; set; } }

    public class EventDate : PersonAttribute
    {
        public EventDate(EventType type, NormalizedDate date) { Type = type; Date = date; }
        public EventType Type { get; }
        public NormalizedDate Date { get; }
    }

    public class EventPlace : PersonAttribute
    {
        public EventPlace(EventType type, NormalizedPlace place) { Type = type; Place = place; }
        public EventType Type { get; }
        public NormalizedPlace Place { get; }
    }

    /// <summary>The profile of one person that the comparison engine reads.</summary>
    public class Person
    {
        public Person(SourceRecord source) { Source = source; }
        public SourceRecord Source { get; }
        public Gender Gender { get; set; }
        public List<PersonAttribute> Attributes { get; } = new List<PersonAttribute>();
        public List<FamilyRelation> Parents { get; } = new List<FamilyRelation>();
        public List<FamilyRelation> Marriages { get; } = new List<FamilyRelation>();
    }

    /// <summary>A date as year, month and day (0 = not known); written "y-m-d".</summary>
    public class NormalizedDate
    {
        public NormalizedDate(int year, int month, int day) { Year = year; Month = month; Day = day; }
        public NormalizedDate(string text)
        {
            var p = (text ?? string.Empty).Split('-').Select(s => int.TryParse(s, out var v) ? v : 0).ToArray();
            Year = p.Length > 0 ? p[0] : 0; Month = p.Length > 1 ? p[1] : 0; Day = p.Length > 2 ? p[2] : 0;
        }
        public int Year { get; }
        public int Month { get; }
        public int Day { get; }
        public bool IsEmpty => Year == 0;
        public override string ToString() => IsEmpty ? string.Empty : Year + "-" + Month + "-" + Day;
    }

    public class PlaceInfo { public string Name { get; set; } }

    public class NormalizedPlace
    {
        public NormalizedPlace(List<PlaceInfo> places) { Places = places ?? new List<PlaceInfo>(); }
        public List<PlaceInfo> Places { get; }
    }

    public interface Normalizer
    {
        NormalizedDate NormalizeDate(string dateString);
        NormalizedPlace NormalizePlace(string placeString);
    }

    public class ComponentStatistic
    {
        public string Name { get; set; }
        public long Value { get; set; }
    }

    public interface RecordLinkingComponent
    {
        void GetStatistics(List<ComponentStatistic> statistics);
    }

    public interface PersonManager : RecordLinkingComponent, IDisposable
    {
        Person GetPerson(ConsolidationTable consolidationTable, SourceRecord source);
        FamilyRelation GetFamily(FamilyId familyId);
    }

    public interface ComparisonEngine
    {
        int ComparePeople(ConsolidationTable consolidationTable, Person person1, Person person2);
    }

    /// <summary>Holds the profiles already read, so each person is built once per run.</summary>
    public class ConsolidationTable
    {
        private readonly ComponentManager _cm;
        private readonly Dictionary<SourceRecord, Person> _people = new Dictionary<SourceRecord, Person>();

        public ConsolidationTable(ComponentManager componentManager) { _cm = componentManager; }

        /// <summary>The person's profile; a person the managers don't know gets an empty profile.</summary>
        public Person GetPerson(SourceRecord source)
        {
            if (source == null) return null;
            if (!_people.TryGetValue(source, out var person))
                _people[source] = person = _cm.PersonManager?.GetPerson(this, source) ?? new Person(source);
            return person;
        }

        public void Clear() => _people.Clear();
    }

    /// <summary>
    /// Builds the components named in an XML configuration: &lt;normalizer class=.../&gt;, &lt;personManager class=...&gt;
    /// (nested managers allowed) and &lt;comparisonEngine class=...&gt; with &lt;option name value/&gt; children. A class is a
    /// type name of this library (MemoryPersonManager, ProbabilisticComparisonEngine) or an assembly-qualified name; it is
    /// built with (XmlElement config, ComponentManager).
    /// </summary>
    public class ComponentManager : IDisposable
    {
        public ComponentManager(Cache.WeightsCachingProvider weights, TextReader config)
        {
            Weights = weights;
            var doc = new XmlDocument();
            doc.Load(config);
            var root = doc.DocumentElement;
            if (root.SelectSingleNode("normalizer") is XmlElement n) Normalizer = (Normalizer)LoadComponent(n, this);
            if (root.SelectSingleNode("personManager") is XmlElement p) PersonManager = (PersonManager)LoadComponent(p, this);
            ComparisonEngine = root.SelectSingleNode("comparisonEngine") is XmlElement c
                ? (ComparisonEngine)LoadComponent(c, this)
                : new ProbabilisticComparisonEngine(null, this);
        }

        public Cache.WeightsCachingProvider Weights { get; }
        public Normalizer Normalizer { get; }
        public PersonManager PersonManager { get; }
        public ComparisonEngine ComparisonEngine { get; }

        public static object LoadComponent(XmlElement element, ComponentManager componentManager)
        {
            var name = element?.GetAttribute("class");
            if (string.IsNullOrEmpty(name)) return null;
            var type = Type.GetType(name) ?? typeof(ComponentManager).Assembly.GetType(typeof(ComponentManager).Namespace + "." + name)
                       ?? throw new TypeLoadException("Record-linking component not found: " + name);
            return Activator.CreateInstance(type, element, componentManager);
        }

        public void Dispose()
        {
            (Normalizer as IDisposable)?.Dispose();
            PersonManager?.Dispose();
        }
    }

    /// <summary>People given in the configuration itself: &lt;person id="pid:db"&gt; with &lt;name g s/&gt;, &lt;gender g="m|f"/&gt;, &lt;date t n/&gt;, &lt;place t v/&gt;.</summary>
    public class MemoryPersonManager : PersonManager
    {
        private readonly Dictionary<SourceRecord, Person> _people = new Dictionary<SourceRecord, Person>();

        public MemoryPersonManager(XmlElement config, ComponentManager componentManager)
        {
            foreach (XmlElement e in config.SelectNodes("person"))
            {
                var p = new Person(new SourceRecord(e.GetAttribute("id")));
                foreach (XmlElement a in e.ChildNodes.OfType<XmlElement>())
                {
                    var type = a.GetAttribute("t") == "b" ? EventType.Birth : a.GetAttribute("t") == "d" ? EventType.Death : EventType.Marriage;
                    switch (a.Name)
                    {
                        case "name": p.Attributes.Add(new NameAttribute { GivenName = a.GetAttribute("g"), Surname = a.GetAttribute("s") }); break;
                        case "gender":
                            p.Gender = a.GetAttribute("g") == "m" ? Gender.Male : a.GetAttribute("g") == "f" ? Gender.Female : Gender.Unknown;
                            if (p.Gender != Gender.Unknown) p.Attributes.Add(new GenderAttribute { Male = p.Gender == Gender.Male });
                            break;
                        case "date": p.Attributes.Add(new EventDate(type, new NormalizedDate(a.GetAttribute("n")))); break;
                        case "place":
                            var place = componentManager.Normalizer?.NormalizePlace(a.GetAttribute("v")) ?? new NormalizedPlace(new List<PlaceInfo> { new PlaceInfo { Name = a.GetAttribute("v") } });
                            p.Attributes.Add(new EventPlace(type, place));
                            break;
                    }
                }
                _people[p.Source] = p;
            }
        }

        public Person GetPerson(ConsolidationTable consolidationTable, SourceRecord source) => source != null && _people.TryGetValue(source, out var p) ? p : null;
        public FamilyRelation GetFamily(FamilyId familyId) => new FamilyRelation(familyId);
        public void GetStatistics(List<ComponentStatistic> statistics) => statistics?.Add(new ComponentStatistic { Name = "MemoryPersonManager.People", Value = _people.Count });
        public void Dispose() { }
    }

    /// <summary>
    /// Scores two people 0..1000: names weigh most, then dates (closer years score higher), sex, places and, with the
    /// option compareRelatives, the parents' names. Different known sexes or different names (surname and given name, or two
    /// unrelated given names) give 0; scores under the option minIndividualScore give 0.
    /// </summary>
    public class ProbabilisticComparisonEngine : ComparisonEngine
    {
        private readonly bool _compareRelatives;
        private readonly int _minScore;

        public ProbabilisticComparisonEngine(XmlElement config, ComponentManager componentManager)
        {
            _compareRelatives = string.Equals(Option(config, "compareRelatives"), "true", StringComparison.OrdinalIgnoreCase);
            int.TryParse(Option(config, "minIndividualScore"), out _minScore);
        }

        private static string Option(XmlElement config, string name) =>
            (config?.SelectSingleNode("option[@name='" + name + "']") as XmlElement)?.GetAttribute("value");

        public int ComparePeople(ConsolidationTable consolidationTable, Person person1, Person person2)
        {
            if (person1 == null || person2 == null) return 0;
            if (person1.Gender != Gender.Unknown && person2.Gender != Gender.Unknown && person1.Gender != person2.Gender) return 0;
            double total = 0, weight = 0;

            var name = NameSimilarity(person1, person2);
            if (name.HasValue)
            {
                if (name.Value <= 0) return 0;
                total += 50 * name.Value; weight += 50;
            }
            if (person1.Gender != Gender.Unknown && person2.Gender != Gender.Unknown) { total += 5; weight += 5; }

            foreach (EventType type in Enum.GetValues(typeof(EventType)))
            {
                var d1 = person1.Attributes.OfType<EventDate>().Where(a => a.Type == type && !a.Date.IsEmpty).ToList();
                var d2 = person2.Attributes.OfType<EventDate>().Where(a => a.Type == type && !a.Date.IsEmpty).ToList();
                if (d1.Count > 0 && d2.Count > 0)
                {
                    total += 10 * d1.SelectMany(a => d2.Select(b => DateSimilarity(a.Date, b.Date))).Max(); weight += 10;
                }
                var p1 = person1.Attributes.OfType<EventPlace>().Where(a => a.Type == type).SelectMany(a => a.Place.Places).Select(p => p.Name).Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
                var p2 = person2.Attributes.OfType<EventPlace>().Where(a => a.Type == type).SelectMany(a => a.Place.Places).Select(p => p.Name).Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
                if (p1.Count > 0 && p2.Count > 0)
                {
                    total += 5 * (p1.Any(a => p2.Any(b => a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0 || b.IndexOf(a, StringComparison.OrdinalIgnoreCase) >= 0)) ? 1 : 0); weight += 5;
                }
            }

            if (_compareRelatives && consolidationTable != null)
            {
                var parents1 = ParentProfiles(consolidationTable, person1);
                var parents2 = ParentProfiles(consolidationTable, person2);
                if (parents1.Count > 0 && parents2.Count > 0)
                {
                    total += 10 * parents1.Select(a => parents2.Select(b => Math.Max(0, NameSimilarity(a, b) ?? 0)).Max()).Average(); weight += 10;
                }
            }

            if (weight == 0) return 0;
            var score = (int)Math.Round(1000 * total / weight);
            return score < _minScore ? 0 : Math.Max(0, Math.Min(1000, score));
        }

        private static List<Person> ParentProfiles(ConsolidationTable table, Person person) =>
            person.Parents.SelectMany(f => new[] { f.Family?.Primary, f.Family?.Secondary })
                .Where(s => s != null && !s.Equals(person.Source)).Select(table.GetPerson)
                .Where(p => p != null && p.Attributes.OfType<NameAttribute>().Any()).ToList();

        /// <summary>Best similarity (0..1) of any two names of the people, null when no two of their names have a part known on both sides.</summary>
        protected static double? NameSimilarity(Person a, Person b)
        {
            var n1 = a.Attributes.OfType<NameAttribute>().ToList();
            var n2 = b.Attributes.OfType<NameAttribute>().ToList();
            return n1.SelectMany(x => n2.Select(y => GivenNamesDiffer(x, y) ? 0 : Weighted(PartSimilarity(x.Surname, y.Surname, true), PartSimilarity(x.GivenName, y.GivenName, false))))
                .Max();
        }

        /// <summary>Surname and given name weighed 55:45 over the parts known on both sides; null when neither is.</summary>
        private static double? Weighted(double? surname, double? given) =>
            surname.HasValue && given.HasValue ? 0.55 * surname + 0.45 * given : surname ?? given;

        /// <summary>Two known given names with nothing in common (first name, sound, initial) name different people.</summary>
        private static bool GivenNamesDiffer(NameAttribute x, NameAttribute y) =>
            !string.IsNullOrWhiteSpace(x.GivenName) && !string.IsNullOrWhiteSpace(y.GivenName) && PartSimilarity(x.GivenName, y.GivenName, false) == 0;

        /// <summary>Similarity (0..1) of two name parts; null when either is empty, which is no evidence either way.</summary>
        private static double? PartSimilarity(string a, string b, bool surname)
        {
            a = (a ?? string.Empty).Trim(); b = (b ?? string.Empty).Trim();
            if (a.Length == 0 || b.Length == 0) return null;
            if (string.Equals(a, b, StringComparison.OrdinalIgnoreCase)) return 1;
            var first1 = a.Split(' ')[0]; var first2 = b.Split(' ')[0];
            if (!surname && string.Equals(first1, first2, StringComparison.OrdinalIgnoreCase)) return 0.8;
            if (Soundex(surname ? a : first1) == Soundex(surname ? b : first2)) return 0.7;
            if (!surname && char.ToUpperInvariant(a[0]) == char.ToUpperInvariant(b[0]) && (first1.Length == 1 || first2.Length == 1)) return 0.5;
            return 0;
        }

        private static double DateSimilarity(NormalizedDate a, NormalizedDate b)
        {
            var years = Math.Abs(a.Year - b.Year);
            if (years == 0)
                return a.Month == 0 || b.Month == 0 || a.Month == b.Month ? (a.Day == 0 || b.Day == 0 || a.Day == b.Day ? 1 : 0.9) : 0.8;
            return years <= 2 ? 0.6 : years <= 5 ? 0.3 : years <= 10 ? 0 : -1;
        }

        private static string Soundex(string s)
        {
            const string codes = "01230120022455012623010202";
            var letters = new string((s ?? string.Empty).ToUpperInvariant().Where(c => c >= 'A' && c <= 'Z').ToArray());
            if (letters.Length == 0) return string.Empty;
            var result = new System.Text.StringBuilder().Append(letters[0]);
            var last = codes[letters[0] - 'A'];
            foreach (var c in letters.Skip(1))
            {
                var code = codes[c - 'A'];
                if (code != '0' && code != last) result.Append(code);
                if (c != 'H' && c != 'W') last = code;
                if (result.Length == 4) break;
            }
            return result.ToString().PadRight(4, '0');
        }
    }

    /// <summary>Compares a tree person with a contact: a contact carries names only, so names decide.</summary>
    public class ContactsComparisonEngine : ProbabilisticComparisonEngine
    {
        public ContactsComparisonEngine(XmlElement config, ComponentManager componentManager) : base(config, componentManager) { }
    }

    public enum MonitorEvent { PersonManager, ComparisonEngine }
    public enum ReportingLevel { Debug, Info, Warning, Error }

    /// <summary>Trace output of the record-linking components.</summary>
    public static class Monitor
    {
        public static void Event(MonitorEvent monitorEvent, ReportingLevel level, object[] args) =>
            System.Diagnostics.Trace.WriteLine(monitorEvent + ": " + string.Join(" ", args ?? new object[0]), level.ToString());
    }

    /// <summary>Reads attributes of the configuration elements.</summary>
    public static class XmlUtil
    {
        public static string GetAttributeValue(XmlElement element, string name, string defaultValue) =>
            element != null && element.HasAttribute(name) ? element.GetAttribute(name) : defaultValue;

        public static bool GetAttributeBool(XmlElement element, string name, bool defaultValue) =>
            bool.TryParse(GetAttributeValue(element, name, null), out var value) ? value : defaultValue;
    }
}

namespace RecordLinkingFramework.Cache
{
    /// <summary>Keeps the weight tables of the comparison engine for reuse between runs; this engine's weights are fixed.</summary>
    public class WeightsCachingProvider { }
}
