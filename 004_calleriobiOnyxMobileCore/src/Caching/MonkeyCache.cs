/*
 * Persistent cache backed by the MonkeyCache file-store barrel, where every entry written through
 * Set expires one day after it was written. Available reports false both for unknown keys and for
 * expired ones.
 */
using MonkeyCache;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using System;

namespace callerio.biOnyx.Mobile.Core.Caching
{
    public class MonkeyCache : ICacheProvider
    {
        private readonly IBarrel currentCache;
        private readonly TimeSpan DefaultCacheLifetime = TimeSpan.FromDays(1);

        public MonkeyCache()
        {
            // The application id has to be set before Barrel.Current is read, so that the barrel
            // instance is tied to this application.
            Barrel.ApplicationId = "ekeybionyx";
            currentCache = Barrel.Current;
        }

        public bool Available<T>(string key)
        {
            if (!currentCache.Exists(key)) 
                return false;
            return !currentCache.IsExpired(key);
        }

        public void Set<T>(string key, T data)
        {
            // Every entry gets the same one-day lifetime; callers cannot choose a different one.
            currentCache.Add<T>(key, data, DefaultCacheLifetime);
        }

        public T Find<T>(string key)
        {
            return currentCache.Get<T>(key);
        }

        public void Remove(params string[] keys)
        {
            currentCache.Empty(keys);
        }

        public void Clear()
        {
            currentCache.EmptyAll();
        }
    }
}
