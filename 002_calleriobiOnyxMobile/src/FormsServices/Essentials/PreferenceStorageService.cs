/*
 * Wraps Xamarin.Essentials Preferences, storing bool and string values as they are and any other
 * value as a JSON string. Values written through SetPreference<T> must be read back through
 * GetPreference<T>, since only the generic pair serializes and deserializes, so the two styles
 * should not share a key.
 */
using Newtonsoft.Json;
using Xamarin.Essentials;
using IPreferenceStorageService = callerio.biOnyx.Mobile.Core.PlatformServices.IPreferenceStorageService;

namespace callerio.biOnyx.Mobile.FormsServices.Essentials
{
    /// <inheritdoc cref="IPreferenceStorageService" />
    /// <summary>
    /// Xamarin.Essentials.Preferences implementation of the Preference Storage Service.
    /// </summary>
    public class PreferenceStorageService : IPreferenceStorageService
    {
        /// <inheritdoc cref="IPreferenceStorageService.GetPreference(string, string)" />
        public string GetPreference(string key, string defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }

        /// <inheritdoc cref="IPreferenceStorageService.GetPreferenceByValue" />
        public bool GetPreferenceByValue(string key, bool defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }

        /// <inheritdoc cref="IPreferenceStorageService.GetPreference{T}(string, T)" />
        public T? GetPreference<T>(string key, T? defaultValue = default)
        {
            T? returnValue;
            // The default is serialized so a missing key returns its JSON, which deserializes to
            // an equal value; for example GetPreference("k", 5) on an unset key yields 5, and a
            // null default becomes "null" and yields null.
            string? defaultJsonValue = JsonConvert.SerializeObject(defaultValue);
            string? jsonResult = Preferences.Get(key, defaultJsonValue);

            if (jsonResult != null)
            {
                returnValue = JsonConvert.DeserializeObject<T>(jsonResult);
            }
            else
            {
                return default;
            }

            return returnValue;
        }

        /// <inheritdoc cref="IPreferenceStorageService.SetPreference{T}(string, T)" />
        public void SetPreference<T>(string key, T value)
        {
            // A string is stored here as quoted JSON, unlike SetPreferenceByValue(string, string),
            // which stores it raw.
            Preferences.Set(key, JsonConvert.SerializeObject(value));
        }

        /// <inheritdoc cref="IPreferenceStorageService.SetPreferenceByValue" />
        public void SetPreferenceByValue(string key, bool value)
        {
            Preferences.Set(key, value);
        }

        /// <inheritdoc cref="IPreferenceStorageService.SetPreferenceByValue" />
        public void SetPreferenceByValue(string key, string value)
        {
            Preferences.Set(key, value);
        }

        /// <inheritdoc cref="IPreferenceStorageService.RemovePreference" />
        public void RemovePreference(string key)
        {
            Preferences.Remove(key);
        }
    }
}
