/*
 * Keeps one default Device and a collection of known connected devices through synchronous calls,
 * each add or remove reporting its outcome as a bool. AddOrUpdateDefaultDevice and the
 * known-device add and remove calls also accept an ISet<Device> for bulk changes.
 */
using System.Collections.Generic;

namespace callerio.biOnyx.Mobile.Core.Services.KnownDevices
{
    using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;

    public interface IKnownConnectedDevicesService
    {
        Device GetDefaultDevice();

        bool AddOrUpdateDefaultDevice(Device device);

        bool AddOrUpdateDefaultDevice(ISet<Device> devices);

        bool RemoveDefaultDevice();

        IEnumerable<Device> GetKnownConnectedDevices();

        bool AddKnownConnectedDevice(Device device);

        bool AddKnownConnectedDevice(ISet<Device> devices);

        bool RemoveKnownConnectedDevice(Device device);

        bool RemoveKnownConnectedDevice(ISet<Device> devices);

        /// <summary>
        /// Removes by serial number string, for callers that hold no Device instance.
        /// </summary>
        bool RemoveKnownConnectedDevice(string serialNumber);
    }
}
