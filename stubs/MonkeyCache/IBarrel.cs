// Stands in for MonkeyCache's IBarrel (a key-value cache whose entries carry an expiry).
using System;

namespace MonkeyCache
{
    public interface IBarrel
    {
        /// <summary>
        /// Stores the data under the key; it expires after expireIn.
        /// </summary>
        void Add<T>(string key, T data, TimeSpan expireIn);

        /// <summary>
        /// The data stored under the key (also when expired); default when there is none.
        /// </summary>
        T Get<T>(string key);

        /// <summary>
        /// Whether anything is stored under the key, expired or not.
        /// </summary>
        bool Exists(string key);

        /// <summary>
        /// Whether the entry's expiry has passed; true when there is no entry.
        /// </summary>
        bool IsExpired(string key);

        /// <summary>
        /// Removes the entries of these keys.
        /// </summary>
        void Empty(params string[] key);

        /// <summary>
        /// Removes every entry.
        /// </summary>
        void EmptyAll();
    }
}
