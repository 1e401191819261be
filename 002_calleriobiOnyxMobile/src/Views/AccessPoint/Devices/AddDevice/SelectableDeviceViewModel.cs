/*
 * Wraps a device overview as a selectable list item whose equality and hash code come from the
 * wrapped device alone, so items built for equal devices count as the same item.
 */
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Devices.AddDevice
{
    public class SelectableDeviceViewModel : SelectableViewModel
    {
        public DeviceOverviewDTO Device { get; }

        public SelectableDeviceViewModel(DeviceOverviewDTO device)
        {
            // A null device is rejected here, so every item wraps a device.
            this.Device = device ?? throw new ArgumentNullException(nameof(device));
        }

        public override bool Equals(object obj)
        {
            return obj is SelectableDeviceViewModel other && EqualityComparer<DeviceOverviewDTO>.Default.Equals(Device, other.Device);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Device);
        }
    }
}
