/*
 * Wraps the process-wide HttpRuntime.Cache. Every instance sees the same keys, so callers prefix
 * their keys, as TokenManags does with "mds:".
 */
using System;
using System.Web;
using System.Web.Caching;

namespace Raldatro.Framework.ToolKit.Cache
{
    /// <summary>
    /// 过期对象池，所有实例共用 HttpRuntime.Cache
    /// </summary>
    public class CacheObjExpirePool
    {
        public object Get(string key)
        {
            return HttpRuntime.Cache.Get(key);
        }

        public void Set(string key, object obj, TimeSpan expire)
        {
            // Insert replaces an existing key. The expiry is absolute from now in local time, so
            // an entry set with 24 hours drops out 24 hours after the Set call.
            HttpRuntime.Cache.Insert(key, obj, null, DateTime.Now.Add(expire), System.Web.Caching.Cache.NoSlidingExpiration);
        }

        public void Remove(string key)
        {
            HttpRuntime.Cache.Remove(key);
        }
    }
}
