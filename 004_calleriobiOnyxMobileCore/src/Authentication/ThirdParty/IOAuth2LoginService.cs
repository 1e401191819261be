/*
 * Contract for building an OAuth2 authorization URL from endpoint, client id and scope.
 */
namespace callerio.biOnyx.Mobile.Core.Authentication.ThirdParty
{
    public interface IOAuth2LoginService
    {
        string BuildAuthenticationUrl(string authUrl, string clientId, string scope);
    }
}
