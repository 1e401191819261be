/*
 * Each value equals its constant's name, so a page registered under one of these constants and a
 * navigation path built from the same constant always match, and a typo in a constant name fails
 * to compile.
 */
namespace callerio.biOnyx.Mobile.Common.Wizard
{
    /// <summary>
    /// Names under which pages are registered for navigation.
    /// </summary>
    public static class PageNames
    {
        public const string AccessPointDetailPage = "AccessPointDetailPage";
        public const string AccessPointOverviewPage = "AccessPointOverviewPage";
        public const string AddAccessPointFailedPage = "AddAccessPointFailedPage";
        public const string AddAccessPointPage = "AddAccessPointPage";
        public const string AddAccessPointSuccessPage = "AddAccessPointSuccessPage";
        public const string AddDevicePage = "AddDevicePage";
        public const string DashboardMainPage = "DashboardMainPage";
        public const string SelectIconPage = "SelectIconPage";
    }
}
