// Stands in for MSAL's PublicClientApplicationBuilder: collects the client id, the B2C authority
// and the redirect URI the app sets, and builds the console sign-in client from them.
using System;

namespace Microsoft.Identity.Client
{
    public sealed class PublicClientApplicationBuilder
    {
        private readonly string clientId;
        private string tenantId;
        private string authority;
        private string redirectUri;

        private PublicClientApplicationBuilder(string clientId)
        {
            this.clientId = clientId;
        }

        public static PublicClientApplicationBuilder Create(string clientId)
        {
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            return new PublicClientApplicationBuilder(clientId);
        }

        /// <summary>
        /// The window that would own the sign-in page; there is none here, the console takes its place.
        /// </summary>
        public PublicClientApplicationBuilder WithParentActivityOrWindow(Func<object> parentActivityOrWindowFunc)
        {
            return this;
        }

        public PublicClientApplicationBuilder WithTenantId(string tenantId)
        {
            this.tenantId = tenantId;
            return this;
        }

        public PublicClientApplicationBuilder WithB2CAuthority(string authorityUri)
        {
            authority = authorityUri;
            return this;
        }

        /// <summary>
        /// The iOS keychain group; the token cache here is a file.
        /// </summary>
        public PublicClientApplicationBuilder WithIosKeychainSecurityGroup(string keychainSecurityGroup)
        {
            return this;
        }

        public PublicClientApplicationBuilder WithRedirectUri(string redirectUri)
        {
            this.redirectUri = redirectUri;
            return this;
        }

        public IPublicClientApplication Build()
        {
            if (string.IsNullOrWhiteSpace(authority))
            {
                throw new MsalClientException("authority_not_set", "A B2C authority must be set.");
            }

            return new PublicClientApplication(clientId, tenantId, authority, redirectUri);
        }
    }
}
