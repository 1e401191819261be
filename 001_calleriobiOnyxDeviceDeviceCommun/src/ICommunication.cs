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

        /// <summary>
        /// The logic channel this communication carries; <see cref="LogicChannelType.None"/> for a
        /// link that is not split into channels.
        /// </summary>
        LogicChannelType LogicChannelType => LogicChannelType.None;
    }
}
