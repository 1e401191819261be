using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Device.DeviceCommunication.Decorators
{
    /// <summary>
    /// Base class for creating dynamically (plug and play) connectable wrappers for an underlying <see cref="ICommunication">byte based type of communication interface</see>.
    /// </summary>
    public abstract class AbstractDecorator : ICommunication, IDisposable
    {
        /// <summary>
        /// Encapsulated byte based <see cref="ICommunication">communication interface</see>.
        /// <remarks>Note: This can be null for "terminators" of a plug and play decorator chain.</remarks>
        /// </summary>
        protected readonly ICommunication connection;

        /// <summary>
        /// Makes repeated Dispose calls no-ops.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Internal constructor used by all specialized decorator implementations.
        /// </summary>
        /// <param name="connection">The byte based <see cref="ICommunication">communication interface</see> this instance is encapsulating.</param>
        protected AbstractDecorator(ICommunication connection)
        {
            this.connection = connection;
            // Chain terminators pass null and receive nothing. Send, SendAsync and ConnectAsync
            // dereference connection, so with null they fail unless overridden.
            if (connection != null)
            {
                this.connection.DataReceivedHandler += OnDataReceived;
            }
        }

        /// <summary>
        /// Handler for incoming data from underlying connection.
        /// </summary>
        private void OnDataReceived(object sender, DataReceivedEventArgs args)
        {
            // Runs synchronously on whatever thread the inner connection raises its event, so a
            // packet passes through the whole chain on that thread.
            this.ReceiveData(args.Payload);
        }

        /// <summary>
        /// Provides access to the event that is synchronized to the sending of the underlying <see cref="ICommunication">communication interface</see>.
        /// It is raised for every received data packet that could be assembled after decorator processing.
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> DataReceivedHandler;

        /// <summary>
        /// Returns processed received data.
        /// </summary>
        /// <param name="data">The data that has been received.</param>
        /// <returns>Processed received data. Null if an error occurred during processing.</returns>
        public abstract byte[] ProcessReceivedData(byte[] data);

        /// <summary>
        /// Returns processed data for sending.
        /// </summary>
        /// <param name="data">The data that shall be sent.</param>
        /// <returns>Enumerable processed data for sending. Null if an error occurred during processing.</returns>
        public abstract IEnumerable<byte[]> ProcessSendData(byte[] data);

        /// <summary>
        /// Sends data via connection.
        /// </summary>
        /// <param name="data">The data that shall be sent.</param>
        /// <returns>true if successful otherwise false.</returns>
        /// <exception cref="Exception">Any exception that has been thrown by specific transfer interface (BLE, USB, ... ).</exception>
        public virtual bool Send(byte[] data)
        {
            bool error = false;
            // One outgoing message may become several pieces, and each is sent in order.
            foreach (byte[] encodedData in this.ProcessSendData(data))
            {
                if (data != null)
                {
                    if (!this.connection.Send(encodedData))
                    {
                        // A failed piece does not stop the loop. Later pieces are still sent and
                        // only the overall result becomes false. An empty sequence sends nothing
                        // and returns true.
                        error = true;
                    }
                }
            }

            return !error;
        }

        /// <summary>
        /// Sends data via connection.
        /// </summary>
        /// <param name="data">The data that shall be sent.</param>
        /// <returns>Task.</returns>
        /// <exception cref="Exception">Any exception that has been thrown by specific transfer interface (BLE, USB, ... ).</exception>
        public async Task<bool> SendAsync(byte[] data)
        {
            bool error = false;
            // Goes through ProcessSendDataAsync so that a subclass overriding only the async
            // variant is honoured. By default it wraps ProcessSendData.
            IEnumerable<byte[]> encodedDataList = await this.ProcessSendDataAsync(data).ConfigureAwait(false);
            foreach (byte[] encodedData in encodedDataList)
            {
                // Pieces are awaited one after another, which keeps their order on the link.
                if (data != null && !await this.connection.SendAsync(encodedData).ConfigureAwait(false))
                {
                    error = true;
                }
            }

            return !error;
        }

        /// <summary>
        /// Connect asynchronously.
        /// </summary>
        public virtual async Task ConnectAsync()
        {
            await this.connection.ConnectAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The channel of the encapsulated <see cref="ICommunication">communication interface</see>.
        /// </summary>
        public LogicChannelType LogicChannelType => this.connection?.LogicChannelType ?? LogicChannelType.None;

        /// <summary>
        /// Must be called by underlying connection if a data message is received.
        /// Handles the processing of <see cref="ProcessReceivedData">received data by a decorator</see> if registered and calls subsequent decorators received data method.
        /// </summary>
        /// <param name="data">The received data object.</param>
        public virtual void ReceiveData(byte[] data)
        {
            // A null result swallows the packet and raises no event. This lets a decorator hold
            // back data until a whole packet is assembled.
            byte[] processedData = this.ProcessReceivedData(data);
            if (processedData != null)
            {
                // Handlers run inside the inner connection's callback. An exception thrown by one
                // propagates back into that connection.
                this.DataReceivedHandler?.Invoke(this, new DataReceivedEventArgs { Payload = processedData });
            }
        }

        /// <summary>
        /// Returns processed data for sending.
        /// </summary>
        /// <param name="data">The data that shall be sent.</param>
        /// <returns>Enumerable processed data for sending. Null if an error occurred during processing.</returns>
        public virtual Task<IEnumerable<byte[]>> ProcessSendDataAsync(byte[] data)
        {
            return Task.FromResult(this.ProcessSendData(data));
        }

        /// <summary>
        /// Inheritable dispose.
        /// </summary>
        /// <param name="disposing">indicates if object is currently disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // Drops all outer subscribers so nothing upstream is called after disposal.
                    this.DataReceivedHandler = null;
                    if (this.connection != null)
                    {
                        // Unsubscribe before disposing so a late event cannot reach this instance.
                        // Disposing the outermost decorator disposes the whole chain below it,
                        // since each decorator owns its inner connection.
                        this.connection.DataReceivedHandler -= this.OnDataReceived;
                        this.connection.Dispose();
                    }
                }

                // On the finalizer path only this flag is set, and managed objects are not
                // touched.
                this.disposedValue = true;
            }
        }

        /// <summary>
        /// Finalizer for <see cref="AbstractDecorator"/>.
        /// </summary>
        ~AbstractDecorator()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            this.Dispose(disposing: false);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
