// Part of the cloud API stand-in: request and reply bodies in Newtonsoft.Json's default form, as
// the app's DataAccess writes and reads them.
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace CloudApi
{
    public static class Json
    {
        public static async Task<T> ReadAsync<T>(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            string body = await reader.ReadToEndAsync().ConfigureAwait(false);
            return string.IsNullOrWhiteSpace(body) ? default : JsonConvert.DeserializeObject<T>(body);
        }

        public static IResult Reply(object value)
        {
            return Results.Content(JsonConvert.SerializeObject(value), "application/json");
        }
    }
}
