// Stands in for MSAL's AcquireTokenInteractiveParameterBuilder: the options of an interactive
// sign-in, run by the console sign-in of PublicClientApplication.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Identity.Client
{
    public sealed class AcquireTokenInteractiveParameterBuilder
    {
        private readonly PublicClientApplication application;
        private readonly IEnumerable<string> scopes;
        private string authority;

        internal AcquireTokenInteractiveParameterBuilder(PublicClientApplication application, IEnumerable<string> scopes)
        {
            this.application = application;
            this.scopes = scopes;
        }

        /// <summary>
        /// The B2C authority (policy) of this sign-in instead of the client's.
        /// </summary>
        public AcquireTokenInteractiveParameterBuilder WithAuthority(string authorityUri)
        {
            authority = authorityUri;
            return this;
        }

        /// <summary>
        /// Embedded or system browser; the console takes the place of both.
        /// </summary>
        public AcquireTokenInteractiveParameterBuilder WithUseEmbeddedWebView(bool useEmbeddedWebView)
        {
            return this;
        }

        public Task<AuthenticationResult> ExecuteAsync()
        {
            return ExecuteAsync(CancellationToken.None);
        }

        public Task<AuthenticationResult> ExecuteAsync(CancellationToken cancellationToken)
        {
            return application.SignInInteractiveAsync(scopes, authority, cancellationToken);
        }
    }
}
