// Stands in for Xamarin.Essentials' DeviceType (real hardware or an emulator).
namespace Xamarin.Essentials
{
    public enum DeviceType
    {
        Unknown = 0,
        Physical = 1,
        Virtual = 2
    }
}
