// Stands in for the cloud API's host: starts the in-memory server on the address that
// 002_calleriobiOnyxMobile/src/Resources/Config/ReleaseConfig.json names
// (DataAccessConfiguration.ApplicationApiBackendUri), or on the one given by --urls.
using System;

namespace CloudApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string urls = CloudApiServer.UrlsFromArguments(args) ?? CloudApiServer.UrlFromReleaseConfig();
            Console.Out.WriteLine($"Cloud API stand-in listening on {urls}");
            CloudApiServer.Create(urls).Run();
        }
    }
}
