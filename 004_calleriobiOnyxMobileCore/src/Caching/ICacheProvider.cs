namespace callerio.biOnyx.Mobile.Core.Caching
{
    /// <summary>
    /// Find returns default(T) for a missing or expired entry. For value types a stored default
    /// then looks like a miss, so check Available first when that matters. Remove accepts several
    /// keys at once.
    /// </summary>
    public interface ICacheProvider
    {
        /// <summary>
        /// Checks the availability of the given key.
        /// </summary>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <param name="key">The key.</param>
        /// <returns>True if cache entry exists and is not expired, otherwise false.</returns>
        bool Available<T>(string key);

        /// <summary>
        /// Sets the specified value to the cache.
        /// </summary>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="data">The data.</param>
        void Set<T>(string key, T data);

        /// <summary>
        /// Finds the specified value in the cache.
        /// </summary>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <param name="key">The key.</param>
        /// <returns>Value if exists and is not expired, otherwise the default value of the given type.</returns>
        T Find<T>(string key);

        /// <summary>
        /// Remove cache entry by key.
        /// </summary>
        /// <param name="keys">The keys.</param>
        void Remove(params string[] keys);

        /// <summary>
        /// Clear whole cache.
        /// </summary>
        void Clear();
    }
}
