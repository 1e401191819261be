/*
 * Assembles a layered connection step by step: a raw connection, then decorators around it, then a
 * HighLevelProtocolSplitter that hands out LogicConnection objects by channel type, then clients
 * bound to those channels. Each Add method wraps the current DecoratedConnection, so the last
 * decorator added is the outermost layer. The order is enforced at run time: a raw connection must
 * exist first, decorators can only be added before the splitter, and channels need the splitter.
 * Most channel clients reuse the connection already registered for their channel type; the secure
 * JSON-RPC channel gets a new one wrapped in an Encrypter.
 */
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;
using callerio.biOnyx.Device.DeviceCommunication.Streams;
using callerio.biOnyx.Shared.Models.Encryption;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Device.DeviceCommunication.Decorators
{
    public class StandardConnectionBuilder : IConnectionBuilder
    {
        private readonly ILoggerFactory loggerFactory;

        /// <summary>
        /// Set only by the stream constructor; CreateConnection and CreateTlsConnection read it.
        /// </summary>
        public IStreamInterface RemoteEndConnectionStream { get; }

        /// <summary>
        /// Innermost layer. It stays null until a Create method runs or the ICommunication
        /// constructor sets it, and CheckCreateConnectionFirst tests it.
        /// </summary>
        public ICommunication RawConnection { get; protected set; }

        /// <summary>
        /// Current outermost layer; each Add method replaces it with a wrapper around the previous
        /// value, and AddProtocolSplitter builds the splitter on it.
        /// </summary>
        public ICommunication DecoratedConnection { get; protected set; }

        /// <summary>
        /// Once this is non-null, every Add decorator method throws.
        /// </summary>
        public HighLevelProtocolSplitter Splitter { get; set; }

        /// <summary>
        /// Holds the client from the latest JSON-RPC Create call; each call replaces it.
        /// </summary>
        public IJsonRpcChannelClient JsonRpcChannelClient { get; protected set; }

        public StandardConnectionBuilder(IStreamInterface connectionStream, ILoggerFactory loggerFactory)
        {
            RemoteEndConnectionStream = connectionStream ?? throw new ArgumentNullException(nameof(connectionStream));
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <summary>
        /// Uses an existing connection as both the raw and the decorated layer, so no Create method
        /// is needed.
        /// </summary>
        public StandardConnectionBuilder(ICommunication connection, ILoggerFactory loggerFactory)
        {
            RawConnection = DecoratedConnection =
                                connection ?? throw new ArgumentNullException(nameof(connection));
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }


        protected StandardConnectionBuilder(ILoggerFactory loggerFactory)
        {
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <summary>
        /// Guard run by every Add decorator method.
        /// </summary>
        protected void CheckIntegrity()
        {
            CheckCreateConnectionFirst();
            CheckAddProtocolSplitterLast();
        }

        protected void CheckCreateConnectionFirst()
        {
            if (RawConnection == null)
            {
                throw new InvalidOperationException("Call CreateConnection or CreateTlsConnection first.");
            }
        }

        protected void CheckAddProtocolSplitterLast()
        {
            if (Splitter != null)
            {
                throw new InvalidOperationException("Call AddProtocolSplitter not before adding any other decorator.");
            }
        }

        protected void CheckAddSplitterBeforeRpcClient()
        {
            if (Splitter == null)
            {
                throw new InvalidOperationException("CAll AddProtocolSplitter before call CreateJsonRpcChannel.");
            }
        }

        /// <summary>
        /// The two serial variants differ only in the integer passed to SerialProtocolHandler. Both
        /// read RemoteEndConnectionStream, which only the stream constructor sets.
        /// </summary>
        public virtual IConnectionBuilder CreateConnection()
        {
            DecoratedConnection = RawConnection =
                                      new SerialProtocolHandler(RemoteEndConnectionStream, 2000);
            return this;
        }

        public IConnectionBuilder CreateConnectionFirmwareVersion10()
        {
            DecoratedConnection = RawConnection =
                                      new SerialProtocolHandler(RemoteEndConnectionStream, 10000);
            return this;
        }

        /// <summary>
        /// Wraps the stream in a TLS client first and then adapts it to ICommunication; caCertChain
        /// and serialNumbers are passed through unchanged.
        /// </summary>
        public virtual IConnectionBuilder CreateTlsConnection(string caCertChain = null,
                                                              IEnumerable<string> serialNumbers = null)
        {
            DecoratedConnection =
                RawConnection = new IStreamToICommunicationMiniProtocol(
                    TlsStreamDecoratorClient.CreateTlsStreamDecoratorClient(RemoteEndConnectionStream, caCertChain,
                        serialNumbers,
                        loggerFactory.CreateLogger<TlsStreamDecoratorBase>()));
            return this;
        }

        public IConnectionBuilder AddCompressor()
        {
            CheckIntegrity();
            DecoratedConnection = new Compressor(DecoratedConnection, loggerFactory.CreateLogger<Compressor>());
            return this;
        }

        public IConnectionBuilder AddPartitioner(int sendPartitionSize = Partitioner.DefaultBlePartitionSize)
        {
            CheckIntegrity();
            DecoratedConnection = new Partitioner(DecoratedConnection, loggerFactory, sendPartitionSize);
            return this;
        }

        public virtual IConnectionBuilder AddEncrypter(IEncryptionKeyProvider encryptionKeyFactory,
                                                       IEncryptionDataProvider encryptionDataProvider)
        {
            CheckIntegrity();
            // The final true fills the position that CreateJsonRpcChannelSecure fills with
            // verifyTimeStamp.
            DecoratedConnection = new Encrypter(DecoratedConnection, encryptionKeyFactory, encryptionDataProvider,
                loggerFactory.CreateLogger<Encrypter>(), true);
            return this;
        }

        /// <summary>
        /// Always uses the BLE header settings, whatever link lies underneath.
        /// </summary>
        public virtual IConnectionBuilder AddVersion(int apiVersion)
        {
            CheckIntegrity();
            DecoratedConnection = ProtocolVersion.CreateProtocolVersion4Ble(DecoratedConnection, apiVersion,
                loggerFactory.CreateLogger<ProtocolVersion>());
            return this;
        }

        /// <summary>
        /// Checks only for a raw connection, so a second call replaces Splitter with a new one
        /// built over the same DecoratedConnection.
        /// </summary>
        public virtual HighLevelProtocolSplitter AddProtocolSplitter()
        {
            CheckCreateConnectionFirst();

            Splitter = new HighLevelProtocolSplitter(DecoratedConnection, loggerFactory);
            return Splitter;
        }

        /// <summary>
        /// Returns the LogicConnection the splitter holds for the channel and creates and registers
        /// one when none is there, so later clients for that channel reuse it.
        /// </summary>
        private LogicConnection GetOrCreateLogicConnection(LogicChannelType channel)
        {
            CheckCreateConnectionFirst();
            
            if (Splitter == null)
            {
                throw new InvalidOperationException("Splitter is null; call AddProtocolSplitter before calling GetOrCreateLogicConnection.");
            }
            
            var logicConnection = Splitter.GetLogicConnection(channel);
            
            //potential race condition, so call RegisterLogicConnection and dispose if it was already added
            if (logicConnection == null)
            {
                logicConnection = new LogicConnection(loggerFactory.CreateLogger<LogicConnection>(), channel, Splitter);
                
                try
                {
                    // On success the local is cleared, so the finally block keeps the registered
                    // connection. If registration is refused or throws, the new connection is
                    // disposed.
                    if (Splitter.RegisterLogicConnection(logicConnection))
                    {
                        logicConnection = null;
                    }
                }
                finally
                {
                    logicConnection?.Dispose();
                }
            }

            // Looks the channel up again rather than returning the local, so the caller gets
            // whatever connection the splitter holds after registration.
            return Splitter.GetLogicConnection(channel);
        }

        public Client RegisterClientChannel(LogicChannelType channel)
        {
            return new Client(GetOrCreateLogicConnection(channel), loggerFactory.CreateLogger<Client>());
        }

        /// <summary>
        /// The parameterless form passes true for useSemaphore.
        /// </summary>
        public virtual IJsonRpcChannelClient CreateJsonRpcChannel()
        {
            var logicConnection = GetOrCreateLogicConnection(LogicChannelType.JsonRpcToSlaveServer);

            JsonRpcChannelClient = new JsonRpcChannelClient(loggerFactory, logicConnection, true);
            return JsonRpcChannelClient;
        }

        public virtual IJsonRpcChannelClient CreateJsonRpcChannel(bool useSemaphore)
        {
            var logicConnection = GetOrCreateLogicConnection(LogicChannelType.JsonRpcToSlaveServer);

            JsonRpcChannelClient = new JsonRpcChannelClient(loggerFactory, logicConnection, useSemaphore);
            return JsonRpcChannelClient;
        }

        /// <summary>
        /// A channel whose link is already up is left as it is; a failed connect is logged, and
        /// the channel's clients stay unconnected.
        /// </summary>
        public virtual void ConnectToChannel(LogicChannelType channel)
        {
            var logicConnection = GetOrCreateLogicConnection(channel);
            if (logicConnection.IsConnected)
            {
                return;
            }

            // The task is not awaited, so the method returns while the connection is still being
            // made; the OnlyOnFaulted continuation reads the exception and logs it.
            logicConnection.ConnectAsync().ContinueWith(
                task => loggerFactory.CreateLogger<StandardConnectionBuilder>()
                                     .LogWarning(task.Exception, $"Connecting channel {channel} failed"),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        public virtual NotificationChannel<T> CreateNotificationChannel<T>(LogicChannelType channel)
        {
            return new NotificationChannel<T>(GetOrCreateLogicConnection(channel),
                loggerFactory.CreateLogger<NotificationChannel<T>>());
        }

        /// <summary>
        /// Creates a new LogicConnection for the secure channel instead of reusing one; if the
        /// splitter refuses it, it is disposed and null is returned. The encryption wraps only this
        /// channel's connection, and the client gets false for useSemaphore.
        /// </summary>
        public virtual IJsonRpcChannelClient CreateJsonRpcChannelSecure(IEncryptionKeyProvider encryptionKeyFactory,
                                                                        IEncryptionDataProvider encryptionDataProvider,
                                                                        bool verifyTimeStamp = true)
        {
            CheckCreateConnectionFirst();
            CheckAddSplitterBeforeRpcClient();

            var logicConnection = new LogicConnection(loggerFactory.CreateLogger<LogicConnection>(),
                LogicChannelType.JsonRpcToSlaveServerSecure, Splitter);

            if (!(Splitter?.RegisterLogicConnection(logicConnection) ?? false))
            {
                logicConnection.Dispose();
                return null;
            }

            return JsonRpcChannelClient = new JsonRpcChannelClient(loggerFactory,
                new Encrypter(logicConnection, encryptionKeyFactory, encryptionDataProvider,
                    loggerFactory.CreateLogger<Encrypter>(), verifyTimeStamp), false);
        }
    }
}
