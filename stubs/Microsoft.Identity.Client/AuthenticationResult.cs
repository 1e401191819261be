// Stands in for MSAL's AuthenticationResult: the tokens of a sign-in.
using System;
using System.Collections.Generic;

namespace Microsoft.Identity.Client
{
    public class AuthenticationResult
    {
        public AuthenticationResult(string accessToken, string idToken, IAccount account, DateTimeOffset expiresOn, IEnumerable<string> scopes, string tenantId, Guid correlationId)
        {
            AccessToken = accessToken;
            IdToken = idToken;
            Account = account;
            ExpiresOn = expiresOn;
            Scopes = scopes;
            TenantId = tenantId;
            CorrelationId = correlationId;
        }

        public string AccessToken { get; }

        public string IdToken { get; }

        public IAccount Account { get; }

        public DateTimeOffset ExpiresOn { get; }

        public IEnumerable<string> Scopes { get; }

        public string TenantId { get; }

        public Guid CorrelationId { get; }

        /// <summary>
        /// MSAL takes UniqueId from the id token's oid claim, or its sub claim when oid is absent;
        /// this stub reads it from the account's home account id instead.
        /// </summary>
        public string UniqueId => Account?.HomeAccountId?.ObjectId;
    }
}
