using System;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.Core.Services.DirectMessagingToDevice
{
    /// <summary>
    /// In local mode there is no cloud backend to carry messages to a device; the app talks to the
    /// device over Bluetooth instead, so both calls are refused.
    /// </summary>
    public class DirectMessagingToDeviceServiceClientLocalMode
        : IDirectMessagingToDeviceServiceClient
    {
        public Task<SendDirectMessageToDeviceResultDTO> SendDirectMessageToDeviceAsync(string deviceId, SendDirectMessageToDeviceDTO sendMessage)
        {
            throw new NotSupportedException();
        }

        public Task SendMessageToDeviceAsync(string deviceId, SendMessageToDeviceDTO sendMessage)
        {
            throw new NotSupportedException();
        }
    }
}
