/*
 * Checks whether device authentication can unlock the app and runs that authentication through the
 * fingerprint plugin. An app preference can switch the feature off before the plugin is asked at
 * all. Both the availability check and the prompt allow a fallback to a non-biometric device
 * credential.
 */
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using Plugin.Fingerprint.Abstractions;
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.FormsServices.ExternalLinks
{
    /// <summary>
    /// Biometric Authentication service.
    /// </summary>
    public class BiometricAuthenticationService : IBiometricAuthenticationService
    {
        /// <summary>
        /// Passed to both the availability check and the prompt, so a device with no biometrics but
        /// with an alternative credential such as a PIN counts as available and can use it.
        /// </summary>
        private const bool AlternatePinAuthentication = true;

        private readonly IFingerprint fingerprint;

        private readonly IPreferenceStorageService preferenceStorageService;

        public BiometricAuthenticationService(IFingerprint fingerprint, IPreferenceStorageService preferenceStorageService)
        {
            this.fingerprint = fingerprint ?? throw new ArgumentNullException(nameof(fingerprint));
            this.preferenceStorageService =
                preferenceStorageService ?? throw new ArgumentNullException(nameof(preferenceStorageService));
        }

        /// <inheritdoc cref="IBiometricAuthenticationService.IsPinCodeSetOnDeviceAsync" />
        public async Task<UsePinStatusEnum> IsPinCodeSetOnDeviceAsync()
        {
            // Counts as enabled when the preference was never stored; only an explicit false
            // returns DisabledInApp without asking the plugin.
            if (!this.preferenceStorageService.GetPreference("IsBiometricEnabled", true))
            {
                return UsePinStatusEnum.DisabledInApp;
            }

            var biometricStatus = await this.fingerprint.IsAvailableAsync(AlternatePinAuthentication).ConfigureAwait(true);
            if (biometricStatus == true)
            {
                return UsePinStatusEnum.Available;
            }

            return UsePinStatusEnum.NotAvailable;
        }

        /// <inheritdoc cref="IBiometricAuthenticationService.AuthenticateBiometricAsync" />
        public async Task<bool> AuthenticateBiometricAsync()
        {
            AuthenticationRequestConfiguration requestConfiguration = new AuthenticationRequestConfiguration(
                Translations.CallerioLocked,
                Translations.AppAuthenticationNeeded)
                                     {
                                         AllowAlternativeAuthentication = AlternatePinAuthentication
                                     };
            AuthenticationResult result = await this.fingerprint.AuthenticateAsync(requestConfiguration).ConfigureAwait(true);
            // False when the user cancels or authentication fails.
            return result.Authenticated;
        }
    }
}
