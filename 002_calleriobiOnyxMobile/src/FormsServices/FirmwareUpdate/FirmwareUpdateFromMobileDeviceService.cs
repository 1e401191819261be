/*
 * Checks for, downloads and hands over firmware updates for devices reached over Bluetooth LE. A
 * caller first reads the device's firmware update service with ReadBleFirmwareUpdateServiceAsync
 * and passes the result to CheckFirmwareUpdateAvailabilityAsync. That method fetches a JSON index
 * file from blob storage and picks matching firmware, either for a combined acquisition/controller
 * pair or for a standalone gateway controller. GetFirmwareImageAsync then returns the image from
 * the local cache, downloading and caching it first when it is missing.
 * TransferFirmwareUpdateAsync and AddToRestartList register one controller per device position in
 * shared dictionaries, and AuthorizeOrRestartFirmwareUpdateAsync later looks up that position to
 * authorize the transfer or restart the device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;


using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.FirmwareUpdate;
using callerio.biOnyx.Shared.Device;

using Microsoft.Extensions.Logging;
using Shiny.BluetoothLE;

namespace callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate
{
    using Core.Environment;
    using Device.DeviceCommunication.CommandsData.GetLocalModeUpdateState;
    using Prism.Events;
    using Shared.Models.Device;

    /// <summary>
    /// Stateful service: the controller dictionaries persist between calls, so a transfer or
    /// restart registration must happen before the authorize/restart call for the same position.
    /// </summary>
    public class FirmwareUpdateFromMobileDeviceService : IFirmwareUpdateFromMobileDeviceService
    {
        /// <summary>
        /// Prefix used in several log messages.
        /// </summary>
        private const string Tag = nameof(FirmwareUpdateFromMobileDeviceService);
        private readonly DataAccessConfiguration dataAccessConfiguration;
        private readonly IFirmwareImageCache firmwareImageCache;
        /// <summary>
        /// Kept so each FirmwareUpdateController can be given its own loggers.
        /// </summary>
        private readonly ILoggerFactory loggerFactory;
        private readonly ILogger<FirmwareUpdateFromMobileDeviceService> logger;
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Controllers that transferred an image, keyed by the integer value of the device
        /// position; at most one per position, because an entry is removed before a new one is
        /// added.
        /// </summary>
        private readonly Dictionary<int, FirmwareUpdateController> firmwareControllers = new Dictionary<int, FirmwareUpdateController>();
        /// <summary>
        /// Controllers for devices that only need a restart, keyed by position like
        /// firmwareControllers; AuthorizeOrRestartFirmwareUpdateAsync consults this dictionary only
        /// when the transfer dictionary has no entry for the position.
        /// </summary>
        private readonly Dictionary<int, FirmwareUpdateController> firmwareControllersForRestart = new Dictionary<int, FirmwareUpdateController>();

        public FirmwareUpdateFromMobileDeviceService(DataAccessConfiguration dataAccessConfiguration, IFirmwareImageCache firmwareImageCache, IEventAggregator eventAggregator, ILoggerFactory loggerFactory)
        {
            // Every dependency is required; a null argument fails construction at once rather than
            // at first use.
            this.dataAccessConfiguration = dataAccessConfiguration ?? throw new ArgumentNullException(nameof(dataAccessConfiguration));
            this.firmwareImageCache = firmwareImageCache ?? throw new ArgumentNullException(nameof(firmwareImageCache));
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));

            logger = loggerFactory.CreateLogger<FirmwareUpdateFromMobileDeviceService>();
        }

        /// <summary>
        /// Returns the index file text, or null when no URI is given or the server answers with a
        /// non-success status. Exceptions thrown by the HTTP call itself are not caught here and
        /// reach the caller.
        /// </summary>
        private async Task<string?> DownloadIndexFileAsync(Uri? indexFileUri, CancellationToken token = default)
        {
            if (indexFileUri == null)
            {
                return null;
            }

            // A new HttpClient per call, disposed when the method returns; the content is read to
            // a string before that happens.
            using var client = new HttpClient();

            // no-cache and no-store ask intermediate and local HTTP caches not to serve a stored
            // copy, so a newly published index is seen on the next check.
            var cacheControl = new CacheControlHeaderValue
            {
                NoCache = true,
                NoStore = true
            };

            client.DefaultRequestHeaders.CacheControl = cacheControl;

            var httpResponse = await client.GetAsync(indexFileUri, token).ConfigureAwait(false);
            if (!httpResponse.IsSuccessStatusCode)
            {
                return null;
            }

            logger.LogInformation($"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(DownloadIndexFileAsync)}: Successfully downloaded firmware update index file from blob storage [{indexFileUri.AbsoluteUri}]");

            return await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Validates a deserialized combined-device index against the requested device types. A
        /// side given as Unspecified is not compared. For example, with controllerType Unspecified
        /// and acquisitionType equal to updateInfo.AcType the check passes whatever CtType holds.
        /// </summary>
        private bool SanityCheckCombiDeviceFirmwareUpdateInformation(
            DeviceLineFirmwareUpdateInfo? updateInfo, DeviceTypeEnum acquisitionType, DeviceTypeEnum controllerType)
        {
            if (updateInfo == null)
            {
                logger.LogError(
                    $"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(SanityCheckCombiDeviceFirmwareUpdateInformation)} Unable to check firmware update information - update info is null.");
                return false;
            }

            // Fails if either specified type differs from the matching type recorded in the index.
            if ((controllerType != DeviceTypeEnum.Unspecified && controllerType != updateInfo.CtType)
                || (acquisitionType != DeviceTypeEnum.Unspecified && acquisitionType != updateInfo.AcType))
            {
                logger.LogError($"{Tag}.{nameof(SanityCheckCombiDeviceFirmwareUpdateInformation)}: Firmware update information[AcType: {updateInfo.AcType}; CtType: {updateInfo.CtType}] is not valid for the given device types [AcType: {acquisitionType}; CtType: {controllerType}].");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Standalone counterpart of the combined check: the index carries a single DbType, and
        /// each specified type, acquisition or controller, must equal it.
        /// </summary>
        private bool SanityCheckStandaloneDeviceFirmwareUpdateInformation(DevLineFwUpdateInfoStandalone? updateInfo,
            DeviceTypeEnum acquisitionType, DeviceTypeEnum controllerType)
        {
            if (updateInfo == null)
            {
                logger.LogError(
                    $"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(SanityCheckCombiDeviceFirmwareUpdateInformation)} Unable to check firmware update information - update info is null.");
                return false;
            }

            // Both requested types are compared with the same DbType, so two different specified
            // types can never pass together.
            if ((controllerType != DeviceTypeEnum.Unspecified && controllerType != updateInfo.DbType)
                || (acquisitionType != DeviceTypeEnum.Unspecified && acquisitionType != updateInfo.DbType))
            {
                logger.LogError($"{Tag}.{nameof(SanityCheckCombiDeviceFirmwareUpdateInformation)}: Firmware update information[DbType: {updateInfo.DbType} is not valid for the given device types [AcType: {acquisitionType}; CtType: {controllerType}].");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks the latest acquisition and controller firmware from the index, each filtered
        /// against its own side of the request by the extension method, then lets
        /// CheckCompatability decide which of them can be offered. A null index or request yields
        /// null candidates, and CheckCompatability then returns an empty result.
        /// </summary>
        public FirmwareUpdateInfoResult? CheckFirmwareUpdateInformationForLatestUpdates(
            DeviceLineFirmwareUpdateInfo? updateInfo, FirmwareUpdateInfoRequest? firmwareUpdateInfoRequest)
        {
            var acFwUpdateInfo = updateInfo?.Acquisition
                .FilterFirmwareUpdateInfoForLatestFirmware(firmwareUpdateInfoRequest?.Acquisition, logger);
            var ctFwUpdateInfo = updateInfo?.Controller
                .FilterFirmwareUpdateInfoForLatestFirmware(firmwareUpdateInfoRequest?.Controller, logger);

            return CheckCompatability(acFwUpdateInfo, ctFwUpdateInfo, firmwareUpdateInfoRequest);
        }

        /// <summary>
        /// Selects one firmware for one side only. The side is chosen by comparing the requested
        /// versions, and the other side's request is used as the complementary device the firmware
        /// must be compatible with.
        /// </summary>
        public FirmwareUpdateInfoResult CheckCombiDeviceFirmwareUpdateInformationForMinimalUpdate(
            DeviceLineFirmwareUpdateInfo? updateInfo, FirmwareUpdateInfoRequest firmwareUpdateInfoRequest)
        {
            // True when the controller request has no version, or the acquisition version compares
            // at or below the controller version. Example: acquisition 1.2 and controller 1.5 give
            // true, so the candidates come from updateInfo.Acquisition and the controller request
            // serves as the complementary device.
            var acquisitionFirmwareRequestHasHigherVersion =
                firmwareUpdateInfoRequest.Controller?.Version == null
                || firmwareUpdateInfoRequest.Acquisition?.Version <= firmwareUpdateInfoRequest.Controller?.Version;

            // Candidate list from the index for the chosen side; null when updateInfo is null.
            var devicesWithHigherVersion = acquisitionFirmwareRequestHasHigherVersion
                ? updateInfo?.Acquisition
                : updateInfo?.Controller;

            var devices = acquisitionFirmwareRequestHasHigherVersion
                ? firmwareUpdateInfoRequest.Acquisition
                : firmwareUpdateInfoRequest.Controller;

            var complementaryDevices = acquisitionFirmwareRequestHasHigherVersion
                ? firmwareUpdateInfoRequest.Controller
                : firmwareUpdateInfoRequest.Acquisition;

            // Keeps only entries that match the chosen side's request, then only those compatible
            // with the other side's request. The null-conditional makes the result null when the
            // filter yields null.
            var compatibleAcquisitionFirmwares = devicesWithHigherVersion
                .FilterFirmwareUpdateInfo(devices, logger)
                ?.GetFirmwaresCompatibleToComplementaryDevice(complementaryDevices, logger);

            // Highest version wins among the compatible candidates; null when nothing is left.
            var selectedAcquisitionFirmware = compatibleAcquisitionFirmwares
                ?.OrderByDescending(x => x.Version)
                .FirstOrDefault();

            // The single selection goes into the slot of the side that was chosen, and the other
            // slot stays null. Continuing the example above, only AcquisitionFirmware is set.
            return new FirmwareUpdateInfoResult
            {
                AcquisitionFirmware = acquisitionFirmwareRequestHasHigherVersion
                    ? selectedAcquisitionFirmware
                    : null,
                ControllerFirmware = acquisitionFirmwareRequestHasHigherVersion
                    ? null
                    : selectedAcquisitionFirmware
            };
        }

        /// <summary>
        /// Filters the standalone entries against the controller request and returns the highest
        /// version as ControllerFirmware; AcquisitionFirmware is always left null.
        /// </summary>
        public FirmwareUpdateInfoResult CheckStandaloneDeviceFirmwareUpdateInformation(
            DevLineFwUpdateInfoStandalone? updateInfo, SingleDeviceFirmwareUpdateInfoRequest singleDeviceFirmwareUpdateInfoRequest)
        {
            var compatibleControllerFirmwares = updateInfo?.Standalone
                .FilterFirmwareUpdateInfo(singleDeviceFirmwareUpdateInfoRequest, logger);

            var selectedAcquisitionFirmware = compatibleControllerFirmwares
                ?.OrderByDescending(x => x.Version)
                .FirstOrDefault();

            return new FirmwareUpdateInfoResult
            {
                ControllerFirmware = selectedAcquisitionFirmware
            };
        }

        /// <summary>
        /// Decides in order of preference. A pair is returned only when both firmwares are mutually
        /// compatible for the requested device ids. Otherwise the acquisition firmware alone is
        /// returned if it fits the current controller, then the controller firmware alone if it
        /// fits the current acquisition device. If none of these hold, an empty result is returned,
        /// with both slots null.
        /// </summary>
        private FirmwareUpdateInfoResult CheckCompatability(FirmwareVersionUpdateInfo? acquisitionFirmware,
            FirmwareVersionUpdateInfo? controllerFirmware, FirmwareUpdateInfoRequest? firmwareUpdateInfoRequest)
        {
            if (acquisitionFirmware != null && controllerFirmware != null && firmwareUpdateInfoRequest != null)
            {
                if (IsPairwiseUpdateCompatible(acquisitionFirmware, controllerFirmware,
                    firmwareUpdateInfoRequest.Acquisition?.DeviceId, firmwareUpdateInfoRequest.Controller?.DeviceId)
                )
                {
                    return new FirmwareUpdateInfoResult {AcquisitionFirmware = acquisitionFirmware, ControllerFirmware = controllerFirmware};
                }
            }

            if (acquisitionFirmware != null && firmwareUpdateInfoRequest != null && IsStandaloneUpdateCompatible(acquisitionFirmware, firmwareUpdateInfoRequest.Controller))
            {
                return new FirmwareUpdateInfoResult {AcquisitionFirmware = acquisitionFirmware};
            }

            if (controllerFirmware != null && firmwareUpdateInfoRequest != null && IsStandaloneUpdateCompatible(controllerFirmware, firmwareUpdateInfoRequest.Acquisition))
            {
                return new FirmwareUpdateInfoResult { ControllerFirmware = controllerFirmware };
            }

            return new FirmwareUpdateInfoResult();
        }

        /// <summary>
        /// The pair check runs in both directions, and the second direction is only evaluated when
        /// the first succeeds. Each firmware is checked against the other firmware and the other
        /// device's id.
        /// </summary>
        private bool IsPairwiseUpdateCompatible(FirmwareVersionUpdateInfo acquisitionFirmware,
            FirmwareVersionUpdateInfo controllerFirmware, string? acquisitionDeviceId, string? controllerDeviceId)
        {
            if (acquisitionFirmware?.IsFirmwareUpdateInfoCompatibleToComplementaryDevice(controllerFirmware, controllerDeviceId, logger) == true)
            {
                return controllerFirmware?.IsFirmwareUpdateInfoCompatibleToComplementaryDevice(acquisitionFirmware,
                    acquisitionDeviceId,
                    logger) == true;
            }

            return false;
        }

        /// <summary>
        /// Checks one firmware against what the other device reports now, used when only one side
        /// is updated.
        /// </summary>
        private bool IsStandaloneUpdateCompatible(
            FirmwareVersionUpdateInfo deviceFirmware, SingleDeviceFirmwareUpdateInfoRequest? complentaryDeviceFirmwareUpdateInfoRequest)
        {
            return deviceFirmware.IsFirmwareUpdateInfoCompatibleToComplementaryDevice(
                complentaryDeviceFirmwareUpdateInfoRequest,
                logger);
        }

        /// <summary>
        /// The file name is the last URI path segment and serves as the cache key together with the
        /// unit and device types.
        /// </summary>
        public async Task<Stream?> GetFirmwareImageAsync(DeviceUnitType deviceUnitType,
            DeviceTypeEnum acquisitionType, DeviceTypeEnum controllerType,
            Uri firmwareImageUri, CancellationToken token = default)
        {
            var firmwareImageName = GetFileName(firmwareImageUri);

            // The null-coalescing operator means a download happens only when the cache returns no
            // stream for that name.
            return await firmwareImageCache.LoadFirmwareImageFromCacheAsync(
                       deviceUnitType, acquisitionType, controllerType, firmwareImageName, token)
                       .ConfigureAwait(false)
                   ?? await DownloadAndCacheFirmwareImageAsync(deviceUnitType, acquisitionType, controllerType, firmwareImageUri, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Downloads the image, writes it to the cache and reads it back, so the caller always
        /// receives the cached copy rather than the network stream. Any exception during download,
        /// write or reload yields null.
        /// </summary>
        private async Task<Stream?> DownloadAndCacheFirmwareImageAsync(DeviceUnitType deviceUnitType,
            DeviceTypeEnum acquisitionType, DeviceTypeEnum controllerType,
            Uri firmwareImageUri, CancellationToken token = default)
        {
            try
            {
                var firmwareStream = await DownloadFirmwareImageAsync(firmwareImageUri, token).ConfigureAwait(false);
                // A failed download is passed on as null, and nothing is written to the cache.
                if (firmwareStream == null)
                {
                    return firmwareStream;
                }

                var firmwareImageName = GetFileName(firmwareImageUri);
                await firmwareImageCache.WriteFirmwareImageToCacheAsync(
                    deviceUnitType, acquisitionType, controllerType, firmwareImageName, firmwareStream, token).ConfigureAwait(false);

                return await firmwareImageCache.LoadFirmwareImageFromCacheAsync(
                    deviceUnitType, acquisitionType, controllerType, firmwareImageName, token).ConfigureAwait(false);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the response content stream, or null for a null URI, a non-success status or an
        /// exception, which is logged.
        /// </summary>
        private async Task<Stream?> DownloadFirmwareImageAsync(Uri firmwareImageUri, CancellationToken token = default)
        {
            try
            {
                if (firmwareImageUri != null)
                {
                    using var client = new HttpClient();
                    var response = await client.GetAsync(firmwareImageUri, token).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }

                    return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                }
            }
            catch(Exception ex)
            {
                logger.LogError(ex, $"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(DownloadFirmwareImageAsync)} Unable to download firmware image from uri {firmwareImageUri.AbsoluteUri}.");
            }


            return null;
        }

        /// <summary>
        /// Takes the last path segment. For example, the path /fw/v1/image.bin has the segments
        /// "/", "fw/", "v1/" and "image.bin", so the result is "image.bin". A URI whose path ends
        /// in "/" yields a segment ending in "/".
        /// </summary>
        private static string GetFileName(Uri uri) => uri.Segments[uri.Segments.Length - 1];

        /// <summary>
        /// Connects in update-info mode and reads the firmware update service characteristics from
        /// the peripheral's services. Failures are logged and turn into null, so callers must treat
        /// null as "unknown device state".
        /// </summary>
        public async Task<BleFirmwareUpdateInformation?> ReadBleFirmwareUpdateServiceAsync(
            IDeviceConnection deviceConnection, CancellationToken token = default)
        {
            if (deviceConnection == null)
            {
                logger.LogError(
                    $"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(ReadBleFirmwareUpdateServiceAsync)} Unable to get device connection.");
                return null;
            }

            try
            {
                // The connection has to be established before the peripheral's services can be
                // listed.
                await deviceConnection.ConnectForUpdateInfoAsync(token).ConfigureAwait(false);
                return await (await deviceConnection.Peripheral.GetServicesAsync(token).ConfigureAwait(false))
                    .ReadFirmwareUpdateServiceCharacteristicsAsync(logger, token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger.LogError(ex,
                    $"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(ReadBleFirmwareUpdateServiceAsync)} Unable to read device firmware update service via ble!");
            }

            return null;
        }

        /// <summary>
        /// Builds a two-sided request from the versions and production serials read over BLE, and
        /// then looks for an update.
        /// </summary>
        private FirmwareUpdateInfoResult? CheckCombiDeviceFirmwareUpdateAvailability(
            DeviceLineFirmwareUpdateInfo? localModeDeviceLineFirmwareUpdateInfo,
            FirmwareUpdateType? firmwareUpdateType,
            BleFirmwareUpdateInformation? bleFirmwareUpdateInformation)
        {
            var controllerFwVersion = bleFirmwareUpdateInformation?.GetControllerVersion();
            var controllerProdNum = bleFirmwareUpdateInformation?.GetControllerProductionSerial();
            // The mismatch flag is true only when BLE data exists and the controller's reported
            // versions differ; without data it is false.
            var controllerChipVersionMismatch = bleFirmwareUpdateInformation != null &&
                                                !bleFirmwareUpdateInformation.AreControllerVersionsEqual();

            var acquisitionFwVersion = bleFirmwareUpdateInformation?.GetAcquisitionDeviceVersion();
            var acquisitionProductNum = bleFirmwareUpdateInformation?.GetAcquisitionDeviceProductionSerial();
            var acquisitionChipVersionMismatch = bleFirmwareUpdateInformation != null &&
                                                 !bleFirmwareUpdateInformation.AreAcquisitionVersionsEqual();

            // Gives up only when neither side has both a production serial and a version. One
            // usable side is enough to continue, and the other side's request then carries nulls.
            if ((controllerProdNum == null || controllerFwVersion == null)
                && (acquisitionProductNum == null || acquisitionFwVersion == null)
            )
            {
                logger.LogError(
                    $"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(CheckCombiDeviceFirmwareUpdateAvailability)} Unable to check firmware availability - parameters are null.");
                return null;
            }

            FirmwareUpdateInfoResult? firmwareUpdateResult = null;

            var controllerInfoRequest = new SingleDeviceFirmwareUpdateInfoRequest(
                controllerFwVersion, controllerProdNum, controllerChipVersionMismatch);
            var acquisitionDeviceInfoRequest = new SingleDeviceFirmwareUpdateInfoRequest(
                acquisitionFwVersion, acquisitionProductNum, acquisitionChipVersionMismatch);

            var firmwareUpdateInfoRequest =
                new FirmwareUpdateInfoRequest(controllerInfoRequest, acquisitionDeviceInfoRequest);

            // For the Minimal type the minimal selection is tried first. For any other type
            // firmwareUpdateResult stays null here, so the latest-update check below always runs.
            if (firmwareUpdateType == FirmwareUpdateType.Minimal)
            {
                firmwareUpdateResult = CheckCombiDeviceFirmwareUpdateInformationForMinimalUpdate(
                    localModeDeviceLineFirmwareUpdateInfo, firmwareUpdateInfoRequest);
            }

            // Falls back to the latest-update selection when the minimal selection found nothing
            // to install.
            if (firmwareUpdateResult == null || !firmwareUpdateResult.IsAnyFirmwareUpdateAvailable())
            {
                firmwareUpdateResult = CheckFirmwareUpdateInformationForLatestUpdates(
                    localModeDeviceLineFirmwareUpdateInfo, firmwareUpdateInfoRequest);
            }

            return firmwareUpdateResult;
        }

        /// <summary>
        /// Gateway controllers have no acquisition side, so only the controller's version, serial
        /// and mismatch flag are read, and both the version and the serial must be present.
        /// </summary>
        private FirmwareUpdateInfoResult? CheckStandaloneControllerDeviceFirmwareUpdateAvailability(
            DevLineFwUpdateInfoStandalone? devLineFwUpdateInfoStandalone,
            BleFirmwareUpdateInformation? bleFirmwareUpdateInformation)
        {
            var controllerFwVersion = bleFirmwareUpdateInformation?.GetControllerVersion();
            var controllerProdNum = bleFirmwareUpdateInformation?.GetControllerProductionSerial();
            var controllerChipVersionMismatch = bleFirmwareUpdateInformation != null &&
                                                !bleFirmwareUpdateInformation.AreControllerVersionsEqual();

            if (controllerProdNum == null || controllerFwVersion == null)
            {
                logger.LogError(
                    $"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(CheckStandaloneControllerDeviceFirmwareUpdateAvailability)} Unable to check firmware availability - parameters are null.");
                return null;
            }

            var controllerInfoRequest = new SingleDeviceFirmwareUpdateInfoRequest(
                controllerFwVersion, controllerProdNum, controllerChipVersionMismatch);

            return CheckStandaloneDeviceFirmwareUpdateInformation(devLineFwUpdateInfoStandalone, controllerInfoRequest);
        }

        /// <summary>
        /// Validates the inputs and then retries the transfer until it returns a state or the token
        /// is cancelled. Each failure is logged, the connection is dropped, and the next attempt
        /// starts after a one-second pause.
        /// </summary>
        public async Task<UpdateState> TransferFirmwareUpdateAsync(BleFirmwareUpdateProperties firmwareUpdateProperties,
            DeviceLine deviceLine,
            DeviceUnitType deviceUnitType, IDeviceConnection deviceConnection,
            Stream? stream, CancellationToken token = default)
        {
            if (deviceConnection == null)
            {
                logger.LogError($"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(TransferFirmwareUpdateAsync)} Unable to get device connection.");
                throw new BleUpdateException($"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(TransferFirmwareUpdateAsync)} Unable to get device connection.");
            }
            
            if (stream == null)
            {
                logger.LogError($"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(TransferFirmwareUpdateAsync)} Unable to read firmware cache.");
                throw new BleUpdateException($"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(TransferFirmwareUpdateAsync)} Unable to read firmware cache.");
            }

            // Any exception, not only a BLE error, leads to a new attempt, so only cancellation
            // ends an endless failure loop.
            while (!token.IsCancellationRequested)
            {
                try
                {
                    return await TransferFirmwareUpdateCoreAsync(firmwareUpdateProperties, deviceConnection, stream, token).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"TransferFirmwareUpdate failed - reconnect");
                    // Disconnecting before the retry leaves the next attempt to connect again.
                    await deviceConnection.DisconnectAsync().ConfigureAwait(false);
                    // Cancelling during this pause throws from Task.Delay and ends the loop at
                    // once.
                    await Task.Delay(1000, token).ConfigureAwait(false);
                }
            }
            // Cancellation between attempts surfaces as an OperationCanceledException rather than
            // as a return value.
            token.ThrowIfCancellationRequested();
            return UpdateState.OtherError;
        }
        
        /// <summary>
        /// Repeats the argument checks because it can also be reached on each retry. It then
        /// registers a fresh controller for the position and runs the transfer, passing the event
        /// aggregator so the controller can publish its events.
        /// </summary>
        private async Task<UpdateState> TransferFirmwareUpdateCoreAsync(BleFirmwareUpdateProperties firmwareUpdateProperties, IDeviceConnection deviceConnection,
            Stream? stream, CancellationToken token = default)
        {
            if (deviceConnection == null)
            {
                logger.LogError(
                    $"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(TransferFirmwareUpdateAsync)} Unable to get device connection.");
                throw new BleUpdateException(
                    $"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(TransferFirmwareUpdateAsync)} Unable to get device connection.");
            }

            if (stream == null)
            {
                logger.LogError(
                    $"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(TransferFirmwareUpdateAsync)} Unable to read firmware cache.");
                throw new BleUpdateException(
                    $"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(TransferFirmwareUpdateAsync)} Unable to read firmware cache.");
            }

            // Dictionary.Add throws on an existing key, so the previous controller for this
            // position is removed first; each retry therefore replaces the controller from the
            // failed attempt.
            firmwareControllers.Remove((int)firmwareUpdateProperties.Position);
            var controller = new FirmwareUpdateController(firmwareUpdateProperties, deviceConnection, stream, loggerFactory);
            // Registered before the transfer starts, so a later
            // AuthorizeOrRestartFirmwareUpdateAsync for this position finds this controller.
            firmwareControllers.Add((int) firmwareUpdateProperties.Position, controller);
            logger.LogInformation($"{Tag}.{nameof(AddToRestartList)} Added {firmwareUpdateProperties.ProductionSerial} at position {firmwareUpdateProperties.Position} to authorize list.");

            return await controller.TransferFirmwareUpdateAsync(eventAggregator, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Registers a device that gets no image but must be restarted later through
        /// AuthorizeOrRestartFirmwareUpdateAsync. A null connection is logged and thrown as
        /// BleUpdateException.
        /// </summary>
        public void AddToRestartList(BleFirmwareUpdateProperties firmwareUpdateProperties, IDeviceConnection deviceConnection)
        {
            if (deviceConnection == null)
            {
                logger.LogError(
                    $"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(AddToRestartList)} Unable to get device connection.");
                throw new BleUpdateException(
                    $"{nameof(FirmwareUpdateFromMobileDeviceService)}.{nameof(AddToRestartList)} Unable to get device connection.");
            }

            // Same replacement rule per position for devices that only need a restart; a transfer
            // of an earlier run for the position is dropped too, as it would be authorized first.
            firmwareControllers.Remove((int) firmwareUpdateProperties.Position);
            firmwareControllersForRestart.Remove((int) firmwareUpdateProperties.Position);

            // This controller is created without a firmware stream; it is only used for
            // RestartDeviceAsync.
            var controller = new FirmwareUpdateController(firmwareUpdateProperties, deviceConnection, loggerFactory);
            firmwareControllersForRestart.Add((int) firmwareUpdateProperties.Position, controller);
            logger.LogInformation($"{Tag}.{nameof(AddToRestartList)} Added {firmwareUpdateProperties.ProductionSerial} at position {firmwareUpdateProperties.Position} to restart list.");
        }

        /// <summary>
        /// The transfer dictionary is checked before the restart list, so a transferred image is
        /// authorized rather than the device restarted. A position in neither dictionary yields
        /// InsufficientAuthorization without contacting a device. Entries are not removed here, so
        /// calling again for the same position reuses the same controller.
        /// </summary>
        public async Task<UpdateState> AuthorizeOrRestartFirmwareUpdateAsync(int position, CancellationToken token = default)
        {
            if (firmwareControllers.ContainsKey(position))
            {
                return await firmwareControllers.GetValueOrDefault(position).AuthorizeFirmwareUpdateAsync(token).ConfigureAwait(false);
            }

            if (firmwareControllersForRestart.ContainsKey(position))
            {
                return await firmwareControllersForRestart.GetValueOrDefault(position).RestartDeviceAsync(token).ConfigureAwait(false);
            }

            return UpdateState.InsufficientAuthorization;
        }

        /// <summary>
        /// The controller type read over BLE decides the path. A gateway controller is treated as a
        /// standalone device, where firmwareUpdateType is ignored; any other controller type uses
        /// the combined index and honours the update type.
        /// </summary>
        public async Task<FirmwareUpdateInfoResult?> CheckFirmwareUpdateAvailabilityAsync(
            BleFirmwareUpdateInformation bleFirmwareUpdateInformation, FirmwareUpdateType firmwareUpdateType,
            CancellationToken token = default)
        {
            var acquisitionDeviceType = bleFirmwareUpdateInformation.GetAcquisitionDeviceDeviceType();
            var controllerDeviceType = bleFirmwareUpdateInformation.GetControllerDeviceType();
            if (DeviceTypeHelper.IsGateway(controllerDeviceType))
            {
                var devLineFwUpdateInfoStandalone = await LoadStandaloneDeviceFirmwareUpdateInfoFromIndexFileAsync(acquisitionDeviceType, controllerDeviceType, token).ConfigureAwait(true);
                return CheckStandaloneControllerDeviceFirmwareUpdateAvailability(devLineFwUpdateInfoStandalone,bleFirmwareUpdateInformation);
            }

            var localModeDeviceLineFirmwareUpdateInfo = await LoadCombiDeviceFirmwareUpdateInfoFromIndexFileAsync(acquisitionDeviceType, controllerDeviceType, token: token).ConfigureAwait(true);
            return CheckCombiDeviceFirmwareUpdateAvailability(localModeDeviceLineFirmwareUpdateInfo, firmwareUpdateType, bleFirmwareUpdateInformation);
        }

        /// <summary>
        /// Resolves the blob URI from the configured account management URI and both device types,
        /// downloads the index and deserializes it with Newtonsoft.Json. It returns null when the
        /// file is missing or unreachable, or when its recorded types do not match.
        /// </summary>
        private async Task<DeviceLineFirmwareUpdateInfo?> LoadCombiDeviceFirmwareUpdateInfoFromIndexFileAsync(DeviceTypeEnum acquisitionType, DeviceTypeEnum controllerType, CancellationToken token = default)
        {
            var blobStorageUri = FwRolloutDbPathHelper.GetBlobStorageUri(dataAccessConfiguration.AccountManagementUri, acquisitionType, controllerType);

            var indexFileContent = await DownloadIndexFileAsync(blobStorageUri, token).ConfigureAwait(false);

            if (indexFileContent == null)
            {
                logger.LogError($"Unable to load fw update index file for device type(s) [acquisition: {acquisitionType}; controller: {controllerType}] from blob storage [{blobStorageUri}] - does the file exist?");
                return null;
            }

            // Text that deserializes to null also ends in null, because the sanity check rejects a
            // null object.
            var updateInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceLineFirmwareUpdateInfo>(indexFileContent);

            if (!SanityCheckCombiDeviceFirmwareUpdateInformation(updateInfo, acquisitionType, controllerType))
            {
                return null;
            }

            return updateInfo;
        }

        /// <summary>
        /// Same pipeline as the combined loader, but the text is deserialized into the standalone
        /// model and validated against its single DbType.
        /// </summary>
        private async Task<DevLineFwUpdateInfoStandalone?> LoadStandaloneDeviceFirmwareUpdateInfoFromIndexFileAsync(DeviceTypeEnum acquisitionType, DeviceTypeEnum controllerType, CancellationToken token = default)
        {
            var blobStorageUri = FwRolloutDbPathHelper.GetBlobStorageUri(dataAccessConfiguration.AccountManagementUri, acquisitionType, controllerType);

            var indexFileContent = await DownloadIndexFileAsync(blobStorageUri, token).ConfigureAwait(false);

            if (indexFileContent == null)
            {
                logger.LogError($"Unable to load fw update index file for device type(s) [acquisition: {acquisitionType}; controller: {controllerType}] from blob storage [{blobStorageUri}] - does the file exist?");
                return null;
            }

            var updateInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<DevLineFwUpdateInfoStandalone>(indexFileContent);

            // A DbType differing from either specified type makes the standalone path report no
            // index, and CheckStandaloneControllerDeviceFirmwareUpdateAvailability then finds no
            // firmware.
            if (!SanityCheckStandaloneDeviceFirmwareUpdateInformation(updateInfo, acquisitionType, controllerType))
            {
                return null;
            }

            return updateInfo;
        }
    }
}
