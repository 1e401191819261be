// Stands in for Xamarin.CommunityToolkit's XCT start-up class: there is no platform part to start here.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}
