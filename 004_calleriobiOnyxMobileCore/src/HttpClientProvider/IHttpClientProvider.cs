/*
 * Supplies an HttpClient to callers that make HTTP requests.
 */
using System.Net.Http;

namespace callerio.biOnyx.Mobile.Core.HttpClientProvider
{
    public interface IHttpClientProvider
    {
        HttpClient GetClient();
    }
}
