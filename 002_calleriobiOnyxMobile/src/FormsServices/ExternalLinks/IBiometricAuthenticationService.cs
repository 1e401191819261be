/*
 * Three-state PIN availability result plus an asynchronous contract for biometric authentication
 * and for checking whether a PIN is set on the device.
 */
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.FormsServices.ExternalLinks
{
    public enum UsePinStatusEnum
    {
        Available = 0,
        NotAvailable,
        DisabledInApp
    }

    public interface IBiometricAuthenticationService
    {
        /// <summary>
        /// Authenticates the biometric asynchronous.
        /// </summary>
        /// <returns>True on success</returns>
        Task<bool> AuthenticateBiometricAsync();
        Task<UsePinStatusEnum> IsPinCodeSetOnDeviceAsync();
    }
}
