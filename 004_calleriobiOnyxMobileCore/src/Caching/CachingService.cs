using callerio.biOnyx.Mobile.Core.AppState;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Caching
{
    /// <summary>
    /// Provides caching functionality
    /// </summary>
    public class CachingService
    {
        /// <summary>
        /// Ensures mutual exclusive access to the cache entry's. Furthermore, supports awaiting an ongoing call for the same cache key.
        /// </summary>
        private readonly ConcurrentDictionary<string, CacheEntryMetadata> syncKeys = new ConcurrentDictionary<string, CacheEntryMetadata>();

        /// <summary>
        /// Stores Task instances rather than results, so concurrent callers for the same key share
        /// one in-flight retrieval.
        /// </summary>
        private readonly ICacheProvider cacheProvider;
        private readonly IAppStateService appStateService;

        public CachingService(ICacheProvider cacheProvider, IAppStateService appStateService)
        {
            this.cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
        }

        /// <summary>
        /// Gets the data for the given key and retrieves and sets the data if it is not cached.
        /// </summary>
        /// <typeparam name="T">The type of the data that has to be retrieved</typeparam>
        /// <param name="cacheKey">The key that defines the cached entry.</param>
        /// <param name="dataRetrievalFunc">The function is called to retrieve the data if no cache value exists.</param>
        /// <returns>The data for the given key.</returns>
        public Task<T> GetAndUpdateAsync<T>(string cacheKey, Func<Task<T>> dataRetrievalFunc)
        {
            return this.GetAndUpdateAsync<T>(cacheKey, dataRetrievalFunc, null);
        }

        /// <summary>
        /// Gets the data for the given key and retrieves and sets the data if it is not cached or if the cached value is older than the given maximum age.
        /// </summary>
        /// <typeparam name="T">The type of the data that has to be retrieved</typeparam>
        /// <param name="cacheKey">The key that defines the cached entry.</param>
        /// <param name="dataRetrievalFunc">The function is called to retrieve the data if no cache value exists.</param>
        /// <param name="maximumAge">The maximum age of the cache entry. If an entry is older, it gets removed before access.</param>
        /// <returns>The data for the given key.</returns>
        public Task<T> GetAndUpdateAsync<T>(string cacheKey, Func<Task<T>> dataRetrievalFunc, TimeSpan? maximumAge)
        {
            // The key includes active user and current system, so entries never leak between users
            // or systems.
            var userCacheKey = BuildUserSpecificCacheKey(cacheKey);

            // Age counts from when the metadata was first created for this key, not from when the
            // data finished loading.
            if (maximumAge.HasValue && this.syncKeys.TryGetValue(userCacheKey, out var metadata) && metadata.IsOlderThan(maximumAge.Value))
            {
                // Remove takes the plain key and builds the user key itself; passing userCacheKey
                // here would prefix it twice.
                this.Remove(cacheKey);
            }

            // Fast path without locking; a cached Task may still be running or may have faulted,
            // and a faulted Task stays cached until removed.
            var data = this.cacheProvider.Find<Task<T>>(userCacheKey);
            if (data is object)
            {
                return data;
            }

            // GetOrAdd may build a throwaway metadata object when racing, but all callers then
            // lock the same stored instance.
            metadata = this.syncKeys.GetOrAdd(userCacheKey, new CacheEntryMetadata(DateTime.UtcNow));

            lock (metadata)
            {
                // Second lookup under the lock so only the first caller starts the retrieval;
                // later callers get its Task.
                data = this.cacheProvider.Find<Task<T>>(userCacheKey);
                if (data is null)
                {
                    // Invoked under the lock; only the synchronous part of the function runs
                    // there, not the awaited work.
                    data = dataRetrievalFunc.Invoke();
                }
                this.cacheProvider.Set(userCacheKey, data);
            }

            return data;
        }

        /// <summary>
        /// Stores an already completed Task so GetAndUpdateAsync returns it as a cache hit.
        /// </summary>
        public void Set<T>(string cacheKey, T data)
        {
            var userCacheKey = BuildUserSpecificCacheKey(cacheKey);
            this.cacheProvider.Set(userCacheKey, Task.FromResult(data));
        }

        public void Remove(params string[] cacheKeys)
        {
            var userSpecificCacheKeys = cacheKeys.Select(BuildUserSpecificCacheKey).ToArray();
            this.cacheProvider.Remove(userSpecificCacheKeys);

            foreach (var userSpecificCacheKey in userSpecificCacheKeys)
            {
                this.syncKeys.TryRemove(userSpecificCacheKey, out var _);
            }
        }

        /// <summary>
        /// Leaves the metadata entries in place, so age checks after a clear still use the old
        /// timestamps.
        /// </summary>
        public void Clear()
        {
            this.cacheProvider.Clear();
        }

        private string BuildUserSpecificCacheKey(string cacheKey)
        {
            return $"{this.appStateService.ActiveUserId}|{this.appStateService.CurrentSystemId}|{cacheKey}";
        }

        /// <summary>
        /// Timestamp used only for the maximum-age check.
        /// </summary>
        private sealed class CacheEntryMetadata
        {
            public DateTime CachedAt { get; }

            public CacheEntryMetadata(DateTime cachedAt)
            {
                this.CachedAt = cachedAt;
            }

            public bool IsOlderThan(TimeSpan maximumAge)
            {
                var age = DateTime.UtcNow - this.CachedAt;
                return age > maximumAge;
            }
        }
    }
}
