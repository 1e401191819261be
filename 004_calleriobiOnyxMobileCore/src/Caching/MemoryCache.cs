/*
 * Thread-safe in-process cache that keeps each value as a plain object under its string key and
 * loses everything when the process ends. Values are not serialized, so a stored Task or other
 * reference object comes back as the same object.
 */
using System.Collections.Concurrent;

namespace callerio.biOnyx.Mobile.Core.Caching
{
    public class MemoryCache : ICacheProvider
    {
        private readonly ConcurrentDictionary<string, object> cache = new ConcurrentDictionary<string, object>();

        public bool Available<T>(string key)
        {
            return cache.ContainsKey(key);
        }

        public void Clear()
        {
            cache.Clear();
        }

        public T Find<T>(string key)
        {
            if (!cache.TryGetValue(key, out var data))
            {
                return default(T);
            }

            // Throws an InvalidCastException if the stored value is not a T; a missing key returns
            // default(T) instead.
            return (T)data;
        }

        public void Remove(params string[] keys)
        {
            foreach (string key in keys)
            {
                cache.TryRemove(key, out var _);
            }

        }

        public void Set<T>(string key, T data)
        {
            // Replaces any existing value for the key, so the last writer wins.
            cache.AddOrUpdate(key, data, (k,v) => data);
        }
    }
}
