// Stands in for Xamarin.Essentials.Interfaces' IDeviceInfo (the device description behind an interface).
namespace Xamarin.Essentials.Interfaces
{
    public interface IDeviceInfo
    {
        string Name { get; }

        DeviceType DeviceType { get; }
    }
}
