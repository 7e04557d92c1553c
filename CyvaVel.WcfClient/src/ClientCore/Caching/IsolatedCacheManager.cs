/*
 * Wraps the Enterprise Library cache manager named "Cache Manager" behind ICooCacheManager,
 * fetching it from CacheFactory on every access. Null data is never stored. SetP keeps an item
 * with no expiration, and Set keeps it with a sliding window in minutes. GetP reads through: on a
 * miss it loads the value and stores it with SetP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;

namespace CyvaVel.WcfClient.ClientCore.Caching
{
    public class IsolatedCacheManager : ICooCacheManager
    {
        protected ICacheManager _objCacheManager
        {
            get { return CacheFactory.GetCacheManager("Cache Manager"); }
        }
        #region ICooCacheManager 成员
        public T Get<T>(string key)
        {
            return (T)_objCacheManager[key];
        }

        public void Flush()
        {
            _objCacheManager.Flush();
        }

        public void SetP(string key, object data)
        {
            if (data == null)
            {
                return;
            }

            var expire = new NeverExpired();
            _objCacheManager.Add(key, data, CacheItemPriority.Normal, null, expire);
        }

        /// <summary>
        /// Returns the value cached under key; on a miss loads it through load and keeps it with SetP.
        /// </summary>
        public T GetP<T>(string key, Func<T> load)
        {
            if (IsSet(key))
            {
                return Get<T>(key);
            }
            var data = load();
            // If load returns null, SetP stores nothing, so the next GetP for this key calls load
            // again.
            SetP(key, data);
            return data;
        }

        public void Set(string key, object data, int cacheTime)
        {
            if (data == null)
            {
                return;
            }
            // The sliding window restarts on each access: with cacheTime 5, the item expires five
            // minutes after it was last read.
            var timerexpire = new SlidingTime(TimeSpan.FromMinutes(cacheTime));

            _objCacheManager.Add(key, data, CacheItemPriority.Normal, null, timerexpire);
        }

        public bool IsSet(string key)
        {
            return _objCacheManager.Contains(key);
        }

        public void Remove(string key)
        {
            _objCacheManager.Remove(key);
        }

        public void Clear()
        {
            // Clear and Flush do the same thing here.
            _objCacheManager.Flush();
        }
        #endregion
    }
}
