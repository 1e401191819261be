/*
 * Small readers for Prism navigation parameters that return false instead of failing.
 */
using System;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Helper
{
    public static class PrismExtensions
    {
        public static bool IsNavigationModeBack(this INavigationParameters navigationParameters)
        {
            // Any exception while reading the navigation mode is treated as "not a back
            // navigation".
            try
            {
                return navigationParameters.GetNavigationMode() == NavigationMode.Back;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool HasBooleanWhichIsTrue(this INavigationParameters navigationParameters, string key)
        {
            // A missing key gives false, and so does a stored false.
            return navigationParameters.TryGetValue(key, out bool value) && value;
        }
    }
}
