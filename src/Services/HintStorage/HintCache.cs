/*
 * Wraps an Enterprise Library cache manager as a string cache for serialized hints. The cache is
 * built on a background task, so construction returns at once. Until that task succeeds _cache is
 * null, so reads return null, adds do nothing and IsCacheReady is false. IsCacheReadyChanged fires
 * when the cache appears and again on Dispose. When storage errors show the backing files are
 * gone, adding and getting rebuild the cache by running InitializeHintCache again on the caller's
 * thread.
 */
using FTM.Shared;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using TaldaTor.Shared;
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;

namespace FTM.Research.Services.HintStorage
{
    sealed public class HintCache : IHintCache, IDisposable
    {
        /// <summary>
        /// Written by the background initializer, by storage-error recovery and by Dispose, and
        /// read by every other member; null means there is no usable cache.
        /// </summary>
        private MyCache<string> _cache;

        private readonly object _cacheLock = new object();

        private bool _disposed;

        private readonly string _cacheKey;

        public HintCache(string cacheKey)
        {
            _cacheKey = cacheKey;

            //Allowing the class constructor to return allows the object to be use
            //--Subsequent operations should check IsCacheReady before attempting to
            //--add and get from the cache
            _ = Task.Run(InitializeHintCache);
        }

        ~HintCache()
        {
            Dispose(false);
        }

        /// <summary>
        /// Makes at most two attempts. After a first failure it removes the user's whole isolated
        /// store, since corrupt stored data is one cause, then retries. Trace: fail, remove, tries
        /// becomes 1, retry; a second failure ends with tries at 2 and leaves _cache as it was.
        /// Exceptions never leave this method.
        /// </summary>
        private void InitializeHintCache()
        {
            int tries = 0;
            bool failed;

            do
            {
                failed = false;

                try
                {
                    // The manager name is the key plus a fixed suffix, so cacheKey "Web" asks
                    // CacheFactory for "Web Hint Cache" from the caching configuration.
                    MyCache<string> cache = new EnterpriseLibraryCache<string>(CacheFactory.GetCacheManager($@"{_cacheKey} Hint Cache"));

                    lock (_cacheLock)
                    {
                        if (_disposed)
                            return;

                        _cache = cache;
                    }

                    IsCacheReadyChanged?.Invoke(this, EventArgs.Empty);
                }
                catch
                {
                    // If exception is from a corrupted storage we'll need to clean up
                    // then initiaize a new instance.
                    failed = true;
                }

                if (failed && tries == 0)
                {
                    try
                    {
                        IsolatedStorageFile.Remove(IsolatedStorageScope.User);
                    }
                    catch (Exception)
                    { }
                }

                tries++;
            }
            while (failed && tries < 2);
        }

        /// <summary>
        /// Add the given string to FTM Cache. If a cache miss here it shows the underlying cache implementation may have been deleted.
        /// In that case we re-Initialize an instance and re-add item to cache
        /// </summary>
        /// <param name="key">Hint Key ( or id )</param>
        /// <param name="value">serialized xml string for hint type</param>
        /// <param name="cacheDuration">cache duration for which item should be stored</param>
        public void AddToCache(string key, string value, TimeSpan cacheDuration)
        {
            bool added = false;
            int tryCount = 0;
            // Up to three attempts, and each storage-missing exception rebuilds the cache before
            // the next one. Other exceptions propagate, and if all three attempts fail the item is
            // dropped without an error.
            do
            {
                try
                {
                    tryCount++;
                    AddToCacheInternal(key, value, cacheDuration);
                    added = true;
                }
                catch (FileNotFoundException)
                {
                    InitializeHintCache();
                }
                catch (DirectoryNotFoundException)
                {
                    InitializeHintCache();
                }
                catch (IsolatedStorageException)
                {
                    InitializeHintCache();
                }
            }
            while (!added && (tryCount < 3));

        }

        private void AddToCacheInternal(string key, string value, TimeSpan cacheDuration)
        {
            // Expiry is absolute, counted from the moment of adding, with high priority and no
            // refresh action; while the cache is not ready the add is skipped silently.
            _cache?.Add(key, value, CacheItemPriority.High, null, new Microsoft.Practices.EnterpriseLibrary.Caching.Expirations.AbsoluteTime(cacheDuration));
        }


        public string RemoveFromCache(string key)
        {
            return _cache?.Remove(key);
        }

        public string GetFromCache(string key)
        {
            try
            {
                // Null while the cache is not ready; storage errors rebuild the cache and are
                // reported as a miss.
                return _cache?[key];
            }
            catch (FileNotFoundException)
            {
                InitializeHintCache();
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                InitializeHintCache();
                return null;
            }
            catch (IsolatedStorageException)
            {
                InitializeHintCache();
                return null;
            }
        }

        public TimeSpan? GetCacheDuration(string key) => (_cache as EnterpriseLibraryCache<string>)?.GetBackingStore() is SqliteStorageHintBackStore store ? store.GetCacheDuration(key) : null;

        public void FlushHints()
        {
            if (!IsCacheReady)
                return;

            try
            {
                // Flush errors are swallowed, so callers never see a failure from this method.
                _cache?.Flush();
            }
            catch (Exception)
            { /* If the app cannot flush hints no point do anything about it */ }
        }

        public bool ContainsKey(string key)
        {
            // False while the cache is not ready, so callers can probe for a key before calling
            // GetFromCache.
            return IsCacheReady ? _cache?.ContainsKey(key) ?? false : false;
        }

        public bool IsCacheReady => _cache != null;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the Dispose() path drops the cache and tells listeners that IsCacheReady is now
        /// false; the finalizer path does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_cacheLock)
                {
                    _disposed = true;
                    _cache = null;
                }
                IsCacheReadyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> IsCacheReadyChanged;
    }
}
