using System;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;
using Microsoft.Practices.ObjectBuilder;

namespace FTM.Research.Services.HintStorage
{
    /// <summary>
    /// An assembler that creates the HintDataStore instance based on the configuration data.
    /// </summary>
    public class SqliteStorageBackingStoreAssembler :
        IAssembler<IBackingStore, CacheStorageData>
    {
        /// <summary>
        /// When implemented by a class, defines a top-level "assemble" method that is the
        /// standard way to invoke an <see cref="IAssembler{T,U}"/>
        /// </summary>
        /// <param name="context">The context for this build operation.</param>
        /// <param name="objectConfiguration">A configuration object that
        /// contains the information about the source object you want to build.</param>
        /// <param name="configurationSource"><see cref="IConfigurationSource"/> object that can be accessed if an assembler
        /// needs to recursively build subobjects.</param>
        /// <param name="reflectionCache">A cache of reflection objects that have already
        /// been retrieved.</param>
        /// <returns>This method returns the assembled object.</returns>
        public IBackingStore Assemble(
            IBuilderContext context, CacheStorageData objectConfiguration,
            IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache)
        {
            var storageData = objectConfiguration as SqliteStorageCacheStorageData;
            if (storageData != null)
            {
                return new SqliteStorageHintBackStore(storageData.ProviderName);
            }
            throw new ArgumentOutOfRangeException("objectConfiguration");
        }
    }
}
