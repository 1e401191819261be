/*
 * An HttpClientHandler that decorates each outgoing request and pins the server's CA key.
 * SendAsync sets a Bearer token from the authentication service's user context and appends
 * API-version parameters to the query. It then sends the request inside a DebugMonitor scope, and
 * on a 401 tries a cached sign-in and resends once. Certificate checks run through
 * ServerCertificateCustomValidationCallback. With no pinned hashes, the standard TLS verdict
 * decides. Otherwise a public-key hash from the chain must match a pin, and no match throws
 * CertPinningException.
 */
using callerio.biOnyx.Mobile.Core.ApiVersioning;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.Exceptions;
using callerio.biOnyx.Shared.CryptUtils;
using callerio.biOnyx.Shared.Debugging;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.HttpClientProvider
{
    internal class HttpRequestInterceptor : HttpClientHandler
    {
        private readonly IAuthenticationService authenticationService;
        private readonly ApiVersioningService apiVersioningService;
        private readonly CertPinningConfiguration certPinningConfiguration;

        public HttpRequestInterceptor(IAuthenticationService authenticationService,
            ApiVersioningService apiVersioningService,
            CertPinningConfiguration certPinningConfiguration)
        {
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.apiVersioningService = apiVersioningService ?? throw new ArgumentNullException(nameof(apiVersioningService));
            this.certPinningConfiguration = certPinningConfiguration ?? throw new ArgumentNullException(nameof(certPinningConfiguration));

            // Installing the callback here routes every TLS handshake made by this handler through
            // ValidateServerCertficate. The null checks above ensure the pinning configuration
            // exists when it runs.
            ServerCertificateCustomValidationCallback = ValidateServerCertficate;
        }

        /// <summary>
        /// Every returning path yields true only when the platform reported SslPolicyErrors.None,
        /// so pinning adds a requirement and never overrides a platform error. A chain with
        /// elements is searched directly; an empty chain is searched through
        /// ChainPolicy.ExtraStore.
        /// </summary>
        private bool ValidateServerCertficate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (!certPinningConfiguration.CaCertificateHashes.Any())
                return sslPolicyErrors == SslPolicyErrors.None;

            if (chain is not null)
            {
                if (chain.ChainElements.Count > 0)
                    return ValidateServerCertficateAndroid(chain, sslPolicyErrors);
                else
                    return ValidateServerCertficateIos(chain, sslPolicyErrors);
            }

            // Reached only when hashes are pinned but no chain is supplied.
            throw new CertPinningException("Cannot match CA Certifcate hash.");
        }

        /// <summary>
        /// Any element may match, whether leaf, intermediate or root, and the first match decides.
        /// For example, with pins {H}, an intermediate hashing to H and no policy errors, the
        /// result is true. Contains compares strings exactly and case-sensitively, so configured
        /// hashes must be in the format GetPublicKeyHash produces.
        /// </summary>
        private bool ValidateServerCertficateAndroid(X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            foreach (var element in chain.ChainElements)
            {
                var certhash = element.Certificate.GetPublicKeyHash();

                if (certPinningConfiguration.CaCertificateHashes.Contains(certhash))
                    return sslPolicyErrors == SslPolicyErrors.None;
            }

            throw new CertPinningException("Cannot match CA Certifcate hash.");
        }

        /// <summary>
        /// Applies the same matching rule and the same throw on no match, but reads the
        /// certificates from ChainPolicy.ExtraStore instead of ChainElements.
        /// </summary>
        private bool ValidateServerCertficateIos(X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // it gets complicated on iOS
            // https://github.com/xamarin/Xamarin.Forms/issues/4675
            // validationCallback ruins the Chain

            // custom iOS validation callback
            foreach (var element in chain.ChainPolicy.ExtraStore)
            {
                var certhash = element.GetPublicKeyHash();

                if (certPinningConfiguration.CaCertificateHashes.Contains(certhash))
                    return sslPolicyErrors == SslPolicyErrors.None;
            }

            throw new CertPinningException("Cannot match CA Certifcate hash.");
        }

        /// <summary>
        /// The token and version are applied before sending so the monitor and base handler see the
        /// final request. The monitor is completed with either the response or the exception, and
        /// the exception is rethrown unchanged.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            AttachAccessToken(request);

            // This runs once per SendAsync call. The retry path reuses the already modified URI,
            // so version parameters are not appended twice.
            request.RequestUri = AttachApiVersion(request);

            HttpResponseMessage response;
            using (var httpRequestMonitor = DebugMonitor.ForHttpRequest(request))
            {
                try
                {
                    response = await base.SendAsync(request, cancellationToken).ConfigureAwait(true);
                    httpRequestMonitor.Complete(response);
                }
                catch (Exception ex)
                {
                    httpRequestMonitor.Complete(ex);

                    throw;
                }
            }

            // Only a 401 triggers a retry. If the cached sign-in fails, the original 401 is
            // returned. The retry is not wrapped in DebugMonitor, and a second 401 is returned
            // without further retry.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                var newResponse = await HandleTokenExpirationAndRetryAsync(request, cancellationToken).ConfigureAwait(true);
                if (newResponse is not null)
                {
                    response = newResponse;
                }
            }

            return response;
        }

        /// <summary>
        /// Returns null when the cached sign-in does not succeed, which tells SendAsync to keep the
        /// first response. On success, the same request object is resent with the refreshed token.
        /// </summary>
        private async Task<HttpResponseMessage> HandleTokenExpirationAndRetryAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = null;

            var authenticationResult = await authenticationService.TrySignInFromCacheAsync().ConfigureAwait(true);
            if (authenticationResult == AuthenticationResultEnum.Success)
            {
                AttachAccessToken(request);
                response = await base.SendAsync(request, cancellationToken).ConfigureAwait(true);
            }

            return response;
        }

        /// <summary>
        /// Reads the token from the current user context on each call, so after a cached sign-in
        /// the header carries the new token. Assigning Authorization replaces any earlier header
        /// value rather than adding one.
        /// </summary>
        private void AttachAccessToken(HttpRequestMessage request)
        {
            var accessToken = authenticationService.GetUserContext().AccessToken;
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }

        /// <summary>
        /// Uses "&amp;" when the existing query already contains "?" and "?" when the query is
        /// empty. Both numeric arguments are formatted with the invariant culture, so the query
        /// text does not depend on the device locale.
        /// </summary>
        private Uri AttachApiVersion(HttpRequestMessage request)
        {
            var builder = new UriBuilder(request.RequestUri);
            var prefix = builder.Query.Contains('?') ? "&" : "?";
            builder.Query += $"{prefix}{apiVersioningService.AttachApiVersioning(6.ToString(CultureInfo.InvariantCulture), 2.ToString(CultureInfo.InvariantCulture))}";
            return builder.Uri;
        }
    }
}
