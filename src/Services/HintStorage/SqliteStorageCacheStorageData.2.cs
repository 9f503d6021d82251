using System.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Caching.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;

namespace FTM.Research.Services.HintStorage
{
    /// <summary>
    /// Represents the SqliteStorageCacheStorageData storage element data.
    /// </summary>
    [Assembler(typeof(SqliteStorageBackingStoreAssembler))]
    public class SqliteStorageCacheStorageData : CacheStorageData
    {
        private const string ProviderNameProperty = "providerName";

        /// <summary>
        /// Initializes a new instance of the <see cref="SqliteStorageCacheStorageData"/> class with default values.
        /// </summary>
        public SqliteStorageCacheStorageData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqliteStorageCacheStorageData"/> class with name and a provider name.
        /// </summary>
        /// <param name="name">The name for the storage element.</param>
        /// <param name="providerName">The name of the provider</param>
        public SqliteStorageCacheStorageData(string name, string providerName)
            : base(name, typeof(SqliteStorageHintDatabase))
        {
            ProviderName = providerName;
        }

        /// <summary>
        /// Gets or sets the The name of the provider for the storage element.
        /// </summary>
        [ConfigurationProperty(ProviderNameProperty, IsRequired = true)]
        public string ProviderName
        {
            get { return (string)this[ProviderNameProperty]; }
            set { this[ProviderNameProperty] = value; }
        }
    }
}
