/*
 * Expiration policy that always reports its item as expired; the SQLite hint store uses it for
 * rows whose stored expiration time is rejected.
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
