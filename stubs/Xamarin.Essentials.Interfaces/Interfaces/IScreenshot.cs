// Stands in for Xamarin.Essentials.Interfaces' IScreenshot (the screenshot feature behind an interface).
namespace Xamarin.Essentials.Interfaces
{
    public interface IScreenshot
    {
    }
}
