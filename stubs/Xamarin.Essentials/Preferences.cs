// Stands in for Xamarin.Essentials' Preferences (the app's settings): kept in
// <app data folder>/preferences.json, so they outlive the process as on the phone.
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly FileStorage Storage = new FileStorage("preferences.json", false);

        public static bool ContainsKey(string key) => Storage.ContainsKey(key);

        public static void Remove(string key) => Storage.Remove(key);

        /// <summary>
        /// The stored string; defaultValue when the key is absent or holds another type.
        /// </summary>
        public static string Get(string key, string defaultValue)
            => Storage.TryGet(key, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : defaultValue;

        /// <summary>
        /// The stored bool; defaultValue when the key is absent or holds another type.
        /// </summary>
        public static bool Get(string key, bool defaultValue)
            => Storage.TryGet(key, out JsonElement value) && (value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False) ? value.GetBoolean() : defaultValue;

        /// <summary>
        /// The stored int; defaultValue when the key is absent or holds another type.
        /// </summary>
        public static int Get(string key, int defaultValue)
            => Storage.TryGet(key, out JsonElement value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out int number) ? number : defaultValue;

        /// <summary>
        /// Stores the string; a null value removes the key, as on the phone.
        /// </summary>
        public static void Set(string key, string value)
        {
            if (value == null)
            {
                Storage.Remove(key);
                return;
            }

            Storage.Set(key, value);
        }

        public static void Set(string key, bool value) => Storage.Set(key, value);

        public static void Set(string key, int value) => Storage.Set(key, value);
    }
}
