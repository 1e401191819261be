// Stands in for the fingerprint device's web hook caller (execApiCall in local mode): the device
// itself makes the HTTP call the app describes, with its security level, pinned certificate,
// headers, body and OAuth2 authentication, and reports the outcome.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using callerio.biOnyx.Shared.CryptUtils;
using callerio.biOnyx.Shared.Models.CommandsData.ExecApiCall;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using Newtonsoft.Json.Linq;
using ApiHttpMethod = callerio.biOnyx.Shared.Models.DTO.ThirdParty.HttpMethod;

namespace FingerprintDevice
{
    internal static class DeviceWebhookCaller
    {
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Makes the call; a call that cannot be made (unreachable, refused certificate, timeout)
        /// is reported as failed with code 0.
        /// </summary>
        public static ExecApiCallCommandResultDto Call(ApiCallDTO apiCall)
        {
            var result = new ExecApiCallCommandResultDto { ApiCallResponse = new ApiCallResultDto() };
            try
            {
                using var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => Accept(apiCall, certificate, errors) };
                using var client = new HttpClient(handler) { Timeout = apiCall.Timeout.HasValue && apiCall.Timeout.Value > 0 ? TimeSpan.FromMilliseconds(apiCall.Timeout.Value) : DefaultTimeout };
                using var request = new HttpRequestMessage(ToHttpMethod(apiCall.Method), apiCall.Url);
                foreach (KeyValuePair<string, string> header in apiCall.AdditionalHttpHeaders ?? new Dictionary<string, string>())
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                string accessToken = GetAccessToken(client, apiCall.Authentication);
                if (accessToken != null)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                }

                if (apiCall.Body?.Content != null)
                {
                    request.Content = new StringContent(apiCall.Body.Content, Encoding.UTF8);
                    if (!string.IsNullOrEmpty(apiCall.Body.ContentType))
                    {
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(apiCall.Body.ContentType);
                    }
                }

                using HttpResponseMessage response = client.Send(request, CancellationToken.None);
                result.ApiCallResponse.Code = (int)response.StatusCode;
                result.ApiCallResponse.Success = response.IsSuccessStatusCode;
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is InvalidOperationException || e is FormatException || e is UriFormatException)
            {
                result.ApiCallResponse.Success = false;
                result.ApiCallResponse.Code = 0;
            }

            return result;
        }

        /// <summary>
        /// A pinned certificate must match by its public key hash; else the security level decides
        /// whether a self-signed certificate passes.
        /// </summary>
        private static bool Accept(ApiCallDTO apiCall, X509Certificate2 certificate, SslPolicyErrors errors)
        {
            if (!string.IsNullOrEmpty(apiCall.PinnedCertificateThumbprint))
            {
                return certificate != null && string.Equals(certificate.GetPublicKeyHash(), apiCall.PinnedCertificateThumbprint, StringComparison.Ordinal);
            }

            return errors == SslPolicyErrors.None
                   || (apiCall.SecurityLevel == CallSecurityLevel.TlsAllowSelfSigned && (errors & SslPolicyErrors.RemoteCertificateNameMismatch) == 0);
        }

        /// <summary>
        /// The bearer token: the one the app issued, or one fetched from the token endpoint with the
        /// refresh token; none without OAuth2.
        /// </summary>
        private static string GetAccessToken(HttpClient client, AuthenticationMethodDTO authentication)
        {
            switch (authentication)
            {
                case OAuth2IssuedAccessTokenAuthenticationMethodDTO issued:
                    return issued.AccessToken;
                case OAuth2IssuedRefreshTokenAuthenticationMethodDTO refresh:
                    var form = new Dictionary<string, string>
                    {
                        ["grant_type"] = "refresh_token",
                        ["refresh_token"] = refresh.RefreshToken,
                        ["client_id"] = refresh.ClientId,
                    };
                    if (!string.IsNullOrEmpty(refresh.Scope))
                    {
                        form["scope"] = refresh.Scope;
                    }

                    using (var tokenRequest = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, refresh.TokenEndpoint) { Content = new FormUrlEncodedContent(form) })
                    using (HttpResponseMessage tokenResponse = client.Send(tokenRequest, CancellationToken.None))
                    {
                        tokenResponse.EnsureSuccessStatusCode();
                        using var reader = new System.IO.StreamReader(tokenResponse.Content.ReadAsStream());
                        return JObject.Parse(reader.ReadToEnd()).Value<string>("access_token");
                    }

                default:
                    return null;
            }
        }

        private static System.Net.Http.HttpMethod ToHttpMethod(ApiHttpMethod method)
            => new System.Net.Http.HttpMethod(method.ToString().ToUpperInvariant());
    }
}
