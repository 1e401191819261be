/*
 * Runs the follow-up work after a device replacement. It first deletes parts of the old
 * combination that are no longer used. It then pushes device rules to the controller and, for each
 * fingerprint reader, applies the sensor rotation/flip and standby brightness carried in that
 * device's ReplacementInfo. Each apply step fetches fresh device details, acts only if its
 * ReplacementInfo flag is still false and the firmware supports the command, then writes that flag
 * back as true through UpdateDeviceReplacementInfoAsync. Devices already marked are skipped on
 * later runs. DoPostReplacementActionsAsync is the full path for one replacement, and
 * ApplyAllPostReplacementActionAsync reruns the apply steps for every device of the current
 * system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Mobile.Core.Alexa;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.EncryptedCommands;
using callerio.biOnyx.Mobile.Core.SessionStorage;
using callerio.biOnyx.Mobile.FormsServices.DeviceDelete;
using callerio.biOnyx.Shared.Easemate;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.Extensions;
using static callerio.biOnyx.Shared.Device.DeviceTypeHelper;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Constants;

namespace callerio.biOnyx.Mobile.FormsServices.DeviceReplacement
{
    public class DeviceReplacementService : IDeviceReplacementService
    {
        /// <summary>
        /// Suffix of the session key; the full key is the device id, "_" and this text, so each
        /// device has its own entry.
        /// </summary>
        private const string StandbyBrightnessSliderStorageKey = "StandbyBrightnessSliderValue";
        /// <summary>
        /// A replacement standby brightness equal to this value is not sent to the device at all.
        /// </summary>
        private const uint DefaultStandbyBrightness = 50u;
        /// <summary>
        /// Offset added to the standby brightness to get the brightness for the not-signaling
        /// state, capped at MaxBrightness.
        /// </summary>
        private const uint GenerateDefaultBrightnessSum = 25u;
        private const uint MaxBrightness = 100u;
        private const SignalingState GenerateBrightnessSignalState = SignalingState.NotSignaling;

        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IServiceClientProvider<IEncryptedCommandsServiceClient> encryptedCommandsProvider;
        private readonly IDeviceRulesServiceClient deviceRulesServiceClient;
        private readonly IDeviceDeleteService deviceDeleteService;
        private readonly ISessionStorageService sessionStorageService;
        private readonly ILogger<DeviceReplacementService> logger;

        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;
        private IEncryptedCommandsServiceClient EncryptedCommands => encryptedCommandsProvider.ServiceClient;

        public DeviceReplacementService(IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
                                         IDeviceRulesServiceClient deviceRulesClient,
                                         IDeviceDeleteService deviceDeleteService,
                                         IServiceClientProvider<IEncryptedCommandsServiceClient> encryptedCommandsProvider,
                                         ISessionStorageService sessionStorageService,
                                         ILogger<DeviceReplacementService> logger)
        {
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            deviceRulesServiceClient = deviceRulesClient ?? throw new ArgumentNullException(nameof(deviceRulesClient));
            this.deviceDeleteService = deviceDeleteService ?? throw new ArgumentNullException(nameof(deviceDeleteService));
            this.encryptedCommandsProvider = encryptedCommandsProvider ?? throw new ArgumentNullException(nameof(encryptedCommandsProvider));
            this.sessionStorageService = sessionStorageService ?? throw new ArgumentNullException(nameof(sessionStorageService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// All controller ids get their rules first, then every fingerprint id from the same
        /// overview gets rotation and then signal settings. The per-device flags keep
        /// already-finished steps from being repeated. Exceptions are not caught here.
        /// </summary>
        public async Task ApplyAllPostReplacementActionAsync()
        {
            var devices = await DeviceClient.GetDeviceOverviewForCurrentSystemAsync().ConfigureAwait(true);
            var controllerIds = devices.GetControllerIds();
            foreach (var controllerId in controllerIds)
            {
                await UpdateDeviceRulesAsync(controllerId).ConfigureAwait(true);
            }

            var fingerPrintDevices = devices.GetFingerprintIds();

            await ApplySensorImageRotationAsync(fingerPrintDevices).ConfigureAwait(true);
            await ApplySignalInfoAsync(fingerPrintDevices).ConfigureAwait(true);
        }

        /// <summary>
        /// Only the primary device gets the rule update; the listed secondary devices get rotation
        /// and signal settings, in that order.
        /// </summary>
        public async Task ApplyPostReplacementActionAsync(string deviceId, IEnumerable<string> secondaryDevices)
        {
            await UpdateDeviceRulesAsync(deviceId).ConfigureAwait(true);
            await ApplySensorImageRotationAsync(secondaryDevices).ConfigureAwait(true);
            await ApplySignalInfoAsync(secondaryDevices).ConfigureAwait(true);
        }

        public async Task DoPostReplacementActionsAsync(ReplaceCombinationDeviceDTO replaceDeviceDTO)
        {
            try
            {
                // The old parts are deleted first, so the rules pushed below go to the controllers the system
                // keeps, not to the replaced one. Failures of single deletes are logged inside.
                await DeleteUnusedDevicesAsync(replaceDeviceDTO).ConfigureAwait(true);

                // Every serial number in the new combination except the primary is treated as a
                // fingerprint reader here. For example, a primary P with serials P, F1, F3 yields
                // F1 and F3.
                var fingerPrintIds = replaceDeviceDTO.CreateDeviceDTOs.Where(d => d.SerialNumber != replaceDeviceDTO.PrimaryDeviceId).Select(d => d.SerialNumber);
                await ApplyPostReplacementActionAsync(replaceDeviceDTO.PrimaryDeviceId, fingerPrintIds).ConfigureAwait(true);
                // Runs after the per-device rule pushes and updates the rules shared document for
                // the whole current system.
                await deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                // Any exception stops the remaining steps and is only logged, so the caller never
                // sees a failure.
                logger.LogError(e, "Cannot apply post replacement actions");
            }
        }

        /// <summary>
        /// Builds the list of ids to drop by comparing the old and new combination. The old primary
        /// is listed if the primary id changed, and each old fingerprint is listed if its serial is
        /// missing among the new fingerprints. Only devices whose type is a fingerprint are
        /// compared.
        /// </summary>
        private async Task DeleteUnusedDevicesAsync(ReplaceCombinationDeviceDTO dto)
        {
            bool primaryMustBeDeleted = false;
            bool secondaryMustBeDeleted = false;
            List<string> deviceIdToDelete = new List<string>();

            if (dto.OldPrimaryDeviceId != dto.PrimaryDeviceId)
            {
                primaryMustBeDeleted = true;
                deviceIdToDelete.Add(dto.OldPrimaryDeviceId);
            }
            else
            {
                logger.LogInformation($"DeleteUnusedDevicesAsync: Do not need to delete primary device  [{dto.OldPrimaryDeviceId}].");
            }

            var newFingerprints = dto.CreateDeviceDTOs.Where(d => d.DeviceType.IsFingerprint()).ToList();
            var oldFingerprints = dto.OldCreateDeviceDTOs.Where(d => d.DeviceType.IsFingerprint()).ToList();

            foreach (var oldDevice in oldFingerprints)
            {
                var onNew = newFingerprints.Find(d => d.SerialNumber == oldDevice.SerialNumber);
                if (null == onNew)
                {
                    secondaryMustBeDeleted = true;
                    deviceIdToDelete.Add(oldDevice.SerialNumber);
                }
                else
                {
                    logger.LogInformation($"DeleteUnusedDevicesAsync: Do not need to delete secondary device [{oldDevice.SerialNumber}].");
                }
            }

            // Example: old primary A with fingerprints F1 and F2, new primary B with F1 and F3.
            // This lists A and F2 and sets both flags, so one force delete of A runs and F2 gets
            // no single delete. If only F2 had gone and A stayed, DeleteSingleDeviceAsync(F2)
            // would run instead.
            if (primaryMustBeDeleted && secondaryMustBeDeleted)
            {
                try
                {
                    await deviceDeleteService.ForceDeleteDeviceAsync(dto.OldPrimaryDeviceId).ConfigureAwait(true);
                }
                catch (Exception e)
                {
                    logger.LogError(e, $"DeleteUnusedDevicesAsync: Cannot delete primary device [{dto.OldPrimaryDeviceId}].");
                }
            }
            else
            {
                // Each single delete has its own try/catch, so one failure is logged and the rest
                // still run. The returned DeleteDeviceResult is not checked.
                foreach (var device in deviceIdToDelete)
                {
                    try
                    {
                        await deviceDeleteService.DeleteSingleDeviceAsync(device).ConfigureAwait(true);
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e, $"DeleteUnusedDevicesAsync: Cannot delete device [{device}].");
                    }
                }
            }
        }

        /// <summary>
        /// The command is sent only if the firmware supports the get-status command,
        /// ReplacementInfo exists, rotation is not yet marked applied and the stored value is not
        /// Rotate0. One details request is made per device.
        /// </summary>
        private async Task ApplySensorImageRotationAsync(IEnumerable<string> secondaryDevices)
        {
            foreach (var secondaryDevice in secondaryDevices)
            {
                var deviceDetails = await DeviceClient.GetDeviceDetailsAsync(secondaryDevice).ConfigureAwait(true);
                if (deviceDetails.FirmwareAppApiVersion.SupportsGetStatusCommand() &&
                    deviceDetails.ReplacementInfo is not null
                    && !deviceDetails.ReplacementInfo.FlipRoationApplied &&
                    deviceDetails.ReplacementInfo.ImageFlipRotation != ImageFlipRotation.Rotate0)
                {
                    await EncryptedCommands.SetSensorRotationAndFlipAsync(DeviceClient, secondaryDevice,
                        deviceDetails.ReplacementInfo.ImageFlipRotation).ConfigureAwait(true);
                    // Marks rotation applied while keeping the rule and signal flags as read. If
                    // the command throws, this update is skipped and the flag stays false.
                    await DeviceClient
                        .UpdateDeviceReplacementInfoAsync(
                            UpdateReplacementInfoDTO.Create(secondaryDevice,
                                deviceDetails.ReplacementInfo.RuleSetApplied,
                                true, deviceDetails.ReplacementInfo.SignalInfoApplied)).ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Runs only if the firmware supports signaling changes, ReplacementInfo exists, signal
        /// info is not yet applied and the standby brightness differs from 50. Example: standby 30
        /// sends 30 for Standby, then 55 for NotSignaling.
        /// </summary>
        private async Task ApplySignalInfoAsync(IEnumerable<string> secondaryDevices)
        {
            foreach (var secondaryDevice in secondaryDevices)
            {
                var deviceDetails = await DeviceClient.GetDeviceDetailsAsync(secondaryDevice).ConfigureAwait(true);
                if (deviceDetails.FirmwareAppApiVersion.SupportsSignalingChanges() &&
                    deviceDetails.ReplacementInfo != null
                    && !deviceDetails.ReplacementInfo.SignalInfoApplied &&
                    DefaultStandbyBrightness != deviceDetails.ReplacementInfo.StandbyBrightness)
                {
                    var settingResult = await EncryptedCommands.SetSignalizationSettingAsync(DeviceClient,
                        deviceDetails.Id, SignalingState.Standby,
                        deviceDetails.ReplacementInfo.StandbyBrightness).ConfigureAwait(true);

                    await EncryptedCommands.SetSignalizationSettingAsync(DeviceClient, deviceDetails.Id,
                        GenerateBrightnessSignalState,
                        GenerateDefaultBrightnessFromStandbyBrightness(deviceDetails.ReplacementInfo.StandbyBrightness)).ConfigureAwait(true);

                    //Store replacement set value in SessionStorage for avoid unnecessery set command on standby brightness slider apply
                    if (settingResult)
                    {
                        StoreStandbyBrightnessSliderValueInSessionStorage(deviceDetails.Id,
                            deviceDetails.ReplacementInfo.StandbyBrightness);
                    }

                    // The signal flag is set to true even if the standby command returned false.
                    // In that case only the session value is skipped.
                    await DeviceClient
                        .UpdateDeviceReplacementInfoAsync(
                            UpdateReplacementInfoDTO.Create(secondaryDevice,
                                deviceDetails.ReplacementInfo.RuleSetApplied,
                                deviceDetails.ReplacementInfo.FlipRoationApplied, true)).ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Adds 25 and caps the result at 100. For example, 60 gives 85 and 90 gives 100 instead of
        /// 115.
        /// </summary>
        private static uint GenerateDefaultBrightnessFromStandbyBrightness(uint standbyBrightness)
        {
            return Math.Min(standbyBrightness + GenerateDefaultBrightnessSum,
                MaxBrightness);
        }

        private void StoreStandbyBrightnessSliderValueInSessionStorage(string deviceId, uint brightness)
        {
            // The brightness is stored as a boxed object under a key such as
            // "<deviceId>_StandbyBrightnessSliderValue".
            sessionStorageService.Set(deviceId + "_" + StandbyBrightnessSliderStorageKey, (object)brightness);
        }

        /// <summary>
        /// Pushes the rules document only when ReplacementInfo exists, rules are not yet applied
        /// and the firmware needs the encrypted rules sync command. It then marks rules applied and
        /// keeps the rotation and signal flags as read.
        /// </summary>
        private async Task UpdateDeviceRulesAsync(string deviceId)
        {
            var deviceDetails = await DeviceClient.GetDeviceDetailsAsync(deviceId).ConfigureAwait(true);

            if (deviceDetails.ReplacementInfo is not null
                && !deviceDetails.ReplacementInfo.RuleSetApplied
                && deviceDetails.FirmwareAppApiVersion.RequiresEncryptedDeviceRulesSyncCommand())
            {
                await deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentByDeviceIdAsync(deviceId).ConfigureAwait(true);
                await DeviceClient
                    .UpdateDeviceReplacementInfoAsync(UpdateReplacementInfoDTO.Create(deviceId, true, deviceDetails.ReplacementInfo.FlipRoationApplied, deviceDetails.ReplacementInfo.SignalInfoApplied)).ConfigureAwait(true);
            }
        }
    }
}
