using System.Threading.Tasks;

namespace callerio.biOnyx.Device.DeviceCommunication.SerialProtocol
{
    /// <summary>
    /// Serial protocol handler dummy.
    /// Only use to pass the communication data as it is
    /// defined in the interface.
    /// </summary>
    public sealed class SerialProtocolHandlerDummy : ICommunication, System.IDisposable
    {
        /// <summary>
        /// The used communication stream.
        /// </summary>
        private readonly IStreamInterface connection;

        /// <summary>
        /// Occurs when Data arrives.
        /// </summary>
        public event System.EventHandler<DataReceivedEventArgs> DataReceivedHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialProtocolHandlerDummy"/> class.
        /// </summary>
        /// <param name="connection">Connection.</param>
        public SerialProtocolHandlerDummy(IStreamInterface connection)
        {
            this.connection = connection;
            // The handler subscribes in the constructor. Dispose must be called to detach it,
            // otherwise the connection keeps this instance alive.
            connection.DataReceivedHandler += OnDataReceived;
        }

        /// <summary>
        /// Triggers the data received event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event parameters.</param>
        private void OnDataReceived(object sender, DataReceivedEventArgs e)
        {
            // The original event args are forwarded unchanged. Only the sender is replaced by this
            // handler.
            DataReceivedHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Releases all resources.
        /// It also clears the message queue and all waiting messages.
        /// </summary>
        public void Dispose()
        {
            // Dispose only unsubscribes. It does not dispose the connection, which stays owned by
            // whoever passed it in.
            connection.DataReceivedHandler -= OnDataReceived;
        }

        /// <summary>
        /// Send data as blocking call.
        /// </summary>
        /// <param name="data">Data to send.</param>
        /// <returns>true on success</returns>
        public bool Send(byte[] data)
        {
            // Data goes out exactly as given, with no framing, escaping or CRC. Any retry or
            // acknowledge handling is up to the connection.
            return connection.SendData(data);
        }

        /// <summary>
        /// Send data as asynchronous call.
        /// </summary>
        /// <param name="data">Data to send.</param>
        /// <returns>true on success</returns>
        public async Task<bool> SendAsync(byte[] data)
        {
            return await connection.SendDataAsync(data).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronous Connect on service.
        /// </summary>
        public async Task ConnectAsync()
        {
            await connection.ConnectAsync().ConfigureAwait(false);
        }
    }
}
