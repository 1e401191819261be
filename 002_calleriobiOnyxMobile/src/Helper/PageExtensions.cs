/*
 * Tells whether a page is one of the three dashboard overview tab pages. The test compares exact
 * runtime types, so a subclass of one of these pages does not count.
 */
using callerio.biOnyx.Mobile.Views.Dashboard.TabPages.DeviceOverview;
using callerio.biOnyx.Mobile.Views.Dashboard.TabPages.FunctionOverview;
using callerio.biOnyx.Mobile.Views.Dashboard.TabPages.UserOverview;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Helper
{
    public static class PageExtensions
    {
        public static bool IsTabPage(this Page page)
        {
            var currentPageType = page.GetType();
            return currentPageType == typeof(FunctionOverviewPage)
                || currentPageType == typeof(UserOverviewPage)
                || currentPageType == typeof(DeviceOverviewPage);
        }
    }
}
