using System;
using System.Runtime.Serialization;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
    /// <summary>
    /// Calls without authentication.
    /// </summary>
    [Serializable]
    [DataContract]
    public class NoAuthenticationMethodDTO : AuthenticationMethodDTO
    {
        public NoAuthenticationMethodDTO()
        {
            ApiAuthenticationType = AuthenticationMethodType.None;
        }
    }

    /// <summary>
    /// Base of the OAuth 2 methods: the client the tokens were issued to.
    /// </summary>
    [Serializable]
    [DataContract]
    public class OAuth2AuthenticationMethodDTO : AuthenticationMethodDTO
    {
        [DataMember(Name = "clientId", EmitDefaultValue = true)]
        public string ClientId { get; set; }
    }

    /// <summary>
    /// OAuth 2 with an access token issued beforehand.
    /// </summary>
    [Serializable]
    [DataContract]
    public class OAuth2IssuedAccessTokenAuthenticationMethodDTO : OAuth2AuthenticationMethodDTO
    {
        public OAuth2IssuedAccessTokenAuthenticationMethodDTO()
        {
            ApiAuthenticationType = AuthenticationMethodType.OAuth2IssuedAccessToken;
        }

        [DataMember(Name = "accessToken", EmitDefaultValue = true)]
        public string AccessToken { get; set; }
    }

    /// <summary>
    /// OAuth 2 with a refresh token, from which access tokens are fetched at the token endpoint.
    /// </summary>
    [Serializable]
    [DataContract]
    public class OAuth2IssuedRefreshTokenAuthenticationMethodDTO : OAuth2AuthenticationMethodDTO
    {
        public OAuth2IssuedRefreshTokenAuthenticationMethodDTO()
        {
            ApiAuthenticationType = AuthenticationMethodType.OAuth2IssuedRefreshToken;
        }

        [DataMember(Name = "refreshToken", EmitDefaultValue = true)]
        public string RefreshToken { get; set; }

        [DataMember(Name = "tokenEndpoint", EmitDefaultValue = true)]
        public string TokenEndpoint { get; set; }

        [DataMember(Name = "authorizationEndpoint", EmitDefaultValue = true)]
        public string AuthorizationEndpoint { get; set; }

        [DataMember(Name = "scope", EmitDefaultValue = true)]
        public string Scope { get; set; }
    }
}
