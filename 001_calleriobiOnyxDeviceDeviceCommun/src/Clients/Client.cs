/*
 * Wraps another ICommunication connection, logging each send and forwarding it, and re-raises that
 * connection's received payloads as this client's own DataReceivedHandler event. For request/reply
 * use, SendAndReceiveAsync registers a pending reply and then sends; OnDataReceived completes that
 * reply with the next payload. The pendingReply field is the state these two methods share across
 * threads. Disposing unhooks the client from the connection's event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Device.DeviceCommunication.Clients
{
    public class Client : ICommunication, IDisposable
    {
        private byte[] receivedPayload;
        /// <summary>
        /// Holds the reply awaited by SendAndReceiveAsync; it is null when no request is waiting.
        /// </summary>
        private TaskCompletionSource<byte[]>? pendingReply;
        private readonly ILogger<Client> logger;
        private readonly ICommunication connection;
        private bool disposedValue;
        private bool connected;

        public event EventHandler<DataReceivedEventArgs>? DataReceivedHandler;

        public Client(ICommunication connection, ILogger<Client> logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.connection = connection;
            this.connection.DataReceivedHandler += OnDataReceived;
        }

        private void OnDataReceived(object? sender, DataReceivedEventArgs args)
        {
            logger.LogDebug($"Client.OnDataReceived: Length:{args.Payload.Length}");
            receivedPayload = args.Payload;
            // Exchange takes the reply and clears the field in one atomic step, so only the first
            // payload after a request completes it. Later payloads still reach subscribers.
            Interlocked.Exchange(ref pendingReply, null)?.TrySetResult(args.Payload);
            DataReceivedHandler?.Invoke(this, args);
        }

        public bool Send(byte[] data)
        {
            logger.LogDebug($"Client.Send: Length:{data.Length}");
            return connection.Send(data);
        }

        public async Task<bool> SendAsync(byte[] data)
        {
            logger.LogDebug($"Client.SendAsync: Length:{data.Length}");
            return await connection.SendAsync(data).ConfigureAwait(false);
        }

        public async Task<byte[]?> SendAndReceiveAsync(byte[] data)
        {
            logger.LogDebug($"Client.SendAndReceiveAsync: Length:{data.Length}");
            // Continuations run asynchronously, so the awaiting caller does not run inline inside
            // the receive callback and delay the event below.
            var reply = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The reply is registered before sending, so an answer that arrives before SendAsync
            // returns is still caught.
            Volatile.Write(ref pendingReply, reply);
            if (!await connection.SendAsync(data).ConfigureAwait(false))
            {
                // Clears the field only if it still holds this request's reply, leaving a newer
                // request's reply in place.
                Interlocked.CompareExchange(ref pendingReply, null, reply);
                return null;
            }

            // Waits for the first payload seen by OnDataReceived after this request was sent.
            return await reply.Task.ConfigureAwait(false);
        }

        public async Task ConnectAsync()
        {
            await connection.ConnectAsync().ConfigureAwait(false);
            // Set only after the connection's ConnectAsync completes without throwing.
            connected = true;
        }

        /// <summary>
        /// True once the link under the client is up: its own <see cref="ConnectAsync"/> or one on
        /// its channel (<see cref="Decorators.IConnectionBuilder.ConnectToChannel"/>) has completed.
        /// </summary>
        public bool IsClientConnected => !disposedValue && (connected || connection is LogicConnection { IsConnected: true });

        /// <summary>
        /// The channel of the connection the client sends on.
        /// </summary>
        public LogicChannelType LogicChannelType => connection.LogicChannelType;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // After this the connection no longer delivers payloads to this client.
                    connection.DataReceivedHandler -= OnDataReceived;
                    DataReceivedHandler = null;
                }

                disposedValue = true;
            }
        }

        ~Client()
        {
            // The finalizer leaves the events alone and only marks the client disposed, so
            // IsClientConnected becomes false.
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
