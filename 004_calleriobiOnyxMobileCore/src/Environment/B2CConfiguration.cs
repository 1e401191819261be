/*
 * Holds sign-in settings for the identity provider and derives every authority and redirect string
 * from them on each read. AuthorityBase is built from Tenant, and each authority property appends
 * exactly one policy name to it. RedirectUri embeds ClientId in a custom scheme.
 */
using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Mobile.Core.Environment
{
    public class B2CConfiguration
    {
        public Guid ClientId { get; set; }
        public string Tenant { get; set; }
        public string SignInPolicy { get; set; }
        public string SignUpPolicy { get; set; }
        public string SignUpSignInPolicy { get; set; }
        public string ResetPasswordPolicy { get; set; }
        public IEnumerable<string> Scopes { get; set; }

        public string RedirectUri => $"msal{ClientId}://auth";
        /// <summary>
        /// Tenant appears twice, as the host prefix and as the onmicrosoft.com domain segment. The
        /// trailing slash lets each policy name be appended directly with no separator logic.
        /// </summary>
        public string AuthorityBase => $"https://{Tenant}.b2clogin.com/tfp/{Tenant}.onmicrosoft.com/";
        public string Authority => AuthorityBase + SignInPolicy;
        public string SignUpAuthority => AuthorityBase + SignUpPolicy;
        public string SignUpSignInAuthority => AuthorityBase + SignUpSignInPolicy;
        public string ResetPasswordAuthority => AuthorityBase + ResetPasswordPolicy;
        public string IOSKeyChainGroup => "at.callerio.bionyx";
    }
}
