// Stands in for Xamarin.Essentials.Interfaces' DeviceInfoImplementation (IDeviceInfo over the static DeviceInfo).
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class DeviceInfoImplementation : IDeviceInfo
    {
        public string Name => DeviceInfo.Name;

        public DeviceType DeviceType => DeviceInfo.DeviceType;
    }
}
