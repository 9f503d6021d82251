// Stand-in for the host's FTM.Data library: DataManager (the open tree as IDataService over its NextDB database), the file factory and tree settings.
using System;
using System.Collections.Generic;
using System.Linq;
using FTM.Data.DB;
using FTM.Data.NextDB;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace FTM.Data
{
	/// <summary>Gives the tree database behind a data service.</summary>
	public interface IManagersProvider { IFtmDatabaseNext NextDB { get; } }

	/// <summary>
	/// The open tree: the host's IDataService over one NextDB database. People, facts, relationships, sources,
	/// places and media are read from and written to the database rows.
	/// </summary>
	public partial class DataManager : IManagersProvider, IDisposable
	{
		public DataManager(IFtmDatabaseNext db)
		{
			NextDB = db ?? throw new ArgumentNullException(nameof(db));
			Settings = new TreeSettings();
			StickyNoteManager = new StickyNoteManager(db);
			InitManagers();
		}

		/// <summary>Opens (or creates) the tree file as the open tree: committed changes are saved at once.</summary>
		public DataManager(string fileName) : this(DbProviderFactory.Default.CreateDataProvider(DbProviderFactory.Default.CreateStorageProvider(fileName), true)) { Db.AutoSave = true; }

		public IFtmDatabaseNext NextDB { get; }
		internal FtmDatabase Db => (FtmDatabase)NextDB;
		public bool IsDisposed { get; private set; }
		public TreeSettings Settings { get; }
		public StickyNoteManager StickyNoteManager { get; }
		public string FileName => NextDB.Storage?.FileName;
		public string MediaDirectory => NextDB.MediaDirectory;

		partial void InitManagers();
		partial void OnDisposing();

		/// <summary>Writes the tree to its file.</summary>
		public void Save() => (NextDB as FtmDatabase)?.Save();

		public void Dispose()
		{
			if (IsDisposed) return;
			OnDisposing();
			IsDisposed = true;
			NextDB.Close();
		}
	}

	/// <summary>Per-tree display settings.</summary>
	public class TreeSettings
	{
		public OrderedFactTypesList PeCoFactTypes { get; set; }
		public FtmPersonSortOrder SortOrder { get; set; } = FtmPersonSortOrder.LastFirstBirthChr;
		public void ResetSortOptions() { SortOrder = FtmPersonSortOrder.LastFirstBirthChr; }
	}

	public class OrderedFactTypeItem
	{
		public OrderedFactTypeItem(FactTypeID id, int order) { ID = id; Order = order; }
		public FactTypeID ID { get; set; }
		public int Order { get; set; }
	}
	public class OrderedFactTypesList : List<OrderedFactTypeItem> { }

	/// <summary>A note pinned to a person.</summary>
	public class StickyNote
	{
		public StickyNote(int id) { ID = id; }
		public int ID { get; set; }
		public long PersonID { get; set; }
		public string Text { get; set; }
		public DateTime Created { get; set; }
		public void LoadData(DbStickyNote row) { if (row == null) return; PersonID = row.PersonID; Text = row.Text; Created = row.Created; }
	}

	/// <summary>The sticky notes of the tree, as rows of its database.</summary>
	public class StickyNoteManager
	{
		readonly IFtmDatabaseNext _db;
		public StickyNoteManager(IFtmDatabaseNext db) { _db = db; }
		public StickyNote Create(StickyNote note)
		{
			if (note == null) return null;
			var row = _db.DbStickyNoteManager.CreateStickyNote(note.PersonID, note.Text);
			note.ID = row.ID;
			return note;
		}
		public IList<StickyNote> GetForPerson(long personId) => _db.DbStickyNoteManager.GetAllNotesForPerson(personId).Select(r => { var n = new StickyNote(r.ID); n.LoadData(r); return n; }).ToList();
	}

	/// <summary>A tree person linked with a FamilySearch person (Id: the FamilySearch id).</summary>
	public interface IFamilySearchPerson { string Id { get; set; } }
	/// <summary>A tree person with a Findmypast hint request (Id: the request id).</summary>
	public interface IFindmypastPerson { string Id { get; set; } }

	public static class DataServiceExtensions
	{
		/// <summary>The record service a tree person is linked with.</summary>
		public enum RecordServiceProvider { None, Ancestry, FamilySearch, Findmypast }
	}

	/// <summary>Tables of the tree that take part in sync.</summary>
	public enum SyncTable { None, Person, Fact, Relationship, ChildRelationship, Source, MasterSource, Repository, MediaFile, Note, Place, Task }
	/// <summary>What sync does with a changed row.</summary>
	public enum SyncTask { None, Add, Update, Delete }

	public enum FtmPersonSortOrder { LastFirstBirthChr, LastFirstTitleMAkaMarBirthChr }
	public enum FtmRelativeSortOrder { DisplayOrder, BirthOrder }

	/// <summary>Opens tree files: the storage (the file) and the data provider (the database over it).</summary>
	public class DbProviderFactory
	{
		public static DbProviderFactory Default { get; } = new DbProviderFactory();
		public IFtmFileDatabase CreateStorageProvider(string fileName) => new FtmFileDatabase(fileName);
		public IFtmDatabaseNext CreateDataProvider(IFtmFileDatabase storage, bool openForWrite) => new FtmDatabase(storage);
	}
}

namespace FTM.Data.DF.SQLiteSimpleDB
{
	/// <summary>A small SQLite file in the user's data folder (the SQLite provider the module ships is loaded by name).</summary>
	public class SimpleDB
	{
		public class ColumnDesc { public ColumnDesc(string name, string type) { Name = name; Type = type; } public string Name { get; } public string Type { get; } }

		readonly System.Data.IDbConnection _connection;
		public SimpleDB(string path)
		{
			var type = Type.GetType("System.Data.SQLite.SQLiteConnection, System.Data.SQLite", true);
			_connection = (System.Data.IDbConnection)Activator.CreateInstance(type, "Data Source=" + path);
			_connection.Open();
		}

		System.Data.IDbCommand Command(string q) { var c = _connection.CreateCommand(); c.CommandText = q; return c; }
		public void CheckTableDescription(string table, ColumnDesc[] columns) =>
			Query("CREATE TABLE IF NOT EXISTS `" + table + "` (" + string.Join(", ", columns.Select(c => "`" + c.Name + "` " + c.Type)) + ")");
		public int Query(string q) { lock (this) using (var c = Command(q)) return c.ExecuteNonQuery(); }
		/// <summary>The rows of a query; enumerate them as IDataRecord, dispose when done.</summary>
		public System.Data.Common.DbDataReader QueryResponse(string q) { lock (this) using (var c = Command(q)) return (System.Data.Common.DbDataReader)c.ExecuteReader(); }
	}

	public static class SimpleDBFactory
	{
		static readonly Dictionary<string, SimpleDB> _dbs = new Dictionary<string, SimpleDB>();
		public static SimpleDB DatabaseWithId(string id)
		{
			lock (_dbs)
			{
				if (!_dbs.TryGetValue(id, out var db))
				{
					var dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FTM.Research");
					System.IO.Directory.CreateDirectory(dir);
					_dbs[id] = db = new SimpleDB(System.IO.Path.Combine(dir, id + ".sqlite"));
				}
				return db;
			}
		}
	}
}
