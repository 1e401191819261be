/*
 * Wraps an HttpClient from IHttpClientProvider into typed GET, POST, PUT, PATCH and DELETE calls
 * against the configured backend. Each request method first turns its endpoint into an absolute
 * URI with GenerateAbsoluteUri and then sends the request. On a non-success status it logs a
 * ConnectionError warning and lets CheckForAuthorizationError turn a 403 into ForbiddenException.
 * Otherwise it throws HttpRequestException with any GUID in the URI masked, and the string-based
 * GETs throw NotFoundException on 404. Bodies go out as UTF-8 JSON through Newtonsoft, and replies
 * come back raw or deserialized into the requested type. Only the GET paths run through
 * IPolicyService's wait-and-retry policy; every other verb sends once.
 */
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.DataAccess.Polly;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.HttpClientProvider;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Shared.Exceptions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Extensions;

namespace callerio.biOnyx.Mobile.Core.DataAccess
{
    /// <summary>
    /// CheckForAuthorizationError is the only virtual member, so a subclass can change 403 handling
    /// while keeping every request method as written here.
    /// </summary>
    public class DataAccess : IDataAccess
    {
        private readonly Microsoft.Extensions.Logging.ILogger<DataAccess> logger;
        /// <summary>
        /// Supplies ApplicationApiBackendUri, the base that every relative endpoint is resolved
        /// against.
        /// </summary>
        private readonly DataAccessConfiguration config;
        private readonly IHttpClientProvider httpClientProvider;
        /// <summary>
        /// Used only when a request comes back 403, and it runs before ForbiddenException is
        /// thrown.
        /// </summary>
        private readonly IDataAccessPostErrorActionService dataAccessPostErrorActionService;
        /// <summary>
        /// Supplies the wait-and-retry wrapper that the GET methods use; the other verbs bypass it.
        /// </summary>
        private readonly IPolicyService policyService;


        /// <summary>
        /// All five dependencies are required, and any null argument throws ArgumentNullException
        /// at construction rather than on the first request.
        /// </summary>
        public DataAccess(IHttpClientProvider httpClientProvider, DataAccessConfiguration dataAccessConfiguration, ILogger<DataAccess> logger, IDataAccessPostErrorActionService dataAccessPostErrorActionService, IPolicyService policyService)
        {
            this.dataAccessPostErrorActionService = dataAccessPostErrorActionService ?? throw new ArgumentNullException(nameof(dataAccessPostErrorActionService));
            this.httpClientProvider = httpClientProvider ?? throw new ArgumentNullException(nameof(httpClientProvider));
            this.config = dataAccessConfiguration ?? throw new ArgumentNullException(nameof(dataAccessConfiguration));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.policyService = policyService ?? throw new ArgumentNullException(nameof(policyService));
        }

        /// <summary>
        /// The query string is set on the already absolute URI, and the full URI string is then
        /// passed back in as the endpoint. Because that string is absolute, Uri(Uri, string) keeps
        /// it unchanged instead of resolving it against the backend a second time. Example:
        /// endpoint items with the pair (page, 2) ends as the backend URI plus items?page=2. A null
        /// queryParams throws as soon as ToQueryString enumerates it.
        /// </summary>
        public async Task<T> GetAsync<T>(string endpoint, IEnumerable<KeyValuePair<string, string>> queryParams)
        {
            var uriBuilder = new UriBuilder(GenerateAbsoluteUri(endpoint));
            uriBuilder.Query = queryParams.ToQueryString();

            return await GetAsync<T>(uriBuilder.ToString()).ConfigureAwait(true);
        }

        public async Task<string> GetStringAsync(string endpoint)
        {
            return await GetStringAsync(GenerateAbsoluteUri(endpoint)).ConfigureAwait(true);
        }

        /// <summary>
        /// GetClient and the send both sit inside the delegate, so each time the policy runs it, a
        /// client is fetched again. The policy returns the final response, success or not, for the
        /// status check that follows.
        /// </summary>
        private async Task<string> GetStringAsync(Uri uri)
        {
            using (var response = await policyService.GetWaitAndRetryAsync(() => httpClientProvider.GetClient().GetAsync(uri)).ConfigureAwait(true))
            {
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning(TrackableEvent.ConnectionError.ToString(), response.ToPayloadDictionary());
                    // A 403 throws ForbiddenException here, so it never reaches the NotFound
                    // branch or the generic branch below.
                    CheckForAuthorizationError(response.StatusCode);

                    // A 404 is reported as NotFoundException rather than HttpRequestException,
                    // with any GUID in the URI replaced before it enters the message.
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        throw new NotFoundException($"Resource not found for ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");

                    throw new HttpRequestException($"Request failed with status code {response.StatusCode} ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");
                }

                // The content is disposed after it has been read, and the outer using disposes the
                // response itself.
                using (var content = response.Content)
                    return await content.ReadAsStringAsync().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// If the content is null the method returns default(T); otherwise Newtonsoft deserializes
        /// it. A body that is the JSON literal null also gives null for reference types.
        /// </summary>
        public async Task<T> GetAsync<T>(string endpoint)
        {
            var content = await GetStringAsync(GenerateAbsoluteUri(endpoint)).ConfigureAwait(true);

            if (content != null)
                return JsonConvert.DeserializeObject<T>(content);

            return default;
        }

        /// <summary>
        /// Uses the same retry policy as the string GETs but has no 404 branch, so a missing
        /// resource surfaces as HttpRequestException. The response is not disposed here, which
        /// keeps the returned stream readable; the caller owns that stream.
        /// </summary>
        public async Task<Stream> GetStreamAsync(string endpoint)
        {
            var response = await policyService.GetWaitAndRetryAsync(() => httpClientProvider.GetClient().GetAsync(GenerateAbsoluteUri(endpoint))).ConfigureAwait(true);

            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(TrackableEvent.ConnectionError.ToString(), response.ToPayloadDictionary());
                CheckForAuthorizationError(response.StatusCode);

                throw new HttpRequestException($"Request failed with status code {response.StatusCode} ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");
            }

            return await response.Content.ReadAsStreamAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Delegates to the string-returning PostWithResultAsync&lt;T&gt; overload and discards the
        /// body, so success depends only on a 2xx status.
        /// </summary>
        public Task PostAsync<T>(string endpoint, T data)
        {
            return PostWithResultAsync<T>(endpoint, data);
        }

        /// <summary>
        /// Sends a POST with no body and no retry; only the status code is checked.
        /// </summary>
        public async Task PostAsync(string endpoint)
        {
            using (var response = await httpClientProvider.GetClient().PostAsync(GenerateAbsoluteUri(endpoint), null).ConfigureAwait(true))
            {
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning(TrackableEvent.ConnectionError.ToString(), response.ToPayloadDictionary());
                    CheckForAuthorizationError(response.StatusCode);


                    throw new HttpRequestException($"Request failed with status code {response.StatusCode} ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");
                }
            }
        }

        /// <summary>
        /// Sends the body once, without the retry policy, and deserializes a 2xx reply body into
        /// TResult.
        /// </summary>
        public async Task<TResult> PostWithResultAsync<TResult, TBody>(string endpoint, TBody data)
        {
            var payload = data.ToPayloadDictionary();
            payload.Add("Endpoint", endpoint);

            // Data is serialized with Newtonsoft defaults and sent as UTF-8 application/json; the
            // content and the response are both disposed when the block exits.
            using (var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json"))
            using (var response = await httpClientProvider.GetClient().PostAsync(GenerateAbsoluteUri(endpoint), content).ConfigureAwait(true))
            {
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning(TrackableEvent.ConnectionError.ToString(), response.ToPayloadDictionary());
                    CheckForAuthorizationError(response.StatusCode);
                    throw new HttpRequestException($"Request failed with status code {response.StatusCode} ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");
                }

                using (var httpContent = response.Content)
                    return JsonConvert.DeserializeObject<TResult>(await httpContent.ReadAsStringAsync().ConfigureAwait(true));
            }
        }

        /// <summary>
        /// Sends the same request as the two-type overload but returns the raw reply string without
        /// parsing it.
        /// </summary>
        public async Task<string> PostWithResultAsync<T>(string endpoint, T data)
        {
            var payload = data.ToPayloadDictionary();
            payload.Add("Endpoint", endpoint);

            using (var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json"))
            using (var response = await httpClientProvider.GetClient().PostAsync(GenerateAbsoluteUri(endpoint), content).ConfigureAwait(true))
            {
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning(TrackableEvent.ConnectionError.ToString(), response.ToPayloadDictionary());
                    CheckForAuthorizationError(response.StatusCode);
                    throw new HttpRequestException($"Request failed with status code {response.StatusCode} ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");
                }

                using (var httpContent = response.Content)
                    return await httpContent.ReadAsStringAsync().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// The stream is sent as one multipart part named fileParamName, with the fixed file name
        /// fileName and the given Content-Type. Disposing the StreamContent also disposes data, so
        /// the caller's stream cannot be reused afterwards.
        /// </summary>
        public async Task PostFormFileAsync(string endpoint, Stream data, string contentType, string fileParamName = "file")
        {
            using (var fileStreamContent = new StreamContent(data))
            {
                fileStreamContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                var client = httpClientProvider.GetClient();

                using (var formData = new MultipartFormDataContent { { fileStreamContent, fileParamName, "fileName" } })
                using (var response = await client.PostAsync(GenerateAbsoluteUri(endpoint), formData).ConfigureAwait(true))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        logger.LogWarning(TrackableEvent.ConnectionError.ToString(), response.ToPayloadDictionary());
                        CheckForAuthorizationError(response.StatusCode);
                        throw new HttpRequestException($"Request failed with status code {response.StatusCode} ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");
                    }
                }
            }
        }

        /// <summary>
        /// Builds the PATCH request by hand with HttpMethod("PATCH") and SendAsync; disposing the
        /// message also disposes its JSON content.
        /// </summary>
        public async Task PatchAsync<T>(string endpoint, T data)
        {
            var payload = data.ToPayloadDictionary();
            payload.Add("Endpoint", endpoint);

            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            using (var message = new HttpRequestMessage(new HttpMethod("PATCH"), GenerateAbsoluteUri(endpoint)) { Content = content })
            using (var response = await httpClientProvider.GetClient().SendAsync(message).ConfigureAwait(true))
            {
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning(TrackableEvent.ConnectionError.ToString(), response.ToPayloadDictionary());
                    CheckForAuthorizationError(response.StatusCode);
                    throw new HttpRequestException($"Request failed with status code {response.StatusCode} ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");
                }
            }
        }

        /// <summary>
        /// Unlike PatchAsync, this uses the client's own PatchAsync helper and deserializes the 2xx
        /// reply body into TResult.
        /// </summary>
        public async Task<TResult> PatchWithResultAsync<TResult, TBody>(string endpoint, TBody data)
        {
            var payload = data.ToPayloadDictionary();
            payload.Add("Endpoint", endpoint);

            using (var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json"))
            using (var response = await httpClientProvider.GetClient().PatchAsync(GenerateAbsoluteUri(endpoint), content).ConfigureAwait(true))
            {
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning(TrackableEvent.ConnectionError.ToString(), response.ToPayloadDictionary());
                    CheckForAuthorizationError(response.StatusCode);
                    throw new HttpRequestException($"Request failed with status code {response.StatusCode} ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");
                }

                using (var httpContent = response.Content)
                    return JsonConvert.DeserializeObject<TResult>(await httpContent.ReadAsStringAsync().ConfigureAwait(true));
            }
        }

        /// <summary>
        /// Resolves endpoint against config.ApplicationApiBackendUri using the overload below.
        /// </summary>
        public Uri GenerateAbsoluteUri(string endpoint)
        {
            return GenerateAbsoluteUri(config.ApplicationApiBackendUri, endpoint);
        }

        /// <summary>
        /// A trailing slash is forced onto the base because relative resolution otherwise drops the
        /// last path segment. For example, a base ending in api with path users resolves to a path
        /// ending in users, while a base ending in api/ resolves to api/users. A path starting with
        /// a slash still replaces the whole base path, and an absolute path string is returned
        /// unchanged.
        /// </summary>
        public Uri GenerateAbsoluteUri(Uri serverEndpoint, string path)
        {
            var newServerEndpoint = serverEndpoint.ToString();
            if (!newServerEndpoint.EndsWith('/'))
                newServerEndpoint = $"{newServerEndpoint}/";

            return new Uri(new Uri(newServerEndpoint), path);
        }

        /// <summary>
        /// Sends a DELETE with no body; only the status code is checked.
        /// </summary>
        public async Task DeleteAsync(string endpoint)
        {
            using (var response = await httpClientProvider.GetClient().DeleteAsync(GenerateAbsoluteUri(endpoint)).ConfigureAwait(true))
            {
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning(TrackableEvent.ConnectionError.ToString(), response.ToPayloadDictionary());
                    CheckForAuthorizationError(response.StatusCode);
                    throw new HttpRequestException($"Request failed with status code {response.StatusCode} ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");
                }
            }
        }

        /// <summary>
        /// A DELETE with a JSON body needs a hand-built HttpRequestMessage, because
        /// HttpClient.DeleteAsync takes no content. The message owns the content and disposes it.
        /// </summary>
        public async Task DeleteAsync<T>(string endpoint, T data)
        {
            var payload = data.ToPayloadDictionary();
            payload.Add("Endpoint", endpoint);

            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            using (var message = new HttpRequestMessage(HttpMethod.Delete, GenerateAbsoluteUri(endpoint)) { Content = content })
            using (var response = await httpClientProvider.GetClient().SendAsync(message).ConfigureAwait(true))
            {
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning(TrackableEvent.ConnectionError.ToString(), response.ToPayloadDictionary());
                    CheckForAuthorizationError(response.StatusCode);
                    throw new HttpRequestException($"Request failed with status code {response.StatusCode} ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");
                }
            }
        }

        /// <summary>
        /// Deserializes the body of a successful DELETE reply into T.
        /// </summary>
        public async Task<T> DeleteWithResultAsync<T>(string endpoint)
        {
            using (var response = await httpClientProvider.GetClient().DeleteAsync(GenerateAbsoluteUri(endpoint)).ConfigureAwait(true))
            {
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning(TrackableEvent.ConnectionError.ToString(), response.ToPayloadDictionary());
                    CheckForAuthorizationError(response.StatusCode);
                    throw new HttpRequestException($"Request failed with status code {response.StatusCode} ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");
                }

                using (var httpContent = response.Content)
                    return JsonConvert.DeserializeObject<T>(await httpContent.ReadAsStringAsync().ConfigureAwait(true));
            }
        }

        /// <summary>
        /// Sends a PUT with no content and deserializes the body of a 2xx reply into T.
        /// </summary>
        public async Task<T> PutWithResultAsync<T>(string endpoint)
        {
            using (var response = await httpClientProvider.GetClient().PutAsync(GenerateAbsoluteUri(endpoint), null).ConfigureAwait(true))
            {
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning(TrackableEvent.ConnectionError.ToString(), response.ToPayloadDictionary());
                    CheckForAuthorizationError(response.StatusCode);
                    throw new HttpRequestException($"Request failed with status code {response.StatusCode} ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");
                }

                using (var httpContent = response.Content)
                    return JsonConvert.DeserializeObject<T>(await httpContent.ReadAsStringAsync().ConfigureAwait(true));
            }
        }

        /// <summary>
        /// Sends a PUT with no content; only the status code is checked.
        /// </summary>
        public async Task PutAsync(string endpoint)
        {
            using (var response = await httpClientProvider.GetClient().PutAsync(GenerateAbsoluteUri(endpoint), null).ConfigureAwait(true))
            {
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning(TrackableEvent.ConnectionError.ToString(), response.ToPayloadDictionary());
                    CheckForAuthorizationError(response.StatusCode);
                    throw new HttpRequestException($"Request failed with status code {response.StatusCode} ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");
                }
            }
        }

        /// <summary>
        /// Sent through an HttpRequestMessage and SendAsync rather than PutAsync; the message owns
        /// the JSON content and disposes it.
        /// </summary>
        public async Task PutAsync<T>(string endpoint, T data)
        {
            var payload = data.ToPayloadDictionary();
            payload.Add("Endpoint", endpoint);

            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            using (var message = new HttpRequestMessage(HttpMethod.Put, GenerateAbsoluteUri(endpoint)) { Content = content })
            using (var response = await httpClientProvider.GetClient().SendAsync(message).ConfigureAwait(true))
            {
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning(TrackableEvent.ConnectionError.ToString(), response.ToPayloadDictionary());
                    CheckForAuthorizationError(response.StatusCode);
                    throw new HttpRequestException($"Request failed with status code {response.StatusCode} ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");
                }
            }
        }
        /// <summary>
        /// Sends the same request as PutAsync&lt;T&gt;, then deserializes the 2xx reply body into
        /// TResult.
        /// </summary>
        public async Task<TResult> PutWithResultAsync<TResult, TBody>(string endpoint, TBody data)
        {
            var payload = data.ToPayloadDictionary();
            payload.Add("Endpoint", endpoint);

            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            using (var message = new HttpRequestMessage(HttpMethod.Put, GenerateAbsoluteUri(endpoint)) { Content = content })
            using (var response = await httpClientProvider.GetClient().SendAsync(message).ConfigureAwait(true))
            {
                if (!response.IsSuccessStatusCode)
                {
                    logger.LogWarning(TrackableEvent.ConnectionError.ToString(), response.ToPayloadDictionary());
                    CheckForAuthorizationError(response.StatusCode);
                    throw new HttpRequestException($"Request failed with status code {response.StatusCode} ({response.RequestMessage.RequestUri.ToString().MaskGuid()})");
                }

                using (var httpContent = response.Content)
                    return JsonConvert.DeserializeObject<TResult>(await httpContent.ReadAsStringAsync().ConfigureAwait(true));
            }
        }

        /// <summary>
        /// Every failing request calls this after logging its warning and before throwing its own
        /// exception. For a 403 it logs an error, runs HandleForbidden and then throws
        /// ForbiddenException, so the post-error action has finished before callers see the
        /// exception. Every other status code returns, and the caller throws its own exception.
        /// </summary>
        public virtual void CheckForAuthorizationError(HttpStatusCode statusCode)
        {
            if (statusCode == HttpStatusCode.Forbidden)
            {
                logger.LogError("Http Request forbidden: You are not Authenticated for that kind of operation");
                dataAccessPostErrorActionService.HandleForbidden();
                throw new ForbiddenException("You are not Authenticated for that kind of operation");
            }
        }
    }
}
