/*
 * A process-wide in-memory cache that all callers share through one concurrent dictionary. Each
 * value is stored with an optional absolute expiry, and that expiry is checked only when the entry
 * is read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace jalneRo.DB
{
    public enum BlobCacheType
    {
        InMemory
    }

    /// <summary>
    /// Key/value cache kept in memory for the life of the process; an entry past its expiry is gone.
    /// </summary>
    public static class AkavacheUtils
    {
        static readonly ConcurrentDictionary<string, (object Value, DateTimeOffset? Expires)> Cache = new ConcurrentDictionary<string, (object, DateTimeOffset?)>();

        static bool TryGet<T>(string key, out T value)
        {
            value = default;
            if (!Cache.TryGetValue(key, out var entry))
                return false;
            // A null Expires makes this comparison false, so such an entry never expires.
            if (entry.Expires <= DateTimeOffset.Now)
            {
                Cache.TryRemove(key, out _);
                return false;
            }
            if (entry.Value is T found)
                value = found;
            // A value of another type reads as a miss. A stored null is a hit and yields
            // default(T).
            return entry.Value is T || entry.Value == null;
        }

        /// <summary>
        /// Fails with KeyNotFoundException when the key is not cached.
        /// </summary>
        public static IObservable<T> GetBlobCacheObservable<T>(string key, BlobCacheType type) =>
            Observable.Defer(() => TryGet(key, out T value) ? Observable.Return(value) : Observable.Throw<T>(new KeyNotFoundException(key)));

        public static Task<T> GetBlobCache<T>(string key, BlobCacheType type, T defaultValue) =>
            Task.FromResult(TryGet(key, out T value) ? value : defaultValue);

        public static Task<T> SetBlobCache<T>(string key, T value, BlobCacheType type, DateTimeOffset? absoluteExpiration)
        {
            Cache[key] = (value, absoluteExpiration);
            return Task.FromResult(value);
        }

        /// <summary>
        /// Observable.Start schedules the write when the method is called, on a background
        /// scheduler, so a read made right after the call may not see it yet.
        /// </summary>
        public static IObservable<Unit> SetBlobCacheObservable<T>(string key, T value, TimeSpan expiration, BlobCacheType type) =>
            Observable.Start(() => { Cache[key] = (value, DateTimeOffset.Now + expiration); });
    }
}
