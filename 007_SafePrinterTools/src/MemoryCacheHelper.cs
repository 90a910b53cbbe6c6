/*
 * Wraps the process-wide MemoryCache.Default in static helpers, so every caller shares one store
 * keyed by string. Set stores items with an absolute expiry counted in minutes from now. Get casts
 * whatever is stored, and Clear walks the cache and removes each key through Remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;

namespace SafePrinter.Tools
{
   public  static  class MemoryCacheHelper
   {
        static readonly object locker = new object();  
 
        /// <summary>  
        /// 获取数据缓存  
        /// </summary>  
        /// <param name="key">键</param>  
        public static T Get<T>(string key) 
        {  
          // A missing or expired key gives null from the indexer, and the cast then yields null
          // for a reference type T.
          return (T)MemoryCache.Default[key];  
        }  
  
        /// <summary>  
        /// 设置数据缓存  
        /// </summary>  
        public static void Set(string key, object data, int cacheTime) 
        {  
            // Null data is ignored, so any earlier value under the key stays in place.
            if (data == null) 
			{
			return;
			}
             CacheItemPolicy policy = new CacheItemPolicy();  
            // The expiry is absolute, not sliding. With cacheTime 5, an item set at 10:00 is
            // dropped after 10:05 however often it is read, and a cacheTime of 0 expires it at
            // once.
            policy.AbsoluteExpiration = DateTime.Now + TimeSpan.FromMinutes(cacheTime);  
            MemoryCache.Default.Set(new CacheItem(key, data), policy);  
        }  
  
        /// <summary>  
        /// 判断某个缓存键是否存在  
        /// </summary>  
        /// <param name="key">键</param>  
        public static bool IsSet(string key) 
        {  
             return MemoryCache.Default.Contains(key);  
        }  
  
        /// <summary>  
        /// 删除某个键  
        /// </summary>  
        /// <param name="key">键</param>  
        public static void Remove(string key) 
        {  
              MemoryCache.Default.Remove(key);  
         }  
  
        public static void Clear() 
        {  
            foreach (var item in MemoryCache.Default) 
			{  
               	Remove(item.Key);   
			}   
        }  
    
    }
}
