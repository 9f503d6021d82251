/*
 * Builds the SQLite hint backing store when Enterprise Library constructs a cache manager from
 * configuration, passing on the provider name read from the storage element. Configuration of any
 * other CacheStorageData type is rejected with ArgumentOutOfRangeException instead of yielding a
 * store.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;
using Microsoft.Practices.ObjectBuilder;

namespace FTM.Research.Services.HintStorage
{
    public class SqliteStorageBackingStoreAssembler : IAssembler<IBackingStore, CacheStorageData>
    {
        public IBackingStore Assemble(IBuilderContext context, CacheStorageData objectConfiguration, IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache)
        {
            var storageData = objectConfiguration as SqliteStorageCacheStorageData;
            if (storageData != null)
            {
                return new SqliteStorageHintBackStore(storageData.ProviderName);
            }
            throw new ArgumentOutOfRangeException(nameof(objectConfiguration));
        }
    }
}
