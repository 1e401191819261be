using System;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Mobile.Core.CloudApiDeviceCommunication;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.DirectMessagingToDevice;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.Encryption;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Core.JsonRpcChannelClientProvider
{
    /// <summary>
    /// Builds a JSON-RPC client that reaches a device through the cloud: the backend's device
    /// messaging route, the protocol version of the device, and end-to-end encryption with the
    /// system key.
    /// </summary>
    public class JsonRpcChannelClientProvider : IJsonRpcChannelClientProvider
    {
        private readonly ILoggerFactory loggerFactory;
        private readonly IDirectMessagingToDeviceServiceClient directMessagingToDeviceServiceClient;
        private readonly IEncryptionKeyProvider encryptionKeyFactory;

        public JsonRpcChannelClientProvider(
            IDirectMessagingToDeviceServiceClient directMessagingToDeviceServiceClient,
            ILoggerFactory loggerFactory,
            IEncryptionKeyProvider encryptionKeyFactory)
        {
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            this.directMessagingToDeviceServiceClient = directMessagingToDeviceServiceClient ?? throw new ArgumentNullException(nameof(directMessagingToDeviceServiceClient));
            this.encryptionKeyFactory = encryptionKeyFactory ?? throw new ArgumentNullException(nameof(encryptionKeyFactory));
        }

        public async Task<IJsonRpcChannelClient> GetClientAsync(int apiVersion, string deviceId, CloudApiDeviceConnectionType type = CloudApiDeviceConnectionType.DirectMethod, int timeout = 5000)
        {
            // The key provider must be initialized before the encrypter is built with it.
            await encryptionKeyFactory.InitKeyProviderAsync().ConfigureAwait(false);

            return new CloudApiDeviceConnectionBuilder(directMessagingToDeviceServiceClient, deviceId, type, timeout, loggerFactory)
                .CreateConnection()
                .AddVersion(apiVersion)
                .AddEncrypter(encryptionKeyFactory, EncryptionDataProvider.CreateEncryptionData(deviceId))
                .CreateJsonRpcChannel();
        }

        /// <summary>
        /// Throws SystemKeyNotFoundException when the device holds key hashes and none of them is
        /// a key of the current system, since the device could not read the encrypted commands.
        /// </summary>
        public async Task CheckSystemKeysForDeviceAsync(DeviceInformationDTO deviceInformation)
        {
            if (deviceInformation is null) throw new ArgumentNullException(nameof(deviceInformation));

            if (!await encryptionKeyFactory.HasSystemKeyForDeviceAsync(deviceInformation).ConfigureAwait(false))
            {
                throw new SystemKeyNotFoundException($"No system key of this system matches the keys of device [{deviceInformation.AnonymDeviceId}].");
            }
        }
    }
}
