// Stands in for MSAL's AcquireTokenSilentParameterBuilder: a token for a cached account without
// the sign-in page.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    public sealed class AcquireTokenSilentParameterBuilder
    {
        private readonly PublicClientApplication application;
        private readonly IEnumerable<string> scopes;
        private readonly IAccount account;
        private string authority;

        internal AcquireTokenSilentParameterBuilder(PublicClientApplication application, IEnumerable<string> scopes, IAccount account)
        {
            this.application = application;
            this.scopes = scopes;
            this.account = account;
        }

        public AcquireTokenSilentParameterBuilder WithB2CAuthority(string authorityUri)
        {
            authority = authorityUri;
            return this;
        }

        public Task<AuthenticationResult> ExecuteAsync()
        {
            return ExecuteAsync(CancellationToken.None);
        }

        public Task<AuthenticationResult> ExecuteAsync(CancellationToken cancellationToken)
        {
            return application.AcquireSilentAsync(scopes, account, authority, cancellationToken);
        }
    }
}
