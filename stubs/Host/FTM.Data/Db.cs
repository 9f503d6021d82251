// Stand-in for the host's FTM.Data.DB library: the tree's stored rows (people, facts, relationships, sources, media, notes...) kept in memory by FtmDatabase.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FTM.Data.NextDB;
using Newtonsoft.Json;
using TaldaTor.Shared.Interfaces;

namespace FTM.Data.DB
{
	/// <summary>Table numbers: every row is found by (table, id); links and owned rows use them.</summary>
	public static class DbTables
	{
		public const int Person = 1, Fact = 2, Relationship = 3, ChildRelationship = 4, Citation = 5, MasterSource = 6, Repository = 7,
			MediaFile = 8, Note = 9, Place = 10, Task = 11, Tag = 12, WebLink = 13, FactType = 14, MediaFileOriginal = 15, StickyNote = 16, ContactDetail = 17;
	}

	public interface IDbDataObject { int ID { get; } int TableId { get; } void Save(); }
	public interface IDbLinkObject : IDbDataObject { int OwnerTableId { get; } int OwnerId { get; } }

	public interface IDbPerson : IDbDataObject
	{
		int NameFactId { get; }
		int SexFactId { get; }
		int MarriageFactId { get; }
		int PreferredRelationshipId { get; set; }
		int PreferredChildRelationshipId { get; set; }
		int PreferredMediaFileId { get; set; }
		string PreferredMediaFileCrop { get; set; }
		/// <summary>When the person or one of its facts was last changed.</summary>
		DateTime UpdateDate { get; }
		IList<IDbFact> Facts { get; }
		IList<IDbRelationship> Relationships { get; }
		IList<IDbChildRelationship> ChildRelationships { get; }
		IList<IDbWebLink> WebLinks { get; }
		IDbWebLink CreateWebLink();
		void SetFactPreferred(IDbFact fact);
		IDbFact GetFactPreferred(int factTypeId);
		void Remove(IDbFact fact);
		void Remove();
	}

	public interface IDbFact : IDbLinkObject
	{
		int FactTypeId { get; set; }
		int FactTypeID { get; set; }
		bool IsPreferred { get; set; }
		string Text { get; set; }
		string Date { get; set; }
		bool Private { get; set; }
		int PlaceID { get; set; }
		IDbPlace Place { get; }
		IList<IDbMediaFile> MediaFiles { get; }
		IList<IDbSource> Sources { get; }
		void AddMediaFile(IDbMediaFile media);
		void AddSource(IDbSource source);
	}

	public interface IDbFactType : IDbDataObject
	{
		int FactClass { get; set; }
		string Name { get; set; }
		string ShortName { get; set; }
		string Abbreviation { get; set; }
		string Tag { get; set; }
	}

	public interface IDbRelationship : IDbDataObject
	{
		int Person1ID { get; set; }
		int Person2ID { get; set; }
		int Nature { get; set; }
		int Status { get; set; }
		bool Private { get; set; }
		int Order1 { get; set; }
		int Order2 { get; set; }
		IList<IDbFact> Facts { get; }
		IList<IDbChildRelationship> ChildRelationships { get; }
		void SetFactPreferred(IDbFact fact);
		IDbFact GetFactPreferred(int factTypeId);
		void Remove(IDbFact fact);
	}

	public interface IDbChildRelationship : IDbDataObject
	{
		int PersonId { get; set; }
		int RelationshipId { get; set; }
		int Nature1 { get; set; }
		int Nature2 { get; set; }
		int Order { get; set; }
		bool Preferred { get; set; }
		bool Private { get; set; }
	}

	public interface IDbRepository : IDbDataObject
	{
		string Name { get; set; }
		string Address { get; set; }
		string Phone { get; set; }
		string Email { get; set; }
		string Contact { get; set; }
	}

	public interface IDbMasterSource : IDbDataObject
	{
		string PID { get; set; }
		string Title { get; set; }
		string Author { get; set; }
		string PublisherName { get; set; }
		string PublisherLocation { get; set; }
		string PublishDate { get; set; }
		string CallNumber { get; set; }
		string Comments { get; set; }
		int SourceType { get; set; }
		string TemplateData { get; set; }
		string SourceData { get; set; }
		int RepositoryID { get; set; }
		IDbRepository Repository { get; }
	}

	/// <summary>A citation: a page of a master source, linked to facts through source links.</summary>
	public interface IDbSource : IDbDataObject
	{
		string PID { get; set; }
		string PageNumber { get; set; }
		string Comment { get; set; }
		string Footnote { get; set; }
		string Abbreviated { get; set; }
		bool IncludeComment { get; set; }
		bool IncludeWebLink { get; set; }
		int MasterSourceID { get; set; }
		IDbMasterSource MasterSource { get; }
		IList<IDbSourceLink> SourceLinks { get; }
		IList<IDbWebLink> WebLinks { get; }
		IDbWebLink CreateWebLink();
	}

	public interface IDbSourceLink : IDbDataObject
	{
		int SourceID { get; }
		int AssociatedFactID { get; }
		bool Calculated { get; set; }
		int Clarity { get; set; }
		int Evidence { get; set; }
		int Information { get; set; }
		bool IsSource { get; set; }
		string Justification { get; set; }
		int Stars { get; set; }
	}

	public interface IDbNote : IDbLinkObject
	{
		string Text { get; set; }
		int Category { get; set; }
		bool Private { get; set; }
		IDbDataObject LinkedDataObject { get; set; }
	}

	public interface IDbPlace : IDbDataObject
	{
		string Name { get; set; }
		string DisplayName { get; set; }
		int ReferenceCount { get; }
	}

	public interface IDbTag : IDbDataObject { string Name { get; set; } int LinkTableId { get; } }

	public interface IDbTask : IDbLinkObject
	{
		string Text { get; set; }
		DateTime CreateDate { get; set; }
		DateTime? DueDate { get; set; }
		int Priority { get; set; }
		bool SystemTask { get; set; }
		bool Complete { get; set; }
	}

	public interface IDbMediaFile : IDbDataObject
	{
		string PID { get; set; }
		string Caption { get; set; }
		string Description { get; set; }
		string FileDate { get; set; }
		DateTime FileModifiedTime { get; set; }
		string FileName { get; set; }
		byte[] Thumbnail { get; set; }
		bool IsPrivate { get; set; }
		bool IsInMediaDirectory { get; }
		IList<DbMediaLink> MediaLinks { get; }
		IList<IDbNote> Notes { get; }
	}

	public interface IDbMediaFileOriginal : IDbDataObject { int MediaFileId { get; set; } string FileHash { get; set; } }
	public interface IDbWebLink : IDbLinkObject { string Title { get; set; } string Url { get; set; } }

	/// <summary>Tree objects that hold sticky notes (people).</summary>
	public interface IStickyNoteContainer
	{
		PersonID PersonId { get; }
		StickyNoteManager StickyNoteManager { get; }
		int GetStickyNoteCount();
		IList<StickyNote> GetStickyNotes();
	}

	/// <summary>Tree objects that hold research tasks and web links (people).</summary>
	public interface ITaskContainer { TaskManager Tasks { get; } }
	public interface IWebLinkContainer { WebLinkManager WebLinks { get; } }

	public interface IDbSettingsManager
	{
		string DuplicatePeopleList { get; set; }
		/// <summary>Raised with the time of the latest local change of the tree.</summary>
		event EventHandler<FTM.Shared.EventArgs<DateTime>> LatestDateTimeLocalChanged;
	}

	/// <summary>Writes imported or merged rows: facts with their preferred flag, places found by name or created.</summary>
	public class ImportDbWrapper
	{
		readonly IFtmDatabaseNext _db;
		public ImportDbWrapper(IFtmDatabaseNext db) { _db = db; }
		public IDbFact CreateFact(IDbDataObject owner, FactTypeID type, string text, bool preferred) => _db.DbFactManager.CreateFact(owner, (int)type, text, preferred);
		public IDbFact CreatePreferredFact(IDbDataObject owner, FactTypeID type, string text) => CreateFact(owner, type, text, true);
		/// <summary>The place of that name (made if missing), set as the fact's place.</summary>
		public IDbPlace CreateOrGetPlace(IDbFact fact, string name, IPlaceName placeName, bool save)
		{
			if (string.IsNullOrEmpty(name)) return null;
			var place = _db.DbPlaceManager.Find(name) ?? _db.DbPlaceManager.CreatePlace(name);
			if (fact != null) { fact.PlaceID = place.ID; if (save) fact.Save(); }
			return place;
		}
	}

	public static class DateExtensions { public static void ClearDateHash() { } }

	public static class NextDbUtil
	{
		public const int MediaFile = DbTables.MediaFile;
		/// <summary>Key material of the given length for the duplicate search; the stand-in's search does not use it.</summary>
		public static byte[] GetB(int n) => new byte[n];
	}

	/// <summary>A row that was saved: Data is the row, the dictionaries its values before and after.</summary>
	public class DataEventArgs : EventArgs
	{
		public DataEventArgs(object data, IDictionary<string, object> oldValues, IDictionary<string, object> newValues)
		{ Data = data; OldValuesDictionary = oldValues; NewValuesDictionary = newValues; }
		public object Data { get; }
		public IDictionary<string, object> OldValuesDictionary { get; }
		public IDictionary<string, object> NewValuesDictionary { get; }
	}

	// ---- rows ----

	/// <summary>Base of every stored row; Save reports the changed values through the owning manager.</summary>
	public abstract class DbObject : IDbDataObject
	{
		[JsonIgnore] internal FtmDatabase Db;
		[JsonIgnore] internal Dictionary<string, object> Saved;
		public int ID { get; set; }
		[JsonIgnore] public abstract int TableId { get; }
		public virtual void Save() => Db?.OnSaved(this);
		internal Dictionary<string, object> Values() =>
			GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
				&& (p.PropertyType.IsValueType || p.PropertyType == typeof(string))).ToDictionary(p => p.Name, p => p.GetValue(this));
		public override string ToString() => GetType().Name + " " + ID;
	}

	public abstract class DbOwnedObject : DbObject, IDbLinkObject
	{
		public int OwnerTableId { get; set; }
		public int OwnerId { get; set; }
		internal bool IsOwnedBy(IDbDataObject o) => o != null && OwnerTableId == o.TableId && OwnerId == o.ID;
	}

	public class DbPerson : DbObject, IDbPerson
	{
		public override int TableId => DbTables.Person;
		public int PreferredRelationshipId { get; set; }
		public int PreferredChildRelationshipId { get; set; }
		public int PreferredMediaFileId { get; set; }
		public string PreferredMediaFileCrop { get; set; }
		public Guid Guid { get; set; }
		public string ExternalId { get; set; }
		public string FamilySearchId { get; set; }
		public string FindmypastId { get; set; }
		public DateTime UpdateDate { get; set; }
		int PreferredOf(int type) => Db.Facts.Values.Where(f => f.IsOwnedBy(this) && f.FactTypeId == type).OrderByDescending(f => f.IsPreferred).Select(f => f.ID).FirstOrDefault();
		[JsonIgnore] public int NameFactId => PreferredOf((int)FactTypeID.Name);
		[JsonIgnore] public int SexFactId => PreferredOf((int)FactTypeID.Sex);
		[JsonIgnore] public int MarriageFactId => Relationships.SelectMany(r => r.Facts).Where(f => f.FactTypeId == (int)FactTypeID.Marriage).OrderByDescending(f => f.IsPreferred).Select(f => f.ID).FirstOrDefault();
		[JsonIgnore] public IList<IDbFact> Facts => new DbFactList(this);
		[JsonIgnore] public IList<IDbRelationship> Relationships => Db.Relationships.Values.Where(r => r.Person1ID == ID || r.Person2ID == ID).Cast<IDbRelationship>().ToList();
		[JsonIgnore] public IList<IDbChildRelationship> ChildRelationships => Db.ChildRelationships.Values.Where(c => c.PersonId == ID).Cast<IDbChildRelationship>().ToList();
		[JsonIgnore] public IList<IDbWebLink> WebLinks => Db.WebLinks.Values.Where(w => w.IsOwnedBy(this)).Cast<IDbWebLink>().ToList();
		public IDbWebLink CreateWebLink() => Db.Add(Db.WebLinks, new DbWebLink { OwnerTableId = TableId, OwnerId = ID });
		public void SetFactPreferred(IDbFact fact) => Db.SetPreferred(this, fact);
		public IDbFact GetFactPreferred(int factTypeId) => Db.FactsOf(this).FirstOrDefault(f => f.FactTypeId == factTypeId && f.IsPreferred);
		public void Remove(IDbFact fact) => Db.RemoveRow(fact);
		public void Remove() => Db.RemoveRow(this);
		public override string ToString() => Db?.Facts.TryGetValue(NameFactId, out var n) == true ? System.Text.RegularExpressions.Regex.Replace(n.Text ?? "", "[/\\s]+", " ").Trim() : base.ToString();
	}

	/// <summary>The facts of a person or relationship: adding a fact gives it to that owner, removing one deletes it.</summary>
	public class DbFactList : System.Collections.ObjectModel.Collection<IDbFact>
	{
		readonly DbObject _owner;
		internal DbFactList(DbObject owner) : base(owner.Db.FactsOf(owner)) { _owner = owner; }
		protected override void InsertItem(int index, IDbFact item)
		{
			if (item is DbFact f && !f.IsOwnedBy(_owner)) { f.OwnerTableId = _owner.TableId; f.OwnerId = _owner.ID; f.Save(); }
			if (!Items.Contains(item)) base.InsertItem(index, item);
		}
		protected override void RemoveItem(int index) { _owner.Db.RemoveRow(this[index]); base.RemoveItem(index); }
	}

	public class DbFact : DbOwnedObject, IDbFact
	{
		public override int TableId => DbTables.Fact;
		public int FactTypeId { get; set; }
		[JsonIgnore] public int FactTypeID { get => FactTypeId; set => FactTypeId = value; }
		public bool IsPreferred { get; set; }
		public string Text { get; set; }
		public string Date { get; set; }
		public bool Private { get; set; }
		public int PlaceID { get; set; }
		[JsonIgnore] public IDbPlace Place => Db.Places.TryGetValue(PlaceID, out var p) ? p : null;
		[JsonIgnore] public IList<IDbMediaFile> MediaFiles => Db.MediaOf(this);
		[JsonIgnore] public IList<IDbSource> Sources => Db.SourceLinks.Values.Where(l => l.AssociatedFactID == ID).Select(l => (IDbSource)Db.Citations[l.SourceID]).ToList();
		public void AddMediaFile(IDbMediaFile media) => Db.LinkMedia(this, media, -1);
		public void AddSource(IDbSource source) => Db.LinkCitation(source, this);
	}

	public class DbFactType : DbObject, IDbFactType
	{
		public override int TableId => DbTables.FactType;
		public int FactClass { get; set; }
		public int Info { get; set; }
		public string Name { get; set; }
		public string ShortName { get; set; }
		public string Abbreviation { get; set; }
		public string Tag { get; set; }
	}

	public class DbRelationship : DbObject, IDbRelationship
	{
		public override int TableId => DbTables.Relationship;
		public int Person1ID { get; set; }
		public int Person2ID { get; set; }
		public int Nature { get; set; }
		public int Status { get; set; }
		public bool Private { get; set; }
		public int Order1 { get; set; }
		public int Order2 { get; set; }
		[JsonIgnore] public IList<IDbFact> Facts => new DbFactList(this);
		[JsonIgnore] public IList<IDbChildRelationship> ChildRelationships => Db.ChildRelationships.Values.Where(c => c.RelationshipId == ID).Cast<IDbChildRelationship>().ToList();
		public void SetFactPreferred(IDbFact fact) => Db.SetPreferred(this, fact);
		public IDbFact GetFactPreferred(int factTypeId) => Db.FactsOf(this).FirstOrDefault(f => f.FactTypeId == factTypeId && f.IsPreferred);
		public void Remove(IDbFact fact) => Db.RemoveRow(fact);
	}

	public class DbChildRelationship : DbObject, IDbChildRelationship
	{
		public override int TableId => DbTables.ChildRelationship;
		public int PersonId { get; set; }
		public int RelationshipId { get; set; }
		public int Nature1 { get; set; }
		public int Nature2 { get; set; }
		public int Order { get; set; }
		public bool Preferred { get; set; }
		public bool Private { get; set; }
	}

	public class DbRepository : DbObject, IDbRepository
	{
		public override int TableId => DbTables.Repository;
		public string Name { get; set; }
		public string Address { get; set; }
		public string Phone { get; set; }
		public string Email { get; set; }
		public string Contact { get; set; }
	}

	public class DbMasterSource : DbObject, IDbMasterSource
	{
		public override int TableId => DbTables.MasterSource;
		public string PID { get; set; }
		public string Title { get; set; }
		public string Author { get; set; }
		public string PublisherName { get; set; }
		public string PublisherLocation { get; set; }
		public string PublishDate { get; set; }
		public string CallNumber { get; set; }
		public string Comments { get; set; }
		public int SourceType { get; set; }
		public string TemplateData { get; set; }
		public string SourceData { get; set; }
		public int RepositoryID { get; set; }
		[JsonIgnore] public IDbRepository Repository => Db.Repositories.TryGetValue(RepositoryID, out var r) ? r : null;
	}

	public class DbSource : DbObject, IDbSource
	{
		public override int TableId => DbTables.Citation;
		public string PID { get; set; }
		public string PageNumber { get; set; }
		public string Comment { get; set; }
		public string Footnote { get; set; }
		public string Abbreviated { get; set; }
		public bool IncludeComment { get; set; }
		public bool IncludeWebLink { get; set; }
		public int Info { get; set; }
		public int MasterSourceID { get; set; }
		[JsonIgnore] public IDbMasterSource MasterSource => Db.MasterSources.TryGetValue(MasterSourceID, out var m) ? m : null;
		[JsonIgnore] public IList<IDbSourceLink> SourceLinks => Db.SourceLinks.Values.Where(l => l.SourceID == ID).Cast<IDbSourceLink>().ToList();
		[JsonIgnore] public IList<IDbWebLink> WebLinks => Db.WebLinks.Values.Where(w => w.IsOwnedBy(this)).Cast<IDbWebLink>().ToList();
		public IDbWebLink CreateWebLink() => Db.Add(Db.WebLinks, new DbWebLink { OwnerTableId = TableId, OwnerId = ID });
	}

	public class DbSourceLink : DbObject, IDbSourceLink
	{
		public override int TableId => 0;
		public int SourceID { get; set; }
		/// <summary>What the citation is linked to: a fact usually, or a person, relationship or media item.</summary>
		public int OwnerTableId { get; set; } = DbTables.Fact;
		public int OwnerId { get; set; }
		[JsonIgnore] public int AssociatedFactID => OwnerTableId == DbTables.Fact ? OwnerId : 0;
		public bool Calculated { get; set; }
		public int Clarity { get; set; }
		public int Evidence { get; set; }
		public int Information { get; set; }
		public bool IsSource { get; set; }
		public string Justification { get; set; }
		public int Stars { get; set; }
	}

	public class DbNote : DbOwnedObject, IDbNote
	{
		public override int TableId => DbTables.Note;
		public string Text { get; set; }
		public int Category { get; set; }
		public bool Private { get; set; }
		[JsonIgnore] public IDbDataObject LinkedDataObject
		{
			get => Db.Find(OwnerTableId, OwnerId);
			set { OwnerTableId = value?.TableId ?? 0; OwnerId = value?.ID ?? 0; }
		}
	}

	public class DbPlace : DbObject, IDbPlace
	{
		public override int TableId => DbTables.Place;
		public string Name { get; set; }
		public string DisplayName { get; set; }
		[JsonIgnore] public int ReferenceCount => Db.Facts.Values.Count(f => f.PlaceID == ID);
	}

	public class DbTag : DbObject, IDbTag
	{
		public override int TableId => DbTables.Tag;
		public string Name { get; set; }
		public int LinkTableId { get; set; }
		public bool System { get; set; }
		public string Color { get; set; }
	}

	public class DbTagLink { public int TagId { get; set; } public int TableId { get; set; } public int ObjectId { get; set; } }
	public class DbMediaLink { public int MediaFileId { get; set; } public int TableId { get; set; } public int ObjectId { get; set; } public int Order { get; set; } }

	public class DbTask : DbOwnedObject, IDbTask
	{
		public override int TableId => DbTables.Task;
		public string Text { get; set; }
		public DateTime CreateDate { get; set; }
		public DateTime? DueDate { get; set; }
		public int Priority { get; set; }
		public bool SystemTask { get; set; }
		public bool Complete { get; set; }
		public List<string> Categories { get; set; } = new List<string>();
	}

	public class DbMediaFile : DbObject, IDbMediaFile
	{
		public override int TableId => DbTables.MediaFile;
		public string PID { get; set; }
		public string Caption { get; set; }
		public string Description { get; set; }
		public string FileDate { get; set; }
		public DateTime FileModifiedTime { get; set; }
		public string FileName { get; set; }
		public byte[] Thumbnail { get; set; }
		public bool IsPrivate { get; set; }
		[JsonIgnore] public bool IsInMediaDirectory => !string.IsNullOrEmpty(FileName) && !string.IsNullOrEmpty(Db?.MediaDirectory)
			&& Path.GetFullPath(FileName).StartsWith(Path.GetFullPath(Db.MediaDirectory), StringComparison.OrdinalIgnoreCase);
		[JsonIgnore] public IList<DbMediaLink> MediaLinks => Db.MediaLinks.Where(l => l.MediaFileId == ID).ToList();
		[JsonIgnore] public IList<IDbNote> Notes => Db.NotesOf(this);
	}

	public class DbMediaFileOriginal : DbObject, IDbMediaFileOriginal
	{
		public override int TableId => DbTables.MediaFileOriginal;
		public int MediaFileId { get; set; }
		public string FileHash { get; set; }
	}

	public class DbWebLink : DbOwnedObject, IDbWebLink
	{
		public override int TableId => DbTables.WebLink;
		public string Title { get; set; }
		public string Url { get; set; }
	}

	public class DbStickyNote : DbObject
	{
		public override int TableId => DbTables.StickyNote;
		public long PersonID { get; set; }
		public string Text { get; set; }
		public DateTime Created { get; set; }
	}

	public class DbContactDetail : DbObject
	{
		public override int TableId => DbTables.ContactDetail;
		public long PersonID { get; set; }
		public string Value { get; set; }
	}
}
