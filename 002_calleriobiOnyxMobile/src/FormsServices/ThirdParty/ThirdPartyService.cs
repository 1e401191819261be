/*
 * Creates an RSA key pair for third-party use and returns the public key in clear and the private
 * key wrapped in an encrypted blob, both as strings. It also opens a localized data privacy
 * statement. The encryption key provider is initialized before the enricher that depends on it is
 * built.
 */
using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Shared.CryptUtils;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Shared.Models.Encryption.Enricher;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.FormsServices.ThirdParty
{
    public class ThirdPartyService : IThirdPartyService
    {
        /// <summary>
        /// Link identifier passed to the localization helper along with a base address to build the
        /// privacy statement URI.
        /// </summary>
        private const string NotificationApiDataPrivacyStatementLink = "sla#notificationapi";
        private readonly IEncryptionKeyProvider encryptionKeyFactory;
        private readonly ILoggerFactory loggerFactory;
        private readonly IRuntimePlatform runtimePlatform;

        public ThirdPartyService(IEncryptionKeyProvider encryptionKeyFactory, ILoggerFactory loggerFactory,
            IRuntimePlatform runtimePlatform)
        {
            this.encryptionKeyFactory = encryptionKeyFactory ?? throw new ArgumentNullException(nameof(encryptionKeyFactory));
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
        }

        public async Task<ThirdPartyKeyDto> GenerateAndEncryptRsaKeyPairAsync()
        {
            // The key provider must be ready before the enricher encrypts with it.
            await encryptionKeyFactory.InitKeyProviderAsync().ConfigureAwait(true);
            var cryptoEnricher = new CryptoEnricher(encryptionKeyFactory, 
                EncryptionDataProvider.CreateForThirdPartyKey(), loggerFactory.CreateLogger<CryptoEnricher>());
            RsaKeyPair keyPair = RsaKeyGeneration.SetupRsaPublicKey();
            // The generated private key is base64 text, so it is decoded to raw bytes before
            // encryption, and the resulting blob is base64-encoded again for the DTO.
            byte[] encryptedPrivateKeyBlob = cryptoEnricher.CreateBlob(Convert.FromBase64String(keyPair.PrivateKey));
            return new ThirdPartyKeyDto
            {
                PublicKey = keyPair.PublicKey,
                PrivateKey = Convert.ToBase64String(encryptedPrivateKeyBlob)
            };
        }

        public Task OpenDataPrivacyStatementAsync()
        {
            return runtimePlatform.OpenUriAsync(new Uri(
                LocalizationHelper.LocalizeLink(NotificationApiDataPrivacyStatementLink, "https://www.vendor.example/")));
        }
    }
}
