/*
 * Keeps paths of thumbnail files in a lazily created named MemoryCache, and deletes the file
 * behind an entry when an entry added with the default policy is removed. AddToCache trims the
 * cache once it holds more than 250 entries and never replaces an existing key. Dispose releases
 * the cache only if it was created.
 */
using Microsoft.Practices.ObjectBuilder;
using System;
using System.IO;
using System.Runtime.Caching;
using System.Windows;

namespace FTM.Research
{
    /// <summary>
    /// Cache for small thumbnails of search results
    /// </summary>
    public class ThumbnailsCache : IDisposable
    {
        private readonly Lazy<MemoryCache> _cache = new Lazy<MemoryCache>(() => new MemoryCache("FTMResearchAncestrySearchThumbnailsCache"));

        private readonly object _lockObject = new object();
        private readonly CacheItemPolicy _defaultPolicy = new CacheItemPolicy()
        {
            RemovedCallback = (arguments) =>
            {
                // The stored value must be an absolute path or URI, or the Uri constructor throws.
                if (arguments.CacheItem.Value != null)
                {
                    var uri = new Uri(arguments.CacheItem.Value.ToString());
                    if (File.Exists(uri.LocalPath))
                    {
                        File.Delete(uri.LocalPath);
                    }
                }
            }
        };

        /// <summary>
        /// Ctor
        /// </summary>
        [InjectionConstructor]
        public ThumbnailsCache()
        {

        }

        public void AddToCache(string key, string path, CacheItemPolicy policy = null)
        {
            // Trim(20) removes about 20 percent of entries. At 251 entries that is roughly 50, and
            // each one added with the default policy deletes its file. The count check runs
            // outside the lock.
            if (_cache?.Value?.GetCount() > 250)
            {
                _cache?.Value?.Trim(20);
            }
            if (policy == null)
                policy = _defaultPolicy;
            lock (_lockObject)
            {
                // A key already present keeps its first path, and the new path is ignored.
                if (!_cache?.Value?.Contains(key) ?? false)
                {
                    _cache?.Value?.Add(key, path, policy);
                }
            }
        }

        public string GetFromCache(string key)
        {
            // Returns null for a missing key.
            return (string)_cache?.Value?.Get(key);
        }

        public void Dispose()
        {
            // Checking IsValueCreated avoids creating the cache just to dispose it.
            if (_cache?.IsValueCreated ?? false)
            {
                _cache?.Value?.Dispose();
            }
        }
    }
}
