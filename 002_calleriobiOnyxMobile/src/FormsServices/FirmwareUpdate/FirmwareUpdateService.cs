using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetLocalModeUpdateState;
using callerio.biOnyx.Device.DeviceCommunication.Exceptions;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Device;
using callerio.biOnyx.Mobile.Core.Exceptions;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.Services;
using callerio.biOnyx.Mobile.FormsServices.GlobalApplication;
using callerio.biOnyx.Mobile.FormsServices.GlobalCommands;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models;
using callerio.biOnyx.Shared.Models.DTO.FirmwareUpdate;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Mobile.FormsServices.Integrity;

using BlePairingException = callerio.biOnyx.Device.DeviceCommunication.Exceptions.BlePairingException;


using callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan;

namespace callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate
{
    /// <summary>
    /// How far an update should go; Minimal is the default because it has the value zero.
    /// </summary>
    public enum FirmwareUpdateType
    {
        Minimal,
        Full,
        BleUpdate,
        BleEmergencyUpdate
    }

    /// <summary>
    /// Downloads, transfers and authorizes firmware updates over BLE.
    /// </summary>
    public interface IFirmwareUpdateFromMobileDeviceService
    {
        FirmwareUpdateInfoResult CheckFirmwareUpdateInformationForLatestUpdates
            (DeviceLineFirmwareUpdateInfo updateInfo, FirmwareUpdateInfoRequest firmwareUpdateInfoRequest);

        /// <summary>
        /// For combination devices, and only for the minimal update.
        /// </summary>
        FirmwareUpdateInfoResult CheckCombiDeviceFirmwareUpdateInformationForMinimalUpdate
        (DeviceLineFirmwareUpdateInfo updateInfo, FirmwareUpdateInfoRequest firmwareUpdateInfoRequest);

        /// <summary>
        /// The three type values select the cache entry, and the URI gives the source of the image.
        /// </summary>
        Task<Stream> GetFirmwareImageAsync(DeviceUnitType deviceUnitType,
            DeviceTypeEnum acquisitionType, DeviceTypeEnum controllerType,Uri firmwareImageUri, CancellationToken token = default);

        // conventional services
        Task<BleFirmwareUpdateInformation> ReadBleFirmwareUpdateServiceAsync(IDeviceConnection deviceConnection, CancellationToken token = default);

        /// <summary>
        /// Check the state of an ongoing firmware update process.
        /// </summary>
        /// <param name="firmwareUpdateProperties">Predefined update instructions. Parameters should reflect the current operation.</param>
        /// <param name="deviceLine">Device line of the device being updated.</param>
        /// <param name="deviceUnitType">Sub-Unit type of the device being updated.</param>
        /// <param name="deviceConnection"></param>
        /// <param name="stream">MCU Firmware Image Stream.</param>
        /// <param name="token">Cancellation Token.</param>
        /// <returns></returns>
        /// <exception cref="OperationCanceledException">Firmware update was cancelled.</exception>
        Task<UpdateState> TransferFirmwareUpdateAsync
        (
            // predefined
            BleFirmwareUpdateProperties firmwareUpdateProperties, DeviceLine deviceLine, DeviceUnitType deviceUnitType,
            // connection
            IDeviceConnection deviceConnection, Stream stream, CancellationToken token = default);

        /// <summary>
        /// Invalidates any existing firmware update pipeline.
        /// </summary>
        void AddToRestartList(BleFirmwareUpdateProperties firmwareUpdateProperties, IDeviceConnection deviceConnection);

        /// <summary>
        /// Authorize firmware update or trigger a restart if any error occurred.
        /// </summary>
        /// <returns>Result indicates whether authorize firmware update should continue with selected device or overall firmware update should be cancelled.</returns>
        Task<UpdateState> AuthorizeOrRestartFirmwareUpdateAsync(int position, CancellationToken token = default);

        /// <summary>
        /// Search BLE Service for CALLERIO firmware update context data, compose info request, load local firmware image snapshot and
        /// request for the latest firmware image.
        /// </summary>
        /// <returns>Complete Firmware Update Information for UI.</returns>
        /// <exception cref="BleNotFoundException">Firmware update context for BLE CALLERIO devices was not found.</exception>
        /// <exception cref="BlePairingException">No operational BLE connection was established.</exception>
        /// <exception cref="OperationCanceledException">Operation not completed in time. Firmware update context for BLE CALLERIO devices was not found or no operational BLE connection was established.</exception>
        Task<FirmwareUpdateInfoResult> CheckFirmwareUpdateAvailabilityAsync(BleFirmwareUpdateInformation bleFirmwareUpdateInformation, FirmwareUpdateType firmwareUpdateType, CancellationToken token = default);
    }
}
