/*
 * String-keyed cache of hint strings, where each entry has its own lifetime. IsCacheReadyChanged
 * is raised when readiness changes, and GetCacheDuration is nullable so it can return no duration.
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
        TimeSpan? GetCacheDuration(string key);
        void FlushHints();
        bool ContainsKey(string key);
    }
}
