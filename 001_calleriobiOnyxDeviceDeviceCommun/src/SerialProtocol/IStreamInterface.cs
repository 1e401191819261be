using System;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Device.DeviceCommunication.SerialProtocol
{
    /// <summary>
    /// Byte stream to the remote end (BLE, USB CDC, TCP, ...). Sent bytes arrive at the other end as
    /// one or more chunks; received chunks are raised through <see cref="DataReceivedHandler"/>
    /// without any framing.
    /// </summary>
    public interface IStreamInterface : IDisposable
    {
        /// <summary>
        /// Raised for every chunk of bytes received from the remote end.
        /// </summary>
        event EventHandler<DataReceivedEventArgs> DataReceivedHandler;

        /// <summary>
        /// Sends the bytes as a blocking call.
        /// </summary>
        /// <returns>true on success.</returns>
        bool SendData(byte[] data);

        /// <summary>
        /// Sends the bytes asynchronously.
        /// </summary>
        /// <returns>true on success.</returns>
        Task<bool> SendDataAsync(byte[] data, CancellationToken token = default);

        /// <summary>
        /// Opens the link to the remote end.
        /// </summary>
        Task ConnectAsync();

        /// <summary>
        /// Releases what the link holds between connections (subscriptions, buffers).
        /// </summary>
        void CleanUp();
    }
}
