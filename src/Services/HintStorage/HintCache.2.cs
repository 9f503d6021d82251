using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using FTM.Shared;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;
using TaldaTor.Shared;

namespace FTM.Research.Services.HintStorage
{
	/// <summary>
	/// The class that handles hint caching.
	/// </summary>
	public sealed class HintCache : IHintCache
	{
		/// <summary>
		/// It is caching provider.
		/// </summary>
		private MyCache<string> _cache;

		private readonly object _cacheLock = new object();

		private bool _disposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="HintCache"/> class.
		/// </summary>
		/// <param name="cacheKey"> Family Tree cache key. </param>
		public HintCache(string cacheKey)
		{
			_cacheKey = cacheKey;
			Task.Run(new Action(InitializeCache));
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="HintCache"/> class.
		/// </summary>
		~HintCache()
		{
			Dispose(false);
		}

		/// <summary>
		/// Event that indicates a cache is ready to be used.
		/// </summary>
		public event EventHandler<EventArgs> IsCacheReadyChanged;

		/// <summary>
		/// Adds a hint to the cache.
		/// </summary>
		/// <param name="key"> The hint key. </param>
		/// <param name="value"> The hint value. </param>
		/// <param name="cacheDuration"> Cache Duration. </param>
		public void AddToCache(string key, string value, TimeSpan cacheDuration)
		{
			bool result;
			int count = 0;
			do
			{
				try
				{
					result = true;
					count++;
					AddToCacheInternal(key, value, cacheDuration);
				}
				catch (FileNotFoundException)
				{
					InitializeCache();
					result = false;
				}
				catch (DirectoryNotFoundException)
				{
					InitializeCache();
					result = false;
				}
				catch (IsolatedStorageException)
				{
					InitializeCache();
					result = false;
				}
			}
			while (!result && count < 3);
		}

		/// <summary>
		/// Removes a hint from the cache.
		/// </summary>
		/// <param name="key">The hint key.</param>
		/// <returns> A hint string that has been removed or null hit. </returns>
		public string RemoveFromCache(string key)
		{
			return _cache?.Remove(key);
		}

		/// <summary>
		/// Gets a hint from the cache.
		/// </summary>
		/// <param name="key"> The hint key. </param>
		/// <returns> A hint string that has gotten or null hit. </returns>
		public string GetFromCache(string key)
		{
			try
			{
				var result = _cache?[key];
				return result;
			}
			catch (FileNotFoundException)
			{
				InitializeCache();
				return null;
			}
			catch (DirectoryNotFoundException)
			{
				InitializeCache();
				return null;
			}
			catch (IsolatedStorageException)
			{
				InitializeCache();
				return null;
			}
		}

		/// <summary>
		/// Flushes hints.
		/// </summary>
		public void FlushHints()
		{
			if (!IsCacheReady)
			{
				return;
			}

			try
			{
				_cache?.Flush();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns resulting value based on key presence in hint cache.
		/// </summary>
		/// <param name="key"> Cache key. </param>
		/// <returns> Resulting value. </returns>
		public bool ContainsKey(string key)
		{
			if (IsCacheReady)
			{
				return _cache?.ContainsKey(key) ?? false;
			}

			return false;
		}

		/// <summary>
		/// It is true when cache is ready to use, otherwise false.
		/// </summary>
		public bool IsCacheReady => _cache != null;

		/// <summary>
		/// Releases the hint cache.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void InitializeCache()
		{
			int tryNumber = 0;
			bool repeat;
			do
			{
				repeat = false;
				try
				{
					MyCache<string> cache = new EnterpriseLibraryCache<string>(CacheFactory.GetCacheManager(_cacheKey + " Hint Cache"));
					lock (_cacheLock)
					{
						if (_disposed)
						{
							return;
						}

						_cache = cache;
					}

					IsCacheReadyChanged?.Invoke(this, EventArgs.Empty);
				}
				catch
				{
					repeat = true;
					if (tryNumber == 0)
					{
						try
						{
							IsolatedStorageFile.Remove(IsolatedStorageScope.User);
						}
						catch (Exception)
						{
						}
					}
				}
				tryNumber++;
			}
			while (repeat && tryNumber < 2);
		}

		private void AddToCacheInternal(string key, string value, TimeSpan cacheDuration)
		{
			_cache?.Add(key, value, CacheItemPriority.High, null, new ICacheItemExpiration[] { new AbsoluteTime(cacheDuration) });
		}

		private void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}

			lock (_cacheLock)
			{
				_disposed = true;
				_cache = null;
			}

			IsCacheReadyChanged?.Invoke(this, EventArgs.Empty);
		}

		private readonly string _cacheKey;
	}
}
