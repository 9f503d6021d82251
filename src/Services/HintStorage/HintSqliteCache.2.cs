/*
 * Wraps an Enterprise Library cache manager, named from the given key plus a fixed suffix, as a
 * string hint cache built either on a background task or synchronously. The wrapped cache stays
 * null until initialization succeeds, and IsCacheReady reports exactly that. Reads and writes that
 * hit a missing file or directory rebuild the cache manager. Dispose sets the disposed flag under
 * the same lock initialization uses, so a late background initialization cannot install a cache
 * afterwards.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FTM.Shared;
using TaldaTor.Shared;

namespace FTM.Research.Services.HintStorage
{
    public sealed class HintSqliteCache : IHintCache
    {
        #region Events

        /// <summary>
        /// Raised after a successful initialization and again after disposal; with asynchronous
        /// initialization the first raise comes from a thread-pool thread.
        /// </summary>
        public event EventHandler<EventArgs> IsCacheReadyChanged;

        #endregion

        #region Private

        private MyCache<string> _cache;

        private readonly string _cacheKey;

        private readonly object _cacheLock = new object();

        private bool _disposed;

        #endregion

        #region Constructors

        public HintSqliteCache(string cacheKey, bool asyncInitialize = true)
        {
            _cacheKey = cacheKey;
            if (asyncInitialize)
            {
#pragma warning disable 4014
                Task.Run(() => InitializeHintCache());
#pragma warning restore 4014
            }
            else
            {
                InitializeHintCache();
            }
        }
        /// <summary>
        /// The finalizer passes false, which skips all cleanup, so only an explicit Dispose
        /// releases the wrapped cache.
        /// </summary>
        ~HintSqliteCache()
        {
            Dispose(false);
        }

        #endregion

        #region Private methods
        
        private void InitializeHintCache()
        {
            var countTries = 0;
            bool errorOccured;
            do
            {
                errorOccured = false;
                try
                {
                    // Any exception from creating the manager is swallowed below, leaving _cache
                    // unchanged and the event unraised.
                    MyCache<string> cache =
                        new EnterpriseLibraryCache<string>(Microsoft.Practices.EnterpriseLibrary.Caching.CacheFactory
                            .GetCacheManager(_cacheKey + " Sql Hint Cache"));

                    lock (_cacheLock)
                    {
                        // Dispose already ran, so the new manager is dropped instead of reviving a
                        // disposed object.
                        if (_disposed)
                        {
                            return;
                        }

                        _cache = cache;
                    }

                    //Fire event only if cache was initialized successfully
                    IsCacheReadyChanged?.Invoke(this, EventArgs.Empty);
                }
                catch
                {
                    errorOccured = true;
                }
                countTries++;
            } while (errorOccured && countTries < 1);
        }

        #endregion

        #region IHintCache interface methods

        /// <summary>
        /// Makes up to three attempts; after a missing file or directory the manager is rebuilt
        /// before the next attempt, while other exceptions reach the caller.
        /// </summary>
        public void AddToCache(string key, string value, TimeSpan cacheDuration)
        {
            var succeedAdd = false;
            int count = 0;
            do
            {
                try
                {
                    count++;
                    AddToCacheInternal(key, value, cacheDuration);
                    succeedAdd = true;
                }
                catch(FileNotFoundException)
                {
                    InitializeHintCache();
                }
                catch(DirectoryNotFoundException)
                {
                    InitializeHintCache();
                }
            } while (!succeedAdd && count < 3);
        }

        private void AddToCacheInternal(string key, string value, TimeSpan cacheDuration)
        {
            // High priority with no refresh action; AbsoluteTime built from a TimeSpan expires the
            // item that long after adding, e.g. 30 minutes from now.
            _cache.Add(key, value, Microsoft.Practices.EnterpriseLibrary.Caching.CacheItemPriority.High, null,
                new Microsoft.Practices.EnterpriseLibrary.Caching.Expirations.AbsoluteTime(cacheDuration));
        }

        public string RemoveFromCache(string key)
        {
            // Returns null instead of throwing when the cache is not ready.
            return _cache?.Remove(key);
        }

        public string GetFromCache(string key)
        {
            try
            {
                // On a missing file or directory the manager is rebuilt and the key is reported
                // absent with null.
                return _cache[key];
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
        }

        public void FlushHints()
        {
            if (!IsCacheReady)
            {
                return;
            }

            try
            {
                // Flush errors are swallowed so clearing hints does not fail the caller.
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

        #endregion

        #region IDisposable impelementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The readiness event is raised outside the lock, after _cache is null, so handlers see
        /// IsCacheReady false.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_cacheLock)
                {
                    _disposed = true;
                    if (_cache is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                    _cache = null;
                }

                IsCacheReadyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
