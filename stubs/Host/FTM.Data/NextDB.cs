// Stand-in for the host's FTM.Data.NextDB library: the open tree database, kept in memory (saved as a JSON tree file), and its managers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FTM.Data.DB;
using FTM.Data.DF.Utils;
using FTM.Data.NextDB.Managers;
using FTM.Data.NextDB.Managers.Extended;
using Newtonsoft.Json;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace FTM.Data.NextDB
{
	public interface IFtmDatabaseCore
	{
		string MediaDirectory { get; }
	}

	public interface IDbManagersProvider
	{
		DbPersonManager DbPersonManager { get; }
		DbFactManager DbFactManager { get; }
		DbFactTypeManager DbFactTypeManager { get; }
		DbRelationshipManager DbRelationshipManager { get; }
		DbChildRelationshipManager DbChildRelationshipManager { get; }
		DbNoteManager DbNoteManager { get; }
		DbTaskManager DbTaskManager { get; }
		DbRepositoryManager DbRepositoryManager { get; }
		DbMasterSourceManager DbMasterSourceManager { get; }
		DbCitationManager DbCitationManager { get; }
		DbCitationLinkManager DbCitationLinkManager { get; }
		DbPlaceManager DbPlaceManager { get; }
		DbTagManager DbTagManager { get; }
		DbTagLinkManager DbTagLinkManager { get; }
		DbMediaFileManager DbMediaFileManager { get; }
		DbMediaFileOriginalManager DbMediaFileOriginalManager { get; }
		DbMediaLinkManager DbMediaLinkManager { get; }
		DbStickyNoteManager DbStickyNoteManager { get; }
		DbContactDetailManager DbContactDetailManager { get; }
	}

	public interface IFtmDatabaseNext : IFtmDatabaseCore, IDbManagersProvider
	{
		IFtmFileDatabase Storage { get; }
		IDbSettingsManager DbSettingsManager { get; }
		DbFamilySearchHintManager DbFamilySearchHintManager { get; }
		DbPersonExternalManager DbPersonExternalManager { get; }
		IDQTransaction BeginTransaction();
		void SuspendUpdateOperations();
		void ResumeUpdateOperations();
		void Close();
	}

	/// <summary>The tree file: its name, open/create/close, and the tables read from it.</summary>
	public interface IFtmFileDatabase
	{
		string FileName { get; }
		bool Open();
		void Create(bool a, bool b, bool c, bool d, bool e);
		void Close();
		void IndexTables();
		IFtmFileDatabase IDatabaseManager();
	}

	static class TableExtensions
	{
		/// <summary>Removes a row of a table (tables are concurrent: background readers may enumerate them while rows change).</summary>
		internal static bool Remove<TV>(this ConcurrentDictionary<int, TV> table, int id) => table.TryRemove(id, out _);
	}

	/// <summary>Where the tree keeps the untouched originals of edited media files (a folder beside its media).</summary>
	public static class MediaBackuper
	{
		public static string GetBackupDirectoryByMediaDirectory(string mediaDirectory) => Path.Combine(mediaDirectory ?? "", "Originals");
		public static string ConstructBackupName(string fileName, int mediaFileId) =>
			Path.GetFileNameWithoutExtension(fileName) + "_" + mediaFileId + Path.GetExtension(fileName);
	}

	/// <summary>Where the tree keeps the profile picture of each person (a folder of its media directory).</summary>
	public static class PersonProfilesUtil
	{
		public static string GetPersonProfileFolder(string mediaDirectory) => Path.Combine(mediaDirectory ?? "", "Profiles");
		public static string ConstructMediaPath(int personId, string mediaDirectory) => Path.Combine(GetPersonProfileFolder(mediaDirectory), personId + ".jpg");
	}

	/// <summary>States of a record matched to a tree person at a search service.</summary>
	public static class DataObjectProvider
	{
		public enum SearchServiceMatchStatusType { None, Ignored, Starred, Merged }
	}

	/// <summary>Tree data asked for that is not (or no longer) there, e.g. the tree was closed meanwhile.</summary>
	public class DataIsNotAvailableException : Exception { public DataIsNotAvailableException(string message = null) : base(message) { } }

	/// <summary>A tree file that cannot be read or written.</summary>
	public class FtmDbException : Exception { public FtmDbException(string message, Exception inner = null) : base(message, inner) { } }

	/// <summary>
	/// The tree file on disk: a JSON document of the tables. Open reads it (a missing file opens empty),
	/// Close writes the tables back when a database over it changed them.
	/// </summary>
	public class FtmFileDatabase : IFtmFileDatabase
	{
		public FtmFileDatabase(string fileName) { FileName = fileName; }
		public string FileName { get; }
		public bool IsOpen { get; private set; }
		internal DbTablesData Tables { get; private set; }
		internal bool Dirty;

		public bool Open()
		{
			try
			{
				Tables = File.Exists(FileName) && new FileInfo(FileName).Length > 0
					? JsonConvert.DeserializeObject<DbTablesData>(File.ReadAllText(FileName), DbTablesData.Json) ?? new DbTablesData()
					: new DbTablesData();
				IsOpen = true;
			}
			// A file another program holds is not opened; one that is no tree file throws the reader's error, as a database driver does.
			catch (IOException) { IsOpen = false; }
			return IsOpen;
		}

		/// <summary>Creates the file as a new, empty tree.</summary>
		public void Create(bool a, bool b, bool c, bool d, bool e) { Tables = new DbTablesData(); IsOpen = true; Save(); }

		public void Save()
		{
			if (Tables == null || string.IsNullOrEmpty(FileName)) return;
			var dir = Path.GetDirectoryName(Path.GetFullPath(FileName));
			if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
			// Media files beside the tree are written relative to its folder, so the tree file can move with them.
			var prefix = dir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var absolute = Tables.MediaFiles.Values.Where(m => m.FileName != null && m.FileName.StartsWith(prefix)).ToDictionary(m => m, m => m.FileName);
			foreach (var m in absolute.Keys) m.FileName = m.FileName.Substring(prefix.Length);
			try { File.WriteAllText(FileName, JsonConvert.SerializeObject(Tables, Formatting.Indented, DbTablesData.Json)); }
			finally { foreach (var kv in absolute) kv.Key.FileName = kv.Value; }
			Dirty = false;
		}

		public void Close() { if (IsOpen && Dirty) Save(); IsOpen = false; }
		public void IndexTables() { }
		public IFtmFileDatabase IDatabaseManager() => this;
	}

	/// <summary>All rows of one tree, as written to the tree file.</summary>
	public class DbTablesData
	{
		internal static readonly JsonSerializerSettings Json = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore };
		public int NextId { get; set; } = 1;
		public string MediaDirectory { get; set; }
		public int HomePersonId { get; set; }
		public ConcurrentDictionary<int, DbPerson> Persons { get; set; } = new ConcurrentDictionary<int, DbPerson>();
		public ConcurrentDictionary<int, DbFact> Facts { get; set; } = new ConcurrentDictionary<int, DbFact>();
		public ConcurrentDictionary<int, DbFactType> FactTypes { get; set; } = new ConcurrentDictionary<int, DbFactType>();
		public ConcurrentDictionary<int, DbRelationship> Relationships { get; set; } = new ConcurrentDictionary<int, DbRelationship>();
		public ConcurrentDictionary<int, DbChildRelationship> ChildRelationships { get; set; } = new ConcurrentDictionary<int, DbChildRelationship>();
		public ConcurrentDictionary<int, DbRepository> Repositories { get; set; } = new ConcurrentDictionary<int, DbRepository>();
		public ConcurrentDictionary<int, DbMasterSource> MasterSources { get; set; } = new ConcurrentDictionary<int, DbMasterSource>();
		public ConcurrentDictionary<int, DbSource> Citations { get; set; } = new ConcurrentDictionary<int, DbSource>();
		public ConcurrentDictionary<int, DbSourceLink> SourceLinks { get; set; } = new ConcurrentDictionary<int, DbSourceLink>();
		public ConcurrentDictionary<int, DbNote> Notes { get; set; } = new ConcurrentDictionary<int, DbNote>();
		public ConcurrentDictionary<int, DbPlace> Places { get; set; } = new ConcurrentDictionary<int, DbPlace>();
		public ConcurrentDictionary<int, DbTag> Tags { get; set; } = new ConcurrentDictionary<int, DbTag>();
		public List<DbTagLink> TagLinks { get; set; } = new List<DbTagLink>();
		public ConcurrentDictionary<int, DbTask> Tasks { get; set; } = new ConcurrentDictionary<int, DbTask>();
		public ConcurrentDictionary<int, DbMediaFile> MediaFiles { get; set; } = new ConcurrentDictionary<int, DbMediaFile>();
		public ConcurrentDictionary<int, DbMediaFileOriginal> MediaFileOriginals { get; set; } = new ConcurrentDictionary<int, DbMediaFileOriginal>();
		public List<DbMediaLink> MediaLinks { get; set; } = new List<DbMediaLink>();
		public ConcurrentDictionary<int, DbWebLink> WebLinks { get; set; } = new ConcurrentDictionary<int, DbWebLink>();
		public ConcurrentDictionary<int, DbStickyNote> StickyNotes { get; set; } = new ConcurrentDictionary<int, DbStickyNote>();
		public ConcurrentDictionary<int, DbContactDetail> ContactDetails { get; set; } = new ConcurrentDictionary<int, DbContactDetail>();
		public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
		/// <summary>FamilySearch match states per person: id -> (record id -> status).</summary>
		public Dictionary<int, Dictionary<string, DataObjectProvider.SearchServiceMatchStatusType>> FamilySearchMatches { get; set; } = new Dictionary<int, Dictionary<string, DataObjectProvider.SearchServiceMatchStatusType>>();
	}

	/// <summary>
	/// The tree database in memory over a tree file: every table, the managers the code calls,
	/// transactions (a snapshot restored on dispose without commit) and the Saved events.
	/// </summary>
	public class FtmDatabase : IFtmDatabaseNext
	{
		readonly FtmFileDatabase _file;
		internal DbTablesData T;

		public FtmDatabase(IFtmFileDatabase storage)
		{
			_file = storage as FtmFileDatabase ?? new FtmFileDatabase(storage?.FileName);
			if (_file.Tables == null) _file.Open();
			T = _file.Tables ?? new DbTablesData();
			foreach (var o in AllRows()) o.Db = this;
			if (T.FactTypes.Count == 0) SeedFactTypes();
			var dir = string.IsNullOrEmpty(_file.FileName) ? null : Path.GetDirectoryName(Path.GetFullPath(_file.FileName));
			if (dir != null) foreach (var m in T.MediaFiles.Values.Where(m => !string.IsNullOrEmpty(m.FileName) && !Path.IsPathRooted(m.FileName))) m.FileName = Path.Combine(dir, m.FileName);
			DbPersonManager = new DbPersonManager(this, T.Persons);
			DbFactManager = new DbFactManager(this, T.Facts);
			DbFactTypeManager = new DbFactTypeManager(this, T.FactTypes);
			DbRelationshipManager = new DbRelationshipManager(this, T.Relationships);
			DbChildRelationshipManager = new DbChildRelationshipManager(this, T.ChildRelationships);
			DbNoteManager = new DbNoteManager(this, T.Notes);
			DbTaskManager = new DbTaskManager(this, T.Tasks);
			DbRepositoryManager = new DbRepositoryManager(this, T.Repositories);
			DbMasterSourceManager = new DbMasterSourceManager(this, T.MasterSources);
			DbCitationManager = new DbCitationManager(this, T.Citations);
			DbCitationLinkManager = new DbCitationLinkManager(this);
			DbPlaceManager = new DbPlaceManager(this, T.Places);
			DbTagManager = new DbTagManager(this, T.Tags);
			DbTagLinkManager = new DbTagLinkManager(this);
			DbMediaFileManager = new DbMediaFileManager(this, T.MediaFiles);
			DbMediaFileOriginalManager = new DbMediaFileOriginalManager(this, T.MediaFileOriginals);
			DbMediaLinkManager = new DbMediaLinkManager(this);
			DbStickyNoteManager = new DbStickyNoteManager(this, T.StickyNotes);
			DbContactDetailManager = new DbContactDetailManager(this, T.ContactDetails);
			DbSettingsManager = new DbSettingsManager(this);
			DbFamilySearchHintManager = new DbFamilySearchHintManager(this);
			DbPersonExternalManager = new DbPersonExternalManager();
		}

		/// <summary>A new tree has the built-in fact types (ids below 1000) with their default flags; FactClass 256 marks person facts, 512 couple facts.</summary>
		void SeedFactTypes()
		{
			foreach (var name in Enum.GetNames(typeof(FactTypeID)))
			{
				var id = (FactTypeID)Enum.Parse(typeof(FactTypeID), name);
				if (id == FactTypeID.None || (int)id >= 1000 || T.FactTypes.ContainsKey((int)id) || name.ToUpperInvariant() == name) continue;
				T.FactTypes[(int)id] = new DbFactType { ID = (int)id, Db = this, Name = name, ShortName = name, Abbreviation = name.Substring(0, Math.Min(4, name.Length)), Tag = name.ToUpperInvariant(),
					Info = (int)FactTypeData.GetDefault(id).Info };
				T.FactTypes[(int)id].FactClass = (T.FactTypes[(int)id].Info & 512) != 0 ? 512 : 256;
			}
		}

		public IFtmFileDatabase Storage => _file;
		public string FileName => _file.FileName;
		public string MediaDirectory
		{
			get => T.MediaDirectory ?? (string.IsNullOrEmpty(_file.FileName) ? Path.Combine(Path.GetTempPath(), "Media")
				: Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_file.FileName)), Path.GetFileNameWithoutExtension(_file.FileName) + " Media"));
			set => T.MediaDirectory = value;
		}
		public bool IsClosed { get; private set; }

		public DbPersonManager DbPersonManager { get; }
		public DbFactManager DbFactManager { get; }
		public DbFactTypeManager DbFactTypeManager { get; }
		public DbRelationshipManager DbRelationshipManager { get; }
		public DbChildRelationshipManager DbChildRelationshipManager { get; }
		public DbNoteManager DbNoteManager { get; }
		public DbTaskManager DbTaskManager { get; }
		public DbRepositoryManager DbRepositoryManager { get; }
		public DbMasterSourceManager DbMasterSourceManager { get; }
		public DbCitationManager DbCitationManager { get; }
		public DbCitationLinkManager DbCitationLinkManager { get; }
		public DbPlaceManager DbPlaceManager { get; }
		public DbTagManager DbTagManager { get; }
		public DbTagLinkManager DbTagLinkManager { get; }
		public DbMediaFileManager DbMediaFileManager { get; }
		public DbMediaFileOriginalManager DbMediaFileOriginalManager { get; }
		public DbMediaLinkManager DbMediaLinkManager { get; }
		public DbStickyNoteManager DbStickyNoteManager { get; }
		public DbContactDetailManager DbContactDetailManager { get; }
		public IDbSettingsManager DbSettingsManager { get; }
		public DbFamilySearchHintManager DbFamilySearchHintManager { get; }
		public DbPersonExternalManager DbPersonExternalManager { get; }

		// ---- tables (shortcuts used by the rows) ----
		internal ConcurrentDictionary<int, DbPerson> Persons => T.Persons;
		internal ConcurrentDictionary<int, DbFact> Facts => T.Facts;
		internal ConcurrentDictionary<int, DbRelationship> Relationships => T.Relationships;
		internal ConcurrentDictionary<int, DbChildRelationship> ChildRelationships => T.ChildRelationships;
		internal ConcurrentDictionary<int, DbRepository> Repositories => T.Repositories;
		internal ConcurrentDictionary<int, DbMasterSource> MasterSources => T.MasterSources;
		internal ConcurrentDictionary<int, DbSource> Citations => T.Citations;
		internal ConcurrentDictionary<int, DbSourceLink> SourceLinks => T.SourceLinks;
		internal ConcurrentDictionary<int, DbPlace> Places => T.Places;
		internal ConcurrentDictionary<int, DbWebLink> WebLinks => T.WebLinks;
		internal List<DbMediaLink> MediaLinks => T.MediaLinks;

		// Link lists are replaced, never changed in place, so readers on other threads can enumerate the one they got.
		readonly object _linkLock = new object();
		internal void EditMediaLinks(Action<List<DbMediaLink>> edit) { lock (_linkLock) { var l = new List<DbMediaLink>(T.MediaLinks); edit(l); T.MediaLinks = l; } }
		internal void EditTagLinks(Action<List<DbTagLink>> edit) { lock (_linkLock) { var l = new List<DbTagLink>(T.TagLinks); edit(l); T.TagLinks = l; } }

		IEnumerable<DbObject> AllRows() => T.Persons.Values.Cast<DbObject>().Concat(T.Facts.Values).Concat(T.FactTypes.Values).Concat(T.Relationships.Values)
			.Concat(T.ChildRelationships.Values).Concat(T.Repositories.Values).Concat(T.MasterSources.Values).Concat(T.Citations.Values).Concat(T.SourceLinks.Values)
			.Concat(T.Notes.Values).Concat(T.Places.Values).Concat(T.Tags.Values).Concat(T.Tasks.Values).Concat(T.MediaFiles.Values).Concat(T.MediaFileOriginals.Values)
			.Concat(T.WebLinks.Values).Concat(T.StickyNotes.Values).Concat(T.ContactDetails.Values);

		/// <summary>Raised after any row was added, saved or removed (the high-level data manager refreshes from it).</summary>
		public event EventHandler Changed;
		internal void Touch() { _file.Dirty = true; Changed?.Invoke(this, EventArgs.Empty); }

		internal T2 Add<T2>(ConcurrentDictionary<int, T2> table, T2 row) where T2 : DbObject
		{
			row.Db = this;
			if (row.ID <= 0 || table.ContainsKey(row.ID)) row.ID = T.NextId++;
			else if (row.ID >= T.NextId) T.NextId = row.ID + 1;
			table[row.ID] = row;
			row.Saved = row.Values();
			Touch();
			return row;
		}

		internal void OnSaved(DbObject row)
		{
			if (row is DbPerson p) p.UpdateDate = DateTime.Now;
			if (row is DbFact f && f.OwnerTableId == DbTables.Person && T.Persons.TryGetValue(f.OwnerId, out var owner)) owner.UpdateDate = DateTime.Now;
			var old = row.Saved ?? new Dictionary<string, object>();
			row.Saved = row.Values();
			Touch();
			if (row is DbFact) DbFactManager.RaiseSaved(new DataEventArgs(row, old, row.Saved));
		}

		internal IDbDataObject Find(int table, int id)
		{
			switch (table)
			{
				case DbTables.Person: return Get(T.Persons, id);
				case DbTables.Fact: return Get(T.Facts, id);
				case DbTables.Relationship: return Get(T.Relationships, id);
				case DbTables.ChildRelationship: return Get(T.ChildRelationships, id);
				case DbTables.Citation: return Get(T.Citations, id);
				case DbTables.MasterSource: return Get(T.MasterSources, id);
				case DbTables.Repository: return Get(T.Repositories, id);
				case DbTables.MediaFile: return Get(T.MediaFiles, id);
				case DbTables.Note: return Get(T.Notes, id);
				case DbTables.Place: return Get(T.Places, id);
				case DbTables.Task: return Get(T.Tasks, id);
				default: return null;
			}
		}
		static T2 Get<T2>(ConcurrentDictionary<int, T2> t, int id) where T2 : class => t.TryGetValue(id, out var r) ? r : null;

		internal IList<IDbFact> FactsOf(IDbDataObject owner) => T.Facts.Values.Where(f => f.IsOwnedBy(owner)).OrderBy(f => f.ID).Cast<IDbFact>().ToList();
		internal IList<IDbNote> NotesOf(IDbDataObject owner) => T.Notes.Values.Where(n => n.IsOwnedBy(owner)).Cast<IDbNote>().ToList();
		internal IList<IDbMediaFile> MediaOf(IDbDataObject owner) => T.MediaLinks.Where(l => owner != null && l.TableId == owner.TableId && l.ObjectId == owner.ID)
			.OrderBy(l => l.Order).Select(l => Get(T.MediaFiles, l.MediaFileId)).Where(m => m != null).Cast<IDbMediaFile>().ToList();

		internal void SetPreferred(IDbDataObject owner, IDbFact fact)
		{
			if (fact == null) return;
			foreach (var f in T.Facts.Values.Where(f => f.IsOwnedBy(owner) && f.FactTypeId == fact.FactTypeId)) f.IsPreferred = f.ID == fact.ID;
			if (fact is DbFact df && !df.IsOwnedBy(owner)) { df.OwnerTableId = owner.TableId; df.OwnerId = owner.ID; df.IsPreferred = true; }
			Touch();
		}

		internal void LinkMedia(IDbDataObject owner, IDbMediaFile media, int order)
		{
			if (owner == null || media == null || T.MediaLinks.Any(l => l.MediaFileId == media.ID && l.TableId == owner.TableId && l.ObjectId == owner.ID)) return;
			EditMediaLinks(l => l.Add(new DbMediaLink { MediaFileId = media.ID, TableId = owner.TableId, ObjectId = owner.ID, Order = order < 0 ? l.Count : order }));
			Touch();
		}

		internal void LinkCitation(IDbSource source, IDbDataObject owner)
		{
			if (source == null || owner == null || T.SourceLinks.Values.Any(l => l.SourceID == source.ID && l.OwnerTableId == owner.TableId && l.OwnerId == owner.ID)) return;
			Add(T.SourceLinks, new DbSourceLink { SourceID = source.ID, OwnerTableId = owner.TableId, OwnerId = owner.ID });
		}

		/// <summary>Removes a row and what hangs off it (its facts, links, notes, tasks, child rows).</summary>
		internal void RemoveRow(IDbDataObject row)
		{
			if (row == null) return;
			int id = row.ID, table = row.TableId;
			switch (row)
			{
				case DbPerson _:
					T.Persons.Remove(id);
					foreach (var f in FactsOf(row).ToList()) RemoveRow(f);
					foreach (var c in T.ChildRelationships.Values.Where(c => c.PersonId == id).ToList()) T.ChildRelationships.Remove(c.ID);
					foreach (var r in T.Relationships.Values.Where(r => r.Person1ID == id || r.Person2ID == id))
					{ if (r.Person1ID == id) r.Person1ID = 0; if (r.Person2ID == id) r.Person2ID = 0; }
					foreach (var s in T.StickyNotes.Values.Where(s => s.PersonID == id).ToList()) T.StickyNotes.Remove(s.ID);
					break;
				case DbFact _:
					T.Facts.Remove(id);
					break;
				case DbRelationship _:
					T.Relationships.Remove(id);
					foreach (var f in FactsOf(row).ToList()) RemoveRow(f);
					foreach (var c in T.ChildRelationships.Values.Where(c => c.RelationshipId == id).ToList()) T.ChildRelationships.Remove(c.ID);
					foreach (var p in T.Persons.Values.Where(p => p.PreferredRelationshipId == id)) p.PreferredRelationshipId = 0;
					break;
				case DbChildRelationship _: T.ChildRelationships.Remove(id); break;
				case DbSource _:
					T.Citations.Remove(id);
					foreach (var l in T.SourceLinks.Values.Where(l => l.SourceID == id).ToList()) T.SourceLinks.Remove(l.ID);
					break;
				case DbMasterSource _: T.MasterSources.Remove(id); break;
				case DbRepository _: T.Repositories.Remove(id); break;
				case DbMediaFile _:
					T.MediaFiles.Remove(id);
					EditMediaLinks(links => links.RemoveAll(l => l.MediaFileId == id));
					break;
				case DbNote _: T.Notes.Remove(id); break;
				case DbPlace _:
					T.Places.Remove(id);
					foreach (var f in T.Facts.Values.Where(f => f.PlaceID == id)) f.PlaceID = 0;
					break;
				case DbTag _: T.Tags.Remove(id); EditTagLinks(links => links.RemoveAll(l => l.TagId == id)); break;
				case DbTask _: T.Tasks.Remove(id); break;
				case DbWebLink _: T.WebLinks.Remove(id); break;
				case DbStickyNote _: T.StickyNotes.Remove(id); break;
				case DbContactDetail _: T.ContactDetails.Remove(id); break;
			}
			{
				foreach (var n in T.Notes.Values.Where(n => n.OwnerTableId == table && n.OwnerId == id).ToList()) T.Notes.Remove(n.ID);
				foreach (var t in T.Tasks.Values.Where(t => t.OwnerTableId == table && t.OwnerId == id).ToList()) T.Tasks.Remove(t.ID);
				foreach (var w in T.WebLinks.Values.Where(w => w.OwnerTableId == table && w.OwnerId == id).ToList()) T.WebLinks.Remove(w.ID);
				EditMediaLinks(links => links.RemoveAll(l => l.TableId == table && l.ObjectId == id));
				foreach (var l in T.SourceLinks.Values.Where(l => l.OwnerTableId == table && l.OwnerId == id).ToList()) T.SourceLinks.Remove(l.ID);
				EditTagLinks(links => links.RemoveAll(l => l.TableId == table && l.ObjectId == id));
			}
			Touch();
		}

		// ---- transactions ----
		int _transactionDepth;
		public IDQTransaction BeginTransaction() => new Transaction(this);

		sealed class Transaction : IDQTransaction
		{
			readonly FtmDatabase _db; readonly string _snapshot; bool _done;
			public Transaction(FtmDatabase db)
			{
				_db = db;
				if (db._transactionDepth++ == 0) _snapshot = JsonConvert.SerializeObject(db.T, DbTablesData.Json);
			}
			/// <summary>Keeps the changes; the outermost commit writes the tree file when the database saves automatically.</summary>
			public void Commit()
			{
				_done = true;
				if (_snapshot != null && _db.AutoSave && _db.AutoSaveSuspended == 0) _db.Save();
			}
			public void Rollback()
			{
				if (_snapshot == null) return;
				var restored = JsonConvert.DeserializeObject<DbTablesData>(_snapshot, DbTablesData.Json);
				foreach (var p in typeof(DbTablesData).GetProperties())
				{
					object now = p.GetValue(_db.T), then = p.GetValue(restored);
					if (now is System.Collections.IDictionary d) { d.Clear(); foreach (System.Collections.DictionaryEntry e in (System.Collections.IDictionary)then) d.Add(e.Key, e.Value); }
					else p.SetValue(_db.T, then);
				}
				foreach (var o in _db.AllRows()) o.Db = _db;
				_db.Touch();
			}
			public void Dispose()
			{
				_db._transactionDepth--;
				if (!_done) Rollback();
				_done = true;
			}
		}

		/// <summary>Whether committed changes are written to the tree file at once (the open tree does; a file opened to merge from does not).</summary>
		public bool AutoSave { get; set; }
		internal int AutoSaveSuspended;

		int _suspended;
		public bool UpdatesSuspended => _suspended > 0;
		public void SuspendUpdateOperations() => _suspended++;
		public void ResumeUpdateOperations() { if (_suspended > 0) _suspended--; }

		/// <summary>Closing writes a changed tree back to its file.</summary>
		public void Save() => _file.Save();
		public void Close() { if (IsClosed) return; IsClosed = true; _file.Close(); }
	}
}

namespace FTM.Data.NextDB.Managers
{
	public enum DbTableHint { None, Person, Fact, Relationship }
	public enum DateSortOrder { Ascending, Descending }
	public enum PersonSortOrder { FamTreeName, GivenName, BirthDate }

	/// <summary>Common part of the managers over one table: get, all, ids, remove, Saved.</summary>
	public class DbManager<TI, TC> where TC : DbObject, TI where TI : class, IDbDataObject
	{
		internal readonly FtmDatabase Db;
		internal readonly ConcurrentDictionary<int, TC> Table;
		internal DbManager(FtmDatabase db, ConcurrentDictionary<int, TC> table) { Db = db; Table = table; }
		public TI Get(int id) => Table.TryGetValue(id, out var r) ? r : null;
		public IList<TI> GetAll() => Table.Values.OrderBy(r => r.ID).Cast<TI>().ToList();
		public IList<int> GetAllIDs() => Table.Keys.OrderBy(k => k).ToList();
		public void RemoveObject(TI row) => Db.RemoveRow(row);
		internal TC New(TC row) => Db.Add(Table, row);
		public event EventHandler<DataEventArgs> Saved;
		internal void RaiseSaved(DataEventArgs e) => Saved?.Invoke(this, e);
	}

	public interface IDbPersonManager
	{
		IDbPerson Get(int id);
		IList<int> GetAllIDs();
		Task QuickFindDuplicates(FTM.Shared.QuickSearchParameters parameters, Func<long, long, bool> callback, string otherFileName, byte[] key);
	}

	public class DbPersonManager : DbManager<IDbPerson, DbPerson>, IDbPersonManager, IExtendedDbPersonManager
	{
		internal DbPersonManager(FtmDatabase db, ConcurrentDictionary<int, DbPerson> t) : base(db, t) { }
		public IDbPerson CreatePerson(int id, Guid guid) => New(new DbPerson { ID = id, Guid = guid == Guid.Empty ? Guid.NewGuid() : guid });

		static (string given, string family) SplitName(string text)
		{
			var name = text ?? "";
			int a = name.IndexOf('/'), b = a < 0 ? -1 : name.IndexOf('/', a + 1);
			if (a < 0) { var parts = name.Trim().Split(' '); return (string.Join(" ", parts.Take(parts.Length - 1)), parts.Last()); }
			return ((name.Substring(0, a) + (b > 0 ? name.Substring(b + 1) : "")).Trim(), (b > 0 ? name.Substring(a + 1, b - a - 1) : name.Substring(a + 1)).Trim());
		}

		/// <summary>(id, family name, given name, sex) of every person, the sexes in the order given, then by name.</summary>
		public IList<(long, string, string, string)> GetSortedListIDFamNamesAndSexByCustomSexOrder(List<string> sexOrder, Tuple<PersonSortOrder, bool, PersonFormatInfo> sort)
		{
			var rows = Table.Values.Select(p =>
			{
				var name = SplitName(Db.Facts.TryGetValue(p.NameFactId, out var n) ? n.Text : "");
				var sex = Db.Facts.TryGetValue(p.SexFactId, out var s) ? s.Text ?? "" : Convert.ToString((int)Sex.Unknown);
				return ((long)p.ID, name.family, name.given, sex);
			});
			int Rank(string s) { var i = sexOrder?.IndexOf(s) ?? -1; return i < 0 ? int.MaxValue : i; }
			var sorted = rows.OrderBy(r => Rank(r.Item4)).ThenBy(r => r.Item2, StringComparer.CurrentCultureIgnoreCase).ThenBy(r => r.Item3, StringComparer.CurrentCultureIgnoreCase);
			return (sort == null || sort.Item2 ? sorted : sorted.Reverse()).ToList();
		}

		/// <summary>
		/// An unstarted task that reports each pair of people (in this tree, or this tree and the other file's people)
		/// with the same family name, given name and sex; the callback returns false to stop.
		/// </summary>
		public Task QuickFindDuplicates(FTM.Shared.QuickSearchParameters parameters, Func<long, long, bool> callback, string otherFileName, byte[] key)
		{
			return new Task(() =>
			{
				var mine = GetSortedListIDFamNamesAndSexByCustomSexOrder(null, null);
				IList<(long, string, string, string)> other = mine;
				bool sameTree = string.IsNullOrEmpty(otherFileName);
				if (!sameTree)
				{
					var file = new FtmFileDatabase(otherFileName);
					if (!file.Open()) return;
					other = new FtmDatabase(file).DbPersonManager.GetSortedListIDFamNamesAndSexByCustomSexOrder(null, null);
				}
				string Key((long, string, string, string) r) => (r.Item2 + "|" + r.Item3 + "|" + r.Item4).ToLowerInvariant();
				var byKey = other.GroupBy(Key).ToDictionary(g => g.Key, g => g.ToList());
				foreach (var r in mine)
				{
					if (string.IsNullOrWhiteSpace(r.Item2 + r.Item3) || !byKey.TryGetValue(Key(r), out var matches)) continue;
					foreach (var m in matches)
					{
						if (sameTree && m.Item1 <= r.Item1) continue;
						if (!callback(r.Item1, m.Item1)) return;
					}
				}
			});
		}
	}

	public class DbFactManager : DbManager<IDbFact, DbFact>
	{
		internal DbFactManager(FtmDatabase db, ConcurrentDictionary<int, DbFact> t) : base(db, t) { }
		/// <summary>The owner's facts, only the given fact types when some are given.</summary>
		public IDbFact[] GetFacts(IDbDataObject owner, params int[] factTypes) =>
			Db.FactsOf(owner).Where(f => factTypes == null || factTypes.Length == 0 || factTypes.Contains(f.FactTypeId)).ToArray();
		public IDbFact CreateFact(IDbDataObject owner, int factTypeId, string text, bool preferred)
		{
			var f = New(new DbFact { OwnerTableId = owner.TableId, OwnerId = owner.ID, FactTypeId = factTypeId, Text = text });
			if (preferred || !Db.FactsOf(owner).Any(x => x.FactTypeId == factTypeId && x.IsPreferred)) Db.SetPreferred(owner, f);
			return f;
		}
	}

	public class DbFactTypeManager : DbManager<IDbFactType, DbFactType>
	{
		internal DbFactTypeManager(FtmDatabase db, ConcurrentDictionary<int, DbFactType> t) : base(db, t) { }
		/// <summary>A new custom fact type (ids from 1000 up).</summary>
		public IDbFactType CreateFactType() => New(new DbFactType { ID = Math.Max(1000, Table.Keys.DefaultIfEmpty(0).Max() + 1) });
	}

	public class DbRelationshipManager : DbManager<IDbRelationship, DbRelationship>
	{
		internal DbRelationshipManager(FtmDatabase db, ConcurrentDictionary<int, DbRelationship> t) : base(db, t) { }
		public IDbRelationship CreateRelationship(IDbPerson person1, IDbPerson person2)
		{
			var r = New(new DbRelationship { Person1ID = person1?.ID ?? 0, Person2ID = person2?.ID ?? 0 });
			foreach (var p in new[] { person1, person2 }.OfType<DbPerson>()) if (p.PreferredRelationshipId <= 0) p.PreferredRelationshipId = r.ID;
			return r;
		}
	}

	public class DbChildRelationshipManager : DbManager<IDbChildRelationship, DbChildRelationship>
	{
		internal DbChildRelationshipManager(FtmDatabase db, ConcurrentDictionary<int, DbChildRelationship> t) : base(db, t) { }
		public IDbChildRelationship CreateChildRelationship(IDbPerson child, IDbRelationship relationship)
		{
			var c = New(new DbChildRelationship { PersonId = child.ID, RelationshipId = relationship.ID, Preferred = !Db.ChildRelationships.Values.Any(x => x.PersonId == child.ID) });
			if (child is DbPerson p && p.PreferredChildRelationshipId <= 0) p.PreferredChildRelationshipId = c.ID;
			return c;
		}
	}

	public class DbNoteManager : DbManager<IDbNote, DbNote>
	{
		internal DbNoteManager(FtmDatabase db, ConcurrentDictionary<int, DbNote> t) : base(db, t) { }
		public IList<IDbNote> GetNotes(IDbDataObject owner) => Db.NotesOf(owner);
		public IDbNote CreateNote(IDbDataObject owner, int category) => New(new DbNote { OwnerTableId = owner?.TableId ?? 0, OwnerId = owner?.ID ?? 0, Category = category });
		/// <summary>A new note like the given one (category, privacy), not yet linked.</summary>
		public IDbNote CreateNote(IDbNote like) => New(new DbNote { Category = like?.Category ?? 0, Private = like?.Private ?? false });
	}

	public class DbTaskManager : DbManager<IDbTask, DbTask>
	{
		internal DbTaskManager(FtmDatabase db, ConcurrentDictionary<int, DbTask> t) : base(db, t) { }
		public IList<IDbTask> GetTasks(IDbDataObject owner) => Table.Values.Where(t => t.IsOwnedBy(owner)).Cast<IDbTask>().ToList();
		public List<IDbTask> GetUnlinkedTasks() => Table.Values.Where(t => t.OwnerId <= 0).Cast<IDbTask>().ToList();
		public IDbTask CreateTask(IDbDataObject owner) => New(new DbTask { OwnerTableId = owner?.TableId ?? 0, OwnerId = owner?.ID ?? 0, CreateDate = DateTime.Now });
		public IDbTask CreateTask() => CreateTask(null);
	}

	public class DbRepositoryManager : DbManager<IDbRepository, DbRepository>
	{
		internal DbRepositoryManager(FtmDatabase db, ConcurrentDictionary<int, DbRepository> t) : base(db, t) { }
		public IDbRepository CreateRepository(string name) => New(new DbRepository { Name = name });
	}

	public class DbMasterSourceManager : DbManager<IDbMasterSource, DbMasterSource>
	{
		internal DbMasterSourceManager(FtmDatabase db, ConcurrentDictionary<int, DbMasterSource> t) : base(db, t) { }
		public IDbMasterSource CreateMasterSource(string title) => New(new DbMasterSource { Title = title });
	}

	public class DbCitationManager : DbManager<IDbSource, DbSource>
	{
		internal DbCitationManager(FtmDatabase db, ConcurrentDictionary<int, DbSource> t) : base(db, t) { }
		public IDbSource CreateSource() => New(new DbSource());
		public IDbSource CreateSource(IDbFact fact) { var s = CreateSource(); Db.LinkCitation(s, fact); return s; }
	}

	public class DbCitationLinkManager
	{
		readonly FtmDatabase _db;
		internal DbCitationLinkManager(FtmDatabase db) { _db = db; }
		public IList<IDbSource> GetSources(IDbFact fact) => fact == null ? new List<IDbSource>() : _db.SourceLinks.Values.Where(l => l.AssociatedFactID == fact.ID)
			.Select(l => _db.Citations.TryGetValue(l.SourceID, out var s) ? s : null).Where(s => s != null).Cast<IDbSource>().ToList();
	}

	public class DbPlaceManager : DbManager<IDbPlace, DbPlace>
	{
		internal DbPlaceManager(FtmDatabase db, ConcurrentDictionary<int, DbPlace> t) : base(db, t) { }
		public IDbPlace Find(string name) => Table.Values.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
		public IDbPlace CreatePlace(string name) => New(new DbPlace { Name = name });
	}

	public class DbTagManager : DbManager<IDbTag, DbTag>
	{
		internal DbTagManager(FtmDatabase db, ConcurrentDictionary<int, DbTag> t) : base(db, t) { }
		public IList<IDbTag> GetAllTags(int linkTableId) => Table.Values.Where(t => t.LinkTableId == linkTableId).Cast<IDbTag>().ToList();
		public IList<IDbTag> GetTags(IDbDataObject o) => o == null ? new List<IDbTag>() : Db.T.TagLinks.Where(l => l.TableId == o.TableId && l.ObjectId == o.ID)
			.Select(l => Get(l.TagId)).Where(t => t != null).ToList();
		public IDbTag CreateTag(int id, string name, bool system, string color, bool hidden, int linkTableId) =>
			New(new DbTag { ID = id, Name = name, System = system, Color = color, LinkTableId = linkTableId });
	}

	public class DbTagLinkManager
	{
		readonly FtmDatabase _db;
		internal DbTagLinkManager(FtmDatabase db) { _db = db; }
		public void AttachTag(IDbDataObject o, IDbTag tag)
		{
			if (o == null || tag == null || IsIdPresentAmongAssociatedObjects(tag, o.TableId, o.ID)) return;
			_db.EditTagLinks(l => l.Add(new DbTagLink { TagId = tag.ID, TableId = o.TableId, ObjectId = o.ID }));
			_db.Touch();
		}
		public bool IsIdPresentAmongAssociatedObjects(IDbTag tag, int tableId, int id) => _db.T.TagLinks.Any(l => l.TagId == tag.ID && l.TableId == tableId && l.ObjectId == id);
	}

	public class DbMediaFileManager : DbManager<IDbMediaFile, DbMediaFile>
	{
		internal DbMediaFileManager(FtmDatabase db, ConcurrentDictionary<int, DbMediaFile> t) : base(db, t) { }
		public IList<IDbMediaFile> GetMediaFiles(IDbDataObject o) => Db.MediaOf(o);
		public IDbMediaFile CreateMediaFile() => New(new DbMediaFile());
		public IDbMediaFile CreateMediaFile(IDbDataObject owner, int order) { var m = CreateMediaFile(); Db.LinkMedia(owner, m, order); return m; }
		/// <summary>Media linked to the object itself and to its facts (and, for a person, its relationships and their facts).</summary>
		public long GetCountOfAllMediaLinkedToObject(IDbDataObject o, CancellationToken token)
		{
			var owners = new List<IDbDataObject> { o };
			owners.AddRange(Db.FactsOf(o));
			if (o is IDbPerson p) foreach (var r in p.Relationships) { owners.Add(r); owners.AddRange(r.Facts); }
			var ids = new HashSet<int>();
			foreach (var owner in owners) { token.ThrowIfCancellationRequested(); foreach (var m in Db.MediaOf(owner)) ids.Add(m.ID); }
			return ids.Count;
		}
	}

	public class DbMediaFileOriginalManager : DbManager<IDbMediaFileOriginal, DbMediaFileOriginal>
	{
		internal DbMediaFileOriginalManager(FtmDatabase db, ConcurrentDictionary<int, DbMediaFileOriginal> t) : base(db, t) { }
		public IDbMediaFileOriginal GetByMediaFileId(int mediaFileId) => Table.Values.FirstOrDefault(o => o.MediaFileId == mediaFileId);
		public IDbMediaFileOriginal Insert(int mediaFileId, string fileHash) => New(new DbMediaFileOriginal { MediaFileId = mediaFileId, FileHash = fileHash });
	}

	public class DbMediaLinkManager
	{
		readonly FtmDatabase _db;
		internal DbMediaLinkManager(FtmDatabase db) { _db = db; }
		public void AddMediaFile(IDbDataObject owner, IDbMediaFile media, int order) => _db.LinkMedia(owner, media, order);
	}

	public class DbStickyNoteManager : DbManager<DbStickyNote, DbStickyNote>
	{
		internal DbStickyNoteManager(FtmDatabase db, ConcurrentDictionary<int, DbStickyNote> t) : base(db, t) { }
		public IList<DbStickyNote> GetAllNotesForPerson(long personId) => Table.Values.Where(s => s.PersonID == personId).ToList();
		public DbStickyNote CreateStickyNote(long personId, string text) => New(new DbStickyNote { PersonID = personId, Text = text, Created = DateTime.Now });
	}

	public class DbContactDetailManager : DbManager<DbContactDetail, DbContactDetail>
	{
		internal DbContactDetailManager(FtmDatabase db, ConcurrentDictionary<int, DbContactDetail> t) : base(db, t) { }
		public IList<DbContactDetail> GetContactDetailsByMatchedPersonId(long personId) => Table.Values.Where(c => c.PersonID == personId).ToList();
	}

	/// <summary>Tree settings kept in the tree file.</summary>
	public class DbSettingsManager : IDbSettingsManager
	{
		readonly FtmDatabase _db;
		internal DbSettingsManager(FtmDatabase db) { _db = db; db.Changed += (s, e) => { if (!_raising) LatestDateTimeLocalChanged_Set(DateTime.Now); }; }
		string this[string key] { get => _db.T.Settings.TryGetValue(key, out var v) ? v : null; set { _db.T.Settings[key] = value; } }
		public string DuplicatePeopleList { get => this[nameof(DuplicatePeopleList)]; set { this[nameof(DuplicatePeopleList)] = value; _db.Touch(); } }
		bool _raising;
		void LatestDateTimeLocalChanged_Set(DateTime t)
		{
			this["LatestDateTimeLocalChanged"] = t.ToString("o");
			_raising = true;
			try { LatestDateTimeLocalChanged?.Invoke(this, new FTM.Shared.EventArgs<DateTime>(t)); } finally { _raising = false; }
		}
		public event EventHandler<FTM.Shared.EventArgs<DateTime>> LatestDateTimeLocalChanged;
	}

	/// <summary>The FamilySearch records matched, ignored or starred for each person of the tree.</summary>
	public class DbFamilySearchHintManager
	{
		readonly FtmDatabase _db;
		internal DbFamilySearchHintManager(FtmDatabase db) { _db = db; }
		Dictionary<string, DataObjectProvider.SearchServiceMatchStatusType> Of(int personId)
		{
			if (!_db.T.FamilySearchMatches.TryGetValue(personId, out var d)) _db.T.FamilySearchMatches[personId] = d = new Dictionary<string, DataObjectProvider.SearchServiceMatchStatusType>();
			return d;
		}
		void Set(string id, PersonID person, DataObjectProvider.SearchServiceMatchStatusType status) { if (id == null) return; Of((int)person)[id] = status; _db.Touch(); }
		public List<string> GetAllMatchesForPerson(int personId) => Of(personId).Keys.ToList();
		public List<string> GetIgnoreListForPerson(int personId) => Of(personId).Where(kv => kv.Value == DataObjectProvider.SearchServiceMatchStatusType.Ignored).Select(kv => kv.Key).ToList();
		public DataObjectProvider.SearchServiceMatchStatusType StatusForMatch(string id, long personId) => id != null && Of((int)personId).TryGetValue(id, out var s) ? s : DataObjectProvider.SearchServiceMatchStatusType.None;
		public void AcceptMatchForPerson(string id, PersonID person) => Set(id, person, DataObjectProvider.SearchServiceMatchStatusType.Merged);
		public void IgnoreMatchForPerson(string id, PersonID person) => Set(id, person, DataObjectProvider.SearchServiceMatchStatusType.Ignored);
		public void StarMatchForPerson(string id, PersonID person) => Set(id, person, DataObjectProvider.SearchServiceMatchStatusType.Starred);
		public void RemoveMatchForPerson(string id, PersonID person) { if (id != null && Of((int)person).Remove(id)) _db.Touch(); }
	}

	/// <summary>Ids of people at outside services, written in batches; the stand-in writes at once.</summary>
	public class DbPersonExternalManager { public void Flush(int batch) { } }
}

namespace FTM.Data.NextDB.Managers.Extended
{
	public interface IExtendedDbPersonManager
	{
		IList<(long, string, string, string)> GetSortedListIDFamNamesAndSexByCustomSexOrder(List<string> sexOrder, Tuple<PersonSortOrder, bool, PersonFormatInfo> sort);
	}
}


namespace FTM.Data.NextDB.Objects
{
	public static class NextDbTaskMetaData { public static class Table { public const int LinkTableID = DbTables.Task; } }
	public static class NextDbMediaFileMetaData { public static class Table { public const int LinkTableID = DbTables.MediaFile; } }
}

namespace FTM.Data.DF.Utils
{
	/// <summary>Reads a database integer however it was boxed (long, int, short, decimal, text...); null and DBNull give 0.</summary>
	public static class IntegralUnboxing
	{
		public static long ToInt64(object value) => value == null || value is DBNull ? 0L : Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>A transaction: changes are kept on Commit, undone when disposed without it.</summary>
	public interface IDQTransaction : IDisposable { void Commit(); void Rollback(); }
}

