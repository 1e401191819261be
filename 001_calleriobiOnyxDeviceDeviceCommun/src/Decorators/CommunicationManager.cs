using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;
using callerio.biOnyx.Shared.Models.Encryption;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Device.DeviceCommunication.Decorators
{
    /// <summary>
    /// Builds the connection stacks the app uses to reach a device. Each stack is raw link, then
    /// partitioner, compressor and protocol version (so a sent message gets the version header,
    /// is compressed as a whole and then cut into packets), then the splitter. The device's end
    /// has to be stacked the same way.
    /// </summary>
    public static class CommunicationManager
    {
        /// <summary>
        /// The device's command link over Bluetooth LE: TLS over the BLE stream, authenticated
        /// against the CA chain and the device's serial numbers.
        /// </summary>
        public static IConnectionBuilder CreateBleConnection(int apiVersion, ILoggerFactory loggerFactory, IStreamInterface stream,
                                                             string caCertChain, IEnumerable<string> serialNumbers)
        {
            var builder = new StandardConnectionBuilder(stream, loggerFactory);
            builder.CreateTlsConnection(caCertChain, serialNumbers);
            return AddStandardDecorators(builder, apiVersion);
        }

        /// <summary>
        /// The command link over Bluetooth LE used while the device has lost its Wi-Fi; stacked
        /// like <see cref="CreateBleConnection"/>.
        /// </summary>
        public static IConnectionBuilder CreateWifiLostBleConnection(int apiVersion, ILoggerFactory loggerFactory, IStreamInterface stream,
                                                                     string caCertChain, IEnumerable<string> serialNumbers)
        {
            return CreateBleConnection(apiVersion, loggerFactory, stream, caCertChain, serialNumbers);
        }

        /// <summary>
        /// The firmware update link: the serial protocol (from firmware API version 10 on with the
        /// longer acknowledge timeout), packets and the splitter; the image chunks travel on the
        /// update channels as they are.
        /// </summary>
        public static IConnectionBuilder CreateFirmwareUpdateConnection(int apiVersion, ILoggerFactory loggerFactory, IStreamInterface stream)
        {
            var builder = new StandardConnectionBuilder(stream, loggerFactory);
            if (apiVersion >= 10)
            {
                builder.CreateConnectionFirmwareVersion10();
            }
            else
            {
                builder.CreateConnection();
            }

            builder.AddPartitioner();
            builder.AddProtocolSplitter();
            return builder;
        }

        /// <summary>
        /// The update link of a device reached through a channel of another device's connection;
        /// its JSON-RPC client uses the update channel.
        /// </summary>
        public static IConnectionBuilder CreateVirtualBleUpdateConnection(ILoggerFactory loggerFactory, Client client)
        {
            var builder = new UpdateConnectionBuilder(client, loggerFactory);
            builder.AddProtocolSplitter();
            return builder;
        }

        /// <summary>
        /// The command link of the fingerprint device reached through a channel of the
        /// controller's connection (which is already partitioned and compressed).
        /// </summary>
        public static IConnectionBuilder CreateVirtualBleFingerprintConnection(int apiVersion, ILoggerFactory loggerFactory, Client client)
        {
            var builder = new StandardConnectionBuilder(client, loggerFactory);
            builder.AddVersion(apiVersion);
            builder.AddProtocolSplitter();
            return builder;
        }

        /// <summary>
        /// A JSON-RPC client whose requests and replies are encrypted on the given channel.
        /// </summary>
        public static IJsonRpcChannelClient CreateDecrypterJsonRpcChannelClient(ILoggerFactory loggerFactory, Client client,
                                                                               IEncryptionKeyProvider encryptionKeyFactory,
                                                                               IEncryptionDataProvider encryptionDataProvider)
        {
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            return new JsonRpcChannelClient(loggerFactory,
                new Encrypter(client, encryptionKeyFactory, encryptionDataProvider, loggerFactory.CreateLogger<Encrypter>()), false);
        }

        /// <summary>
        /// Partitioner, compressor and protocol version on the raw link, then the splitter.
        /// </summary>
        public static IConnectionBuilder AddStandardDecorators(IConnectionBuilder builder, int apiVersion)
        {
            builder.AddPartitioner();
            builder.AddCompressor();
            builder.AddVersion(apiVersion);
            builder.AddProtocolSplitter();
            return builder;
        }
    }
}
