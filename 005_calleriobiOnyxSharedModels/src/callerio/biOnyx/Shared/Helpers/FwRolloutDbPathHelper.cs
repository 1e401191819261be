using System;
using System.Globalization;
using callerio.biOnyx.Shared.Device;

namespace callerio.biOnyx.Shared.Helpers
{
    /// <summary>
    /// Where the firmware update index and images of a device type (or a combination of an acquisition
    /// and a controller type) are kept: in the blob storage beside the account management and in the
    /// app's cache.
    /// </summary>
    public static class FwRolloutDbPathHelper
    {
        public const string BlobContainer = "fwrollout";
        public const string IndexFileName = "index.json";

        /// <summary>
        /// The folder name of the device types: "{acquisition}_{controller}", or the single type when the
        /// other side is unspecified; in lower case for the blob storage.
        /// </summary>
        public static string GetCacheName(DeviceTypeEnum acquisitionType, DeviceTypeEnum controllerType, bool forBlobStorage)
        {
            string name;
            if (acquisitionType == DeviceTypeEnum.Unspecified)
            {
                name = controllerType.ToString();
            }
            else if (controllerType == DeviceTypeEnum.Unspecified)
            {
                name = acquisitionType.ToString();
            }
            else
            {
                name = acquisitionType + "_" + controllerType;
            }

            return forBlobStorage ? name.ToLower(CultureInfo.InvariantCulture) : name;
        }

        /// <summary>
        /// The index file of the device types: {account management}/fwrollout/{name}/index.json.
        /// </summary>
        public static Uri GetBlobStorageUri(Uri accountManagementUri, DeviceTypeEnum acquisitionType, DeviceTypeEnum controllerType)
        {
            if (accountManagementUri == null)
            {
                throw new ArgumentNullException(nameof(accountManagementUri));
            }

            var baseUri = accountManagementUri.AbsoluteUri.EndsWith("/", StringComparison.Ordinal) ? accountManagementUri : new Uri(accountManagementUri.AbsoluteUri + "/");
            return new Uri(baseUri, $"{BlobContainer}/{GetCacheName(acquisitionType, controllerType, true)}/{IndexFileName}");
        }
    }
}
