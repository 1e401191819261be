using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Helper.Extensions
{
    public static class ResourceDictionaryExtensions
    {
        /// <summary>
        /// Looks the key up in the dictionary and its merged dictionaries; returns the default value when the key
        /// is missing or holds a value of another type.
        /// </summary>
        public static T Get<T>(this ResourceDictionary resources, string key, T defaultValue)
        {
            return resources.TryGetValue(key, out object value) && value is T typedValue ? typedValue : defaultValue;
        }
    }
}
