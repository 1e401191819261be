// Stands in for Plugin.Fingerprint's IFingerprint (the phone's biometric prompt).
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Fingerprint.Abstractions
{
    public interface IFingerprint
    {
        /// <summary>
        /// Whether biometrics (or, when allowed, the device PIN) can authenticate the user.
        /// </summary>
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);

        /// <summary>
        /// Asks the user to authenticate.
        /// </summary>
        Task<AuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}
