using System;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Prism.Mvvm;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Devices.AccessPointIdentificationDevice
{
    /// <summary>
    /// One identification device assigned to an access point. While its group is in edit mode
    /// it is enabled and shows its remove card.
    /// </summary>
    public class AccessPointIdentificationDeviceViewModel : BindableBase
    {
        private bool isEnabled;

        public DeviceAccessPointOverviewDTO Device { get; }

        public bool IsEnabled
        {
            get => isEnabled;
            set => SetProperty(ref isEnabled, value);
        }

        public AccessPointIdentificationDeviceViewModel(DeviceAccessPointOverviewDTO device)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
        }
    }
}
