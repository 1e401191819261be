/*
 * Builds an OAuth2 authorization URL by appending redirect_uri, client_id and scope as query
 * parameters, with the values inserted as given.
 */
using System;

namespace callerio.biOnyx.Mobile.Core.Authentication.ThirdParty
{
    public class OAuth2LoginService : IOAuth2LoginService
    {
        public OAuth2LoginService()
        {
        }

        public string BuildAuthenticationUrl(string authUrl, string clientId, string scope)
        {
            const string callback = "bionyx.oauth.io://callback";
            // Joins with & when the URL already has a query, otherwise starts one with ?.
            if (authUrl.Contains('?'))
            {
                return authUrl + $"&redirect_uri={callback}&client_id={clientId}&scope={scope}";
            }

            return authUrl + $"?redirect_uri={callback}&client_id={clientId}&scope={scope}";
        }
    }
}
