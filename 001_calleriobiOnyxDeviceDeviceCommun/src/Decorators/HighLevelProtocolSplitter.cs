using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Device.DeviceCommunication.Decorators
{
    /// <summary>
    /// Decorator to split data that should be transferred via a <see cref="DeviceConnection"/> based on <see cref="ICommunication">communication interface</see> that was decorated with protocol (<see cref="LogicChannelType"/>) to multiple single <see cref="LogicConnection">connections</see> and vice versa.
    /// </summary>
    public class HighLevelProtocolSplitter : IDisposable
    {
        #region private fields
        // ReSharper disable UseReadOnlyAttribute.Local
#pragma warning disable S3459 // Unassigned members should be removed
#pragma warning disable CS0649 // unassigned readonly
        #pragma warning disable IDE0044 // Add readonly modifier
        private readonly ILogger<HighLevelProtocolSplitter> logger;
        /// <summary>
        /// One lock guards the dictionary and also serializes delivery to logical connections.
        /// </summary>
        private readonly object connectionsLock = new object();
        private readonly  Dictionary<LogicChannelType, LogicConnection> logicalConnections;
        private readonly ICommunication physicalConnection;
        #pragma warning restore IDE0044 // Add readonly modifier
        // ReSharper restore UseReadOnlyAttribute.Local
#pragma warning restore CS0649 // unassigned readonly
#pragma warning restore S3459 // Unassigned members should be removed

        /// <summary>
        /// To detect redundant calls.
        /// </summary>
        private bool disposedValue;
        #endregion

        #region ctor
        /// <summary>
        /// Creates a <see cref="HighLevelProtocolSplitter"/> instance.
        /// </summary>
        /// <param name="deviceConnection">The <see cref="ICommunication">communication interface</see> with high level protocol encoded data exchange to <see cref="DeviceConnection"/>.</param>
        /// <param name="loggerFactory">Logger factory.</param>
        public HighLevelProtocolSplitter(ICommunication deviceConnection, ILoggerFactory loggerFactory)
        {
            // A null factory throws. A null deviceConnection is accepted, but then nothing is
            // received and Send, SendAsync and ConnectAsync fail on the null reference.
            var factory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            this.logger = factory.CreateLogger<HighLevelProtocolSplitter>();
            this.physicalConnection = deviceConnection;
            this.logicalConnections = new Dictionary<LogicChannelType, LogicConnection>();

            if (this.physicalConnection != null)
            {
                this.physicalConnection.DataReceivedHandler += this.OnDataReceived;
            }
        }

        /// <summary>
        /// Handler for incoming data from underlying connection.
        /// </summary>
        private void OnDataReceived(object sender, DataReceivedEventArgs args)
        {
            this.ReceiveData(args.Payload);
        }

        /// <summary>
        /// Handler for data received on <see cref="physicalConnection"/>.
        /// </summary>
        /// <param name="data">Received data.</param>
        /// <exception cref="InvalidOperationException">If switching based on <see cref="LogicChannelType"/> fails.</exception>
        private void ReceiveData(byte[] data)
        {
            // The first two bytes of every message carry the channel, in both directions.
            var logicChannel = this.GetLogicChannelType(data);
            if (logicChannel == LogicChannelType.None)
            {
                // Null data, data shorter than 2 bytes, or unreadable data gives None. The
                // exception propagates into the physical connection's event raise.
                throw new InvalidOperationException($"{nameof(HighLevelProtocolSplitter)}.{nameof(this.ReceiveData)}: {logicChannel} is invalid");
            }

            // A value not declared in LogicChannelType still arrives here as a channel, already
            // logged as critical. It normally finds no registered connection and is dropped below.
            var connection = this.GetLogicConnection(logicChannel);
            if (connection == null)
            {
                this.logger.LogWarning($"No {nameof(LogicConnection)} registered for message with {nameof(LogicChannelType)} {logicChannel} (0x{(ushort)logicChannel:X4}); ignoring message.");
                return;
            }

            // Strips the two channel bytes, so a 10-byte message yields an 8-byte payload. A
            // message of exactly 2 bytes yields an empty payload, which is still delivered.
            var payload = new byte[data.Length - 2];
            Array.Copy(data, 2, payload, 0, payload.Length);
            // Held during HandleReceived so deliveries never overlap and registrations wait until
            // the handler returns. The lock is reentrant, so a handler on the same thread may call
            // back into this class.
            lock (this.connectionsLock)
            {
                connection.HandleReceived(payload);
            }
        }

        /// <summary>
        /// Sends data via connection.
        /// </summary>
        /// <param name="data">The data that shall be sent.</param>
        /// <returns>true if successful otherwise false.</returns>
        /// <exception cref="Exception">Any exception that has been thrown by specific transfer interface (BLE, USB, ... ).</exception>
        public bool Send(byte[] data)
        {
            // The result is discarded, and the call only logs an unknown channel. Data is
            // forwarded unchanged, channel bytes included, even when null or shorter than 2 bytes.
            _ = this.GetLogicChannelType(data);
            return this.physicalConnection.Send(data);
        }

        /// <summary>
        /// Sends data via connection.
        /// </summary>
        /// <param name="data">The data that shall be sent.</param>
        /// <returns>true if successful otherwise false.</returns>
        /// <exception cref="Exception">Any exception that has been thrown by specific transfer interface (BLE, USB, ... ).</exception>
        public async Task<bool> SendAsync(byte[] data)
        {
            _ = this.GetLogicChannelType(data);
            // ConfigureAwait(true) resumes on the caller's captured context, unlike the other
            // awaits here.
            return await this.physicalConnection.SendAsync(data).ConfigureAwait(true);
        }

        /// <summary>
        /// Get registered <see cref="LogicConnection">logic connection</see>.
        /// </summary>
        /// <param name="channel">The logic channel identifier.</param>
        /// <returns>If registered returns <see cref="LogicConnection">logic connection</see> <see cref="channel">identified by</see> otherwise null.</returns>
        public LogicConnection GetLogicConnection(LogicChannelType channel)
        {
            if (channel == LogicChannelType.None)
            {
                return null;
            }

            lock (this.connectionsLock)
            {
                this.logicalConnections.TryGetValue(channel, out LogicConnection connection);
                return connection;
            }
        }

        /// <summary>
        /// Adds a <see cref="LogicConnection">logic connection</see> for encapsulation to use it in encoding logical data using high level protocol that can be decoded on decorators of another device.
        /// </summary>
        /// <param name="connection">The <see cref="LogicConnection">logic connection</see> which must be registered for encapsulation of <see cref="physicalConnection"/>.</param>
        /// <returns>true if successful.</returns>
        public bool RegisterLogicConnection(LogicConnection connection)
        {
            if (connection == null || connection.Cmd == LogicChannelType.None)
            {
                return false;
            }

            // A repeated registration for a channel reports success but keeps the first
            // connection, and the new one is not stored.
            if (this.IsLogicConnectionRegistered(connection.Cmd))
            {
                return true;
            }

            try
            {
                lock (this.connectionsLock)
                {
                    // The check above and this Add are not under one lock. If another thread adds
                    // the same channel in between, Add throws, which is logged below and reported
                    // as false.
                    this.logicalConnections.Add(connection.Cmd, connection);
                }

                return true;
            }
            catch (Exception e)
            {
                this.logger.LogCritical($"{nameof(HighLevelProtocolSplitter)}.{nameof(RegisterLogicConnection)} -> {nameof(LogicConnection)}[{connection.Cmd}] Exception: {e}");
                return false;
            }
        }

        /// <summary>
        /// Returns if any <see cref="LogicConnection">logic connection</see> has been registered (which is necessary for communication).
        /// </summary>
        /// <returns></returns>
        public bool IsAnyLogicConnectionRegistered()
        {
            lock (this.connectionsLock)
            {
                return this.logicalConnections.Any();
            }
        }

        /// <summary>
        /// Returns if a <see cref="LogicConnection">logic connection</see> for the given <paramref name="channel"/> was already registered.
        /// </summary>
        /// <param name="channel">The channel to check.</param>
        /// <returns>True if <see cref="LogicConnection"/> is already registered for given <see cref="LogicChannelType"/> otherwise false.</returns>
        private bool IsLogicConnectionRegistered(LogicChannelType channel)
        {
            if (channel == LogicChannelType.None)
            {
                return false;
            }

            lock (this.connectionsLock)
            {
                return this.logicalConnections.ContainsKey(channel);
            }
        }

        /// <summary>
        /// Gets <see cref="LogicChannelType">logic channel</see> from <see cref="byte[]">data</see>.
        /// </summary>
        /// <param name="data">The data from which the channel should be read.</param>
        /// <returns>The corresponding <see cref="LogicChannelType">logic channel</see> or <see cref="LogicChannelType.None"/> if an error occurred.</returns>
        private LogicChannelType GetLogicChannelType(byte[] data)
        {
            if (data == null || data.Length < 2)
            {
                return LogicChannelType.None;
            }

            try
            {
                // BitConverter uses machine byte order. On little-endian machines the bytes 0x01
                // 0x02 read as 0x0201, so the sender must write the same order.
                ushort value = BitConverter.ToUInt16(data, 0);
                var channel = this.LogicChannelTypeFromValue(value);
                return channel;
            }
            catch (Exception)
            {
                // Any exception while reading or converting becomes None instead of propagating.
                return LogicChannelType.None;
            }
        }

        /// <summary>
        /// Gets <see cref="LogicChannelType">logic channel</see> from given <see cref="ushort">numeric value</see>.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The corresponding <see cref="LogicChannelType">logic channel</see>. Results in <see cref="LogicChannelType.None"/> if value could not be parsed to <see cref="LogicChannelType"/>.</returns>
        private LogicChannelType LogicChannelTypeFromValue(ushort value)
        {
            // Unknown values are only logged here. They are still cast and returned, never mapped
            // to None.
            if (!Enum.IsDefined(typeof(LogicChannelType), value))
            {
                this.logger.LogCritical($"{nameof(HighLevelProtocolSplitter)}.{nameof(this.LogicChannelTypeFromValue)}: 0x{value:X4} is unknown {nameof(LogicChannelType)}");
            }

            return (LogicChannelType)value;
        }
        #endregion

        /// <summary>
        /// Connect asynchronously.
        /// </summary>
        public async Task ConnectAsync()
        {
            await this.physicalConnection.ConnectAsync().ConfigureAwait(false);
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
                    if (this.physicalConnection != null)
                    {
                        // Unsubscribe before disposing so no late message is routed. This instance
                        // owns the physical connection.
                        this.physicalConnection.DataReceivedHandler -= this.OnDataReceived;
                        this.physicalConnection.Dispose();
                    }
                }

                // On the finalizer path only this flag is set, and managed objects are not
                // touched.
                this.disposedValue = true;
            }
        }

        /// <summary>
        /// Finalizer for <see cref="HighLevelProtocolSplitter"/>.
        /// </summary>
        ~HighLevelProtocolSplitter()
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
