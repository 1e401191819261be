/*
 * Declares two asynchronous ways to message a device by id: one has no result, and the other
 * returns a SendDirectMessageToDeviceResultDTO.
 */
using callerio.biOnyx.Shared.Models.DTO.Device;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.DirectMessagingToDevice
{
    public interface IDirectMessagingToDeviceServiceClient
    {
        Task SendMessageToDeviceAsync(string deviceId, SendMessageToDeviceDTO sendMessage);
        Task<SendDirectMessageToDeviceResultDTO> SendDirectMessageToDeviceAsync(string deviceId, SendDirectMessageToDeviceDTO sendMessage);
    }
}
