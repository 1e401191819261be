/*
 * Lists the Wi-Fi networks a device sees and joins one by SSID and password.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication
{
    public interface IDeviceWifiOperation
    {
        Task<IEnumerable<WifiInfo>> ScanAvailableNetworksAsync();
        Task<bool> ConnectWithWifiAsync(string ssid, string password);
    }
}
