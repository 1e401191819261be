/*
 * Carries a device status change as event data: the device's ID, its online status and its latest
 * status result, wrapped in an EventArgs subclass for event handlers.
 */
using System;

using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.IoT.Messages.Device.State;

namespace callerio.biOnyx.Mobile.Core.IotDeviceStatus
{
    public class DeviceStatusUpdatedDto
    {
        public string DeviceId { get; set; }
        public DeviceOnlineStatus OnlineStatus { get; set; }
        public GetStatusResult DeviceStatus { get; set; }
    }

    public class DeviceStatusUpdatedEventArgs : EventArgs
    {
        public DeviceStatusUpdatedDto DeviceStatusUpdate { get; set; }
    }
}
