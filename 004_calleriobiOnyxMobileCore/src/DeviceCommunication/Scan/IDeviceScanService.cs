/*
 * Scans for devices and returns one connection object for each device found, either for every
 * match or for a single serial number.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    public interface IDeviceScanService
    {
        Task<IEnumerable<IDeviceConnection>> ScanDevicesAsync(Dictionary<string, IEnumerable<string>> associatedDevices = null, BleServiceType bleServiceType = BleServiceType.Onboarding, ScanPreference scanPreference = ScanPreference.Rssi, CancellationToken cancellationToken = default);
        /// <summary>
        /// Defaults to BleServiceType.LocalMode, while ScanDevicesAsync defaults to Onboarding;
        /// both return a list, even when only one serial is wanted.
        /// </summary>
        Task<IEnumerable<IDeviceConnection>> ScanForOneDeviceAsync(string serialNumber, Dictionary<string, IEnumerable<string>> associatedDevices = null, BleServiceType bleServiceType = BleServiceType.LocalMode, ScanPreference scanPreference = ScanPreference.Rssi, CancellationToken cancellationToken = default);
    }

    public enum ScanPreference
    {
        Rssi = 0,

        /// <summary>
        /// A duplicate serial that is already connected replaces one that is not.
        /// </summary>
        ConnectedFirst = 1,
        Controller = 10,
        Fingerprint = 20,
        /// <summary>
        /// LeScan is an alias of Rssi; both have the value 0, so they compare equal.
        /// </summary>
        LeScan = Rssi
    }
}
