using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;
using callerio.biOnyx.Shared.Models.Encryption;
using System.Collections.Generic;

namespace callerio.biOnyx.Device.DeviceCommunication.Decorators
{
    /// <summary>
    /// Builds a layered connection to a device: first the raw link (Create*Connection), then the
    /// decorators in the order they process sent data from the outside in (Add*), then the
    /// splitter, then the channel clients on top of it.
    /// </summary>
    public interface IConnectionBuilder
    {
        /// <summary>
        /// The byte stream to the remote end the raw link runs on; null if the builder wraps an
        /// existing connection.
        /// </summary>
        IStreamInterface RemoteEndConnectionStream { get; }

        ICommunication RawConnection { get; }

        /// <summary>
        /// The raw link with every decorator added so far.
        /// </summary>
        ICommunication DecoratedConnection { get; }

        HighLevelProtocolSplitter Splitter { get; set; }

        /// <summary>
        /// The JSON-RPC client created last.
        /// </summary>
        IJsonRpcChannelClient JsonRpcChannelClient { get; }

        IConnectionBuilder CreateConnection();

        IConnectionBuilder CreateConnectionFirmwareVersion10();

        IConnectionBuilder CreateTlsConnection(string caCertChain = null, IEnumerable<string> serialNumbers = null);

        IConnectionBuilder AddCompressor();

        IConnectionBuilder AddPartitioner(int sendPartitionSize = Partitioner.DefaultBlePartitionSize);

        IConnectionBuilder AddEncrypter(IEncryptionKeyProvider encryptionKeyFactory, IEncryptionDataProvider encryptionDataProvider);

        IConnectionBuilder AddVersion(int apiVersion);

        HighLevelProtocolSplitter AddProtocolSplitter();

        Client RegisterClientChannel(LogicChannelType channel);

        IJsonRpcChannelClient CreateJsonRpcChannel();

        /// <summary>
        /// The JSON-RPC client on the command channel; <paramref name="useSemaphore"/> makes its
        /// commands wait for each other's answers (across all such clients).
        /// </summary>
        IJsonRpcChannelClient CreateJsonRpcChannel(bool useSemaphore);

        /// <summary>
        /// Starts bringing up the link under <paramref name="channel"/> (registering the channel if
        /// needed) without waiting for it; its clients report <see cref="Client.IsClientConnected"/>
        /// once it is up.
        /// </summary>
        void ConnectToChannel(LogicChannelType channel);

        NotificationChannel<T> CreateNotificationChannel<T>(LogicChannelType channel);

        IJsonRpcChannelClient CreateJsonRpcChannelSecure(IEncryptionKeyProvider encryptionKeyFactory,
                                                         IEncryptionDataProvider encryptionDataProvider,
                                                         bool verifyTimeStamp = true);
    }
}
