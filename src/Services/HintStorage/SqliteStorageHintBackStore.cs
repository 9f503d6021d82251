/*
 * An Enterprise Library backing store that keeps one provider's cache items in the shared SQLite
 * hint database. Every operation passes the provider ID looked up once at construction, so several
 * providers share the tables without seeing each other's rows. The database comes from the
 * reference-counted factory and is released on disposal. After that every call does nothing, Count
 * reports -1 and loading yields an empty table.
 */
using System;
using System.Collections;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.BackingStoreImplementations;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace FTM.Research.Services.HintStorage
{
    [ConfigurationElementType(typeof(SqliteStorageCacheStorageData))]
    public class SqliteStorageHintBackStore : BaseBackingStore
    {
        private readonly long _providerId;
        private SqliteStorageHintDatabase _store;

        public SqliteStorageHintBackStore(string providerName)
        {
            if (string.IsNullOrEmpty(providerName))
            {
                throw new ArgumentException(FTM.Shared.Controls.Properties.Resources.SqliteStorageHintBackStore_SqliteStorageHintBackStore_Provider_name_is_required_, nameof(providerName));
            }

            _store = FactoryOfDisposableSinglenton<SqliteStorageHintDatabase>.GetInstance().Get();
            // GetProviderId returns 0 when its query throws, and this store then works on the rows
            // with ProviderID 0.
            _providerId = _store.GetProviderId(providerName);
        }

        protected override void Remove(int storageKey)
        {
            _store?.Remove(_providerId, storageKey);
        }

        protected override void UpdateLastAccessedTime(int storageKey, DateTime timestamp)
        {
            _store?.UpdateLastAccessedTime(_providerId, storageKey, timestamp);
        }

        public override void Flush()
        {
            _store?.Flush(_providerId);
        }

        protected override void RemoveOldItem(int storageKey)
        {
            _store?.Remove(_providerId, storageKey);
        }

        protected override void AddNewItem(int storageKey, CacheItem newItem)
        {
            _store?.Add(_providerId, storageKey, newItem);
        }

        protected override Hashtable LoadDataFromStore()
        {
            var items = new Hashtable();
            if (_store == null)
            {
                return items;
            }

            foreach (CacheItem cacheItem in _store.GetAllItems(_providerId))
            {
                // Hashtable.Add throws on a duplicate key, so two rows with the same Key for this
                // provider would fail the load.
                items.Add(cacheItem.Key, cacheItem);
            }
            return items;
        }

        public override int Count => (int?)_store?.GetCount(_providerId) ?? -1;

        public TimeSpan? GetCacheDuration(string key)
        {
            var expirationTime = _store?.GetExpirationTime(_providerId, key);
            // Remaining time is expiry minus the current UTC time; for example, expiry 10:00 and
            // now 09:30 gives 30 minutes, and an expiry already passed gives a negative span.
            return !expirationTime.HasValue ? null : new TimeSpan?(expirationTime.Value - DateTime.UtcNow);
        }

        protected override void Dispose(bool disposing)
        {
            if (_store != null)
            {
                FactoryOfDisposableSinglenton<SqliteStorageHintDatabase>.GetInstance().Release();
                _store = null;
            }
        }
    }
}
