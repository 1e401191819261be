namespace callerio.biOnyx.Device.DeviceCommunication
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Implementations raise DataReceivedHandler with the raw bytes of each received message.
    /// </summary>
    public interface ICommunication : IDisposable {
        event EventHandler<DataReceivedEventArgs> DataReceivedHandler;

        bool Send(byte[] data);

        Task<bool> SendAsync(byte[] data);

        Task ConnectAsync();
    }
}
