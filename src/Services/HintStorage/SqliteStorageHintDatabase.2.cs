/*
 * Opens, and on first use creates, an encrypted SQLite file under the user's settings folder that
 * holds cache items for several named providers. The constructor resolves the path, builds a
 * connection and runs Initialize, which creates the schema from resource scripts when the file has
 * no tables and then insists that the table list matches the expected names; a failure disposes
 * the connection and rethrows. The public methods then run parameterized commands on that one
 * connection, each scoped by a provider ID that GetProviderId looks up by name. Expiration times
 * are stored in UTC and turned back into AbsoluteTime expirations on load.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using FTM.Research.Properties;
using FTM.Data.DF.Utils;
using FTM.Shared;
using Microsoft.Practices.EnterpriseLibrary.Caching;

namespace FTM.Research.Services.HintStorage
{
    public class SqliteStorageHintDatabase : IDisposable
    {
        #region Private

        private const int FileVersion = 20191119;

        private const string HintPassword = @"HINT_STORAGE_PASSWORD_PLACEHOLDER";

        private SQLiteConnection _connection;

        private readonly string _fileName;

        /// <summary>
        /// Expected result of GetTableList in this exact order, since SequenceEqual is
        /// order-sensitive.
        /// </summary>
        private readonly IEnumerable<string> _tableNames = new[] { "Provider",  "CacheItem" };

        #endregion

        #region Constructors

        public SqliteStorageHintDatabase()
        {
            _fileName = GetHintPath();

            _connection = GetConnection();
            // Disposing on failure closes the connection Initialize may have opened, so a
            // half-built instance does not keep the file open.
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

        #endregion

        #region Create database

        private void Initialize()
        {
            string folder = Path.GetDirectoryName(_fileName);
            // Creates the containing folder first so Open can create the database file inside it.
            if (folder != null && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            _connection.Open();

            var tablenames = GetTableList().ToList();

            // No tables means a new file: build the schema, then re-read the list so the check
            // below covers the result.
            if (!tablenames.Any())
            {
                Create();
                tablenames = GetTableList().ToList();
            }

            // Any other table set, such as a file holding only some of the tables, is rejected,
            // and the constructor then disposes and rethrows.
            if (!tablenames.SequenceEqual(_tableNames))
            {
                throw new Exception("Wrong hint storage db structure.");
            }
        }

        private void Create()
        {
            var transaction = _connection.BeginTransaction();

            try
            {

                using (var command = _connection.CreateCommand())
                {
                    command.CommandText = @"PRAGMA user_version = " + FileVersion;
                    command.ExecuteNonQuery();

                    //Create tables
                    command.CommandText = Resources.HintStorageTables;
                    command.ExecuteNonQuery();

                    //Create seeds
                    command.CommandText = Resources.HintStorageSeeds;
                    command.ExecuteNonQuery();
                }

                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
        }

        #endregion

        #region Helper funcitons

        private static string GetHintPath()
        {
            return Path.Combine(Utils.GetAppUserSettingsRootPath(), GlobalStrings.HintStoragePath);
        }

        #endregion

        #region Create Sql data structures

        private SQLiteConnection GetConnection()
        {
            // Sync is off, pooling is off so Dispose releases the file, WAL journaling is on,
            // dates are written as Unix epoch seconds and read back as UTC, and the cache size
            // counts pages; the password is the fixed constant with an aes128: prefix.
            var connectionStringBuilder = new SQLiteConnectionStringBuilder
            {
                DataSource = _fileName,
                SyncMode = SynchronizationModes.Off,
                Pooling = false,
                ForeignKeys = true,
                JournalMode = SQLiteJournalModeEnum.Wal,
                Password = "aes128:" + HintPassword,
                DateTimeKind = DateTimeKind.Utc,
                DateTimeFormat = SQLiteDateFormats.UnixEpoch,
                CacheSize = 8192, //pages (4KiB per page by default)
                SingleThreadMode = true
            };

            return new SQLiteConnection(connectionStringBuilder.ConnectionString);
        }

        private IEnumerable<string> GetTableList()
        {
            // Runs lazily: the query executes only when the caller enumerates, which is why
            // Initialize calls ToList while the connection is open.
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", _connection))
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
        #endregion

        #region Backing provider store

        /// <summary>
        /// Any exception, whether from the query or the conversion, is swallowed and the method
        /// returns 0.
        /// </summary>
        public long GetProviderId(string providerName)
        {
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"SELECT ID FROM [Provider] WHERE Name = @name", _connection))
                {
                    cmd.Parameters.AddWithValue(@"@name", providerName);

                    return cmd.ExecuteScalar().ToInt64();
                }
            }
            catch
            {
                // ignored
            }

            return 0;
        }

        /// <summary>
        /// A second call finds the connection null and does nothing; close and dispose errors are
        /// swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _connection?.Close();
                _connection?.Dispose();
            }
            catch
            {
                // ignored
            }

            _connection = null;
        }

        /// <summary>
        /// Matches on both row ID and provider, so a row with the same ID under another provider is
        /// left alone.
        /// </summary>
        public void Remove(long providerId, int storageKey)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(@"DELETE FROM [CacheItem] WHERE ID = @id AND ProviderID = @providerID", _connection))
            {
                cmd.Parameters.AddWithValue(@"@id", storageKey);
                cmd.Parameters.AddWithValue(@"@providerID", providerId);
                cmd.ExecuteNonQuery();
            }
        }

        public void UpdateLastAccessedTime(long providerId, int storageKey, DateTime timestamp)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(@"UPDATE [CacheItem] SET LastAccessedTime = @lastAccessTime WHERE ID = @id AND ProviderID = @providerID", _connection))
            {
                cmd.Parameters.AddWithValue(@"@id", storageKey);
                cmd.Parameters.AddWithValue(@"@providerID", providerId);
                cmd.Parameters.AddWithValue(@"@lastAccessTime", timestamp);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes only the given provider's rows; other providers sharing the table keep theirs.
        /// </summary>
        public void Flush(long providerId)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(@"DELETE FROM [CacheItem] WHERE ProviderID = @providerID", _connection))
            {
                cmd.Parameters.AddWithValue(@"@providerID", providerId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// storageKey becomes the row ID; the expiration column gets the item's absolute expiration
        /// in UTC, or the current UTC time if it has none.
        /// </summary>
        public void Add(long providerId, int storageKey, CacheItem item)
        {
            const string s = @"INSERT INTO [CacheItem] (ID, ProviderID, [Key], [Value], ExpirationTime, LastAccessedTime) VALUES (@id, @providerId, @key, @value, @expirationTime, @lastAccessedTime)";
            using (SQLiteCommand cmd = new SQLiteCommand(s, _connection))
            {
                cmd.Parameters.AddWithValue(@"@id", storageKey);
                cmd.Parameters.AddWithValue(@"@providerID", providerId);
                cmd.Parameters.AddWithValue(@"@key", item.Key);
                cmd.Parameters.AddWithValue(@"@value", item.Value);
                cmd.Parameters.AddWithValue(@"@expirationTime", ExtractExpirationTime(item.GetExpirations()));
                cmd.Parameters.AddWithValue(@"@lastAccessedTime", item.LastAccessedTime);
                cmd.ExecuteNonQuery();
            }
        }

        private static DateTime ExtractExpirationTime(IEnumerable<ICacheItemExpiration> expiration)
        {
            // Only the first AbsoluteTime counts; an item without one is stored as due at the
            // moment of saving, so it comes back already expired.
            var absoluteTime = expiration.OfType<Microsoft.Practices.EnterpriseLibrary.Caching.Expirations.AbsoluteTime>().FirstOrDefault();

            return absoluteTime == null ? DateTime.UtcNow : absoluteTime.AbsoluteExpirationTime.ToUniversalTime();
        }

        public long GetCount(long providerId)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(@"SELECT Count(*) FROM [CacheItem] WHERE ProviderID = @providerID", _connection))
            {
                cmd.Parameters.AddWithValue(@"@providerID", providerId);
                return cmd.ExecuteScalar().ToInt64();
            }
        }

        /// <summary>
        /// Lazy iterator that keeps the reader open while enumerated; each row becomes a
        /// High-priority item with no refresh action, key and last-access time from columns 0 and
        /// 3, and a null value for a NULL column.
        /// </summary>
        public IEnumerable<CacheItem> GetAllItems(long providerId)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(@"SELECT [Key], [Value], ExpirationTime, LastAccessedTime FROM [CacheItem] WHERE ProviderID = @providerID", _connection))
            {
                cmd.Parameters.AddWithValue(@"@providerID", providerId);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ICacheItemExpiration expiration;
                        try
                        {
                            // If the AbsoluteTime constructor rejects the stored time, the row is
                            // still returned, marked expired, instead of aborting the whole read.
                            expiration = new Microsoft.Practices.EnterpriseLibrary.Caching.Expirations.AbsoluteTime(reader.GetDateTime(2));
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            // Expiration time is overrange with respect to MinValue and MaxValue.
                            expiration = new Expired();
                        }
                        yield return new CacheItem(reader.GetDateTime(3), reader.GetString(0), reader.IsDBNull(1) ? null : reader.GetString(1), CacheItemPriority.High, null, expiration);
                    }
                }
            }
        }

        #endregion
    }
}
