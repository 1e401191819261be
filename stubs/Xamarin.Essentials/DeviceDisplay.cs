// Stands in for Xamarin.Essentials' DeviceDisplay: this machine shows the app as text, not on a
// phone screen, so the screen reported is a common phone's (1080 x 2340 pixels at density 2.75),
// and keeping the screen on is only remembered.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }

        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 2340, 2.75);
    }
}
