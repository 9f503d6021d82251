// Stand-in for the host's TaldaTor.Shared.Data library: plain in-memory people, facts, relationships, sources and records.
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaTor.Shared.Interfaces;

namespace TaldaTor.Shared.Data {
	/// <summary>A person held in memory. Its name and sex are kept as its preferred Name and Sex facts.</summary>
	public class Person : IPerson {
		internal readonly List<Relationship> Couples = new List<Relationship>();
		internal readonly List<Relationship> ParentCouples = new List<Relationship>();
		private Sex _sex;
		private IRelationship _preferredRelationship, _preferredParents;

		public Person(PersonData data) {
			Facts = new FactManager(this);
			Citations = new CitationManager(this);
			Media = new MediaManager(this);
			Notes = new NoteManager(this);
			// A new person without an ID gets its own, so a record can name it as its focus before holding it.
			ID = data.ID.IsValid ? data.ID : (PersonID) Guid.NewGuid();
			// A person always has a name fact; a person made without a name has an empty one.
			Facts.Attach(new NameFact(this, new FactData(FactTypeData.GetDefault(FactTypeID.Name), data.Name ?? new PersonName("", "", ""))));
			// A person made without a sex has no Sex fact.
			if (data.Sex != Sex.None) Sex = data.Sex;
		}

		public PersonID ID { get; set; }
		public int IDIntegral => (int) ID;
		public PersonID PID { get; set; }
		public PersonID ExternalID { get; set; }
		public string PreferredMediaFileCrop { get; set; }
		public FactManager Facts { get; }
		public CitationManager Citations { get; }
		public MediaManager Media { get; }
		public NoteManager Notes { get; }
		public IMedia Photo { get; set; }

		/// <summary>The preferred Name fact; when it holds no name, the preferred BasicName (the form the record adaptors give names in).</summary>
		public IPersonName Name
		{
			get
			{
				var name = Facts.GetPreferred(FactTypeID.Name) as IPersonName;
				return name != null && name.GivenName + name.FamilyName + name.NameSuffix != "" ? name : Facts.GetPreferred(FactTypeID.BasicName) as IPersonName ?? name;
			}
		}

		/// <summary>The sex; setting it also sets the person's Sex fact.</summary>
		public Sex Sex {
			get => _sex;
			set {
				_sex = value;
				var fact = Facts.GetPreferred(FactTypeID.Sex) as Fact;
				if (fact == null) Facts.Attach(new Fact(this, new FactData(FactTypeData.GetDefault(FactTypeID.Sex), new Text(value.ToString()))));
				else fact.Text = value.ToString();
			}
		}

		public IFact Birth => Facts.GetPreferred(FactTypeID.Birth);
		public IFact Death => Facts.GetPreferred(FactTypeID.Death);
		public IFact Marriage => GetPreferredRelationship()?.Facts.GetPreferred(FactTypeID.Marriage);

		public IPerson Father => Parent(Sex.Male);
		public IPerson Mother => Parent(Sex.Female);
		public IPerson Spouse { get { var r = GetPreferredRelationship(); return r == null ? null : r.Primary == this ? r.Secondary : r.Primary; } }

		private IPerson Parent(Sex sex) {
			var r = GetPreferredParents();
			if (r == null) return null;
			var first = r.Primary; var second = r.Secondary;
			if (first?.Sex == sex) return first;
			if (second?.Sex == sex) return second;
			// unknown sexes: the primary partner counts as the father
			return sex == Sex.Male ? (first != null && first.Sex != Sex.Female ? first : null) : (second != null && second.Sex != Sex.Male ? second : null);
		}

		public IList<IChild> GetChildren() => Couples.SelectMany(r => r.GetChildren(true)).ToList();
		public IList<IChild> GetChildren(IRelationship relationship) => relationship == null ? new List<IChild>() : relationship.GetChildren(true);
		public IList<IRelationship> GetParents() => ParentCouples.Cast<IRelationship>().ToList();
		public IRelationship GetPreferredParents() => _preferredParents != null && ParentCouples.Contains(_preferredParents) ? _preferredParents : ParentCouples.FirstOrDefault();
		public void SetPreferredParents(IRelationship relationship) => _preferredParents = relationship;
		public IList<IRelationship> GetRelationships(bool all = true) => Couples.Cast<IRelationship>().ToList();
		public IRelationship GetPreferredRelationship() => _preferredRelationship != null && Couples.Contains(_preferredRelationship) ? _preferredRelationship : Couples.FirstOrDefault();
		public void SetPreferredRelationship(IRelationship relationship) => _preferredRelationship = relationship;

		public override string ToString() => Name?.ToString() ?? "";
		public string ToString(string format) => format == "ls" ? LifeSpan(this) : Name?.ToString(format) ?? "";

		/// <summary>A person's birth and death years ("1820-1890", "1846-", "-1910"), the "ls" format; empty when neither is known.</summary>
		internal static string LifeSpan(IPerson person) =>
			person.Birth?.Date?.Year == null && person.Death?.Date?.Year == null ? "" : person.Birth?.Date?.Year + "-" + person.Death?.Date?.Year;
	}

	public class Child : IChild {
		public Child(IPerson person) { Person = person; }
		public IPerson Person { get; }
	}

	/// <summary>A couple (or single parent) and their children.</summary>
	public class Relationship : IRelationship {
		private readonly List<IChild> _children = new List<IChild>();

		public Relationship(RelationshipID id, IPerson primary, IPerson secondary, IList<IChild> children) {
			ID = id; _primary = primary; _secondary = secondary; Nature = RelationshipNature.Spouse;
			if (children != null) _children.AddRange(children.Select(c => (IChild) new Child(c.Person)));
			Facts = new FactManager(this);
			Citations = new CitationManager(this);
			Media = new MediaManager(this);
			Notes = new NoteManager(this);
			Link();
		}

		private IPerson _primary, _secondary;
		public RelationshipID ID { get; set; }
		/// <summary>The first partner; changing a partner moves the relationship to the new person.</summary>
		public IPerson Primary { get => _primary; set { Unlink(); _primary = value; Link(); } }
		public IPerson Secondary { get => _secondary; set { Unlink(); _secondary = value; Link(); } }
		public RelationshipNature Nature { get; set; }
		public int Status { get; set; }
		public FactManager Facts { get; }
		public CitationManager Citations { get; }
		public MediaManager Media { get; }
		public NoteManager Notes { get; }

		public IList<IChild> GetChildren(bool all = true) => _children.ToList();

		public IChild AddChild(IPerson child) {
			var existing = _children.Find(c => c.Person == child);
			if (existing != null) return existing;
			var result = new Child(child);
			_children.Add(result);
			if (child is Person p && !p.ParentCouples.Contains(this)) p.ParentCouples.Add(this);
			return result;
		}

		public void RemoveChild(IPerson child) {
			_children.RemoveAll(c => c.Person == child);
			(child as Person)?.ParentCouples.Remove(this);
		}

		/// <summary>Makes the relationship known to its partners.</summary>
		internal void Link() {
			foreach (var p in new[] { Primary, Secondary }.OfType<Person>())
				if (!p.Couples.Contains(this)) p.Couples.Add(this);
			foreach (var c in _children)
				if (c.Person is Person p && !p.ParentCouples.Contains(this)) p.ParentCouples.Add(this);
		}

		internal void Unlink() {
			foreach (var p in new[] { Primary, Secondary }.OfType<Person>()) p.Couples.Remove(this);
			foreach (var c in _children) (c.Person as Person)?.ParentCouples.Remove(this);
		}

		public override string ToString() => $"{Primary} & {Secondary}";
	}

	/// <summary>A fact (event or attribute) of a person, relationship or family group.</summary>
	public class Fact : IFact, IOwned, ICitationContainer, IMediaContainer, INoteContainer {
		private protected IPersonName _name;
		private string _text;

		public Fact(object owner, FactData data) {
			Owner = owner;
			Citations = new CitationManager(this);
			Media = new MediaManager(this);
			Notes = new NoteManager(this);
			ID = data.ID;
			Type = new FactType(data.Type ?? new FactTypeData());
			Date = data.Date;
			Place = data.Place;
			IsPrivate = data.IsPrivate;
			// a name is copied (not shared with the fact or name it came from); any other text is kept as is
			_name = data.Text is IPersonName n ? new PersonName(n.GivenName, n.FamilyName, n.NameSuffix) : null;
			_text = data.Text?.Text;
		}

		/// <summary>A new fact of the data's type: a NameFact for the name types.</summary>
		public static Fact Create(object owner, FactData data) => data.Type != null && NameFact.IsNameType(data.Type.ID) ? new NameFact(owner, data) : new Fact(owner, data);

		public FactID ID { get; set; }
		public object Owner { get; internal set; }
		public IFactType Type { get; set; }
		public IDate Date { get; set; }
		public IPlace Place { get; set; }
		public bool IsPrivate { get; set; }
		public bool IsPreferred => (Owner as IFactContainer)?.Facts.IsPreferred(this) ?? false;
		public CitationManager Citations { get; }
		public MediaManager Media { get; }
		public NoteManager Notes { get; }

		/// <summary>The description; for a name fact, the name (setting it re-reads the name).</summary>
		public string Text {
			get => _name != null ? _name.ToString() : _text;
			set { _text = value; if (this is NameFact && value != null) _name = new NameAuthority().ParseName(value); }
		}

		public override string ToString() => _name != null ? _name.ToString()
			: string.Join(", ", new[] { Date?.ToString(), Place?.ToString(), _text }.Where(s => !string.IsNullOrEmpty(s)));
	}

	/// <summary>A name fact: the fact is also the name itself.</summary>
	public class NameFact : Fact, IPersonName {
		public NameFact(object owner, FactData data) : base(owner, data) { if (_name == null) _name = new NameAuthority().ParseName(data.Text?.Text); }
		public static bool IsNameType(FactTypeID id) => id == FactTypeID.Name || id == FactTypeID.BasicName || id == FactTypeID.BirthName || id == FactTypeID.Aka;
		public string GivenName => _name?.GivenName;
		public string FamilyName => _name?.FamilyName;
		public string NameSuffix => _name?.NameSuffix;
		public string ToString(string format) => PersonName.Format(_name, format);
		public string ToString(PersonFormatInfo formatInfo) => PersonName.Format(_name, formatInfo);
	}

	public class FactType : IFactType {
		public FactType(FactTypeData data) { ID = data.ID; Name = data.Name; Label = data.Label ?? data.Name; Info = data.Info; }
		public FactType(IFactType type) : this(new FactTypeData(type)) { }
		public FactTypeID ID { get; set; }
		public string Name { get; set; }
		public string Label { get; set; }
		public FactTypeInfo Info { get; set; }
		public override string ToString() => Label ?? Name;
	}

	/// <summary>A master source (book, register, web collection).</summary>
	public class Source : IMasterSource {
		private readonly MasterSourceData _data;
		public Source(SourceID id) : this(new MasterSourceData { ID = id }) { }
		public Source(MasterSourceData data) {
			_data = data; ID = data.ID; PID = data.PID;
			Media = new MediaManager(this);
			Notes = new NoteManager(this);
		}
		public SourceID ID { get; set; }
		public SourceID PID { get; set; }
		public string Title { get => _data.Title; set => _data.Title = value; }
		public string Name { get; set; }
		public string Author => _data.Author;
		public string PublisherName => _data.PublisherName;
		public string PublisherLocation => _data.PublisherLocation;
		public string PublishDate => _data.PublishDate;
		public string CallNumber => _data.CallNumber;
		public string Comment => _data.Comment;
		public IRepository Repository { get; set; }
		public RepositoryID? RepositoryID => Repository?.ID ?? _data.RepositoryID;
		public MediaManager Media { get; }
		public NoteManager Notes { get; }
		public override string ToString() => Title ?? "";
	}

	/// <summary>A citation: where in a master source a fact is found.</summary>
	public class SourceCitation : ICitation {
		public SourceCitation(CitationData data) {
			ID = data.ID; PID = data.PID; CitationText = data.CitationText; Location = data.Location; Url = data.Url; Info = data.Info;
			Media = new MediaManager(this);
			Notes = new NoteManager(this);
		}
		public SourceID ID { get; set; }
		public SourceID PID { get; set; }
		public IMasterSource Master { get; set; }
		public string CitationText { get; set; }
		public string Location { get; set; }
		public string Url { get; set; }
		public CitationInfo Info { get; set; }
		public MediaManager Media { get; }
		public NoteManager Notes { get; }
		/// <summary>Footnote text: the source title, then the citation detail.</summary>
		public virtual string ToString(string format, CitationFormatInfo formatInfo) => formatInfo == null ? ToString() : formatInfo.Format(this, format);
		public override string ToString() => string.Join(", ", new[] { Master?.Title, Location, CitationText }.Where(s => !string.IsNullOrEmpty(s)));
	}

	/// <summary>How citations are written: "FRN" full reference note, "SRN" short note, "S" the source only.</summary>
	public class CitationFormatInfo : ICloneable {
		public static CitationFormatInfo Default { get; } = new RtfFormatInfo();
		public virtual string Format(ICitation citation, string format) =>
			format == "S" ? citation.Master?.Title ?? "" : string.Join(", ", new[] { citation.Master?.Author, citation.Master?.Title, citation.Location, format == "FRN" ? citation.CitationText : null }.Where(s => !string.IsNullOrEmpty(s)));
		public virtual object Clone() => MemberwiseClone();
	}

	/// <summary>Citation format for rich text.</summary>
	public class RtfFormatInfo : CitationFormatInfo {
		[Flags] public enum FormatOptions { None = 0, Italics = 1, Bold = 2, Underline = 4 }
		public FormatOptions Options { get; set; } = FormatOptions.Italics | FormatOptions.Bold;
	}

	/// <summary>A citation as attached to one fact: the shared citation plus the reference's own PID.</summary>
	public class SourceCitationReference : ICitation {
		public SourceCitationReference(SourceCitation citation) { SourceCitation = citation; }
		public SourceCitation SourceCitation { get; }
		private SourceCitation Citation => SourceCitation;
		public SourceID ID => Citation.ID;
		public SourceID PID { get; set; }
		public IMasterSource Master { get => Citation.Master; set => Citation.Master = value; }
		public string CitationText { get => Citation.CitationText; set => Citation.CitationText = value; }
		public string Location { get => Citation.Location; set => Citation.Location = value; }
		public string Url { get => Citation.Url; set => Citation.Url = value; }
		public CitationInfo Info { get => Citation.Info; set => Citation.Info = value; }
		public MediaManager Media => Citation.Media;
		public NoteManager Notes => Citation.Notes;
		public string ToString(string format, CitationFormatInfo formatInfo) => Citation.ToString(format, formatInfo);
		public override string ToString() => Citation.ToString();
	}

	public class Repository : IRepository {
		public Repository() { }
		public Repository(RepositoryData data) { ID = data.ID; Name = data.Name; Address = data.Address; Phone = data.Phone; Email = data.Email; Contact = data.Contact; }
		public RepositoryID ID { get; set; }
		public string Name { get; set; }
		public string Address { get; set; }
		public string Phone { get; set; }
		public string Email { get; set; }
		public string Contact { get; set; }
		public override string ToString() => Name ?? "";
	}

	public class Media : IMedia {
		public Media(MediaData data) {
			ID = data.ID; PID = data.PID; Filename = data.Filename; Caption = data.Caption; Description = data.Description; Date = data.Date; Type = data.Type;
			Citations = new CitationManager(this);
			Notes = new NoteManager(this);
		}
		public MediaID ID { get; set; }
		public MediaID PID { get; set; }
		public string Filename { get; set; }
		public string Caption { get; set; }
		public string Description { get; set; }
		public string Date { get; set; }
		public string Type { get; set; }
		public System.Drawing.Image Thumbnail { get; set; }
		public System.Threading.Tasks.Task<System.Drawing.Image> LazyThumbnail(ThumbnailManager manager) =>
			Thumbnail != null ? System.Threading.Tasks.Task.FromResult(Thumbnail) : System.Threading.Tasks.Task.Run(() => Thumbnail = manager.GetThumbnail(this));
		public CitationManager Citations { get; }
		public NoteManager Notes { get; }
		public override string ToString() => Caption ?? Filename ?? "";
	}

	public class Note : INote {
		public Note(NoteData data) : this(null, data) { }
		public Note(object owner, NoteData data) { Owner = owner; ID = data.ID; Text = data.Text; Type = data.Type; }
		/// <summary>The object the note is about (a person, fact, citation...).</summary>
		public object Owner { get; }
		public NoteID ID { get; set; }
		public string Text { get; set; }
		public NoteType Type { get; set; }
		public override string ToString() => Text ?? "";
	}

	/// <summary>One member of a family group in a record: a person and its role (kinship code).</summary>
	public class ClanMember {
		public ClanMember(string role, PersonID person) { Role = role; Person = person; }
		public string Role { get; set; }
		public PersonID Person { get; set; }
	}

	/// <summary>A family group in a record, with its own (couple) facts.</summary>
	public class Clan : IFactContainer {
		private readonly List<ClanMember> _members = new List<ClanMember>();
		public Clan() { Facts = new FactManager(this); }
		public FactManager Facts { get; }
		public ClanMember[] Members => _members.ToArray();
		public void AddMember(ClanMember member) { if (member != null && !_members.Any(m => m.Person == member.Person)) _members.Add(member); }
		public bool Contains(PersonID person) => _members.Any(m => m.Person == person);
		public string GetRole(PersonID person) => _members.FirstOrDefault(m => m.Person == person)?.Role;
	}

	/// <summary>A record (from a web search or made by hand): its people, family groups, sources, citations and media.</summary>
	public class Record : IFactContainer, ICitationContainer, IMediaContainer, INoteContainer {
		private readonly PersonID _focus;
		private IPerson _focusPerson;

		public Record() { }
		public Record(PersonID focusPerson) { _focus = focusPerson; }

		public string ID { get; set; }
		public PeopleManager People { get; } = new PeopleManager();
		public FactManager Facts { get; } = new FactManager();
		public CitationManager Citations { get; } = new CitationManager();
		public SourceManager Sources { get; } = new SourceManager();
		public RepositoryManager Repositories { get; } = new RepositoryManager();
		public MediaManager Media { get; } = new MediaManager();
		public NoteManager Notes { get; } = new NoteManager();
		public Clan[] Clans { get; set; } = new Clan[0];
		public ThumbnailManager ThumbnailManager { get; } = new ThumbnailManager();

		/// <summary>The person the record is about.</summary>
		public IPerson FocusPerson { get => _focusPerson ?? People.Get(_focus); set => _focusPerson = value; }

		public Clan AddClan() {
			var clan = new Clan();
			Clans = Clans.Concat(new[] { clan }).ToArray();
			return clan;
		}

		public Clan[] GetClans(PersonID person) => Clans.Where(c => c.Contains(person)).ToArray();

		/// <summary>The person's kinship code in the record's family groups; the focus person is the record's self ("I") when no group names it.</summary>
		public string GetRole(PersonID person) => Clans.Select(c => c.GetRole(person)).FirstOrDefault(r => r != null) ?? (FocusPerson != null && FocusPerson.ID == person ? "I" : null);
	}
}
