/*
 * Builds a JSON-RPC channel client for a device id and API version. By default it uses the
 * DirectMethod connection type and a timeout of 5000. It also checks the system keys for a given
 * device.
 */
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.Core.JsonRpcChannelClientProvider
{
    public interface IJsonRpcChannelClientProvider
    {
        Task<IJsonRpcChannelClient> GetClientAsync(int apiVersion, string deviceId, CloudApiDeviceCommunication.CloudApiDeviceConnectionType type = CloudApiDeviceCommunication.CloudApiDeviceConnectionType.DirectMethod, int timeout = 5000);

        Task CheckSystemKeysForDeviceAsync(DeviceInformationDTO deviceInformation);
    }
}
