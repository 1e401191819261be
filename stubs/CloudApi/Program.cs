// Stands in for the cloud API's host: starts the in-memory server on the address that
// 002_calleriobiOnyxMobile/src/Resources/Config/ReleaseConfig.json names
// (DataAccessConfiguration.ApplicationApiBackendUri). "--urls <address>" listens elsewhere; the
// routes keep the path of the configured address unless the given address has a path of its own.
using System;

namespace CloudApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string urls = CloudApiServer.UrlsFromArguments(args);
            string backend = urls == null ? CloudApiServer.UrlFromReleaseConfig() : CloudApiServer.WithAddress(urls);
            Console.Out.WriteLine($"Cloud API stand-in listening on {backend}");
            CloudApiServer.Create(backend).Run();
        }
    }
}
