/*
 * Decides whether devices in the current system need a reset, and performs reset-and-delete or
 * plain delete operations on them. HandleDeviceResetRequiredAsync fetches the system's device
 * overview, asks the user to confirm, and passes each affected device to
 * ResetAndDeleteDeviceAsync. That method resolves the actual target serial and any secondary
 * serial, checks whether the firmware needs system keys, and hands the work to the delete service,
 * offering a forced delete when the reset fails. IsResetDeleteDevicePossibleAsync runs the same
 * resolution and key check without deleting anything. DeleteSingleDeviceSilentAsync applies the
 * key check to the given device alone and deletes it without dialogs. Every await uses
 * ConfigureAwait(true), so continuations that show dialogs resume on the captured context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Device;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.DeviceDelete;
using callerio.biOnyx.Mobile.FormsServices.ResetAndDeleteDevice;
using callerio.biOnyx.Shared.Constants;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.Encryption;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.FormsServices.DeviceReset
{
    /// <summary>
    /// Service for handling device reset operations.
    /// </summary>
    public class DeviceResetService : IDeviceResetService
    {
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IUserInteractionService userInteractionService;
        /// <summary>
        /// Only used to ask whether a system key exists for a device's information; no key material
        /// is read here.
        /// </summary>
        private readonly IEncryptionKeyProvider encryptionKeyFactory;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IAppStateService appStateService;
        private readonly IDeviceDeleteService deviceDeleteService;
        private readonly ILogger<DeviceResetService> logger;
        
        /// <summary>
        /// Both properties re-read the provider's ServiceClient on every access instead of caching
        /// a client in a field.
        /// </summary>
        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;
        private IUserServiceClient UserClient => this.userClientProvider.ServiceClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceResetService"/> class.
        /// </summary>
        /// <param name="deviceClientProvider">The device client provider.</param>
        /// <param name="userInteractionService">The user interaction service.</param>
        /// <param name="encryptionKeyFactory">The encryption key factory.</param>
        /// <param name="userClientProvider">The user client provider.</param>
        /// <param name="appStateService">The application state service.</param>
        /// <param name="deviceDeleteService">The device delete service.</param>
        /// <param name="logger">The logger.</param>
        public DeviceResetService(
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IUserInteractionService userInteractionService,
            IEncryptionKeyProvider encryptionKeyFactory,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IAppStateService appStateService,
            IDeviceDeleteService deviceDeleteService,
            ILogger<DeviceResetService> logger)
        {
            // Every dependency is required; a null argument fails construction immediately rather
            // than at first use.
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.encryptionKeyFactory = encryptionKeyFactory ?? throw new ArgumentNullException(nameof(encryptionKeyFactory));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.deviceDeleteService = deviceDeleteService ?? throw new ArgumentNullException(nameof(deviceDeleteService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Determines whether any device in the collection requires a reset.
        /// </summary>
        /// <param name="userDevices">The user devices collection.</param>
        /// <returns>True if at least one device requires a reset; otherwise, false.</returns>
        public bool IsDeviceResetRequired(IEnumerable<DeviceOverviewDTO> userDevices)
        {
            // Any stops at the first match and returns false for an empty collection; a null
            // collection throws. Example: statuses [Ok, ResetRequired] give true after the second
            // element.
            return userDevices.Any(d => d.SystemStatus == DeviceSystemStatus.ResetRequired);
        }

        /// <summary>
        /// Checks if device reset is required for any device in the current system.
        /// </summary>
        /// <returns>True if device reset is required; otherwise, false.</returns>
        public async Task<bool> CheckIfDeviceResetIsRequiredAsync()
        {
            // Any exception from the fetch or the dialog is logged and swallowed, so a failed
            // overview request is reported to the caller as "no reset required".
            try
            {
                var userDevices = await this.DeviceClient
                    .GetDeviceOverviewForCurrentSystemAsync(false)
                    .ConfigureAwait(true);
                
                if (this.IsDeviceResetRequired(userDevices))
                {
                    // The error dialog is awaited before returning, so the caller sees true only
                    // after the dialog task has completed.
                    await this.userInteractionService.DisplayErrorAsync(
                        Translations.DeviceResetRequiredTitle, 
                        Translations.DeviceResetRequiredErrorMessage)
                        .ConfigureAwait(true);
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Cannot get device overview for the current system.");
            }

            // Reached both when no device needs a reset and after a caught exception; the caller
            // cannot tell these apart.
            return false;
        }

        /// <summary>
        /// Handles the scenario when device reset is required and returns the reset result.
        /// </summary>
        /// <returns>The device reset result.</returns>
        public async Task<DeviceResetResult> HandleDeviceResetRequiredAsync()
        {
            // Unlike CheckIfDeviceResetIsRequiredAsync this has no try/catch, so failures here and
            // in GetDeviceDetailsAsync below propagate to the caller.
            var userDevices = await this.DeviceClient.GetDeviceOverviewForCurrentSystemAsync(false).ConfigureAwait(true);
            
            if (this.IsDeviceResetRequired(userDevices))
            {
                // A deferred query, enumerated only inside the loop after the dialog. Only the two
                // listed device types are reset. If the only ResetRequired device has another
                // type, the dialog still appears, the loop does nothing and the result is Ok.
                var affectedDevices = userDevices
                    .Where(d => d.SystemStatus == DeviceSystemStatus.ResetRequired 
                                && (d.DeviceType == DeviceTypeEnum.EltevioCloseRange || d.DeviceType == DeviceTypeEnum.EltevioLongRange));

                // A true result leads into the reset loop; any other answer falls through to the
                // DeleteDeviceFailed result below.
                var result = await this.userInteractionService.DisplayDialogAsync(
                    Translations.DeviceResetRequiredTitle, 
                    Translations.DeviceResetRequiredMessage, 
                    Translations.ResetDevice, 
                    Translations.Ok)
                    .ConfigureAwait(true);
                
                if (result)
                {
                    // Devices are processed one at a time. The loop stops at the first
                    // BackupKeyMissing and returns that device's Id, by which point earlier
                    // devices have already been handled. A DeleteDeviceFailed for one device does
                    // not stop the loop and does not change the final Ok.
                    foreach (var device in affectedDevices)
                    {
                        var deviceDetails = await this.DeviceClient
                            .GetDeviceDetailsAsync(device.Id)
                            .ConfigureAwait(true);

                        // showSuccess keeps its default of true, so a success dialog is shown once
                        // per device reset.
                        var resetResult = await this.ResetAndDeleteDeviceAsync(deviceDetails).ConfigureAwait(true);
                        
                        if (resetResult == DeviceResetResultEnum.BackupKeyMissing)
                        {
                            return new DeviceResetResult(DeviceResetResultEnum.BackupKeyMissing, device.Id);
                        }
                    }

                    return new DeviceResetResult(DeviceResetResultEnum.Ok, null);
                }

                // Declining the reset dialog is reported as DeleteDeviceFailed with no device Id.
                return new DeviceResetResult(DeviceResetResultEnum.DeleteDeviceFailed, null);
            }

            // No device in the overview had ResetRequired status, so no dialog was shown.
            return new DeviceResetResult(DeviceResetResultEnum.NoResetRequired, null);
        }

        /// <summary>
        /// Performs the reset and delete operation for a device.
        /// </summary>
        /// <param name="deviceDetails">The device details.</param>
        /// <param name="showSuccess">Whether to show success dialog.</param>
        /// <returns>The device reset result.</returns>
        public async Task<DeviceResetResultEnum> ResetAndDeleteDeviceAsync(DeviceDetailsDTO deviceDetails, bool showSuccess = true)
        {
            // msgErr is reassigned as the method moves through its stages, so the catch block
            // reports the message for the last stage reached.
            var msgErr = Translations.DeleteAndResetDeviceFailed;
            
            try
            {
                var hasSystemKeys = false;
                var appAndDeviceHaveSystemKeys = false;

                // Get device information to check if lead/combined device
                var deviceDetailsInformation = await this.DeviceClient
                    .GetDeviceInformationAsync(deviceDetails.Id, true)
                    .ConfigureAwait(true);

                // Resolves which serial the command must actually target and, when there is one, a
                // secondary serial. When no target can be resolved, the failure is logged and
                // shown with the device's name and Id, and nothing is deleted.
                if (!deviceDetailsInformation.ResolveDeviceIdForResetDeleteDevice(
                    deviceDetails.Id, out var targetDeviceSerial, out var secondaryDeviceSerial))
                {
                    msgErr = Translations.DeleteDeviceFailed;
                    string msgInf = $"{Translations.NameDeviceEntryLabel}: '{deviceDetails.Name}' [{deviceDetails.Id}]";
                    this.logger.LogError($"Error it is not possible to delete device: [{deviceDetails.Id}]");
                    await this.userInteractionService.DisplayErrorAsync(msgErr, msgInf).ConfigureAwait(true);
                    return DeviceResetResultEnum.DeleteDeviceFailed;
                }

                // The information already fetched is reused when the target is the requested
                // device; a second request is made only when resolution picked a different serial.
                var targetDeviceInfo = deviceDetailsInformation;
                if (targetDeviceSerial.Serialnumber != deviceDetails.Id)
                {
                    targetDeviceInfo = await this.DeviceClient
                        .GetDeviceInformationAsync(targetDeviceSerial.Serialnumber, true)
                        .ConfigureAwait(true);
                }

                // For legacy devices we don't need the system keys to do a deleteDevice command
                if (DeviceVersionHelper.RequiresEncryptedResetCommand((FirmwareAppApiVersion)targetDeviceInfo.FirmwareAppApiVersion))
                {
                    // The key check runs only for firmware that needs an encrypted reset command.
                    // For other firmware hasSystemKeys stays false, so the delete service is
                    // always told that keys are not available.
                    hasSystemKeys = await this.encryptionKeyFactory.HasSystemKeyForDeviceAsync(targetDeviceInfo).ConfigureAwait(true);
                    
                    if (hasSystemKeys == false)
                    {
                        // Fallback when no key is present: the user may still go ahead only when
                        // their own system is the current system. Otherwise BackupKeyMissing is
                        // returned before any delete is attempted.
                        var userDetails = await this.UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);
                        
                        // Device Owner is allowed to delete devices even if they don't have a system key 
                        if (!userDetails.OwnSystemId.Equals(this.appStateService.CurrentSystemId))
                        {
                            return DeviceResetResultEnum.BackupKeyMissing;
                        }
                    }
                }

                // Null when resolution found no secondary device; it is passed on to both the
                // normal delete and the forced delete.
                string combinedDevice = secondaryDeviceSerial?.Serialnumber;

                // Keys count as usable only when the app has a key for the device and the device
                // information also reports system keys; either one alone leaves the flag false.
                if (hasSystemKeys && targetDeviceInfo.HasSysKeys())
                {
                    appAndDeviceHaveSystemKeys = true;
                }

                // The delete service receives the target's information and serial, the combined
                // key flag and the optional secondary serial; only an Ok result counts as success.
                var result = await this.deviceDeleteService.DeleteDeviceAsync(
                    targetDeviceInfo, 
                    appAndDeviceHaveSystemKeys, 
                    targetDeviceSerial.Serialnumber, 
                    combinedDevice)
                    .ConfigureAwait(true);

                // Only an Ok result ends the method successfully; any other delete result leads to
                // the fallback dialog below.
                if (result == DeleteDeviceResult.Ok)
                {
                    if (showSuccess)
                    {
                        await this.userInteractionService.DisplayDialogAsync(
                            string.Empty, 
                            Translations.DeleteAndResetDeviceSuccess, 
                            Translations.Ok)
                            .ConfigureAwait(true);
                    }

                    return DeviceResetResultEnum.Ok;
                }

                // Try to delete device without reset
                var deleteDeviceSuccessResult = await this.userInteractionService.DisplayDialogAsync(
                    Translations.ResetDeviceFailureTitle, 
                    Translations.ResetDeviceFailureOnlyDeleteDevicePossible, 
                    Translations.Cancel, 
                    destroyButton: Translations.DeleteDevice)
                    .ConfigureAwait(true);

                // The dialog returns the label of the chosen button, so it is compared with the
                // destroy label; Cancel or any other answer skips the forced delete.
                if (deleteDeviceSuccessResult == Translations.DeleteDevice)
                {
                    // Switched before the forced delete so that a throw from it reports a delete
                    // failure rather than a combined reset-and-delete failure.
                    msgErr = Translations.DeleteDeviceFailed;
                    
                    await this.deviceDeleteService.ForceDeleteDeviceAsync(
                        targetDeviceSerial.Serialnumber, 
                        combinedDevice)
                        .ConfigureAwait(true);

                    await this.userInteractionService.DisplayDialogAsync(
                        Translations.DeleteDeviceSuccess, 
                        Translations.DeleteDeviceSuccessInfo, 
                        Translations.Ok)
                        .ConfigureAwait(true);
                }

                // Returned even after a successful forced delete, so callers treat "deleted
                // without reset" the same as a failed delete.
                return DeviceResetResultEnum.DeleteDeviceFailed;
            }
            catch (Exception ex)
            {
                // Exceptions are shown to the user with the current stage's message and the
                // exception, and are not rethrown.
                await this.userInteractionService.DisplayErrorAsync(
                    msgErr, 
                    Translations.DataAccessErrorMessage, 
                    ex)
                    .ConfigureAwait(true);
                return DeviceResetResultEnum.DeleteDeviceFailed;
            }
        }

        /// <summary>
        /// Checks if reset and delete is possible for a device.
        /// </summary>
        /// <param name="deviceId">The device ID.</param>
        /// <param name="name">The device name.</param>
        /// <returns>A task representing the async operation with result.</returns>
        public async Task<DeviceResetResultEnum> IsResetDeleteDevicePossibleAsync(string deviceId, string name)
        {
            // Runs the same resolution and key checks as ResetAndDeleteDeviceAsync, but changes
            // nothing and shows no dialog. Unlike the other methods, it rethrows after logging.
            try
            {
                var deviceDetailsInformation = await this.DeviceClient
                    .GetDeviceInformationAsync(deviceId, true)
                    .ConfigureAwait(true);

                // The secondary serial is discarded because only the target's firmware and keys
                // decide whether the operation is possible.
                if (!deviceDetailsInformation.ResolveDeviceIdForResetDeleteDevice(
                    deviceId, out var targetDeviceSerial, out _))
                {
                    this.logger.LogError($"Error it is not possible to delete device: [{deviceId}]");
                    return DeviceResetResultEnum.DeleteDeviceFailed;
                }

                var targetDeviceInfo = deviceDetailsInformation;
                if (targetDeviceSerial.Serialnumber != deviceId)
                {
                    targetDeviceInfo = await this.DeviceClient
                        .GetDeviceInformationAsync(targetDeviceSerial.Serialnumber, true)
                        .ConfigureAwait(true);
                }

                // For legacy devices we don't need the system keys to do a deleteDevice command
                if (DeviceVersionHelper.RequiresEncryptedResetCommand((FirmwareAppApiVersion)targetDeviceInfo.FirmwareAppApiVersion))
                {
                    bool hasSystemKeys = await this.encryptionKeyFactory
                        .HasSystemKeyForDeviceAsync(targetDeviceInfo)
                        .ConfigureAwait(true);
                    
                    if (hasSystemKeys == false)
                    {
                        var userDetails = await this.UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);
                        
                        // Device Owner is allowed to delete devices even if they don't have a system key 
                        if (!userDetails.OwnSystemId.Equals(this.appStateService.CurrentSystemId))
                        {
                            return DeviceResetResultEnum.BackupKeyMissing;
                        }
                    }   
                }

                // Ok means the firmware does not need an encrypted reset, the app has a key for
                // the device, or the current user owns the current system.
                return DeviceResetResultEnum.Ok;
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, $"Error it is not possible to delete device: [{deviceId}]");
                // A bare throw rethrows the original exception with its stack trace, after it has
                // been logged here.
                throw;
            }
        }

        /// <summary>
        /// Deletes a device without showing success dialogs.
        /// </summary>
        /// <param name="deviceId">The device ID.</param>
        /// <returns>A task representing the async operation with result.</returns>
        public async Task<DeviceResetResultEnum> DeleteSingleDeviceSilentAsync(string deviceId)
        {
            // Unlike the other delete paths, this does not resolve a target or secondary serial.
            // It checks the given device's own firmware and deletes only that Id.
            try
            {
                var deviceDetailsInformation = await this.DeviceClient
                    .GetDeviceInformationAsync(deviceId, true)
                    .ConfigureAwait(true);

                // For legacy devices we don't need the system keys to do a deleteDevice command
                if (DeviceVersionHelper.RequiresEncryptedResetCommand((FirmwareAppApiVersion)deviceDetailsInformation.FirmwareAppApiVersion))
                {
                    bool hasSystemKeys = await this.encryptionKeyFactory
                        .HasSystemKeyForDeviceAsync(deviceDetailsInformation)
                        .ConfigureAwait(true);

                    if (hasSystemKeys == false)
                    {
                        var userDetails = await this.UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);
                        
                        // Device Owner is allowed to delete devices even if they don't have a system key 
                        if (!userDetails.OwnSystemId.Equals(this.appStateService.CurrentSystemId))
                        {
                            return DeviceResetResultEnum.BackupKeyMissing;
                        }   
                    }       
                }

                // Only DeleteSingleDeviceAsync is used here, so there is no forced-delete fallback
                // and no dialog on either outcome.
                var result = await this.deviceDeleteService.DeleteSingleDeviceAsync(deviceId).ConfigureAwait(true);

                if (result == DeleteDeviceResult.Ok)
                {
                    return DeviceResetResultEnum.Ok;
                }

                return DeviceResetResultEnum.DeleteDeviceFailed;
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, $"Error it is not possible to delete device: [{deviceId}]");
                // Every exception, including one from the key or user lookup, is logged and
                // reported as DeleteDeviceFailed rather than rethrown.
                return DeviceResetResultEnum.DeleteDeviceFailed;
            }
        }
    }
}
