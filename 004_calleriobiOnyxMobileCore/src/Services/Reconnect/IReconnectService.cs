/*
 * Declares how the mobile core restores device connections: cleaning up the current connection,
 * reconnecting one or several IDeviceConnection instances, connecting with a token string, and
 * picking one device from a list. Associated devices come back as a dictionary from string to
 * string lists, either asynchronously with a cancellation token or synchronously from a given
 * Token.
 */
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Reconnect
{
    public interface IReconnectService
    {
        Task CleanupConnectionAsync();

        Task<bool> ReconnectAsync(IDeviceConnection device);

        Task<bool> ReconnectAsync(IEnumerable<IDeviceConnection> devices);

        Task<bool> ConnectWithTokenAsync(IDeviceConnection device, string tokenStr);

        /// <summary>
        /// Synchronous; returns a single connection chosen from the candidates.
        /// </summary>
        IDeviceConnection SelectCorrectDevice(IEnumerable<IDeviceConnection> devices);

        Task<bool> HasAdminTokenForDeviceAsync(IDeviceConnection device);

        Task<Dictionary<string, IEnumerable<string>>> GetAssociatedDevicesAsync(CancellationToken cancellationToken);

        Dictionary<string, IEnumerable<string>> GetAssociatedDevices(Token accessToken);
    }
}
