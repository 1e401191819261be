/*
 * Contract for running a web-based third-party sign-in from a config, and for checking whether the
 * returned WebAuthenticatorResult can be used.
 */
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Authentication.ThirdParty.Models;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.Core.Authentication.ThirdParty
{
    public interface IThirdPartyAuthenticationService
    {
        Task<WebAuthenticatorResult> AuthenticateAsync(ThirdPartyAuthenticationConfig thirdPartyAuthenticationConfig);
        bool WebAuthenticatorResultIsValid(WebAuthenticatorResult webAuthenticatorResult);
    }
}
