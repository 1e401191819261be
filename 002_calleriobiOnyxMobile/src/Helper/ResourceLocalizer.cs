/*
 * Looks up an entry in the current application's resource dictionary by key, returning null when
 * the key is absent.
 */
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Helper
{
    public static class ResourceLocalizer
    {
        public const string StatusBarLightColorString = "StatusBarLightColor";

        public static object GetResourceByName(string resourceName)
        {
            Application.Current.Resources.TryGetValue(resourceName, out var resource);
            return resource;
        }
    }
}
