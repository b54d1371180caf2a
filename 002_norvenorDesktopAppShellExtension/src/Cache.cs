/*
 * Caches drive lookups in the process-wide default MemoryCache, so repeat queries for one drive
 * letter reuse a result for a few seconds. The drive helpers build prefixed keys, return the
 * cached value on a hit, and on a miss compute it and store it with an absolute expiry.
 */
using System;
using System.IO;
using System.Runtime.Caching;

namespace norvenor.DesktopApp.ShellExtension
{
    class Cache
    {
        static MemoryCache _CacheObject()
        {
            return MemoryCache.Default;
        }

        /// <summary>
        /// 从缓存中取出key对应的数据
        /// </summary>
        public static object Get(string key)
        {
            // MemoryCache.Get throws on a null key, so a null key is treated as a miss instead.
            if (key == null) return null;
            MemoryCache cache = _CacheObject();
            return cache.Get(key);
        }

        /// <summary>
        /// 向缓存中添加对象
        /// </summary>
        public static bool Add(string key, object val,int cacheTime=30)
        {
            MemoryCache cache = _CacheObject();
            CacheItemPolicy cip = new CacheItemPolicy();
            // The expiry is absolute: with the default 30, the entry is dropped 30 seconds after
            // adding, however often it is read.
            cip.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(cacheTime);
            // If the key already exists, MemoryCache.Add keeps the old entry and returns false.
            return cache.Add(key, val, cip);
        }

        /// <summary>
        /// 从缓存中移除key对应的数据
        /// </summary>
        public static void Remove(string key)
        {
            _CacheObject().Remove(key);
        }

        /// <summary>
        /// DriveInfo
        /// </summary>
        /// <param name="driveLetter">盘符</param>
        /// <param name="cacheTime">缓存时间(s):不设置则10s</param>
        public static DriveInfo GetDriveInfo(string driveLetter, int cacheTime = 10)
        {
            // The different prefixes keep drive-info and drive-type entries for the same letter
            // apart.
            string cacheKey = "DriveInfo_" + driveLetter;
            var drive = (DriveInfo)Get(cacheKey);
            if (drive == null)
            {
                drive = new DriveInfo(driveLetter);
                Add(cacheKey, drive,cacheTime);
            }
            return drive;
        }

        /// <summary>
        /// DriveType
        /// </summary>
        /// <param name="driveLetter">盘符</param>
        /// <param name="cacheTime">缓存时间(s):不设置则10s</param>
        public static DriveType GetDriveType(string driveLetter, int cacheTime = 10)
        {
            string cacheKey = "DriveType_" + driveLetter;
            var drive = Get(cacheKey);
            // DriveType is an enum stored boxed, so null alone marks a miss.
            if (drive != null) return (DriveType)drive;

            DriveType driveType = ShellExtensionManager.GetDriveType(driveLetter);
            Add(cacheKey, driveType,cacheTime);
            return driveType;
        }
    }
}
