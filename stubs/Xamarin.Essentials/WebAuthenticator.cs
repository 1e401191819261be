// Stands in for Xamarin.Essentials' WebAuthenticator (a sign-in in the browser that returns to the
// app through its callback address). With no browser here, the sign-in pages are requested as a
// browser would and their redirects followed; when one leads to the callback address, its query and
// fragment parameters are the result. A sign-in that needs the user on a page (no redirect to the
// callback) ends as if the user closed the browser.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class WebAuthenticator
    {
        private const int MaxRedirects = 10;

        public static Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
            => AuthenticateAsync(new WebAuthenticatorOptions { Url = url, CallbackUrl = callbackUrl });

        public static async Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions webAuthenticatorOptions)
        {
            Uri current = webAuthenticatorOptions?.Url ?? throw new ArgumentNullException(nameof(webAuthenticatorOptions));
            Uri callback = webAuthenticatorOptions.CallbackUrl ?? throw new ArgumentNullException(nameof(webAuthenticatorOptions.CallbackUrl));
            HostOutput.Write("WebAuthenticator", current.AbsoluteUri);

            using var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = true, CookieContainer = new CookieContainer() };
            using var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
            for (int i = 0; i <= MaxRedirects; i++)
            {
                if (IsCallback(current, callback))
                {
                    return new WebAuthenticatorResult(ReadParameters(current));
                }

                if (current.Scheme != Uri.UriSchemeHttp && current.Scheme != Uri.UriSchemeHttps)
                {
                    break;
                }

                HttpResponseMessage response;
                try
                {
                    response = await client.GetAsync(current, CancellationToken.None).ConfigureAwait(false);
                }
                catch (HttpRequestException ex)
                {
                    throw new TaskCanceledException("The sign-in page could not be reached.", ex);
                }

                using (response)
                {
                    int status = (int)response.StatusCode;
                    if (status < 300 || status >= 400 || response.Headers.Location == null)
                    {
                        break;
                    }

                    current = response.Headers.Location.IsAbsoluteUri ? response.Headers.Location : new Uri(current, response.Headers.Location);
                }
            }

            throw new TaskCanceledException("The sign-in did not return to the app.");
        }

        private static bool IsCallback(Uri uri, Uri callback)
            => string.Equals(uri.Scheme, callback.Scheme, StringComparison.OrdinalIgnoreCase)
               && string.Equals(uri.Host, callback.Host, StringComparison.OrdinalIgnoreCase)
               && uri.AbsolutePath.StartsWith(callback.AbsolutePath, StringComparison.Ordinal);

        private static IDictionary<string, string> ReadParameters(Uri uri)
        {
            var result = new Dictionary<string, string>();
            foreach (string part in new[] { uri.Query.TrimStart('?'), uri.Fragment.TrimStart('#') })
            {
                foreach (string pair in part.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] keyValue = pair.Split('=', 2);
                    result[WebUtility.UrlDecode(keyValue[0])] = keyValue.Length > 1 ? WebUtility.UrlDecode(keyValue[1]) : string.Empty;
                }
            }

            return result;
        }
    }
}
