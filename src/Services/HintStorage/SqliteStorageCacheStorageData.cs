/*
 * Configuration element for the SQLite hint backing store. Its required providerName attribute
 * names the provider whose rows a cache reads, and the AssemblerAttribute routes construction to
 * SqliteStorageBackingStoreAssembler.
 */
using System.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Caching.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;

namespace FTM.Research.Services.HintStorage
{
    [AssemblerAttribute(typeof(SqliteStorageBackingStoreAssembler))]
    public class SqliteStorageCacheStorageData : CacheStorageData
    {
        private const string ProviderNameProperty = "providerName";

        /// <summary>
        /// The configuration system needs this parameterless constructor to build elements read
        /// from a config file.
        /// </summary>
        public SqliteStorageCacheStorageData()
        {
        }

        public SqliteStorageCacheStorageData(string name, string providerName)
            : base(name, typeof(SqliteStorageHintDatabase))
        {
            ProviderName = providerName;
        }

        [ConfigurationProperty(ProviderNameProperty, IsRequired = true)]
        public string ProviderName
        {
            get { return (string)this[ProviderNameProperty]; }
            set { this[ProviderNameProperty] = value; }
        }
    }
}
