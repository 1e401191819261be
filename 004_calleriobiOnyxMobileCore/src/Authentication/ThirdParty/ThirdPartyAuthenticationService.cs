/*
 * Runs a third-party OAuth2 login through the Xamarin.Essentials web authenticator and checks the
 * result it returns. The config is validated first; then OAuth2LoginService builds the URL, and
 * the authenticator waits for the callback URI that the URL names as redirect.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using callerio.biOnyx.Mobile.Core.Authentication.ThirdParty.Models;

namespace callerio.biOnyx.Mobile.Core.Authentication.ThirdParty
{
    public class ThirdPartyAuthenticationService : IThirdPartyAuthenticationService
    {
        private readonly IOAuth2LoginService oAuth2LoginService;
        private readonly IWebAuthenticator webAuthenticator;

        public ThirdPartyAuthenticationService(IOAuth2LoginService oAuth2LoginService, IWebAuthenticator webAuthenticator)
        {
            this.oAuth2LoginService = oAuth2LoginService;
            this.webAuthenticator = webAuthenticator;
        }

        public async Task<WebAuthenticatorResult> AuthenticateAsync(ThirdPartyAuthenticationConfig thirdPartyAuthenticationConfig)
        {
            // An invalid config yields null rather than an exception, and
            // WebAuthenticatorResultIsValid then reports that null as invalid.
            if (!thirdPartyAuthenticationConfig.IsValid())
            {
                return null;
            }

            var authenticationUrl = oAuth2LoginService.BuildAuthenticationUrl(
                thirdPartyAuthenticationConfig.AuthorizationUrl, thirdPartyAuthenticationConfig.ClientId, thirdPartyAuthenticationConfig.Scope);

            // The callback URI must match the redirect_uri that BuildAuthenticationUrl puts in the
            // URL.
            return await webAuthenticator.AuthenticateAsync(new WebAuthenticatorOptions
            {
                Url = new Uri(authenticationUrl),
                CallbackUrl = new Uri("bionyx.oauth.io://callback"),
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// True when the result exists and at least one of ExpiresIn, AccessToken or RefreshToken
        /// is set.
        /// </summary>
        public bool WebAuthenticatorResultIsValid(WebAuthenticatorResult webAuthenticatorResult)
        {
            var isValid = !(webAuthenticatorResult == null ||
                            (webAuthenticatorResult.ExpiresIn == null &&
                             webAuthenticatorResult.AccessToken == null &&
                             webAuthenticatorResult.RefreshToken == null));
            return isValid;
        }
    }
}
