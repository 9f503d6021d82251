/*
 * Wraps an Enterprise Library cache manager whose backing store is the SQLite hint database,
 * giving one hint provider string values keyed by string with absolute expiry. The manager is
 * created either on a worker thread or inline, and IsCacheReady stays false until that succeeds.
 * Subscribers learn of readiness, and of disposal, through IsCacheReadyChanged. When an add or get
 * hits a missing file or directory, the manager is rebuilt before the call retries or returns
 * null.
 */
using System;
using System.Threading.Tasks;
using FTM.Shared;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;
using TaldaTor.Shared;
using IO = System.IO;

namespace FTM.Research.Services.HintStorage
{
    public sealed class HintSqliteCache : IHintCache, IDisposable
    {
        private EnterpriseLibraryCache<string> _cache;
        private readonly string _cacheKey;
        private readonly object _cacheLock = new object();
        private bool _disposed;

        public event EventHandler<EventArgs> IsCacheReadyChanged;

        /// <summary>
        /// Hint cache.
        /// </summary>
        /// <param name="cacheKey">Hint cache unique name.</param>
        /// <param name="asyncInitialize">If means that initialization should be done asynchronously (in a separate thread).</param>
        public HintSqliteCache(string cacheKey, bool asyncInitialize = true)
        {
            _cacheKey = cacheKey;
            if (asyncInitialize)
            {
                // With asynchronous start the constructor returns before _cache is set, so callers
                // check IsCacheReady or wait for IsCacheReadyChanged.
                Task.Run(InitializeHintCache);
            }
            else
            {
                InitializeHintCache();
            }
        }

        ~HintSqliteCache()
        {
            Dispose(false);
        }

        private void InitializeHintCache()
        {
            int cacheReadyAttempt = 0;
            bool retry;
            do
            {
                retry = false;
                try
                {
                    // The manager is looked up by configuration name; for example, cacheKey
                    // "Person" selects the entry named "Person Sql Hint Cache". Any failure is
                    // caught below and leaves _cache as it was.
                    var cache = new EnterpriseLibraryCache<string>(CacheFactory.GetCacheManager(_cacheKey + " Sql Hint Cache"));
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
                    retry = true;
                }
                cacheReadyAttempt++;
            } while (!retry && cacheReadyAttempt < 1);
        }

        public void AddToCache(string key, string value, TimeSpan cacheDuration)
        {
            // Tries at most three times. After a missing file or directory the manager is rebuilt
            // and the add is repeated, while any other exception propagates to the caller.
            bool done = false;
            int attempt = 0;
            do
            {
                try
                {
                    attempt++;
                    AddToCacheInternal(key, value, cacheDuration);
                    done = true;
                }
                catch (IO.FileNotFoundException)
                {
                    InitializeHintCache();
                }
                catch (IO.DirectoryNotFoundException)
                {
                    InitializeHintCache();
                }
            }
            while (!done && attempt < 3);
        }

        private void AddToCacheInternal(string key, string value, TimeSpan cacheDuration)
        {
            // AbsoluteTime counts the duration from now, and that absolute time is what the
            // backing store writes to its ExpirationTime column.
            _cache.Add(key, value, CacheItemPriority.High, null, new AbsoluteTime(cacheDuration));
        }

        public string RemoveFromCache(string key)
        {
            return _cache?.Remove(key);
        }

        public string GetFromCache(string key)
        {
            try
            {
                return _cache[key];
            }
            catch (IO.FileNotFoundException)
            {
                InitializeHintCache();
                // A missing file or directory is reported as a cache miss after the manager has
                // been rebuilt.
                return null;
            }
            catch (IO.DirectoryNotFoundException)
            {
                InitializeHintCache();
                return null;
            }
        }

        public TimeSpan? GetCacheDuration(string key)
        {
            // Only a SqliteStorageHintBackStore can report durations; any other backing store, or
            // an absent key, yields null.
            var cache = _cache;
            if (cache != null && cache.ContainsKey(key) && cache.GetBackingStore() is SqliteStorageHintBackStore store)
            {
                return store?.GetCacheDuration(key);
            }
            return null;
        }

        public void FlushHints()
        {
            if (!IsCacheReady)
            {
                return;
            }
            try
            {
                // Flush failures are swallowed, so a flush is best effort.
                _cache.Flush();
            }
            catch (Exception)
            {
            }
        }

        public bool ContainsKey(string key)
        {
            return IsCacheReady && _cache.ContainsKey(key);
        }

        public bool IsCacheReady => _cache != null;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Free any other managed objects here.
            if (disposing)
            {
                lock (_cacheLock)
                {
                    _disposed = true;
                    _cache?.Dispose();
                    _cache = null;
                }
                // Raised after _cache is cleared, so listeners read IsCacheReady as false.
                IsCacheReadyChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
