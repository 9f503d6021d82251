/*
 * A cache-item expiration that always reports expired, so the cache treats any item carrying it as
 * stale; Notify and Initialize do nothing.
 */
using Microsoft.Practices.EnterpriseLibrary.Caching;

namespace FTM.Research.Services.HintStorage
{
    public class Expired : ICacheItemExpiration
    {
        public bool HasExpired()
        {
            return true;
        }

        public void Notify()
        {
        }

        public void Initialize(CacheItem owningCacheItem)
        {
        }
    }
}
