// Stands in for Xamarin.Essentials' SecureStorage (the phone's protected key store): kept in
// <app data folder>/securestorage.json, a file only this user may read.
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly FileStorage Storage = new FileStorage("securestorage.json", true);

        /// <summary>
        /// The stored value; null when there is none.
        /// </summary>
        public static Task<string> GetAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            return Task.FromResult(Storage.TryGet(key, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            Storage.Set(key, value);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes the value; false when there was none.
        /// </summary>
        public static bool Remove(string key) => Storage.Remove(key);
    }
}
