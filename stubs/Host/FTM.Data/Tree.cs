// Stand-in for the host's FTM.Data library: the tree's people, facts, relationships, sources, media, notes and places as
// the IDataService model, each object a view of its rows in the tree database (so both layers always agree).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using FTM.Data.DB;
using FTM.Data.NextDB;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace FTM.Data
{
	public partial class DataManager : IDataService
	{
		readonly Dictionary<(int, int), object> _views = new Dictionary<(int, int), object>();
		PersonID _current;

		partial void InitManagers()
		{
			People = new FtmPersonManager(this);
			Relationships = new FtmRelationshipManager(this);
			MasterSources = new FtmSourceManager(this);
			Repositories = new FtmRepositoryManager(this);
			Places = new FtmPlaceManager(this);
			FactTypes = new FtmFactTypeManager(this);
			Facts = new FtmFactManager(this, null);
			Citations = new FtmCitationManager(this, null);
			Media = new FtmMediaManager(this, null);
			Notes = new FtmNoteManager(this, null);
		}

		public PeopleManager People { get; private set; }
		public RelationshipManager Relationships { get; private set; }
		public SourceManager MasterSources { get; private set; }
		public RepositoryManager Repositories { get; private set; }
		public PlaceManager Places { get; private set; }
		public FactTypeManager FactTypes { get; private set; }
		public FactManager Facts { get; private set; }
		public CitationManager Citations { get; private set; }
		public MediaManager Media { get; private set; }
		public NoteManager Notes { get; private set; }

		public PersonID CurrentPerson => _current.IsValid && Db.Persons.ContainsKey((int)_current) ? _current : Db.Persons.ContainsKey(Db.T.HomePersonId) ? HomePerson : (PersonID)Db.Persons.Keys.DefaultIfEmpty(0).Min();
		/// <summary>The stored home person; deleting (merging away) that person leaves it until SetHomePerson moves it, as the merge callers expect.</summary>
		public PersonID HomePerson => Db.T.HomePersonId > 0 ? (PersonID)Db.T.HomePersonId : PersonID.None;
		public bool IsReadOnly { get; set; }
		public event EventHandler Disposing;
		public void SetCurrentPerson(PersonID id) => _current = id;
		public void SetHomePerson(PersonID id) { Db.T.HomePersonId = (int)id; Db.Touch(); }

		/// <summary>Deletes the person with its facts and links; returns what it was.</summary>
		public PersonData DeletePerson(IPerson person)
		{
			if (person == null) return null;
			var data = new PersonData(person);
			Db.RemoveRow(Db.Persons.TryGetValue((int)person.ID, out var row) ? row : null);
			return data;
		}

		partial void OnDisposing() => Disposing?.Invoke(this, EventArgs.Empty);

		/// <summary>False when the two may not be merged: the same person, no target, or one an ancestor or descendant of the other.</summary>
		public bool ValidateSelectedPerson(IPerson sourcePerson, IPerson destPerson)
		{
			if (destPerson == null || sourcePerson == null || sourcePerson.ID == destPerson.ID) return false;
			return !GetAncestors(destPerson).Any(p => p.ID == sourcePerson.ID) && !GetDescendants(destPerson).Any(p => p.ID == sourcePerson.ID);
		}
		public bool ValidateSelectedPerson(PersonID sourcePerson, PersonID destPerson) => ValidateSelectedPerson(People.Get(sourcePerson), People.Get(destPerson));

		IList<IPerson> Walk(IPerson start, Func<IPerson, IEnumerable<IPerson>> next)
		{
			var seen = new HashSet<PersonID>(); var result = new List<IPerson>(); var todo = new Queue<IPerson>();
			if (start != null) { seen.Add(start.ID); todo.Enqueue(start); }
			while (todo.Count > 0)
				foreach (var p in next(todo.Dequeue()).Where(p => p != null && seen.Add(p.ID))) { result.Add(p); todo.Enqueue(p); }
			return result;
		}
		public IList<IPerson> GetAncestors(IPerson person) => Walk(person, p => p.GetParents().SelectMany(r => new[] { r.Primary, r.Secondary }));
		public IList<IPerson> GetDescendants(IPerson person) => Walk(person, p => p.GetChildren().Select(c => c.Person));

		/// <summary>Drops the cached views (they are made again from the rows on the next read).</summary>
		public void ForceCleanup() { lock (_views) _views.Clear(); }

		/// <summary>Colors given to people by the person filter.</summary>
		public IDynamicFilter DynamicFilter => _filter ?? (_filter = new PersonColorFilter(Db));
		PersonColorFilter _filter;

		public int LastVisitedWS { get; set; }

		/// <summary>While suspended, committed changes are not written to the tree file; resuming writes them.</summary>
		public void SuspendAutoSaveAllChanges() => Db.AutoSaveSuspended++;
		public void ResumeAutoSaveAllChanges() { if (Db.AutoSaveSuspended > 0 && --Db.AutoSaveSuspended == 0) Save(); }
		/// <summary>A scope in which the tree is saved when it ends.</summary>
		public IDisposable EnableDataSafeMode() { SuspendAutoSaveAllChanges(); return new Scope(ResumeAutoSaveAllChanges); }
		sealed class Scope : IDisposable { readonly Action _end; public Scope(Action end) { _end = end; } public void Dispose() => _end(); }

		// ---- views of rows: one object per row, so the same row always gives the same object ----
		internal T View<T>(DbObject row, Func<T> make) where T : class
		{
			if (row == null) return null;
			var key = (row.TableId, row.ID);
			lock (_views)
			{
				if (_views.TryGetValue(key, out var o) && o is RowView<T> v && ReferenceEquals(v.Row, row)) return v.Value;
				var made = make();
				_views[key] = new RowView<T>(row, made);
				return made;
			}
		}
		sealed class RowView<T> { public RowView(DbObject row, T value) { Row = row; Value = value; } public DbObject Row; public T Value; }

		internal FtmPerson Person(int id) => Db.Persons.TryGetValue(id, out var r) ? View(r, () => new FtmPerson(this, r)) : null;
		internal FtmRelationship Relationship(int id) => Db.Relationships.TryGetValue(id, out var r) ? View(r, () => new FtmRelationship(this, r)) : null;
		internal FtmFact Fact(int id) => Db.Facts.TryGetValue(id, out var r) ? View(r, () => new FtmFact(this, r)) : null;
		internal FtmFactType FactType(int id) => Db.T.FactTypes.TryGetValue(id, out var r) ? View(r, () => new FtmFactType(r)) : null;
		internal FtmPlace Place(int id) => Db.Places.TryGetValue(id, out var r) ? View(r, () => new FtmPlace(r)) : null;
		internal FtmCitation Citation(int id) => Db.Citations.TryGetValue(id, out var r) ? View(r, () => new FtmCitation(this, r)) : null;
		internal FtmMasterSource MasterSource(int id) => Db.MasterSources.TryGetValue(id, out var r) ? View(r, () => new FtmMasterSource(this, r)) : null;
		internal FtmRepository Repository(int id) => Db.Repositories.TryGetValue(id, out var r) ? View(r, () => new FtmRepository(r)) : null;
		internal FtmMedia MediaItem(int id) => Db.T.MediaFiles.TryGetValue(id, out var r) ? View(r, () => new FtmMedia(this, r)) : null;
		internal FtmNote Note(int id) => Db.T.Notes.TryGetValue(id, out var r) ? View(r, () => new FtmNote(r)) : null;

		/// <summary>The row behind a tree object (person, relationship, fact, citation, source, media), or null.</summary>
		internal static DbObject RowOf(object o) => (o as FtmObject)?.RowObject;

		internal int PlaceIdFor(IPlace place)
		{
			if (place == null) return 0;
			if (place is FtmPlace p && Db.Places.ContainsKey(p.Row.ID) && ReferenceEquals(Db.Places[p.Row.ID], p.Row)) return p.Row.ID;
			return PlaceIdFor(place.Name?.ToString());
		}

		internal int PlaceIdFor(string name)
		{
			if (string.IsNullOrWhiteSpace(name)) return 0;
			return (Db.DbPlaceManager.Find(name) ?? Db.DbPlaceManager.CreatePlace(name)).ID;
		}

		internal int FactTypeIdFor(FactTypeData type)
		{
			if (type == null) return 0;
			if (type.ID > FactTypeID.None && (Db.T.FactTypes.ContainsKey((int)type.ID) || (int)type.ID < 1000)) return (int)type.ID;
			var existing = Db.T.FactTypes.Values.FirstOrDefault(t => string.Equals(t.Name, type.Name, StringComparison.OrdinalIgnoreCase));
			return existing != null ? existing.ID : (int)FactTypes.Create(type).ID;
		}

		internal static string EncodeName(IPersonName name) =>
			name == null ? "" : string.Join(" ", new[] { name.GivenName, "/" + name.FamilyName + "/", name.NameSuffix }.Where(x => !string.IsNullOrEmpty(x) && x != "//"));
	}

	/// <summary>Colors per person (kept in the tree file).</summary>
	public class PersonColorFilter : IDynamicFilter
	{
		readonly FtmDatabase _db;
		internal PersonColorFilter(FtmDatabase db) { _db = db; }
		public Color? GetColorForPerson(long personId) => _db.T.Settings.TryGetValue("Color." + personId, out var v) && int.TryParse(v, out var argb) ? Color.FromArgb(argb) : (Color?)null;
		public void SetColorsForPerson(int personId, List<Color?> colors)
		{
			var c = colors?.FirstOrDefault(x => x.HasValue);
			if (c.HasValue) _db.T.Settings["Color." + personId] = c.Value.ToArgb().ToString(); else _db.T.Settings.Remove("Color." + personId);
			_db.Touch();
		}
	}

	/// <summary>Common part of the views: the row and its owner table.</summary>
	public abstract class FtmObject
	{
		internal abstract DbObject RowObject { get; }
		public override string ToString() => RowObject?.ToString();
	}

	public class FtmPerson : FtmObject, IPerson2, IFamilySearchPerson, IFindmypastPerson, IStickyNoteContainer, ITaskContainer, IWebLinkContainer
	{
		readonly DataManager _dm; internal readonly DbPerson Row;
		internal FtmPerson(DataManager dm, DbPerson row)
		{
			_dm = dm; Row = row;
			Facts = new FtmFactManager(dm, this); Citations = new FtmCitationManager(dm, this); Media = new FtmMediaManager(dm, this); Notes = new FtmNoteManager(dm, this);
		}
		internal override DbObject RowObject => Row;
		public PersonID ID => Row.ID;
		public int IDIntegral => Row.ID;
		public PersonID PID => Row.Guid == Guid.Empty ? PersonID.None : (PersonID)Row.Guid.ToString();
		public PersonID ExternalID { get => Row.ExternalId ?? ""; set { Row.ExternalId = value.IsValid ? value.ToString() : null; _dm.Db.Touch(); } }
		public string Id { get => Row.FamilySearchId; set { Row.FamilySearchId = value; _dm.Db.Touch(); } }
		string IFindmypastPerson.Id { get => Row.FindmypastId; set { Row.FindmypastId = value; _dm.Db.Touch(); } }
		public IPersonName Name => _dm.Db.Facts.TryGetValue(Row.NameFactId, out var f) ? new NameAuthority().ParseName(f.Text) : new PersonName("", "", "");
		public Sex Sex
		{
			get => _dm.Db.Facts.TryGetValue(Row.SexFactId, out var f) && int.TryParse(f.Text, out var s) ? (Sex)s
				: _dm.Db.Facts.TryGetValue(Row.SexFactId, out f) && Enum.TryParse(f.Text, true, out Sex named) ? named : Sex.Unknown;
			set
			{
				if (_dm.Db.Facts.TryGetValue(Row.SexFactId, out var f)) { f.Text = ((int)value).ToString(); f.Save(); }
				else new ImportDbWrapper(_dm.NextDB).CreatePreferredFact(Row, FactTypeID.Sex, ((int)value).ToString());
			}
		}
		public FactManager Facts { get; }
		public CitationManager Citations { get; }
		public MediaManager Media { get; }
		public NoteManager Notes { get; }
		public IFact Birth => Facts.GetPreferred(FactTypeID.Birth);
		public IFact Death => Facts.GetPreferred(FactTypeID.Death);
		public IFact Marriage => GetPreferredRelationship()?.Facts.GetPreferred(FactTypeID.Marriage);
		IPerson Parent(Sex sex)
		{
			var r = GetPreferredParents();
			if (r == null) return null;
			var people = new[] { r.Primary, r.Secondary }.Where(p => p != null).ToList();
			return people.FirstOrDefault(p => p.Sex == sex) ?? (sex == Sex.Male ? r.Primary : r.Secondary);
		}
		public IPerson Father => Parent(Sex.Male);
		public IPerson Mother => Parent(Sex.Female);
		public IPerson Spouse { get { var r = GetPreferredRelationship(); return r == null ? null : r.Primary == this ? r.Secondary : r.Primary; } }
		public IMedia Photo
		{
			get => Row.PreferredMediaFileId > 0 ? _dm.MediaItem(Row.PreferredMediaFileId) : null;
			set { var m = value == null ? null : Media.Attach(value); Row.PreferredMediaFileId = (int)(m?.ID ?? MediaID.None); Row.Save(); }
		}
		public string PreferredMediaFileCrop => Row.PreferredMediaFileCrop;
		/// <summary>Makes the media the person's photo, with that crop.</summary>
		public void UpdateCroppedMedia(IMedia media, string crop) { Photo = media; Row.PreferredMediaFileCrop = crop; Row.Save(); }
		public IList<IChild> GetChildren() => GetRelationships(true).SelectMany(r => r.GetChildren(true)).ToList();
		public IList<IChild> GetChildren(IRelationship relationship) => relationship?.GetChildren(true) ?? new List<IChild>();
		public IList<IRelationship> GetParents() => Row.ChildRelationships.OrderByDescending(c => c.ID == Row.PreferredChildRelationshipId)
			.Select(c => (IRelationship)_dm.Relationship(c.RelationshipId)).Where(r => r != null).ToList();
		public IRelationship GetPreferredParents() => GetParents().FirstOrDefault();
		public void SetPreferredParents(IRelationship relationship)
		{
			var c = Row.ChildRelationships.FirstOrDefault(x => x.RelationshipId == (int)(relationship?.ID ?? RelationshipID.None));
			if (c != null) { Row.PreferredChildRelationshipId = c.ID; Row.Save(); }
		}
		/// <summary>The person's row in the tree database.</summary>
		public IDbPerson Record => Row;
		/// <summary>All relationships, by the year of their marriage (those without one last).</summary>
		public IList<IRelationship> GetSortedRelationships() => GetRelationships(true)
			.OrderBy(r => (r.Facts.GetPreferred(FactTypeID.Marriage)?.Date as Date)?.Year ?? int.MaxValue).ToList();
		/// <summary>The person's couples, the preferred first; without all, friends and other non-family links are left out.</summary>
		public IList<IRelationship> GetRelationships(bool all) => Row.Relationships.OrderByDescending(r => r.ID == Row.PreferredRelationshipId)
			.Select(r => (IRelationship)_dm.Relationship(r.ID)).Where(r => all || (r.Nature != RelationshipNature.Friend && r.Nature != RelationshipNature.Other)).ToList();
		public IRelationship GetPreferredRelationship() => GetRelationships(true).FirstOrDefault();
		public void SetPreferredRelationship(IRelationship relationship) { Row.PreferredRelationshipId = (int)(relationship?.ID ?? RelationshipID.None); Row.Save(); }
		public TaskManager Tasks => new TaskManager(_dm.NextDB, Row);
		public WebLinkManager WebLinks => new WebLinkManager(_dm.NextDB, Row);
		public PersonID PersonId => ID;
		public StickyNoteManager StickyNoteManager => _dm.StickyNoteManager;
		public int GetStickyNoteCount() => GetStickyNotes().Count;
		public IList<StickyNote> GetStickyNotes() => _dm.StickyNoteManager.GetForPerson(Row.ID);
		public string ToString(string format) => format == "ls" ? TaldaTor.Shared.Data.Person.LifeSpan(this) : Name.ToString(format);
		public override string ToString() => Name.ToString();
	}

	public class FtmRelationship : FtmObject, IRelationship
	{
		readonly DataManager _dm; internal readonly DbRelationship Row;
		internal FtmRelationship(DataManager dm, DbRelationship row)
		{
			_dm = dm; Row = row;
			Facts = new FtmFactManager(dm, this); Citations = new FtmCitationManager(dm, this); Media = new FtmMediaManager(dm, this); Notes = new FtmNoteManager(dm, this);
		}
		internal override DbObject RowObject => Row;
		public RelationshipID ID => Row.ID;
		public IPerson Primary { get => _dm.Person(Row.Person1ID); set { Row.Person1ID = (int)(value?.ID ?? PersonID.None); Row.Save(); } }
		public IPerson Secondary { get => _dm.Person(Row.Person2ID); set { Row.Person2ID = (int)(value?.ID ?? PersonID.None); Row.Save(); } }
		public RelationshipNature Nature { get => (RelationshipNature)Row.Nature; set { Row.Nature = (int)value; Row.Save(); } }
		public int Status { get => Row.Status; set { Row.Status = value; Row.Save(); } }
		public FactManager Facts { get; }
		public CitationManager Citations { get; }
		public MediaManager Media { get; }
		public NoteManager Notes { get; }
		public IList<IChild> GetChildren(bool all) => Row.ChildRelationships.OrderBy(c => c.Order).Select(c => _dm.Person(c.PersonId)).Where(p => p != null)
			.Select(p => (IChild)new FtmChild(p, this)).ToList();
		public IChild AddChild(IPerson child)
		{
			if (child == null) return null;
			if (!Row.ChildRelationships.Any(c => c.PersonId == (int)child.ID) && _dm.Db.Persons.TryGetValue((int)child.ID, out var p))
				_dm.Db.DbChildRelationshipManager.CreateChildRelationship(p, Row);
			return new FtmChild(child, this);
		}
		public void RemoveChild(IPerson child)
		{
			foreach (var c in Row.ChildRelationships.Where(c => c.PersonId == (int)(child?.ID ?? PersonID.None)).ToList()) _dm.Db.RemoveRow(c);
		}
		public override string ToString() => string.Join(" & ", new[] { Primary?.ToString(), Secondary?.ToString() }.Where(x => !string.IsNullOrEmpty(x)));
	}

	public class FtmChild : IChild
	{
		public FtmChild(IPerson person, IRelationship relationship) { Person = person; Relationship = relationship; }
		public IPerson Person { get; }
		public IRelationship Relationship { get; }
	}

	public class FtmFact : FtmObject, IFact, IOwned, ICitationContainer, IMediaContainer, INoteContainer
	{
		readonly DataManager _dm; internal readonly DbFact Row;
		internal FtmFact(DataManager dm, DbFact row)
		{
			_dm = dm; Row = row;
			Citations = new FtmCitationManager(dm, this); Media = new FtmMediaManager(dm, this); Notes = new FtmNoteManager(dm, this);
		}
		internal override DbObject RowObject => Row;
		public FactID ID => Row.ID;
		public IFactType Type => _dm.FactType(Row.FactTypeId) ?? (IFactType)_dm.FactTypes.Get((FactTypeID)Row.FactTypeId);
		public IDate Date { get => Row.Date.DecodeDate(); set { Row.Date = value?.ToString(); Row.Save(); } }
		public IPlace Place { get => Row.PlaceID > 0 ? _dm.Place(Row.PlaceID) : null; set { Row.PlaceID = _dm.PlaceIdFor(value); Row.Save(); } }
		/// <summary>The fact's text; for a name fact the name as it reads ("Given Family"), the row keeping "Given /Family/".</summary>
		public string Text
		{
			get => Row.FactTypeId == (int)FactTypeID.Name ? new NameAuthority().ParseName(Row.Text).ToString() : Row.Text;
			set { Row.Text = Row.FactTypeId == (int)FactTypeID.Name ? DataManager.EncodeName(new NameAuthority().ParseName(value)) : value; Row.Save(); }
		}
		public bool IsPrivate { get => Row.Private; set { Row.Private = value; Row.Save(); } }
		public bool IsPreferred => Row.IsPreferred;
		public object Owner => Row.OwnerTableId == DbTables.Person ? _dm.Person(Row.OwnerId) : Row.OwnerTableId == DbTables.Relationship ? (object)_dm.Relationship(Row.OwnerId) : null;
		public CitationManager Citations { get; }
		public MediaManager Media { get; }
		public NoteManager Notes { get; }
		/// <summary>What the fact says, read as a record's fact reads (the type is shown apart): date, place, text; a name as it reads, a sex by its name.</summary>
		public override string ToString() => string.Join(", ", new[] { Row.Date, Place?.Name?.ToString(),
			Row.FactTypeId == (int)FactTypeID.Sex && int.TryParse(Row.Text, out var sex) ? ((Sex)sex).ToString() : Text }.Where(x => !string.IsNullOrEmpty(x)));
	}

	public class FtmFactType : FtmObject, IFactType
	{
		internal readonly DbFactType Row;
		internal FtmFactType(DbFactType row) { Row = row; }
		internal override DbObject RowObject => Row;
		public FactTypeID ID => (FactTypeID)Row.ID;
		public string Name => Row.Name;
		public string Label => Row.ShortName ?? Row.Name;
		public FactTypeInfo Info { get => (FactTypeInfo)Row.Info; set { Row.Info = (int)value; Row.Save(); } }
		public int FactClass => Row.FactClass;
		public override string ToString() => Name;
	}

	public class FtmPlace : FtmObject, IPlace
	{
		internal readonly DbPlace Row;
		internal FtmPlace(DbPlace row) { Row = row; }
		internal override DbObject RowObject => Row;
		public PlaceID ID => Row.ID;
		public PlaceName Name => Row.Name.DecodePlaceName();
		public override string ToString() => Row.Name;
	}

	public class FtmRepository : FtmObject, IRepository
	{
		internal readonly DbRepository Row;
		internal FtmRepository(DbRepository row) { Row = row; }
		internal override DbObject RowObject => Row;
		public RepositoryID ID => Row.ID;
		public string Name => Row.Name;
		public string Address => Row.Address;
		public string Phone => Row.Phone;
		public string Email => Row.Email;
		public string Contact => Row.Contact;
		public override string ToString() => Name;
	}

	public class FtmMasterSource : FtmObject, IMasterSource
	{
		readonly DataManager _dm; internal readonly DbMasterSource Row;
		internal FtmMasterSource(DataManager dm, DbMasterSource row) { _dm = dm; Row = row; Media = new FtmMediaManager(dm, this); Notes = new FtmNoteManager(dm, this); }
		internal override DbObject RowObject => Row;
		public SourceID ID => Row.ID;
		public SourceID PID => string.IsNullOrEmpty(Row.PID) ? SourceID.None : (SourceID)Row.PID;
		public string Title => Row.Title;
		public string Author => Row.Author;
		public string PublisherName => Row.PublisherName;
		public string PublisherLocation => Row.PublisherLocation;
		public string PublishDate => Row.PublishDate;
		public string CallNumber => Row.CallNumber;
		public string Comment => Row.Comments;
		public IRepository Repository { get => Row.RepositoryID > 0 ? _dm.Repository(Row.RepositoryID) : null; set { Row.RepositoryID = (int)(value?.ID ?? TaldaTor.Shared.Interfaces.RepositoryID.None); Row.Save(); } }
		public RepositoryID? RepositoryID => Row.RepositoryID > 0 ? (RepositoryID?)Row.RepositoryID : null;
		public MediaManager Media { get; }
		public NoteManager Notes { get; }
		public override string ToString() => Title;
	}

	public class FtmCitation : FtmObject, ICitation
	{
		readonly DataManager _dm; internal readonly DbSource Row;
		internal FtmCitation(DataManager dm, DbSource row) { _dm = dm; Row = row; Media = new FtmMediaManager(dm, this); Notes = new FtmNoteManager(dm, this); }
		internal override DbObject RowObject => Row;
		public SourceID ID => Row.ID;
		public SourceID PID { get => string.IsNullOrEmpty(Row.PID) ? SourceID.None : (SourceID)Row.PID; set { Row.PID = value.IsValid ? value.ToString() : null; Row.Save(); } }
		public IMasterSource Master { get => Row.MasterSourceID > 0 ? _dm.MasterSource(Row.MasterSourceID) : null; set { Row.MasterSourceID = (int)(value?.ID ?? SourceID.None); Row.Save(); } }
		public string CitationText { get => Row.Footnote; set { Row.Footnote = value; Row.Save(); } }
		public string Location { get => Row.PageNumber; set { Row.PageNumber = value; Row.Save(); } }
		public string Url
		{
			get => Row.WebLinks.FirstOrDefault()?.Url;
			set { var w = Row.WebLinks.FirstOrDefault() ?? Row.CreateWebLink(); w.Url = value; w.Save(); }
		}
		public CitationInfo Info { get => (CitationInfo)Row.Info; set { Row.Info = (int)value; Row.Save(); } }
		public MediaManager Media { get; }
		public NoteManager Notes { get; }
		public string ToString(string format, TaldaTor.Shared.Data.CitationFormatInfo formatInfo) => (formatInfo ?? TaldaTor.Shared.Data.CitationFormatInfo.Default).Format(this, format);
		public override string ToString() => string.Join(", ", new[] { Master?.Title, Row.PageNumber, Row.Footnote }.Where(x => !string.IsNullOrEmpty(x)));
	}

	public class FtmMedia : FtmObject, IMedia
	{
		readonly DataManager _dm; internal readonly DbMediaFile Row;
		internal FtmMedia(DataManager dm, DbMediaFile row) { _dm = dm; Row = row; Citations = new FtmCitationManager(dm, this); Notes = new FtmNoteManager(dm, this); }
		internal override DbObject RowObject => Row;
		public MediaID ID => Row.ID;
		public MediaID PID => string.IsNullOrEmpty(Row.PID) ? MediaID.None : (MediaID)Row.PID;
		public string Filename { get => Row.FileName; set { Row.FileName = value; Row.Save(); } }
		public System.Threading.Tasks.Task<Image> LazyThumbnail(ThumbnailManager manager) => System.Threading.Tasks.Task.Run(() => Thumbnail ?? manager?.GetThumbnail(this));
		public string Caption { get => Row.Caption; set { Row.Caption = value; Row.Save(); } }
		public string Description => Row.Description;
		public string Date => Row.FileDate;
		public string Type => Path.GetExtension(Row.FileName ?? "").TrimStart('.').ToLowerInvariant();
		public Image Thumbnail
		{
			get
			{
				try
				{
					if (Row.Thumbnail != null) return Image.FromStream(new MemoryStream(Row.Thumbnail));
					return File.Exists(Row.FileName) ? Image.FromFile(Row.FileName).GetThumbnailImage(96, 96, null, IntPtr.Zero) : null;
				}
				catch (Exception) { return null; }
			}
		}
		public CitationManager Citations { get; }
		public NoteManager Notes { get; }
		public override string ToString() => Caption ?? Path.GetFileName(Filename);
	}

	public class FtmNote : FtmObject, INote
	{
		internal readonly DbNote Row;
		internal FtmNote(DbNote row) { Row = row; }
		internal override DbObject RowObject => Row;
		public NoteID ID => Row.ID;
		public string Text { get => Row.Text; set { Row.Text = value; Row.Save(); } }
		public NoteType Type => (NoteType)Row.Category;
		public override string ToString() => Text;
	}

	// ---- managers: G2's in-memory managers, overridden to read and write the tree's rows ----

	public class FtmPersonManager : PeopleManager
	{
		readonly DataManager _dm;
		internal FtmPersonManager(DataManager dm) { _dm = dm; }
		public override int Count => _dm.Db.Persons.Count;
		public override IPerson Get(PersonID id) => _dm.Person((int)id);
		public override IList<IPerson> GetAll() => _dm.Db.Persons.Keys.OrderBy(k => k).Select(k => (IPerson)_dm.Person(k)).ToList();
		public override IPerson Find(Predicate<IPerson> match) => GetAll().FirstOrDefault(p => match(p));
		public override List<IPerson> FindAll(Predicate<IPerson> match) => GetAll().Where(p => match(p)).ToList();
		public override bool Contains(IPerson item) => item != null && Get(item.ID) == item;
		public override IPerson Create(PersonData data)
		{
			var row = (DbPerson)_dm.Db.DbPersonManager.CreatePerson(0, Guid.Empty);
			var wrapper = new ImportDbWrapper(_dm.NextDB);
			wrapper.CreatePreferredFact(row, FactTypeID.Name, DataManager.EncodeName(data?.Name));
			wrapper.CreatePreferredFact(row, FactTypeID.Sex, ((int)(data?.Sex ?? Sex.Unknown)).ToString());
			return _dm.Person(row.ID);
		}
		/// <summary>Adds a copy of a person from elsewhere (a record or another tree): its name, sex and facts.</summary>
		public override IPerson Attach(IPerson item)
		{
			if (item == null || Contains(item)) return item;
			var person = Create(new PersonData(item));
			foreach (var f in item.Facts.GetAll().Where(f => f.Type?.ID != FactTypeID.Name && f.Type?.ID != FactTypeID.Sex)) person.Facts.Create(new FactData(f));
			return person;
		}
		public override void Detach(IPerson item) => _dm.DeletePerson(item);
		public override void Delete(IPerson item) => _dm.DeletePerson(item);
		public override void Delete(PersonID id) => _dm.DeletePerson(Get(id));
		public override void Clear() { foreach (var p in GetAll().ToList()) Delete(p); }

		/// <summary>All people sorted by name (family, given) then birth.</summary>
		public System.Threading.Tasks.Task<List<IPerson>> GetSortedBySortOrder(FtmPersonSortOrder order, FtmRelativeSortOrder relativeOrder, PersonFormatInfo format) =>
			System.Threading.Tasks.Task.Run(() => GetAll().OrderBy(p => p.Name.FamilyName, StringComparer.CurrentCultureIgnoreCase)
				.ThenBy(p => p.Name.GivenName, StringComparer.CurrentCultureIgnoreCase).ThenBy(p => (p.Birth?.Date as Date)?.Year ?? int.MaxValue).ToList());
	}

	public class FtmRelationshipManager : RelationshipManager
	{
		readonly DataManager _dm;
		internal FtmRelationshipManager(DataManager dm) { _dm = dm; }
		public override int Count => _dm.Db.Relationships.Count;
		public override IRelationship Get(RelationshipID id) => _dm.Relationship((int)id);
		public override IList<IRelationship> GetAll() => _dm.Db.Relationships.Keys.OrderBy(k => k).Select(k => (IRelationship)_dm.Relationship(k)).ToList();
		public override IRelationship Find(Predicate<IRelationship> match) => GetAll().FirstOrDefault(r => match(r));
		public override List<IRelationship> FindAll(Predicate<IRelationship> match) => GetAll().Where(r => match(r)).ToList();
		public override bool Contains(IRelationship item) => item != null && Get(item.ID) == item;
		public IRelationship Create(IPerson primary, IPerson secondary, RelationshipNature nature)
		{
			var row = _dm.Db.DbRelationshipManager.CreateRelationship(RowOf(primary), RowOf(secondary));
			row.Nature = (int)nature; row.Save();
			return _dm.Relationship(row.ID);
		}
		public override IRelationship Create(RelationshipData data) => Create(data?.Primary, data?.Secondary, RelationshipNature.Spouse);
		IDbPerson RowOf(IPerson p) => p != null && _dm.Db.Persons.TryGetValue((int)p.ID, out var r) ? r : null;
		public override IRelationship Attach(IRelationship item)
		{
			if (item == null || Contains(item)) return item;
			var r = Create(item.Primary, item.Secondary, item.Nature);
			foreach (var c in item.GetChildren(true)) r.AddChild(c.Person);
			return r;
		}
		public override void Detach(IRelationship item) => _dm.Db.RemoveRow(DataManager.RowOf(Get(item?.ID ?? RelationshipID.None)));
		public override void Delete(IRelationship item) => Detach(item);
		public override void Delete(RelationshipID id) => Detach(Get(id));
	}

	/// <summary>The facts of one person or relationship (or of the whole tree when the owner is null).</summary>
	public class FtmFactManager : FactManager
	{
		readonly DataManager _dm; readonly FtmObject _owner;
		internal FtmFactManager(DataManager dm, FtmObject owner) : base(owner) { _dm = dm; _owner = owner; }
		IEnumerable<DbFact> Rows() => _dm.Db.Facts.Values.Where(f => _owner == null || f.IsOwnedBy(_owner.RowObject)).OrderBy(f => f.ID);
		IFact View(DbFact f) => _dm.Fact(f.ID);
		public override int Count => Rows().Count();
		public override IFact Get(FactID id) => _dm.Db.Facts.TryGetValue((int)id, out var f) && (_owner == null || f.IsOwnedBy(_owner.RowObject)) ? View(f) : null;
		public override IList<IFact> GetAll() => Rows().Select(View).ToList();
		public override IFact Find(Predicate<IFact> match) => GetAll().FirstOrDefault(f => match(f));
		public override List<IFact> FindAll(Predicate<IFact> match) => GetAll().Where(f => match(f)).ToList();
		public override bool Contains(IFact item) => item != null && Get(item.ID) == item;
		public override List<IFact> FindAll(FactTypeID type) => Rows().Where(f => f.FactTypeId == (int)type).Select(View).ToList();
		public override IFact GetPreferred(FactTypeID type) { var rows = Rows().Where(f => f.FactTypeId == (int)type).ToList(); var p = rows.FirstOrDefault(f => f.IsPreferred) ?? rows.FirstOrDefault(); return p == null ? null : View(p); }
		public override void SetPreferred(FactTypeID type, IFact fact) { if (_owner != null && fact != null && _dm.Db.Facts.TryGetValue((int)fact.ID, out var f)) _dm.Db.SetPreferred(_owner.RowObject, f); }
		public override IList<IFact> GetPreferred() => Rows().Select(f => f.FactTypeId).Distinct().Select(t => GetPreferred((FactTypeID)t)).ToList();
		public override bool IsPreferred(IFact fact) => fact != null && _dm.Db.Facts.TryGetValue((int)fact.ID, out var f) && f.IsPreferred;
		public override IFact Create(FactData data)
		{
			if (_owner == null || data == null) return null;
			var typeId = _dm.FactTypeIdFor(data.Type);
			var row = (DbFact)_dm.Db.DbFactManager.CreateFact(_owner.RowObject, typeId, data.Text is IPersonName name ? DataManager.EncodeName(name) : data.Text?.Text, false);
			row.Date = data.Date?.ToString();
			row.PlaceID = _dm.PlaceIdFor(data.Place);
			row.Private = data.IsPrivate;
			row.Save();
			return View(row);
		}
		/// <summary>Moves a fact of this tree to this owner, or copies one from elsewhere.</summary>
		public override IFact Attach(IFact item)
		{
			if (item == null || _owner == null) return item;
			if (item is FtmFact f && _dm.Db.Facts.TryGetValue(f.Row.ID, out var row) && ReferenceEquals(row, f.Row))
			{
				row.OwnerTableId = _owner.RowObject.TableId; row.OwnerId = _owner.RowObject.ID; row.IsPreferred = false;
				if (!Rows().Any(x => x.ID != row.ID && x.FactTypeId == row.FactTypeId && x.IsPreferred)) row.IsPreferred = true;
				row.Save();
				return item;
			}
			return Create(new FactData(item));
		}
		public override void Detach(IFact item) { if (item != null && _dm.Db.Facts.TryGetValue((int)item.ID, out var f)) _dm.Db.RemoveRow(f); }
		public override void Delete(IFact item) => Detach(item);
		public override void Delete(FactID id) => Detach(Get(id));
	}

	public class FtmFactTypeManager : FactTypeManager
	{
		readonly DataManager _dm;
		internal FtmFactTypeManager(DataManager dm) { _dm = dm; }
		public override int Count => _dm.Db.T.FactTypes.Count;
		public override IFactType Get(FactTypeID id) => _dm.FactType((int)id);
		public override IList<IFactType> GetAll() => _dm.Db.T.FactTypes.Keys.OrderBy(k => k).Select(k => (IFactType)_dm.FactType(k)).ToList();
		public override IFactType Find(Predicate<IFactType> match) => GetAll().FirstOrDefault(t => match(t));
		public override List<IFactType> FindAll(Predicate<IFactType> match) => GetAll().Where(t => match(t)).ToList();
		public override bool Contains(IFactType item) => item != null && Get(item.ID) == item;
		public override List<IFactType> FindAll(FactTypeInfo info) => GetAll().Where(t => (t.Info & info) == info).ToList();
		public override IFactType Create(FactTypeData data)
		{
			if (data == null) return null;
			if (data.ID > FactTypeID.None && Get(data.ID) != null) return Get(data.ID);
			var row = (DbFactType)_dm.Db.DbFactTypeManager.CreateFactType();
			row.Name = data.Name; row.ShortName = data.Label ?? data.Name; row.Info = (int)data.Info; row.FactClass = ((int)data.Info & 512) != 0 ? 512 : 256; row.Save();
			return _dm.FactType(row.ID);
		}
		public override IFactType Attach(IFactType item) => item == null || Contains(item) ? item : Create(new FactTypeData(item));
		public override void Detach(IFactType item) => _dm.Db.RemoveRow(item is FtmFactType t ? t.Row : null);
	}

	public class FtmPlaceManager : PlaceManager
	{
		readonly DataManager _dm;
		internal FtmPlaceManager(DataManager dm) { _dm = dm; }
		public override int Count => _dm.Db.Places.Count;
		public override IPlace Get(PlaceID id) => _dm.Place((int)id);
		public override IList<IPlace> GetAll() => _dm.Db.Places.Keys.OrderBy(k => k).Select(k => (IPlace)_dm.Place(k)).ToList();
		public override IPlace Find(Predicate<IPlace> match) => GetAll().FirstOrDefault(p => match(p));
		public override List<IPlace> FindAll(Predicate<IPlace> match) => GetAll().Where(p => match(p)).ToList();
		public override bool Contains(IPlace item) => item != null && Get(item.ID) == item;
		public override IPlace Create(IPlaceName name) => Get(_dm.PlaceIdFor(name?.ToString()));
		public override IPlace Attach(IPlace item) => item == null || Contains(item) ? item : Get(_dm.PlaceIdFor(item));
		/// <summary>How many facts use the place.</summary>
		public override int GetReferenceCount(IPlace place) => place == null ? 0 : _dm.Db.Facts.Values.Count(f => f.PlaceID == (int)place.ID);
		public override void Detach(IPlace item) { if (item != null && _dm.Db.Places.TryGetValue((int)item.ID, out var p)) _dm.Db.RemoveRow(p); }
		public override void Delete(IPlace item) => Detach(item);
		public override void Delete(PlaceID id) => Detach(Get(id));
	}

	public class FtmRepositoryManager : RepositoryManager
	{
		readonly DataManager _dm;
		internal FtmRepositoryManager(DataManager dm) { _dm = dm; }
		public override int Count => _dm.Db.Repositories.Count;
		public override IRepository Get(RepositoryID id) => _dm.Repository((int)id);
		public override IList<IRepository> GetAll() => _dm.Db.Repositories.Keys.OrderBy(k => k).Select(k => (IRepository)_dm.Repository(k)).ToList();
		public override IRepository Find(Predicate<IRepository> match) => GetAll().FirstOrDefault(r => match(r));
		public override List<IRepository> FindAll(Predicate<IRepository> match) => GetAll().Where(r => match(r)).ToList();
		public override bool Contains(IRepository item) => item != null && Get(item.ID) == item;
		public override IRepository Create(RepositoryData data)
		{
			var row = (DbRepository)_dm.Db.DbRepositoryManager.CreateRepository(data?.Name);
			row.Address = data?.Address; row.Phone = data?.Phone; row.Email = data?.Email; row.Contact = data?.Contact; row.Save();
			return _dm.Repository(row.ID);
		}
		public override IRepository Attach(IRepository item) => item == null || Contains(item) ? item : Create(new RepositoryData(item));
		public override void Detach(IRepository item) { if (item != null && _dm.Db.Repositories.TryGetValue((int)item.ID, out var r)) _dm.Db.RemoveRow(r); }
		public override void Delete(IRepository item) => Detach(item);
	}

	public class FtmSourceManager : SourceManager
	{
		readonly DataManager _dm;
		internal FtmSourceManager(DataManager dm) { _dm = dm; }
		public override int Count => _dm.Db.MasterSources.Count;
		public override IMasterSource Get(SourceID id) => _dm.MasterSource((int)id);
		public override IList<IMasterSource> GetAll() => _dm.Db.MasterSources.Keys.OrderBy(k => k).Select(k => (IMasterSource)_dm.MasterSource(k)).ToList();
		public override IMasterSource Find(Predicate<IMasterSource> match) => GetAll().FirstOrDefault(s => match(s));
		public override List<IMasterSource> FindAll(Predicate<IMasterSource> match) => GetAll().Where(s => match(s)).ToList();
		public override bool Contains(IMasterSource item) => item != null && Get(item.ID) == item;
		public override IMasterSource Create(MasterSourceData data)
		{
			var row = (DbMasterSource)_dm.Db.DbMasterSourceManager.CreateMasterSource(data?.Title);
			if (data != null)
			{
				row.PID = data.PID.IsValid ? data.PID.ToString() : null; row.Author = data.Author; row.PublisherName = data.PublisherName;
				row.PublisherLocation = data.PublisherLocation; row.PublishDate = data.PublishDate; row.CallNumber = data.CallNumber; row.Comments = data.Comment;
				row.RepositoryID = data.RepositoryID.HasValue ? (int)data.RepositoryID.Value : 0;
			}
			row.Save();
			return _dm.MasterSource(row.ID);
		}
		public override IMasterSource Attach(IMasterSource item) => item == null || Contains(item) ? item : Create(new MasterSourceData(item));
		public override void Detach(IMasterSource item) { if (item != null && _dm.Db.MasterSources.TryGetValue((int)item.ID, out var r)) _dm.Db.RemoveRow(r); }
		public override void Delete(IMasterSource item) => Detach(item);
	}

	/// <summary>Citations linked to one object (a fact, person, relationship, media), or all of the tree's when the owner is null.</summary>
	public class FtmCitationManager : CitationManager
	{
		readonly DataManager _dm; readonly FtmObject _owner;
		internal FtmCitationManager(DataManager dm, FtmObject owner) : base(owner) { _dm = dm; _owner = owner; }
		IEnumerable<int> Ids() => _owner == null ? _dm.Db.Citations.Keys.OrderBy(k => k)
			: _dm.Db.SourceLinks.Values.Where(l => l.OwnerTableId == _owner.RowObject.TableId && l.OwnerId == _owner.RowObject.ID).Select(l => l.SourceID).Distinct();
		public override int Count => Ids().Count();
		public override ICitation Get(SourceID id) => Ids().Contains((int)id) ? _dm.Citation((int)id) : null;
		public override IList<ICitation> GetAll() => Ids().Select(i => (ICitation)_dm.Citation(i)).Where(c => c != null).ToList();
		public override ICitation Find(Predicate<ICitation> match) => GetAll().FirstOrDefault(c => match(c));
		public override List<ICitation> FindAll(Predicate<ICitation> match) => GetAll().Where(c => match(c)).ToList();
		public override bool Contains(ICitation item) => item != null && Get(item.ID) == item;
		public override ICitation FindCitation(ICitation citation) => citation == null ? null : Find(c => c == citation || (c.PID.IsValid && c.PID == citation.PID)
			|| (c.Master?.Title == citation.Master?.Title && c.CitationText == citation.CitationText && c.Location == citation.Location));
		public override ICitation Create(CitationData data)
		{
			var row = (DbSource)_dm.Db.DbCitationManager.CreateSource();
			if (data != null)
			{
				row.PID = data.PID.IsValid ? data.PID.ToString() : null; row.MasterSourceID = (int)data.MasterSourceID;
				row.Footnote = data.CitationText; row.PageNumber = data.Location;
				if (!string.IsNullOrEmpty(data.Url)) { var w = row.CreateWebLink(); w.Url = data.Url; w.Save(); }
			}
			row.Save();
			var c = _dm.Citation(row.ID);
			Link(c);
			return c;
		}
		void Link(FtmCitation c) { if (_owner != null && c != null) _dm.Db.LinkCitation(c.Row, _owner.RowObject); }
		/// <summary>Links a citation of this tree to the owner, or copies one from elsewhere (with its master source).</summary>
		public override ICitation Attach(ICitation item)
		{
			if (item == null) return null;
			if (item is FtmCitation c && _dm.Db.Citations.TryGetValue(c.Row.ID, out var row) && ReferenceEquals(row, c.Row)) { Link(c); return c; }
			var master = item.Master == null ? null : _dm.MasterSources.Find(m => m.Title == item.Master.Title) ?? _dm.MasterSources.Attach(item.Master);
			return Create(new CitationData(item) { ID = SourceID.None, MasterSourceID = master?.ID ?? SourceID.None });
		}
		public override void Detach(ICitation item)
		{
			if (item == null) return;
			if (_owner == null) { if (_dm.Db.Citations.TryGetValue((int)item.ID, out var r)) _dm.Db.RemoveRow(r); return; }
			foreach (var l in _dm.Db.SourceLinks.Values.Where(l => l.SourceID == (int)item.ID && l.OwnerTableId == _owner.RowObject.TableId && l.OwnerId == _owner.RowObject.ID).ToList())
				_dm.Db.SourceLinks.Remove(l.ID);
			_dm.Db.Touch();
		}
		public override void Delete(ICitation item) { if (item != null && _dm.Db.Citations.TryGetValue((int)item.ID, out var r)) _dm.Db.RemoveRow(r); }
	}

	/// <summary>Media linked to one object, or all of the tree's when the owner is null.</summary>
	public class FtmMediaManager : MediaManager
	{
		readonly DataManager _dm; readonly FtmObject _owner;
		internal FtmMediaManager(DataManager dm, FtmObject owner) : base(owner) { _dm = dm; _owner = owner; }
		IEnumerable<int> Ids() => _owner == null ? _dm.Db.T.MediaFiles.Keys.OrderBy(k => k) : _dm.Db.MediaOf(_owner.RowObject).Select(m => m.ID);
		public override int Count => Ids().Count();
		public override IMedia Get(MediaID id) => Ids().Contains((int)id) ? _dm.MediaItem((int)id) : null;
		public override IList<IMedia> GetAll() => Ids().Select(i => (IMedia)_dm.MediaItem(i)).Where(m => m != null).ToList();
		public override IMedia Find(Predicate<IMedia> match) => GetAll().FirstOrDefault(m => match(m));
		public override List<IMedia> FindAll(Predicate<IMedia> match) => GetAll().Where(m => match(m)).ToList();
		public override bool Contains(IMedia item) => item != null && Get(item.ID) == item;
		public override IMedia FindMedia(MediaID pid) => pid.IsValid ? Find(m => m.PID == pid) : null;
		public override System.Threading.Tasks.Task<MediaAssociation> GetSortedAssociatedMedia(MediaFileFilter filter, bool includeSubItems, bool sorted, System.Threading.CancellationToken token) =>
			System.Threading.Tasks.Task.Run(() => new MediaAssociation(sorted ? GetAll().OrderBy(m => m.Caption ?? m.Filename) : (IEnumerable<IMedia>)GetAll()), token);
		public override IMedia Create(MediaData data)
		{
			var row = (DbMediaFile)_dm.Db.DbMediaFileManager.CreateMediaFile();
			if (data != null) { row.PID = data.PID.IsValid ? data.PID.ToString() : null; row.FileName = data.Filename; row.Caption = data.Caption; row.Description = data.Description; row.FileDate = data.Date; }
			row.Save();
			if (_owner != null) _dm.Db.LinkMedia(_owner.RowObject, row, -1);
			return _dm.MediaItem(row.ID);
		}
		/// <summary>Links a media item of this tree to the owner, or copies one from elsewhere.</summary>
		public override IMedia Attach(IMedia item)
		{
			if (item == null) return null;
			if (item is FtmMedia m && _dm.Db.T.MediaFiles.TryGetValue(m.Row.ID, out var row) && ReferenceEquals(row, m.Row))
			{ if (_owner != null) _dm.Db.LinkMedia(_owner.RowObject, row, -1); return m; }
			return Create(new MediaData(item));
		}
		public override void Detach(IMedia item)
		{
			if (item == null) return;
			if (_owner == null) { if (_dm.Db.T.MediaFiles.TryGetValue((int)item.ID, out var r)) _dm.Db.RemoveRow(r); return; }
			_dm.Db.EditMediaLinks(links => links.RemoveAll(l => l.MediaFileId == (int)item.ID && l.TableId == _owner.RowObject.TableId && l.ObjectId == _owner.RowObject.ID));
			_dm.Db.Touch();
		}
		public override void Delete(IMedia item) { if (item != null && _dm.Db.T.MediaFiles.TryGetValue((int)item.ID, out var r)) _dm.Db.RemoveRow(r); }
	}

	/// <summary>Notes of one object, or all of the tree's when the owner is null.</summary>
	public class FtmNoteManager : NoteManager
	{
		readonly DataManager _dm; readonly FtmObject _owner;
		internal FtmNoteManager(DataManager dm, FtmObject owner) : base(owner) { _dm = dm; _owner = owner; }
		IEnumerable<DbNote> Rows() => _dm.Db.T.Notes.Values.Where(n => _owner == null || n.IsOwnedBy(_owner.RowObject)).OrderBy(n => n.ID);
		public override int Count => Rows().Count();
		public override INote Get(NoteID id) => Rows().Any(n => n.ID == (int)id) ? _dm.Note((int)id) : null;
		public override IList<INote> GetAll() => Rows().Select(n => (INote)_dm.Note(n.ID)).ToList();
		public override INote Find(Predicate<INote> match) => GetAll().FirstOrDefault(n => match(n));
		public override List<INote> FindAll(Predicate<INote> match) => GetAll().Where(n => match(n)).ToList();
		public override INote Find(NoteType type) => Find(n => n.Type == type);
		public override bool Contains(INote item) => item != null && Get(item.ID) == item;
		public override INote Create(NoteData data)
		{
			var row = (DbNote)_dm.Db.DbNoteManager.CreateNote(_owner?.RowObject, (int)(data?.Type ?? NoteType.Person));
			row.Text = data?.Text; row.Save();
			return _dm.Note(row.ID);
		}
		public override INote Attach(INote item) => item == null || Contains(item) ? item : Create(new NoteData(item));
		public override void Detach(INote item) { if (item != null && _dm.Db.T.Notes.TryGetValue((int)item.ID, out var r)) _dm.Db.RemoveRow(r); }
		public override void Delete(INote item) => Detach(item);
	}
}

namespace FTM.Data
{
	/// <summary>A research task of the tree.</summary>
	public interface ITask { int ID { get; } string Text { get; set; } DateTime CreateDate { get; } DateTime? DueDate { get; set; } int Priority { get; set; } bool Complete { get; set; } IList<string> Categories { get; } }
	public class TaskData
	{
		public TaskData() { }
		public TaskData(ITask task) { Text = task.Text; CreateDate = task.CreateDate; DueDate = task.DueDate; Priority = task.Priority; Complete = task.Complete; }
		public string Text { get; set; }
		public DateTime CreateDate { get; set; } = DateTime.Now;
		public DateTime? DueDate { get; set; }
		public int Priority { get; set; }
		public bool Complete { get; set; }
	}
	public class FtmTask : ITask
	{
		internal readonly DbTask Row;
		internal FtmTask(DbTask row) { Row = row; }
		public int ID => Row.ID;
		public string Text { get => Row.Text; set { Row.Text = value; Row.Save(); } }
		public DateTime CreateDate => Row.CreateDate;
		public DateTime? DueDate { get => Row.DueDate; set { Row.DueDate = value; Row.Save(); } }
		public int Priority { get => Row.Priority; set { Row.Priority = value; Row.Save(); } }
		public bool Complete { get => Row.Complete; set { Row.Complete = value; Row.Save(); } }
		public IList<string> Categories => Row.Categories;
	}
	/// <summary>The tasks of one object of the tree.</summary>
	public class TaskManager
	{
		readonly IFtmDatabaseNext _db; readonly IDbDataObject _owner;
		public TaskManager(IFtmDatabaseNext db, IDbDataObject owner) { _db = db; _owner = owner; }
		public IList<ITask> GetAll() => _db.DbTaskManager.GetTasks(_owner).Select(t => (ITask)new FtmTask((DbTask)t)).ToList();
		public int Count => GetAll().Count;
		public ITask Create(TaskData data)
		{
			var row = (DbTask)_db.DbTaskManager.CreateTask(_owner);
			row.Text = data?.Text; row.CreateDate = data?.CreateDate ?? DateTime.Now; row.DueDate = data?.DueDate; row.Priority = data?.Priority ?? 0; row.Complete = data?.Complete ?? false;
			row.Save();
			return new FtmTask(row);
		}
	}

	/// <summary>A web address kept with a person or citation.</summary>
	public interface IWebLink { string URL { get; set; } string Title { get; set; } }
	public class WebLinkData
	{
		public WebLinkData() { }
		public WebLinkData(IWebLink link) { URL = link?.URL; Title = link?.Title; }
		public string URL { get; set; }
		public string Title { get; set; }
	}
	public class FtmWebLink : IWebLink
	{
		internal readonly DbWebLink Row;
		internal FtmWebLink(DbWebLink row) { Row = row; }
		public string URL { get => Row.Url; set { Row.Url = value; Row.Save(); } }
		public string Title { get => Row.Title; set { Row.Title = value; Row.Save(); } }
	}
	/// <summary>The web links of one object of the tree.</summary>
	public class WebLinkManager
	{
		readonly IFtmDatabaseNext _db; readonly IDbPerson _owner;
		public WebLinkManager(IFtmDatabaseNext db, IDbPerson owner) { _db = db; _owner = owner; }
		public IList<IWebLink> GetAll() => _owner.WebLinks.Select(w => (IWebLink)new FtmWebLink((DbWebLink)w)).ToList();
		public IWebLink Find(Predicate<IWebLink> match) => GetAll().FirstOrDefault(w => match(w));
		public IWebLink Create(WebLinkData data)
		{
			var row = (DbWebLink)_owner.CreateWebLink();
			row.Url = data?.URL; row.Title = data?.Title; row.Save();
			return new FtmWebLink(row);
		}
	}
}
