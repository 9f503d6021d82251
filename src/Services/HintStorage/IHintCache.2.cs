/*
 * Disposable hint-string cache that may only become usable after creation, raising
 * IsCacheReadyChanged whenever readiness changes.
 */
using System;

namespace FTM.Research.Services.HintStorage
{
	public interface IHintCache : IDisposable
	{
		 event EventHandler<EventArgs> IsCacheReadyChanged;
		 bool IsCacheReady { get; }

		 void AddToCache(string key, string value, TimeSpan cacheDuration);
		 string RemoveFromCache(string key);
		 string GetFromCache(string key);
		 void FlushHints();
		 bool ContainsKey(string key);
	}
}
