// Stand-in for the host's TaldaTor.Shared library: dates, names, places, the in-memory object managers and the authorities that parse text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Data;
using Microsoft.Practices.EnterpriseLibrary.Caching;

namespace TaldaTor.Shared {
	/// <summary>A calendar date (any part may be missing). Encodes as yyyymmdd.</summary>
	public class Date : IDate, IComparable<Date> {
		public Date() { }
		public Date(int? year, int? month, int? day) { Year = year; Month = month; Day = day; }
		public int? Year { get; set; }
		public int? Month { get; set; }
		public int? Day { get; set; }
		public string Qualifier { get; set; }

		public static uint Encode(Date date) => date == null ? 0u : (uint) ((date.Year ?? 0) * 10000 + (date.Month ?? 0) * 100 + (date.Day ?? 0));
		public static Date CreateInstance(uint code) => new Date(Part(code / 10000), Part(code / 100 % 100), Part(code % 100));
		public static Date CreateInstance(uint? begin, uint? end) => new DateRange(begin.HasValue ? CreateInstance(begin.Value) : null, end.HasValue ? CreateInstance(end.Value) : null);
		public static Date CreateInstance(string text) => new DateAuthority().ParseDate(text) ?? new TextDate(text);
		private static int? Part(uint v) => v == 0 ? (int?) null : (int) v;

		public int CompareTo(Date other) => other == null ? 1 : Encode(this).CompareTo(Encode(other));

		public override string ToString() {
			var parts = new List<string>();
			if (!string.IsNullOrEmpty(Qualifier)) parts.Add(Qualifier);
			if (Day.HasValue) parts.Add(Day.Value.ToString(CultureInfo.InvariantCulture));
			if (Month.HasValue && Month >= 1 && Month <= 12) parts.Add(CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedMonthName(Month.Value));
			if (Year.HasValue) parts.Add(Year.Value.ToString(CultureInfo.InvariantCulture));
			return string.Join(" ", parts);
		}
		public override bool Equals(object obj) => obj is Date d && GetType() == d.GetType() && ToString() == d.ToString();
		public override int GetHashCode() => ToString().GetHashCode();
	}

	public class DateRange : Date {
		public DateRange(Date begin, Date end) : base(begin?.Year, begin?.Month, begin?.Day) { Begin = begin; End = end; }
		public Date Begin { get; set; }
		public Date End { get; set; }
		public override string ToString() => Begin != null && End != null ? $"Bet. {Begin} - {End}" : Begin != null ? $"Aft. {Begin}" : $"Bef. {End}";
	}

	/// <summary>A date that is only text (could not be read as a calendar date).</summary>
	public class TextDate : Date {
		public TextDate(string text) { Text = text; }
		public string Text { get; }
		public override string ToString() => Text ?? "";
	}

	public class DateParseEventArgs : EventArgs {
		public DateParseEventArgs(string text) { Text = text; }
		public string Text { get; }
	}

	/// <summary>Reads dates written as text: "12 Mar 1900", "Mar 1900", "1900", "1900-03-12", "3/12/1900", "abt 1900",
	/// "bet 1900 and 1910", "1900-1910", "bef 1900", "aft 1900".</summary>
	public class DateAuthority {
		public event EventHandler<DateParseEventArgs> ParseFailure;

		public Date ParseDate(string text) {
			var s = (text ?? "").Trim();
			if (s.Length == 0) return null;
			var m = Regex.Match(s, @"^(?:bet\.?|between|from)\s+(.+?)\s+(?:and|to|-)\s+(.+)$", RegexOptions.IgnoreCase);
			if (!m.Success) m = Regex.Match(s, @"^(\d{3,4})\s*[-–]\s*(\d{3,4})$");
			if (m.Success) {
				var b = ParseSingle(m.Groups[1].Value); var e = ParseSingle(m.Groups[2].Value);
				if (b != null && e != null) return new DateRange(b, e);
			}
			m = Regex.Match(s, @"^(bef\.?|before|aft\.?|after)\s+(.+)$", RegexOptions.IgnoreCase);
			if (m.Success) {
				var d = ParseSingle(m.Groups[2].Value);
				if (d != null) return m.Groups[1].Value.StartsWith("b", StringComparison.OrdinalIgnoreCase) ? new DateRange(null, d) : new DateRange(d, null);
			}
			var single = ParseSingle(s);
			if (single == null) ParseFailure?.Invoke(this, new DateParseEventArgs(text));
			return single;
		}

		private static Date ParseSingle(string text) {
			var s = text.Trim();
			string qualifier = null;
			var q = Regex.Match(s, @"^(abt\.?|about|circa|ca\.?|c\.|est\.?|cal\.?)\s+(.+)$", RegexOptions.IgnoreCase);
			if (q.Success) { qualifier = "Abt."; s = q.Groups[2].Value; }
			Date d = null;
			Match m;
			if ((m = Regex.Match(s, @"^(\d{4})-(\d{1,2})-(\d{1,2})$")).Success)
				d = new Date(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value));
			else if ((m = Regex.Match(s, @"^(\d{1,2})/(\d{1,2})/(\d{4})$")).Success)
				d = new Date(int.Parse(m.Groups[3].Value), int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
			else if ((m = Regex.Match(s, @"^(?:(\d{1,2})\s+)?([A-Za-z]+)\.?,?\s+(?:(\d{1,2}),?\s+)?(\d{3,4})$")).Success) {
				var month = Month(m.Groups[2].Value);
				if (month > 0) {
					var day = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[3].Success ? m.Groups[3].Value : null;
					d = new Date(int.Parse(m.Groups[4].Value), month, day == null ? (int?) null : int.Parse(day));
				}
			}
			else if ((m = Regex.Match(s, @"^(\d{3,4})$")).Success)
				d = new Date(int.Parse(m.Groups[1].Value), null, null);
			if (d != null) d.Qualifier = qualifier;
			return d;
		}

		private static int Month(string name) {
			var names = CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedMonthNames;
			for (int i = 0; i < 12; i++)
				if (name.Length >= 3 && name.StartsWith(names[i], StringComparison.OrdinalIgnoreCase)) return i + 1;
			return 0;
		}
	}

	/// <summary>Text that formats itself (a fact's description).</summary>
	public class Text : IText {
		public Text(string text) { Value = text; }
		public string Value { get; }
		string IText.Text => Value;
		public override string ToString() => Value;
	}

	/// <summary>A person's name: given names, family name, suffix.</summary>
	public class PersonName : IPersonName {
		public PersonName(string givenName, string familyName, string suffix) { GivenName = givenName; FamilyName = familyName; NameSuffix = suffix; }
		public string GivenName { get; set; }
		public string FamilyName { get; set; }
		public string NameSuffix { get; set; }
		public string Text => ToString();
		public IFactType Type { get; } = new FactType(FactTypeData.GetDefault(FactTypeID.Name));

		/// <summary>Reads "Given /Family/ Suffix" (or "Given Family").</summary>
		public static PersonName Decode(string text) => (PersonName) new NameAuthority().ParseName(text);

		/// <summary>Format tokens: ng given names, nf family name, ns suffix; "LFM" family first ("Family, Given").</summary>
		public string ToString(string format) => Format(this, format);
		public string ToString(PersonFormatInfo formatInfo) => Format(this, formatInfo);
		public override string ToString() => Format(this, (string) null);

		internal static string Format(IPersonName name, PersonFormatInfo formatInfo) => formatInfo == null ? Format(name, (string) null) : formatInfo.Format(Format(name, (string) null));

		internal static string Format(IPersonName name, string format) {
			if (format == "LFM")
				return string.Join(", ", new[] { name.FamilyName, string.Join(" ", new[] { name.GivenName, name.NameSuffix }.Where(x => !string.IsNullOrEmpty(x))) }.Where(x => !string.IsNullOrEmpty(x)));
			if (!string.IsNullOrEmpty(format) && Regex.IsMatch(format, @"\bn[gfs]\b"))
				return Regex.Replace(format, @"\bn([gfs])\b", m => (m.Groups[1].Value == "g" ? name.GivenName : m.Groups[1].Value == "f" ? name.FamilyName : name.NameSuffix) ?? "");
			return string.Join(" ", new[] { name.GivenName, name.FamilyName, name.NameSuffix }.Where(x => !string.IsNullOrEmpty(x)));
		}
	}

	/// <summary>A place name, its levels from the most local to the country ("Town, County, Country").</summary>
	public class PlaceName : IPlaceName {
		public PlaceName(string text) { Text = text ?? ""; }
		public string Text { get; }
		/// <summary>The place's code in the place authority; none for a place typed by the user.</summary>
		public uint? Code { get; set; }
		public string[] Levels => Text.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
		public string ToString(string format) => Text;
		public override string ToString() => Text;
		public override bool Equals(object obj) => obj is PlaceName p && string.Equals(p.Text, Text, StringComparison.OrdinalIgnoreCase);
		public override int GetHashCode() => Text.ToLowerInvariant().GetHashCode();
	}

	public static class StringExtensions {
		public static Date DecodeDate(this string text) => string.IsNullOrWhiteSpace(text) ? null : Date.CreateInstance(text);
		public static PlaceName DecodePlaceName(this string text) => text == null ? null : new PlaceName(text);
		public static string EncodePlaceName(this IPlaceName name) => name?.ToString() ?? "";
		/// <summary>Kinship code (F, M, S, C, ...) to its word.</summary>
		public static string ToKinship(this string role) => KinshipRole.ToText(role);
		public static string ToProper(this string text) => string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0], CultureInfo.CurrentCulture) + text.Substring(1);
	}

	/// <summary>Kinship codes of people in a record relative to its focus person.</summary>
	public static class KinshipRole {
		/// <summary>Spouses are coded "E" in records (as the search adaptors add them); Families is the group of the parent codes.</summary>
		public const string Father = "F", Mother = "M", Spouses = "E", Child = "C", Families = "FM";
		/// <summary>The role is the kinship code, or one of the one-letter codes of a group code (Families).</summary>
		public static bool Match(string role, string kinship) => role != null && kinship != null && (string.Equals(role.Trim(), kinship, StringComparison.OrdinalIgnoreCase)
			|| kinship.Length > 1 && role.Trim().Length == 1 && kinship.IndexOf(role.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
		public static string ToText(string role) {
			switch ((role ?? "").Trim().ToUpperInvariant()) {
				case "F": return "father";
				case "M": return "mother";
				case "E":
				case "S": return "spouse";
				case "C": return "child";
				case "FM": return "parents";
				case "I": return "self";
				default: return role;
			}
		}
	}

	/// <summary>Writes kinship codes (F, M, S, C...) as words.</summary>
	public class KinshipFormatInfo : IFormatProvider, ICustomFormatter {
		public static KinshipFormatInfo Default { get; } = new KinshipFormatInfo();
		public object GetFormat(Type formatType) => formatType == typeof(ICustomFormatter) ? this : null;
		public string Format(string format, object arg, IFormatProvider formatProvider) => KinshipRole.ToText(arg?.ToString()).ToProper();
	}

	/// <summary>Reads a typed name: "Given Middle /Family/ Suffix", or "Given Family".</summary>
	public class NameAuthority {
		/// <summary>Raised when a name text has parts that could not be placed.</summary>
		public event EventHandler<FTM.Shared.Models.NameParseEventArgs> ParseFailure;

		public IPersonName ParseName(string text) {
			var s = (text ?? "").Trim();
			if (s.Count(c => c == '/') % 2 == 1)
				ParseFailure?.Invoke(this, new FTM.Shared.Models.NameParseEventArgs(new FTM.Shared.Models.NameParseError(text, "Unmatched '/' around the family name.")));
			var m = Regex.Match(s, @"^(.*?)/(.*)/(.*)$");
			// A name without suffix has none (null), as a contact's name has.
			if (m.Success) return new PersonName(m.Groups[1].Value.Trim(), m.Groups[2].Value.Trim(), m.Groups[3].Value.Trim() is var rest && rest != "" ? rest : null);
			var words = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			string suffix = null;
			if (words.Count > 2 && Regex.IsMatch(words[words.Count - 1], @"^(Jr\.?|Sr\.?|I{1,3}|IV|V)$", RegexOptions.IgnoreCase)) { suffix = words[words.Count - 1]; words.RemoveAt(words.Count - 1); }
			if (words.Count == 0) return new PersonName("", "", suffix);
			var family = words.Count > 1 ? words[words.Count - 1] : "";
			return new PersonName(string.Join(" ", words.Take(words.Count > 1 ? words.Count - 1 : 1)), family, suffix);
		}
	}

	/// <summary>The gazetteer of known places. Holds the places it was given (Known); parsing looks a text up among them.</summary>
	public class PlaceAuthority {
		public static List<PlaceName> Known { get; } = new List<PlaceName>();
		public bool Initialized => true;

		public bool TryParsePlace(string text, out IPlace place) {
			var found = Known.FirstOrDefault(p => string.Equals(p.Text, (text ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
			place = found == null ? null : new Place { Name = found };
			return found != null;
		}

		public List<PlaceName> FindPlacesWithFormatPlaceNameOptions(string text, Augmentation.Authorities.PlaceAuthority.PlaceLevel from, Augmentation.Authorities.PlaceAuthority.PlaceLevel to) {
			var t = (text ?? "").Trim();
			return Known.Where(p => p.Text.StartsWith(t, StringComparison.OrdinalIgnoreCase) || p.Levels.Any(l => l.StartsWith(t, StringComparison.OrdinalIgnoreCase))).ToList();
		}
	}

	/// <summary>A cache of values of one type by key.</summary>
	public abstract class MyCache<T> : IDisposable {
		/// <summary>Removes the item; returns it as text (null when there was none).</summary>
		public abstract string Remove(string key);
		public virtual void Dispose() { }
		public abstract void Add(string key, T value, CacheItemPriority priority, ICacheItemRefreshAction refreshAction, params ICacheItemExpiration[] expirations);
		public abstract T this[string key] { get; }
		public abstract bool ContainsKey(string key);
		public abstract IBackingStore GetBackingStore();
		public abstract void Flush();
	}

	/// <summary>MyCache over an Enterprise Library cache manager.</summary>
	public class EnterpriseLibraryCache<T> : MyCache<T> {
		private readonly ICacheManager _manager;
		public EnterpriseLibraryCache(ICacheManager manager) { _manager = manager ?? throw new ArgumentNullException(nameof(manager)); }
		public override void Add(string key, T value, CacheItemPriority priority, ICacheItemRefreshAction refreshAction, params ICacheItemExpiration[] expirations) => _manager.Add(key, value, priority, refreshAction, expirations);
		public override T this[string key] => _manager.GetData(key) is T value ? value : default(T);
		public override bool ContainsKey(string key) => _manager.Contains(key);
		public override IBackingStore GetBackingStore() => (_manager as CacheManager)?.BackingStore;
		public override void Flush() => _manager.Flush();
		public override string Remove(string key) { var old = _manager.GetData(key); _manager.Remove(key); return old?.ToString(); }
		public override void Dispose() => (_manager as IDisposable)?.Dispose();
	}

	/// <summary>How a name is written; the default writes it whole. Derived formats (a width to fit) override Format.</summary>
	public class PersonFormatInfo {
		public static PersonFormatInfo Default { get; } = new PersonFormatInfo();
		public virtual string Format(string name) => name;
	}

	/// <summary>Orders people by their names written in the given name format (for example "G" or "nf"), case-insensitively.</summary>
	public class PersonNameComparer : IComparer<IPerson> {
		private readonly string _format;
		private readonly bool _reverse;
		public PersonNameComparer(string format) : this(format, false) { }
		public PersonNameComparer(string format, bool reverse) { _format = format; _reverse = reverse; }
		public int Compare(IPerson x, IPerson y) {
			var result = string.Compare(x?.Name?.ToString(_format), y?.Name?.ToString(_format), StringComparison.CurrentCultureIgnoreCase);
			return _reverse ? -result : result;
		}
	}

	/// <summary>A place of the tree: its name.</summary>
	public class Place : IPlace {
		public PlaceID ID { get; set; }
		public PlaceName Name { get; set; }
		public override string ToString() => Name?.ToString() ?? "";
	}

	/// <summary>Makes thumbnails of media files (a blank image when the file cannot be read).</summary>
	public class ThumbnailManager {
		public int Size { get; set; } = 96;
		public System.Drawing.Image GetThumbnail(IMedia media) {
			try {
				if (media?.Filename != null && System.IO.File.Exists(media.Filename))
					using (var image = System.Drawing.Image.FromFile(media.Filename))
						return image.GetThumbnailImage(Size, Math.Max(1, image.Height * Size / Math.Max(1, image.Width)), () => false, IntPtr.Zero);
			}
			catch (Exception) { }
			return new System.Drawing.Bitmap(Size, Size);
		}
	}

	public static class TaskExtensions {
		/// <summary>Observes the task's exception so that a failed task is not reported as unobserved; returns the task.</summary>
		public static System.Threading.Tasks.Task<T> IgnoreExceptions<T>(this System.Threading.Tasks.Task<T> task) {
			task.ContinueWith(t => { var _ = t.Exception; }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
			return task;
		}
	}

	/// <summary>Named by an alias in src (WebMergeWizardPresenter).</summary>
	public class Manager2IntegralID { }

	/// <summary>Keeps objects of one kind by id: the in-memory store behind a tree's or a record's people, facts, sources...
	/// A tree database derives from it and overrides the members.</summary>
	public abstract class Manager2<TID, TInterface, TImpl> : IEnumerable<TInterface> where TImpl : class, TInterface {
		protected readonly List<TInterface> Items = new List<TInterface>();
		private int _lastNumber;

		protected Manager2() { }
		protected Manager2(object owner) { Owner = owner; }

		/// <summary>The object whose items these are (a person for its facts), or null for a tree's own list.</summary>
		public object Owner { get; }

		protected abstract TID IdOf(TInterface item);
		/// <summary>Gives an item without a valid id the next free number.</summary>
		protected abstract void AssignID(TImpl item, int number);
		protected abstract bool IsValid(TID id);

		public virtual int Count => Items.Count;
		public virtual IList<TInterface> GetAll() => Items.ToList();
		public virtual TInterface Get(TID id) => EqualityComparer<TID>.Default.Equals(id, default(TID)) ? default(TInterface) : GetAll().FirstOrDefault(i => EqualityComparer<TID>.Default.Equals(IdOf(i), id));
		public virtual TInterface Find(Predicate<TInterface> match) => GetAll().FirstOrDefault(i => match(i));
		public virtual List<TInterface> FindAll(Predicate<TInterface> match) => GetAll().Where(i => match(i)).ToList();
		public virtual bool Contains(TInterface item) => Items.Contains(item);

		/// <summary>Adds an existing object (numbered if it has no id yet) and returns it.</summary>
		public virtual TInterface Attach(TInterface item) {
			if (item == null || Items.Contains(item)) return item;
			if (item is TImpl impl && !IsValid(IdOf(item))) AssignID(impl, NextNumber());
			Items.Add(item);
			OnAttached(item);
			return item;
		}

		public virtual void Detach(TInterface item) { if (Items.Remove(item)) OnDetached(item); }
		public virtual void Delete(TInterface item) => Detach(item);
		public virtual void Delete(TID id) => Detach(Get(id));
		public virtual void Clear() { foreach (var i in Items.ToList()) Detach(i); }

		protected virtual void OnAttached(TInterface item) { }
		protected virtual void OnDetached(TInterface item) { }

		protected int NextNumber() {
			foreach (var i in Items) { var s = IdOf(i)?.ToString(); if (int.TryParse(s, out var n) && n > _lastNumber) _lastNumber = n; }
			return ++_lastNumber;
		}

		/// <summary>Enumerates GetAll() (so a derived store is enumerated too).</summary>
		public IEnumerator<TInterface> GetEnumerator() => GetAll().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class PeopleManager : Manager2<PersonID, IPerson, Person> {
		protected override PersonID IdOf(IPerson item) => item.ID;
		protected override void AssignID(Person item, int number) => item.ID = number;
		protected override bool IsValid(PersonID id) => id.IsValid;
		public virtual IPerson Create(PersonData data) => Attach(new Person(data));
	}


	public class RelationshipManager : Manager2<RelationshipID, IRelationship, Relationship> {
		protected override RelationshipID IdOf(IRelationship item) => item.ID;
		protected override void AssignID(Relationship item, int number) => item.ID = number;
		protected override bool IsValid(RelationshipID id) => id.IsValid;
		public virtual IRelationship Create(RelationshipData data) => Attach(new Relationship(default(RelationshipID), data.Primary, data.Secondary, null));
		protected override void OnAttached(IRelationship item) => (item as Relationship)?.Link();
		protected override void OnDetached(IRelationship item) => (item as Relationship)?.Unlink();
	}

	/// <summary>The facts of a person, relationship or group; keeps which fact of each type is preferred.</summary>
	public class FactManager : Manager2<FactID, IFact, Fact> {
		private readonly Dictionary<FactTypeID, IFact> _preferred = new Dictionary<FactTypeID, IFact>();
		public FactManager() { }
		public FactManager(object owner) : base(owner) { }
		protected override FactID IdOf(IFact item) => item.ID;
		protected override void AssignID(Fact item, int number) => item.ID = number;
		protected override bool IsValid(FactID id) => id.IsValid;
		protected override void OnAttached(IFact item) { if (item is Fact f && Owner != null) f.Owner = Owner; }
		protected override void OnDetached(IFact item) { foreach (var k in _preferred.Where(p => p.Value == item).Select(p => p.Key).ToList()) _preferred.Remove(k); }

		public virtual IFact Create(FactData data) => Attach(Fact.Create(Owner, data));
		public virtual IFact GetPreferred(FactTypeID type) => _preferred.TryGetValue(type, out var f) && Contains(f) ? f : GetAll().FirstOrDefault(i => i.Type?.ID == type);
		public virtual void SetPreferred(FactTypeID type, IFact fact) { if (fact == null) _preferred.Remove(type); else _preferred[type] = fact; }
		public virtual bool IsPreferred(IFact fact) => fact?.Type != null && GetPreferred(fact.Type.ID) == fact;
		public virtual List<IFact> FindAll(FactTypeID type) => FindAll(i => i.Type?.ID == type);
		/// <summary>The preferred fact of each type that has facts.</summary>
		public virtual IList<IFact> GetPreferred() => GetAll().Where(i => i.Type != null).Select(i => i.Type.ID).Distinct().Select(GetPreferred).ToList();
	}

	public class FactTypeManager : Manager2<FactTypeID, IFactType, FactType> {
		private int _nextCustom = (int) FactTypeID.FirstCustomFactType;
		protected override FactTypeID IdOf(IFactType item) => item.ID;
		protected override void AssignID(FactType item, int number) => item.ID = (FactTypeID) (_nextCustom++);
		protected override bool IsValid(FactTypeID id) => id > FactTypeID.None;
		/// <summary>The fact type of that id; a built-in type is added on first use.</summary>
		public override IFactType Get(FactTypeID id) => base.Get(id) ?? (Enum.IsDefined(typeof(FactTypeID), id) && id != FactTypeID.None ? Attach(new FactType(FactTypeData.GetDefault(id))) : null);
		public virtual List<IFactType> FindAll(FactTypeInfo info) => FindAll(t => (t.Info & info) == info);
		/// <summary>A new custom fact type with that label.</summary>
		public virtual IFactType Create(FactTypeInfo info, string label) => Create(new FactTypeData { Name = label, Label = label, Info = info | FactTypeInfo.CustomType });
		public virtual IFactType Create(FactTypeData data) {
			if (data.ID >= FactTypeID.FirstCustomFactType) _nextCustom = Math.Max(_nextCustom, (int) data.ID + 1);
			return Attach(new FactType(data));
		}
	}

	/// <summary>Citations of an object (or all of a tree's or a record's).</summary>
	public class CitationManager : Manager2<SourceID, ICitation, SourceCitation> {
		public CitationManager() { }
		public CitationManager(object owner) : base(owner) { }
		protected override SourceID IdOf(ICitation item) => item.ID;
		protected override void AssignID(SourceCitation item, int number) => item.ID = number;
		protected override bool IsValid(SourceID id) => id.IsValid;
		public virtual ICitation Create(CitationData data) => Attach(new SourceCitation(data));
		/// <summary>The citation with the same source and details as the given one.</summary>
		public virtual ICitation FindCitation(ICitation citation) => citation == null ? null : Find(c => c == citation || (c.PID.IsValid && c.PID == citation.PID)
			|| (c.Master?.Title == citation.Master?.Title && c.CitationText == citation.CitationText && c.Location == citation.Location));
	}

	public class SourceManager : Manager2<SourceID, IMasterSource, Source> {
		protected override SourceID IdOf(IMasterSource item) => item.ID;
		protected override void AssignID(Source item, int number) => item.ID = number;
		protected override bool IsValid(SourceID id) => id.IsValid;
		public virtual IMasterSource Create(MasterSourceData data) => Attach(new Source(data));
	}

	public class RepositoryManager : Manager2<RepositoryID, IRepository, Repository> {
		protected override RepositoryID IdOf(IRepository item) => item.ID;
		protected override void AssignID(Repository item, int number) => item.ID = number;
		protected override bool IsValid(RepositoryID id) => id.IsValid;
		public virtual IRepository Create(RepositoryData data) => Attach(new Repository(data));
	}

	public class MediaManager : Manager2<MediaID, IMedia, Data.Media>, IMediaManager {
		public MediaManager() { }
		public MediaManager(object owner) : base(owner) { }
		protected override MediaID IdOf(IMedia item) => item.ID;
		protected override void AssignID(Data.Media item, int number) => item.ID = number;
		protected override bool IsValid(MediaID id) => id.IsValid;
		public virtual IMedia Create(MediaData data) => Attach(new Data.Media(data));
		/// <summary>The media with that PID (the same media in another tree or record).</summary>
		public virtual IMedia FindMedia(MediaID pid) => pid.IsValid ? Find(m => m.PID == pid) : null;
		public virtual System.Threading.Tasks.Task<MediaAssociation> GetSortedAssociatedMedia(MediaFileFilter filter, bool includeSubItems, bool sorted, System.Threading.CancellationToken token) =>
			System.Threading.Tasks.Task.Run(() => new MediaAssociation(sorted ? GetAll().OrderBy(m => m.Caption ?? m.Filename).ToList() : GetAll()), token);
	}

	public class NoteManager : Manager2<NoteID, INote, Note> {
		public NoteManager() { }
		public NoteManager(object owner) : base(owner) { }
		protected override NoteID IdOf(INote item) => item.ID;
		protected override void AssignID(Note item, int number) => item.ID = number;
		protected override bool IsValid(NoteID id) => id.IsValid;
		public virtual INote Create(NoteData data) => Attach(new Note(data));
		public virtual INote Find(NoteType type) => Find(n => n.Type == type);
	}

	public class PlaceManager : Manager2<PlaceID, IPlace, Place> {
		protected override PlaceID IdOf(IPlace item) => item.ID;
		protected override void AssignID(Place item, int number) => item.ID = number;
		protected override bool IsValid(PlaceID id) => id.IsValid;
		public virtual IPlace Create(IPlaceName name) => Attach(new Place { Name = name as PlaceName ?? new PlaceName(name?.ToString()) });
		/// <summary>The facts that may refer to places (set by the tree that owns the manager).</summary>
		public Func<IEnumerable<IFact>> AllFacts { get; set; }
		/// <summary>How many facts refer to the place.</summary>
		public virtual int GetReferenceCount(IPlace place) => AllFacts?.Invoke().Count(f => f.Place == place || (f.Place != null && place != null && f.Place.ID == place.ID && place.ID.IsValid)) ?? 0;
	}
}
