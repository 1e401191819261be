/*
 * Keeps one RSA key pair and a client record for this device in secure storage, and creates both
 * the first time they are asked for. The record holds the device id, type and name, the public key
 * and the creation time, and is stored as JSON under "MobileClientSecret". The private key is
 * stored on its own under "MobileClientSecretPrivateKey". At startup the record is loaded or
 * created and then sent to the backend through the mobile client service. Encryption reads the
 * public key from the stored record and decryption reads the stored private key, so both depend on
 * that record having been created first.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.PushNotification;
using callerio.biOnyx.Mobile.Core.Security.ClientSecret;
using callerio.biOnyx.Mobile.Core.Services.Security;
using callerio.biOnyx.Shared.CryptUtils;
using callerio.biOnyx.Shared.Models.DTO.MobileClient;
using Xamarin.Essentials.Interfaces;

namespace callerio.biOnyx.Mobile.FormsServices.Security
{
    public class ClientSecretHandlingService : IClientSecretHandlingService
    {
        private readonly ISecureStorageService _secureStorageService;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IMobileClientService _mobileClientService;
        private readonly IDeviceInstallationService _deviceInstallationService;

        public ClientSecretHandlingService(
            ISecureStorageService secureStorageService,
            IDeviceInfo deviceInfo,
            IMobileClientService mobileClientService,
            IDeviceInstallationService deviceInstallationService)
        {
            _secureStorageService = secureStorageService ?? throw new ArgumentNullException(nameof(secureStorageService));
            _deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
            _mobileClientService = mobileClientService ?? throw new ArgumentNullException(nameof(mobileClientService));
            _deviceInstallationService = deviceInstallationService ?? throw new ArgumentNullException(nameof(deviceInstallationService));
        }

        /// <summary>
        /// A method to get the existing or create the new client secret.
        /// This method should only be called on app startup, because it also sends the client secret to the backend.
        /// </summary>
        public async Task<CreateMobileClientDTO> ClientSecretStartupHandlingAsync()
        {
            // Once a stored record exists it is reused, so later startups send the same public key
            // instead of generating a new pair.
            var currentClientSecret = await LoadOrCreateClientSecretAsync().ConfigureAwait(true);

            // The record is sent on every startup call, whether it was loaded or just created, so
            // the device name and type sent are the ones captured when it was created.
            await _mobileClientService.CreateOrUpdateMobileClientAsync(currentClientSecret).ConfigureAwait(true);

            return currentClientSecret;
        }

        public async Task<CreateMobileClientDTO> LoadOrCreateClientSecretAsync()
        {
            var currentClientSecret = await GetClientSecretFromSecureStorageAsync().ConfigureAwait(false);
            // Only a missing or empty record leads to creation; whether the private key entry
            // exists is not checked here.
            if (currentClientSecret is null)
            {
                // everything is blank, create new client secret
                var generatedRsaKeyPair = RsaKeyGeneration.SetupRsaPublicKey();

                // The creation time is local time from DateTime.Now, not UTC.
                var createClientSecret = new CreateMobileClientDTO(
                    deviceId: _deviceInstallationService.GetDeviceId(),
                    deviceTyp: _deviceInfo.DeviceType.ToString(),
                    deviceName: _deviceInfo.Name,
                    publicKey: generatedRsaKeyPair.PublicKey,
                    created: DateTime.Now);

                // The private key is written before the record, so if the second write fails the
                // next call finds no record and generates a fresh pair, overwriting this private
                // key.
                await _secureStorageService.SetAsync("MobileClientSecretPrivateKey", generatedRsaKeyPair.PrivateKey).ConfigureAwait(true);
                await _secureStorageService.SetAsync("MobileClientSecret", JsonSerializer.Serialize(createClientSecret)).ConfigureAwait(false);

                return createClientSecret;
            }

            return currentClientSecret;
        }

        public async Task<byte[]> EncryptDataAsync(byte[] dataToEncrypt)
        {
            // The loaded record is dereferenced directly, so the client secret must already exist
            // in storage before data can be encrypted.
            var clientSecret = await GetClientSecretFromSecureStorageAsync().ConfigureAwait(false);

            return RsaEncrypter.RsaEncryptData(dataToEncrypt, clientSecret.PublicKey);
        }

        public async Task<byte[]> DecryptDataAsync(byte[] dataToDecrypt)
        {
            // This reads the private key saved when the pair was created, so only data encrypted
            // with the matching stored public key can be decrypted.
            var privKey = await GetPrivateKeyAsync().ConfigureAwait(false);

            return RsaEncrypter.RsaDecryptData(dataToDecrypt, privKey);
        }

        private async Task<CreateMobileClientDTO> GetClientSecretFromSecureStorageAsync()
        {
            var clientSecretSerialized = await _secureStorageService.GetAsync("MobileClientSecret").ConfigureAwait(false);

            // A null or empty entry both mean that no client exists yet, and callers treat the
            // returned null as the signal to create one.
            if (string.IsNullOrEmpty(clientSecretSerialized))
            {
                return null;
            }

            // The entry is read with default serializer options, so its property names must match
            // those written by the create path.
            return JsonSerializer.Deserialize<CreateMobileClientDTO>(clientSecretSerialized);
        }

        private async Task<string> GetPrivateKeyAsync()
        {
            return await _secureStorageService.GetAsync("MobileClientSecretPrivateKey").ConfigureAwait(true);
        }
    }
}
