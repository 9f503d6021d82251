// Stand-in for the host's TaldaTor.Shared.Interfaces library: the family-tree data model (people, facts, relationships, sources, media, notes, places) as the module calls it.
using System;
using System.Collections.Generic;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;

namespace TaldaTor.Shared.Interfaces {
	public enum Sex { None = 0, Male = 1, Female = 2, Unknown = 3 }

	public enum FactTypeID {
		None = 0, Name = 1, Burial = 2, Birth = 5, Baptism = 7, Living = 8, Christening = 10, Death = 11, Adoption = 13,
		Immigration = 14, Marriage = 17, CensusEvent = 18, Religion = 19, Occupation = 20, Association = 21, Individual = 24,
		FamilyEvent = 26, Graduation = 27, Nationality = 32, Soldier = 36, BarMitzvah = 37, Title = 43, Aka = 46, Note = 47,
		Sex = 48, Custom = 49, MediaReference = 50, CitationCount = 51, BasicName = 53, BirthName = 54, GivenName = 55,
		SurName = 56, BirthDate = 57, Changed = 59, ChangedIdentifier = 63, FamilySearchIdentifier = 64, PrivateIndividual = 65,
		Residence = 67, OccupationOrdination = 68, SealingOfParttakersOfMarriage = 69, SecondarySpouseEvent = 70,
		Anniversary = 71, FTM = 72, SealingOfParentsToChild = 75, Endowment = 76, Ordinance = 77, SealingToSpouse = 78,
		FirstCustomFactType = 1000,
		BIRTH = Birth, DEATH = Death, MARRIAGE = Marriage, FTM_NAME = Name, FTM_SEX = Sex, Christ = Christening,
	}

	public static class FactTypeIDExtensions {
		extension(FactTypeID id) {
			/// <summary>A known (built-in or custom) fact type, not None.</summary>
			public bool IsValid => id > FactTypeID.None;
		}
	}

	/// <summary>What a fact type carries and where it applies: bit flags that read as an int (src mixes both forms).</summary>
	[Serializable] public struct FactTypeInfo : IEquatable<FactTypeInfo> {
		private readonly int _value;
		private FactTypeInfo(int value) { _value = value; }
		public static implicit operator int(FactTypeInfo info) => info._value;
		public static implicit operator FactTypeInfo(int value) => new FactTypeInfo(value);
		public bool HasFlag(FactTypeInfo flag) => (_value & flag._value) == flag._value;
		public bool Equals(FactTypeInfo other) => _value == other._value;
		public override bool Equals(object obj) => obj is FactTypeInfo f && Equals(f);
		public override int GetHashCode() => _value;
		public override string ToString() => _value.ToString();

		/// <summary>Bit 256 marks a person-class fact type, bit 512 a relationship-class (couple) one.</summary>
		public static readonly FactTypeInfo None = 0, Date = 1, Place = 2, Text = 4, DateValue = 8, PlaceValue = 16, Marriage = 64, Spouse = 128,
			InPersonOnly = 256, Relationship = 512, InRelationship = Relationship, CustomType = 1024, CustomSingle = 2048, Used = 4096,
			Unused = 8192, Show = 16384, Denied = 32768, FactTypeONLY = 65536,
			IsDatable = Date, IsLocatable = Place, IsValued = Text, IsDateApplicable = Date | DateValue, IsPlaceApplicable = Place | PlaceValue, IsTextApplicable = Text;
	}

	[Flags] public enum CitationInfo { None = 0, CitationText = 1, Fields = 2, HasLink = 4, HasLocation = 8, Internal = 16, ShowInFootnote = 32, ShowInSummary = 64, Url = 128 }

	public enum RelationshipNature { Unknown = 0, Spouse = 1, Partner = 2, Friend = 3, SingleParent = 4, Other = 5 }

	/// <summary>An object that belongs to another one (a fact to its person or relationship).</summary>
	public interface IOwned { object Owner { get; } }

	public interface IDate { int? Year { get; } int? Month { get; } int? Day { get; } }

	/// <summary>Something that reads as text (a fact's description or a name).</summary>
	public interface IText { string Text { get; } }

	public interface IIdentifiable<T> { T ID { get; } }

	public interface IPersonName : IText {
		IFactType Type { get; }
		string GivenName { get; }
		string FamilyName { get; }
		string NameSuffix { get; }
		string ToString(string format);
		string ToString(PersonFormatInfo formatInfo);
	}

	public interface IPlaceName { }

	public interface IPlace { PlaceID ID { get; } PlaceName Name { get; } }

	public interface IFactType {
		FactTypeID ID { get; }
		string Name { get; }
		string Label { get; }
		FactTypeInfo Info { get; set; }
	}

	public interface IFact {
		FactID ID { get; }
		IFactType Type { get; }
		IDate Date { get; set; }
		IPlace Place { get; set; }
		string Text { get; set; }
		bool IsPrivate { get; set; }
		bool IsPreferred { get; }
	}

	public interface IFactContainer { FactManager Facts { get; } }
	public interface ICitationContainer { CitationManager Citations { get; } }
	/// <summary>A tree's own list of all citations.</summary>
	public interface IGeneralCitationContainer : ICitationContainer { }
	public interface IMediaContainer { MediaManager Media { get; } }
	public interface INoteContainer { NoteManager Notes { get; } }

	public interface IRepository {
		RepositoryID ID { get; }
		string Name { get; }
		string Address { get; }
		string Phone { get; }
		string Email { get; }
		string Contact { get; }
	}

	public interface IMasterSource : IMediaContainer, INoteContainer {
		SourceID ID { get; }
		SourceID PID { get; }
		string Title { get; }
		string Author { get; }
		string PublisherName { get; }
		string PublisherLocation { get; }
		string PublishDate { get; }
		string CallNumber { get; }
		string Comment { get; }
		IRepository Repository { get; set; }
		RepositoryID? RepositoryID { get; }
	}

	public interface ICitation : IMediaContainer, INoteContainer {
		SourceID ID { get; }
		SourceID PID { get; set; }
		IMasterSource Master { get; set; }
		string CitationText { get; set; }
		string Location { get; set; }
		string Url { get; set; }
		CitationInfo Info { get; set; }
		string ToString(string format, CitationFormatInfo formatInfo);
	}

	public interface IMedia : IIdentifiable<MediaID>, ICitationContainer, INoteContainer {
		MediaID PID { get; }
		string Filename { get; set; }
		string Caption { get; set; }
		string Description { get; }
		string Date { get; }
		string Type { get; }
		System.Drawing.Image Thumbnail { get; }
		/// <summary>The thumbnail, made by the manager when the media has none yet.</summary>
		System.Threading.Tasks.Task<System.Drawing.Image> LazyThumbnail(ThumbnailManager manager);
	}

	public enum MediaFileFilter { All = 0, GeneralMedia = 1, Photos = 2 }

	/// <summary>The media of one container, as a list that the caller disposes when shown.</summary>
	public class MediaAssociation : IEnumerable<IMedia>, IDisposable {
		private List<IMedia> _media;
		public MediaAssociation(IEnumerable<IMedia> media) { _media = new List<IMedia>(media); }
		public IEnumerator<IMedia> GetEnumerator() => (_media ?? new List<IMedia>()).GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
		public void Dispose() => _media = null;
	}

	public interface IMediaManager {
		System.Threading.Tasks.Task<MediaAssociation> GetSortedAssociatedMedia(MediaFileFilter filter, bool includeSubItems, bool sorted, System.Threading.CancellationToken token);
	}

	public interface INote { NoteID ID { get; } string Text { get; set; } NoteType Type { get; } }

	public enum NoteType { Person = 0, Research = 1, Fact = 2, Relationship = 3 }

	public interface IChild { IPerson Person { get; } }

	public interface IRelationship : IFactContainer, ICitationContainer, IMediaContainer, INoteContainer {
		RelationshipID ID { get; }
		IPerson Primary { get; set; }
		IPerson Secondary { get; set; }
		RelationshipNature Nature { get; set; }
		int Status { get; set; }
		IList<IChild> GetChildren(bool all = true);
		IChild AddChild(IPerson child);
		void RemoveChild(IPerson child);
	}

	public interface IPerson : IFactContainer, ICitationContainer, IMediaContainer, INoteContainer {
		PersonID ID { get; }
		int IDIntegral { get; }
		PersonID PID { get; }
		PersonID ExternalID { get; set; }
		IPersonName Name { get; }
		Sex Sex { get; set; }
		IFact Birth { get; }
		IFact Death { get; }
		IFact Marriage { get; }
		IPerson Father { get; }
		IPerson Mother { get; }
		IPerson Spouse { get; }
		IMedia Photo { get; set; }
		string PreferredMediaFileCrop { get; }
		IList<IChild> GetChildren();
		IList<IChild> GetChildren(IRelationship relationship);
		IList<IRelationship> GetParents();
		IRelationship GetPreferredParents();
		void SetPreferredParents(IRelationship relationship);
		IList<IRelationship> GetRelationships(bool all = true);
		IRelationship GetPreferredRelationship();
		void SetPreferredRelationship(IRelationship relationship);
		/// <summary>The person's name in that name format ("LFM", "nf"...); "ls" gives the life span (birth and death years).</summary>
		string ToString(string format);
	}

	/// <summary>A person of a tree whose photo can be cropped.</summary>
	public interface IPerson2 : IPerson { void UpdateCroppedMedia(IMedia media, string crop); }

	/// <summary>Colours given to people (the tree's colour coding).</summary>
	public interface IDynamicFilter {
		System.Drawing.Color? GetColorForPerson(long personId);
		void SetColorsForPerson(int personId, List<System.Drawing.Color?> colors);
	}

	/// <summary>A family tree: its people and everything that hangs off them.</summary>
	public interface IDataService : IFactContainer, IGeneralCitationContainer, IMediaContainer, INoteContainer {
		PeopleManager People { get; }
		RelationshipManager Relationships { get; }
		SourceManager MasterSources { get; }
		RepositoryManager Repositories { get; }
		PlaceManager Places { get; }
		FactTypeManager FactTypes { get; }
		PersonID CurrentPerson { get; }
		PersonID HomePerson { get; }
		string FileName { get; }
		string MediaDirectory { get; }
		bool IsReadOnly { get; }
		bool IsDisposed { get; }
		event EventHandler Disposing;
		int LastVisitedWS { get; set; }
		IDynamicFilter DynamicFilter { get; }
		void SetCurrentPerson(PersonID id);
		void SetHomePerson(PersonID id);
		/// <summary>False when merging the two people would break the tree (same person, or one the other's ancestor).</summary>
		bool ValidateSelectedPerson(IPerson person1, IPerson person2);
		bool ValidateSelectedPerson(PersonID person1, PersonID person2);
		/// <summary>Deletes the person with its facts and links; returns what it was.</summary>
		PersonData DeletePerson(IPerson person);
		void ForceCleanup();
		/// <summary>Writes happen in safe mode until the result is disposed.</summary>
		IDisposable EnableDataSafeMode();
		void SuspendAutoSaveAllChanges();
		void ResumeAutoSaveAllChanges();
	}

	public class PersonData {
		public PersonData() { }
		public PersonData(IPerson person) { ID = person.ID; Name = person.Name; Sex = person.Sex; }
		public PersonID ID { get; set; }
		public IPersonName Name { get; set; }
		public Sex Sex { get; set; }
	}

	public class FactTypeData {
		public FactTypeData() { }
		public FactTypeData(FactTypeID id) { ID = id; Name = NameOf(id); Label = LabelOf(id); Info = DefaultInfoOf(id); }
		/// <summary>A basic name reads as the person's Name; CitationCount, the fact that holds a record person's FamilySearch id, carries the FSID label (which the web merge leaves out).</summary>
		private static string LabelOf(FactTypeID id) => id == FactTypeID.BasicName ? NameOf(FactTypeID.Name) : id == FactTypeID.CitationCount ? TaldaTor.Shared.Properties.Resources.FactLabel_FSID : NameOf(id);
		/// <summary>The id's first declared name ("Name", not its alias "FTM_NAME").</summary>
		private static string NameOf(FactTypeID id) => System.Linq.Enumerable.FirstOrDefault(typeof(FactTypeID).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static), f => (FactTypeID) f.GetValue(null) == id)?.Name ?? id.ToString();
		public FactTypeData(IFactType type) { if (type != null) { ID = type.ID; Name = type.Name; Label = type.Label; Info = type.Info; } }
		public FactTypeID ID { get; set; }
		public string Name { get; set; }
		public string Label { get; set; }
		public FactTypeInfo Info { get; set; }

		/// <summary>The built-in fact type of that id (its name is the id's name).</summary>
		public static FactTypeData GetDefault(FactTypeID id) => new FactTypeData(id);
		private static readonly FactTypeInfo DefaultInfo = FactTypeInfo.Date | FactTypeInfo.Place | FactTypeInfo.Text;
		/// <summary>Couple events are relationship-class spouse facts; names, sex and the FamilySearch id carry text only; the rest are person events.</summary>
		private static FactTypeInfo DefaultInfoOf(FactTypeID id) {
			switch (id) {
				case FactTypeID.Marriage: return DefaultInfo | FactTypeInfo.Relationship | FactTypeInfo.Spouse | FactTypeInfo.Marriage;
				case FactTypeID.Anniversary: case FactTypeID.SealingToSpouse: case FactTypeID.SecondarySpouseEvent: case FactTypeID.SealingOfParttakersOfMarriage:
					return DefaultInfo | FactTypeInfo.Relationship | FactTypeInfo.Spouse;
				case FactTypeID.Name: case FactTypeID.BasicName: case FactTypeID.Sex: case FactTypeID.CitationCount: return FactTypeInfo.Text | FactTypeInfo.InPersonOnly;
				default: return DefaultInfo | FactTypeInfo.InPersonOnly;
			}
		}
		/// <summary>The built-in fact type of that name; an unknown name makes a custom type of that name.</summary>
		public static FactTypeData GetDefault(string name) => Enum.TryParse(name, true, out FactTypeID id) ? GetDefault(id) : new FactTypeData { Name = name, Label = name, Info = FactTypeInfo.CustomType | DefaultInfo | FactTypeInfo.InPersonOnly };
	}

	public class FactData {
		public FactData() { }
		public FactData(FactTypeData type) { Type = type; }
		public FactData(FactTypeData type, IText text) { Type = type; Text = text; }
		public FactData(FactTypeData type, IText text, IDate date, IPlace place) { Type = type; Text = text; Date = date; Place = place; }
		public FactData(IFact fact) { ID = fact.ID; Type = new FactTypeData(fact.Type); Text = fact is IPersonName n ? new PersonName(n.GivenName, n.FamilyName, n.NameSuffix) : (IText) new Text(fact.Text); Date = fact.Date; Place = fact.Place; IsPrivate = fact.IsPrivate; }
		public FactID ID { get; set; }
		public FactTypeData Type { get; set; }
		public IDate Date { get; set; }
		public IPlace Place { get; set; }
		/// <summary>The description (a Text), or the name (a PersonName) for a name fact.</summary>
		public IText Text { get; set; }
		public bool IsPrivate { get; set; }
	}

	public class CitationData {
		public CitationData() { }
		public CitationData(ICitation citation) { ID = citation.ID; PID = citation.PID; MasterSourceID = citation.Master?.ID ?? SourceID.None; CitationText = citation.CitationText; Location = citation.Location; Url = citation.Url; Info = citation.Info; }
		public SourceID ID { get; set; }
		public SourceID PID { get; set; }
		public SourceID MasterSourceID { get; set; }
		public string CitationText { get; set; }
		public string Location { get; set; }
		public string Url { get; set; }
		public CitationInfo Info { get; set; }
	}

	public class MasterSourceData {
		public MasterSourceData() { }
		public MasterSourceData(IMasterSource source) { ID = source.ID; PID = source.PID; Title = source.Title; Author = source.Author; PublisherName = source.PublisherName; PublisherLocation = source.PublisherLocation; PublishDate = source.PublishDate; CallNumber = source.CallNumber; Comment = source.Comment; RepositoryID = source.RepositoryID; }
		public SourceID ID { get; set; }
		public SourceID PID { get; set; }
		public string Title { get; set; }
		public string Author { get; set; }
		public string PublisherName { get; set; }
		public string PublisherLocation { get; set; }
		public string PublishDate { get; set; }
		public string CallNumber { get; set; }
		public string Comment { get; set; }
		public RepositoryID? RepositoryID { get; set; }
	}

	public class RepositoryData {
		public RepositoryData() { }
		public RepositoryData(IRepository repository) { ID = repository.ID; Name = repository.Name; Address = repository.Address; Phone = repository.Phone; Email = repository.Email; Contact = repository.Contact; }
		public RepositoryID ID { get; set; }
		public string Name { get; set; }
		public string Address { get; set; }
		public string Phone { get; set; }
		public string Email { get; set; }
		public string Contact { get; set; }
	}

	public class NoteData {
		public NoteData() { }
		public NoteData(INote note) { ID = note.ID; Text = note.Text; Type = note.Type; }
		public NoteData(NoteType type, string text, bool isPrivate) { Type = type; Text = text; IsPrivate = isPrivate; }
		public bool IsPrivate { get; set; }
		public NoteID ID { get; set; }
		public string Text { get; set; }
		public NoteType Type { get; set; }
	}

	public class RelationshipData {
		public IPerson Primary { get; set; }
		public IPerson Secondary { get; set; }
	}


	public class MediaData {
		public MediaData() { }
		public MediaData(IMedia media) { ID = media.ID; PID = media.PID; Filename = media.Filename; Caption = media.Caption; Description = media.Description; Date = media.Date; Type = media.Type; }
		public MediaID ID { get; set; }
		public MediaID PID { get; set; }
		public string Filename { get; set; }
		public string Caption { get; set; }
		public string Description { get; set; }
		public string Date { get; set; }
		public string Type { get; set; }
	}

	/// <summary>Orders facts by date (facts without a date last), then by type.</summary>
	public class ChronologicalFactComparer : IComparer<IFact> {
		public int Compare(IFact x, IFact y) {
			var dx = x?.Date as Date; var dy = y?.Date as Date;
			if (dx == null || dy == null) return dx == null && dy == null ? MergeViewFactTypeComparer.FactTypeIDToInt(x?.Type?.ID ?? default).CompareTo(MergeViewFactTypeComparer.FactTypeIDToInt(y?.Type?.ID ?? default)) : dx == null ? 1 : -1;
			return dx.CompareTo(dy);
		}
	}

	/// <summary>Orders children by the date of their preferred fact of the given type (birth).</summary>
	public class ChildDateComparer : IComparer<IChild> {
		private readonly FactTypeID _type;
		public ChildDateComparer(FactTypeID type) { _type = type; }
		public int Compare(IChild x, IChild y) {
			var dx = x?.Person?.Facts.GetPreferred(_type)?.Date as Date; var dy = y?.Person?.Facts.GetPreferred(_type)?.Date as Date;
			if (dx == null || dy == null) return dx == null && dy == null ? 0 : dx == null ? 1 : -1;
			return dx.CompareTo(dy);
		}
	}

	/// <summary>The order fact types are shown in when merging: name, sex, birth, christening/baptism, other events, death, burial.</summary>
	public class MergeViewFactTypeComparer : IComparer<FactTypeID> {
		private static readonly FactTypeID[] Order = { FactTypeID.Name, FactTypeID.Sex, FactTypeID.Birth, FactTypeID.Christening, FactTypeID.Baptism };
		private static readonly FactTypeID[] Last = { FactTypeID.Death, FactTypeID.Burial };
		public static int FactTypeIDToInt(FactTypeID id) {
			int i = Array.IndexOf(Order, id);
			if (i >= 0) return i;
			i = Array.IndexOf(Last, id);
			return i >= 0 ? 100000 + i : 100 + (int) id;
		}
		public int Compare(FactTypeID x, FactTypeID y) => FactTypeIDToInt(x).CompareTo(FactTypeIDToInt(y));
	}

	/// <summary>Fact types with a fixed meaning.</summary>
	public static class FactTypeCatalog {
		public const FactTypeID MarriageFactTypeId = FactTypeID.Marriage;
	}
}
