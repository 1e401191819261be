/*
 * Stores firmware images under the local application data folder and reads them back as in-memory
 * streams. The folder is built from the acquisition and controller types (via
 * FwRolloutDbPathHelper.GetCacheName), then the device unit type, and the image name becomes the
 * file name. Writing and loading both use BuildCachePath, so they find the same file only when
 * given the same four values. A write first deletes every file in the target folder. A load
 * catches every exception, logs it and returns null.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.Device;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate
{
    /// <summary>
    /// A cache for firmware images which are associated with a project and controller.
    /// </summary>
    public class FirmwareImageCache : IFirmwareImageCache
    {
        private const string Tag = "FirmwareImageCache";
        /// <summary>
        /// Top-level folder under LocalApplicationData that holds every cache folder.
        /// </summary>
        private const string FirmwareImageCacheFolderPrefix = "fw_image_cache";

        private readonly ILogger<FirmwareImageCache> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareImageCache"/> class.
        /// </summary>
        /// <param name="logger">A <see cref="ILogger{TCategoryName}"/> for this instance.</param>
        public FirmwareImageCache(ILogger<FirmwareImageCache> logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc/>
        public async Task WriteFirmwareImageToCacheAsync(
            DeviceUnitType deviceUnitType,
            DeviceTypeEnum acquisitionType,
            DeviceTypeEnum controllerType,
            string firmwareImageName,
            Stream firmwareImageStream,
            CancellationToken token = default)
        {
            // A null stream is only logged, before ClearCache runs, so the existing cached image
            // stays untouched and the caller sees no exception.
            if (firmwareImageStream == null)
            {
                logger.LogWarning("FirmwareImageCache Writing firmware image file to cache failed - firmware image stream is null.");
                return;
            }

            try
            {
                var cachePath = BuildCachePath(deviceUnitType, acquisitionType, controllerType, firmwareImageName);
                // Deletes every file already in the image's folder, so a new image with a
                // different name replaces the old one instead of sitting beside it.
                ClearCache(cachePath);

                // The image is written to a temporary file and moved into place only once the
                // copy completes, so a failed or cancelled copy is never read by a later load.
                var tempPath = cachePath + ".tmp";
                // Closing the file at the end of the using block ensures every copied byte is
                // written before the file takes its final name.
                using (var cacheFile = File.Create(tempPath))
                {
                    // A cancelled token raises OperationCanceledException here, which the catch
                    // below logs and rethrows, leaving only the .tmp file behind.
                    await firmwareImageStream.CopyToAsync(cacheFile, token).ConfigureAwait(false);
                }

                // ClearCache has just removed any file at cachePath, so the destination is free
                // for a move without overwrite.
                File.Move(tempPath, cachePath);
            }
            catch (Exception exception)
            {
                // Write failures are logged and rethrown, unlike load failures, which become a
                // null result.
                logger.LogError(exception, "FirmwareImageCache Writing firmware image file to cache failed.");
                throw;
            }
        }

        /// <inheritdoc/>
        public async Task<Stream?> LoadFirmwareImageFromCacheAsync(
            DeviceUnitType deviceUnitType,
            DeviceTypeEnum acquisitionType,
            DeviceTypeEnum controllerType,
            string firmwareImageName,
            CancellationToken token = default)
        {
            try
            {
                // The whole file is read into memory, so the returned stream keeps no handle on
                // the cache file and the caller owns it.
                return new MemoryStream(
                    await File.ReadAllBytesAsync(BuildCachePath(deviceUnitType, acquisitionType, controllerType, firmwareImageName), token)
                        .ConfigureAwait(false));
            }
            catch (DirectoryNotFoundException)
            {
                // A missing folder means nothing was cached for this combination yet, so it is
                // logged at information level rather than as an error.
                logger.LogInformation("FirmwareImageCache Loading firmware image file from cache failed - cache directory does not exist.");
            }
            catch (Exception exception)
            {
                // A missing file or a cancelled read also lands here and ends as null.
                logger.LogError(exception, "FirmwareImageCache Loading firmware image file from cache failed.");
            }

            // Null is the only signal the caller gets for a cache miss or any read failure.
            return null;
        }

        private static string BuildCachePath(
            DeviceUnitType deviceUnitType,
            DeviceTypeEnum acquisitionType,
            DeviceTypeEnum controllerType,
            string firmwareImageName)
        {
            // GetCacheName maps the acquisition and controller pair to a relative folder name; the
            // false argument is passed through as is.
            var relCachePath = FwRolloutDbPathHelper.GetCacheName(acquisitionType, controllerType, false);
            // The result has the form LocalApplicationData/fw_image_cache/cache name/unit
            // type/image name, with the unit type written through its ToString.
            var absCachePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), FirmwareImageCacheFolderPrefix, relCachePath, deviceUnitType.ToString(), firmwareImageName);
            return absCachePath;
        }

        private static void ClearCache(string cachePath)
        {
            // CreateDirectory returns the folder whether or not it already existed, so the
            // enumeration always has a folder to walk; only files are deleted, not subfolders.
            var cacheDirInfo = Directory.CreateDirectory(Path.GetDirectoryName(cachePath));
            foreach (var cacheFile in cacheDirInfo.EnumerateFiles())
            {
                cacheFile.Delete();
            }
        }
    }
}
