/*
 * Builds a shared-document channel client for one device and creates a new chain on every call.
 * The chain starts with a cloud direct-method connection to the device. Protocol version 4 for
 * cloud wraps that connection, and an encrypter using that device's shared-document encryption
 * data wraps the protocol. The encrypter is then handed to the client. The encryption key provider
 * is initialized before anything is built.
 */
using System;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Device.DeviceCommunication.Decorators;
using callerio.biOnyx.Mobile.Core.CloudApiDeviceCommunication;
using callerio.biOnyx.Mobile.Core.Services.DirectMessagingToDevice;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Shared.Models.IoT.Messages.SharedDocuments;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Core.SharedDocumentChannelClientProvider
{
    public class SharedDocumentChannelClientProvider : ISharedDocumentChannelClientProvider
    {
        private readonly ILoggerFactory loggerFactory;
        private readonly IDirectMessagingToDeviceServiceClient directMessagingToDeviceServiceClient;
        private readonly IEncryptionKeyProvider encryptionKeyFactory;

        public SharedDocumentChannelClientProvider(
            IDirectMessagingToDeviceServiceClient directMessagingToDeviceServiceClient,
            ILoggerFactory loggerFactory,
            IEncryptionKeyProvider encryptionKeyFactory)
        {
            // Each dependency is required; a null one fails construction with
            // ArgumentNullException.
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            this.directMessagingToDeviceServiceClient = directMessagingToDeviceServiceClient ?? throw new ArgumentNullException(nameof(directMessagingToDeviceServiceClient));
            this.encryptionKeyFactory = encryptionKeyFactory ?? throw new ArgumentNullException(nameof(encryptionKeyFactory));
        }

        public async Task<ISharedDocumentChannelClient> GetClientAsync(int apiVersion, string deviceId)
        {
            // Runs on every call before the encrypter is created, since the encrypter is given
            // this key provider.
            await encryptionKeyFactory.InitKeyProviderAsync().ConfigureAwait(false);

            // This logger, created under the client's category, goes only to the returned client.
            var logger = loggerFactory.CreateLogger<SharedDocumentChannelClient>();
            var innerCloudCommunication = new CloudApiDeviceConnection(directMessagingToDeviceServiceClient, deviceId, CloudApiDeviceConnectionType.DirectMethod, SharedDocumentConstants.SharedDocumentMessageType, 30000, logger: loggerFactory.CreateLogger<CloudApiDeviceConnection>());
            var deviceCommunicationProtocol = ProtocolVersion.CreateProtocolVersion4Cloud(innerCloudCommunication, apiVersion, logger: loggerFactory.CreateLogger<ProtocolVersion>());
            // The same device id feeds both the connection and the encryption data, so both layers
            // target one device.
            var deviceCommunicationEncrypter = new Encrypter(deviceCommunicationProtocol, encryptionKeyFactory, EncryptionDataProvider.CreateForSharedDocument(deviceId), logger: loggerFactory.CreateLogger<Encrypter>(), true);

            return new SharedDocumentChannelClient(logger, deviceCommunicationEncrypter);
        }
    }
}
