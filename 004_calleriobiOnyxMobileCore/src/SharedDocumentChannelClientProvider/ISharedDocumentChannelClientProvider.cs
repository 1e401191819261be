/*
 * Hands out an ISharedDocumentChannelClient asynchronously for a given API version number and
 * device id.
 */
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.SharedDocumentChannelClientProvider
{
    public interface ISharedDocumentChannelClientProvider
    {
        Task<ISharedDocumentChannelClient> GetClientAsync(int apiVersion, string deviceId);
    }
}
