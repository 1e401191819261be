/*
 * Sets the page title font size once, when the type is first used, from the main display's width:
 * 24 below 828, otherwise 31.
 */
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.Resources.Styles.Controls
{
    public static class Labels
    {
        private static int GetPageTitleFontSize()
        {
            if (DeviceDisplay.MainDisplayInfo.Width < 828)
            {
                return 24;
            }
            
            return 31;
        }
        
        public static readonly int PageTitleFontSize = GetPageTitleFontSize();
    }
}
