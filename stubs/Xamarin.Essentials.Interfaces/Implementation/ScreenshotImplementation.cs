// Stands in for Xamarin.Essentials.Interfaces' ScreenshotImplementation (IScreenshot over the static Screenshot).
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class ScreenshotImplementation : IScreenshot
    {
    }
}
