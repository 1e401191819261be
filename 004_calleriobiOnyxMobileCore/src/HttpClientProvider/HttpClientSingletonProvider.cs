using callerio.biOnyx.Mobile.Core.ApiVersioning;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Environment;
using System;
using System.Net.Http;

namespace callerio.biOnyx.Mobile.Core.HttpClientProvider
{
    /// <summary>
    /// Hands out one HttpClient for the whole app, built on first use over the request
    /// interceptor, so every request carries the bearer token and the API version and is checked
    /// against the pinned CA certificates.
    /// </summary>
    public class HttpClientSingletonProvider : IHttpClientProvider
    {
        private readonly Lazy<HttpClient> client;

        public HttpClientSingletonProvider(IAuthenticationService authenticationService,
            ApiVersioningService apiVersioningService,
            CertPinningConfiguration certPinningConfiguration)
        {
            if (authenticationService is null) throw new ArgumentNullException(nameof(authenticationService));
            if (apiVersioningService is null) throw new ArgumentNullException(nameof(apiVersioningService));
            if (certPinningConfiguration is null) throw new ArgumentNullException(nameof(certPinningConfiguration));

            client = new Lazy<HttpClient>(() => new HttpClient(new HttpRequestInterceptor(authenticationService, apiVersioningService, certPinningConfiguration)));
        }

        public HttpClient GetClient() => client.Value;
    }
}
