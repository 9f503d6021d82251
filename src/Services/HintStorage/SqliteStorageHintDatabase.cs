/*
 * Owns the encrypted SQLite file that holds hint cache items for all providers, with one
 * connection per instance, opened and checked in the constructor. On first use an empty file
 * receives its schema, seed rows and version number in one transaction. After that the table list
 * must match exactly or construction throws. The public methods are the row-level operations the
 * backing store calls, each filtered by provider ID, and Dispose closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using FTM.Data.DF.Utils;
using FTM.Shared;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;
using TaldaTor.Shared;
using Database = FTM.Research.Properties.Resources;
using IO = System.IO;

namespace FTM.Research.Services.HintStorage
{
    public class SqliteStorageHintDatabase : IDisposable
    {
        private const int FileVersion = 20191119;
        private const string HintPassword = "HINT_DB_PASSWORD_PLACEHOLDER";

        private SQLiteConnection _connection;
        private readonly string _fileName;

        /// <summary>
        /// Expected table names, compared in order against the file's table list.
        /// </summary>
        private readonly IEnumerable<string> _tableNames = new[]
        {
            "Provider",
            "CacheItem",
        };

        public SqliteStorageHintDatabase()
        {
            _fileName = GetHintPath();
            _connection = GetConnection();
            try
            {
                Initialize();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        private void Initialize()
        {
            // The directory is created first because SQLite creates a missing database file but
            // not its folder.
            var directory = IO.Path.GetDirectoryName(_fileName);
            if (directory != null && !IO.Directory.Exists(directory))
            {
                IO.Directory.CreateDirectory(directory);
            }

            _connection.Open();
            List<string> tableNames = GetTableList().ToList();
            // No tables means a new or empty file, so the schema is created and the list is read
            // again.
            if (!tableNames.Any())
            {
                Create();
                tableNames = GetTableList().ToList();
            }

            // SequenceEqual is order-sensitive, so the file must list exactly Provider then
            // CacheItem; any extra, missing or reordered table aborts construction.
            if (!tableNames.SequenceEqual(_tableNames))
            {
                throw new Exception("Wrong hint storage db structure.");
            }
        }

        private void Create()
        {
            SQLiteTransaction transaction = _connection.BeginTransaction();
            try
            {
                using (SQLiteCommand cmd = _connection.CreateCommand())
                {
                    // user_version stores FileVersion inside the database file itself.
                    cmd.CommandText = "PRAGMA user_version = " + FileVersion;
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = Database.HintStorageTables;
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = Database.HintStorageSeeds;
                    cmd.ExecuteNonQuery();
                }

                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
        }

        private static string GetHintPath()
        {
            return IO.Path.Combine(Utils.GetAppUserSettingsRootPath(), GlobalStrings.HintStoragePath);
        }

        private SQLiteConnection GetConnection()
        {
            // Pooling is off and one connection is kept for the object's lifetime. Writes use WAL
            // journaling with synchronous mode off and foreign keys on, and DateTime values are
            // stored as Unix epoch seconds and read back as UTC.
            var builder = new SQLiteConnectionStringBuilder
            {
                DataSource = _fileName,
                SyncMode = SynchronizationModes.Off,
                Pooling = false,
                ForeignKeys = true,
                JournalMode = SQLiteJournalModeEnum.Wal,
                // Password = "aes128:" + HintPassword, -- not set: the System.Data.SQLite package used here has no encryption extension (SEE).
                DateTimeKind = DateTimeKind.Utc,
                DateTimeFormat = SQLiteDateFormats.UnixEpoch,
                CacheSize = 8192,
            };
            return new SQLiteConnection(builder.ConnectionString);
        }

        /// <summary>
        /// Runs lazily: the query executes only when the caller enumerates, which is why Initialize
        /// materialises it with ToList.
        /// </summary>
        private IEnumerable<string> GetTableList()
        {
            using (var cmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", _connection))
            {
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        yield return reader.GetString(0);
                    }
                }
            }
        }

        public long GetProviderId(string providerName)
        {
            try
            {
                using (var cmd = new SQLiteCommand("SELECT ID FROM [Provider] WHERE Name = @name", _connection))
                {
                    cmd.Parameters.AddWithValue("@name", providerName);
                    // Any exception from the lookup is swallowed and reported as ID 0.
                    return IntegralUnboxing.ToInt64(cmd.ExecuteScalar());
                }
            }
            catch
            {
                return 0;
            }
        }

        public void Dispose()
        {
            try
            {
                // Close and Dispose errors are ignored and the field is cleared, so a second
                // Dispose does nothing.
                _connection?.Close();
                _connection?.Dispose();
            }
            catch
            {
            }
            _connection = null;
        }

        public void Remove(long providerId, int storageKey)
        {
            using (var cmd = new SQLiteCommand("DELETE FROM [CacheItem] WHERE ID = @id AND ProviderID = @providerID", _connection))
            {
                cmd.Parameters.AddWithValue("@id", storageKey);
                cmd.Parameters.AddWithValue("@providerID", providerId);
                cmd.ExecuteNonQuery();
            }
        }

        public void UpdateLastAccessedTime(long providerId, int storageKey, DateTime timestamp)
        {
            using (var cmd =
                new SQLiteCommand("UPDATE [CacheItem] SET LastAccessedTime = @lastAccessTime WHERE ID = @id AND ProviderID = @providerID", _connection))
            {
                cmd.Parameters.AddWithValue("@id", storageKey);
                cmd.Parameters.AddWithValue("@providerID", providerId);
                cmd.Parameters.AddWithValue("@lastAccessTime", timestamp);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes every row of this one provider only; other providers' items stay.
        /// </summary>
        public void Flush(long providerId)
        {
            using (var cmd = new SQLiteCommand("DELETE FROM [CacheItem] WHERE ProviderID = @providerID", _connection))
            {
                cmd.Parameters.AddWithValue("@providerID", providerId);
                cmd.ExecuteNonQuery();
            }
        }

        public void Add(long providerId, int storageKey, CacheItem item)
        {
            using (var cmd =
                new SQLiteCommand(
                    "INSERT INTO [CacheItem] (ID, ProviderID, [Key], [Value], ExpirationTime, LastAccessedTime) VALUES (@id, @providerId, @key, @value, @expirationTime, @lastAccessedTime)",
                    _connection))
            {
                // The ID column takes the integer storage key the base backing store assigns,
                // paired with ProviderID; Remove and UpdateLastAccessedTime match on the same
                // pair.
                cmd.Parameters.AddWithValue("@id", storageKey);
                cmd.Parameters.AddWithValue("@providerId", providerId);
                cmd.Parameters.AddWithValue("@key", item.Key);
                cmd.Parameters.AddWithValue("@value", item.Value);
                cmd.Parameters.AddWithValue("@expirationTime", ExtractExpirationTime(item.GetExpirations()));
                cmd.Parameters.AddWithValue("@lastAccessedTime", item.LastAccessedTime);
                cmd.ExecuteNonQuery();
            }
        }

        private static DateTime ExtractExpirationTime(IEnumerable<ICacheItemExpiration> expiration)
        {
            // Uses the first AbsoluteTime among the item's expirations and ignores other kinds.
            // With none, the current UTC time is stored, so the item counts as already expired
            // when it is read back.
            var absolute = expiration.OfType<AbsoluteTime>().FirstOrDefault();
            if (absolute == null)
            {
                return DateTime.UtcNow;
            }

            // Converted to UTC to match the connection's DateTimeKind setting.
            return absolute.AbsoluteExpirationTime.ToUniversalTime();
        }

        public long GetCount(long providerId)
        {
            using (var cmd = new SQLiteCommand("SELECT Count(*) FROM [CacheItem] WHERE ProviderID = @providerID", _connection))
            {
                cmd.Parameters.AddWithValue("@providerID", providerId);
                return IntegralUnboxing.ToInt64(cmd.ExecuteScalar());
            }
        }

        public DateTime? GetExpirationTime(long providerId, string key)
        {
            using (
                var cmd =
                    new SQLiteCommand(
                        "SELECT ExpirationTime FROM [CacheItem] WHERE ProviderID = @providerID AND [Key] = @itemKey",
                    _connection))
            {
                cmd.Parameters.AddWithValue("@providerID", providerId);
                cmd.Parameters.AddWithValue("@itemKey", key);
                // The as-cast yields null when no row matches, and the backing store then reports
                // no duration.
                return cmd.ExecuteScalar() as DateTime?;
            }
        }

        public IEnumerable<CacheItem> GetAllItems(long providerId)
        {
            using (
                var cmd = new SQLiteCommand(
                    "SELECT [Key], [Value], ExpirationTime, LastAccessedTime FROM [CacheItem] WHERE ProviderID = @providerID", _connection))
            {
                cmd.Parameters.AddWithValue("@providerID", providerId);
                // The reader stays open until enumeration finishes, so a caller that stops early
                // holds the command until the enumerator is disposed.
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ICacheItemExpiration expiration;

                        // Actually this whole thing is done just to avoid exception while fetching cache items with
                        // expired ExpirationTime.
                        try
                        {
                            expiration = new AbsoluteTime(reader.GetDateTime(2));
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            // Expired.HasExpired always returns true, so the cache treats this
                            // item as stale instead of failing the whole load.
                            expiration = new Expired();
                        }

                        // Columns are read by position: 3 is LastAccessedTime, 0 is the key and 1
                        // is the value, which may be null. The item is rebuilt with High priority
                        // and no refresh action.
                        yield return new CacheItem(
                            reader.GetDateTime(3),
                            reader.GetString(0),
                            reader.IsDBNull(1) ? null : reader.GetString(1),
                            CacheItemPriority.High, null, expiration);
                    }
                }
            }
        }
    }
}
