/*
 * Keeps user settings in Xamarin.Essentials Preferences and supports only bool, string and int
 * values. Both reading and writing are synchronous. The async setter completes at once.
 */
using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.UserSettings;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.FormsServices.UserSettings
{
    public class XamarinPreferences : IUserSettings
    {
        public void RemoveSetting(string key)
        {
            Preferences.Remove(key);
        }
        /// <summary>
        /// Chooses the Preferences overload by matching on default(T): false matches bool and 0
        /// matches int. A missing key still puts the fallback (false, an empty string or 0) into
        /// value, and the method then returns false.
        /// </summary>
        public bool TryLoadValue <T>(string key, out T value)
        {
            object result;

            switch (default(T))
            {
                case bool _:
                    result = Preferences.Get(key, false);
                    break;
                // default(T) is null for every reference or nullable type, so the type test sends
                // cases such as int? or object to the exception instead.
                case null when typeof(T) == typeof(string):
                    result = Preferences.Get(key, string.Empty);
                    break;
                case int _:
                    result = Preferences.Get(key, 0);
                    break;
                default:
                    throw new ArgumentException("The current type " + typeof(T).Name + " is not supported!");
            }

            value = (T)result;
            

            // Existence is checked after the read, so value has been assigned even when this
            // returns false.
            return Preferences.ContainsKey(key);
        }

        /// <summary>
        /// Stores a bool, string or int under the key, the types TryLoadValue reads back. Any
        /// other type throws.
        /// </summary>
        public Task SetValueAsync<T>(string key, T value)
        {
            switch (value)
            {
                case bool boolValue:
                    Preferences.Set(key, boolValue);
                    break;
                case string stringValue:
                    Preferences.Set(key, stringValue);
                    break;
                // A null string arrives here because null matches none of the type patterns above;
                // it is stored through the string overload.
                case null when typeof(T) == typeof(string):
                    Preferences.Set(key, (string)null);
                    break;
                case int intValue:
                    Preferences.Set(key, intValue);
                    break;
                default:
                    throw new ArgumentException("The current type " + typeof(T).Name + " is not supported!");
            }

            return Task.CompletedTask;
        }
    }
}
