// Stands in for the cloud API's host: starts the in-memory server on the address that
// 002_calleriobiOnyxMobile/src/Resources/Config/ReleaseConfig.json names
// (DataAccessConfiguration.ApplicationApiBackendUri). "--urls <address>" listens elsewhere; the
// routes keep the path of the configured address unless the given address has a path of its own.
// "--api-version <major.minor>" sets the API version served (6.2 by default) and
// "--min-app-version <version>" the lowest app version it accepts (1.0 by default), to try the
// app's version guards. "--release-firmware pending|required" releases the published firmware to
// the systems, whose devices it waits for then report their update pending or required (not
// released by default).
using System;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace CloudApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string urls = CloudApiServer.UrlsFromArguments(args);
            string backend = urls == null ? CloudApiServer.UrlFromReleaseConfig() : CloudApiServer.WithAddress(urls);
            var store = new CloudStore();
            if (CloudApiServer.Argument(args, "--api-version") is string apiVersion)
            {
                store.ApiVersion = Version.Parse(apiVersion);
            }

            if (CloudApiServer.Argument(args, "--min-app-version") is string minAppVersion)
            {
                store.MinVersionAndroid = Version.Parse(minAppVersion);
                store.MinVersionIos = Version.Parse(minAppVersion);
            }

            if (CloudApiServer.Argument(args, "--release-firmware") is string release)
            {
                store.FirmwareRelease = Enum.Parse<DeviceSystemStatus>("Update" + release, true);
            }

            Console.Out.WriteLine($"Cloud API stand-in listening on {backend} (API version {store.ApiVersion})");
            CloudApiServer.Create(backend, store).Run();
        }
    }
}
