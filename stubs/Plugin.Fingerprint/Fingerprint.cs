// Stands in for Plugin.Fingerprint's platform implementation: this machine has no biometric sensor,
// so whether the phone's biometrics (or PIN) are set up is a plain setting, taken from the
// environment variable FINGERPRINT_AVAILABLE ("false", "0", "no" or "off" for not set up; set up
// otherwise). When set up, the person at this machine is the phone's owner and the prompt succeeds.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public class Fingerprint : IFingerprint
    {
        public Fingerprint()
        {
            string setting = Environment.GetEnvironmentVariable("FINGERPRINT_AVAILABLE")?.Trim().ToLowerInvariant();
            IsAvailable = setting is not ("false" or "0" or "no" or "off");
        }

        /// <summary>
        /// Whether biometrics (or a PIN) are set up on the phone.
        /// </summary>
        public bool IsAvailable { get; set; }

        /// <inheritdoc />
        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(IsAvailable);

        /// <inheritdoc />
        public Task<AuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(new AuthenticationResult { Authenticated = IsAvailable });
        }
    }
}
