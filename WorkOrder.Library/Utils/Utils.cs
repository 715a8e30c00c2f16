/*
 * Routes cache and preference access through one class. The Akavache methods pass key, value,
 * cache type and expiration to AkavacheUtils unchanged, defaulting to the in-memory cache. The
 * preference methods call PreferenceUtils with the store name fixed to Constants.PrefName.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using jalneRo.DB;

namespace WorkOrder.Utils
{
    public class Utils
    {
        /// <summary>
        /// Every preference read or write here targets this one store. Values written under
        /// Constants.FCMPref at logout cannot be read back through these methods.
        /// </summary>
        private static string PrefName => Constants.PrefName;

        #region Akavache
        public static IObservable<T> GetBlobCacheObservable<T>(string key, BlobCacheType type = BlobCacheType.InMemory) => AkavacheUtils.GetBlobCacheObservable<T>(key, type);

        public static Task<T> GetBlobCache<T>(string key, BlobCacheType type = BlobCacheType.InMemory, T defaultValue = default) => AkavacheUtils.GetBlobCache<T>(key, type, defaultValue);

        public static Task<T> SetBlobCache<T>(string key, T value, BlobCacheType type = BlobCacheType.InMemory, DateTimeOffset? absoluteExpiration = null) => AkavacheUtils.SetBlobCache<T>(key, value, type, absoluteExpiration);

        public static IObservable<Unit> SetBlobCacheObservable<T>(string key, T value, TimeSpan expiration, BlobCacheType type = BlobCacheType.InMemory) => AkavacheUtils.SetBlobCacheObservable<T>(key, value, expiration, type);
        #endregion

        #region Preference
        public static T GetPreferences<T>(string key, T defaultValue) => PreferenceUtils.GetPreferences<T>(key, defaultValue, PrefName);

        public static void SetPreferences<T>(string key, T value) => PreferenceUtils.SetPreferences<T>(key, value, PrefName);
        #endregion
    }
}
