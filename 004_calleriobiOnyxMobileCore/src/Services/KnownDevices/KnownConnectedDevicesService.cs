/*
 * Keeps one default device and a list of known connected devices in preference storage under the
 * keys "LocalModeDefaultDevice" and "LocalModeKnownConnectedDevices", so both survive between app
 * sessions. Only devices that DeviceTypeHelper reports as controllers are stored, and the set
 * overloads pick the single controller out of a set and pass it to the single-device methods.
 * Every write is followed by a read-back through the same storage, and the bool result reflects
 * what was read back rather than the write call. Known devices are matched by Id, and adding skips
 * an Id already present, so a list written here holds at most one entry per Id.
 */
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace callerio.biOnyx.Mobile.Core.Services.KnownDevices
{
    using Device = callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Device;
    /// <summary>
    /// Easy way to get, set and delete device for the default or known connected lists.
    /// </summary>
    public class KnownConnectedDevicesService : IKnownConnectedDevicesService
    {
        /// <summary>
        /// Signals the need for a new connection to the device
        /// </summary>
        private readonly IAppStateService appStateService;

        /// <summary>
        /// Provides the ability to store and retrieve values between app sessions
        /// </summary>
        private readonly IPreferenceStorageService preferenceStorageService;

        /// <summary>
        /// Logging
        /// </summary>
        private readonly ILogger<KnownConnectedDevicesService> logger;

        /// <summary>
        /// class constructor
        /// </summary>
        /// <param name="appStateService"></param>
        /// <param name="preferenceStorageService"></param>
        /// <param name="logger"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public KnownConnectedDevicesService(IAppStateService appStateService, IPreferenceStorageService preferenceStorageService, ILogger<KnownConnectedDevicesService> logger)
        {
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.preferenceStorageService = preferenceStorageService ?? throw new ArgumentNullException(nameof(preferenceStorageService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #region DefaultDevice

        public Device GetDefaultDevice()
        {
            // A stored device with a null, empty or whitespace Id counts as no default, so callers
            // receive either null or a device with a usable Id.
            var device = preferenceStorageService.GetPreference<Device>("LocalModeDefaultDevice");

            if (device is null || string.IsNullOrWhiteSpace(device.Id))
            {
                logger.LogDebug("No default device set!");
                return null;
            }

            logger.LogInformation("Got default device: \"" + device.Id + "\"");
            return device;
        }

        /// <inheritdoc/>
        public bool AddOrUpdateDefaultDevice(Device device)
        {
            // Non-controller devices are refused before anything is written, which leaves any
            // existing default untouched.
            if (!callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsController(device.DeviceType))
            {
                logger.LogDebug("Default device \"" + device.Id + "\" not added! Device is no Controller. Aquisition Device cannot be stored. Check passed device or use overloaded method instead");
                return false;
            }

            // Overwrites any previous default under the same key, since there is a single default
            // slot.
            preferenceStorageService.SetPreference<Device>("LocalModeDefaultDevice", device);
            // Reads the value back through GetDefaultDevice to confirm the write, so the result
            // depends on what storage returns and not on SetPreference.
            var dev = GetDefaultDevice();

            if (dev is null || string.IsNullOrEmpty(dev.Id))
            {
                logger.LogDebug("Default device \"" + device.Id + "\" not added!");
                return false;
            }

            logger.LogInformation("Set default device: \"" + dev.Id + "\"");
            return true;
        }

        /// <inheritdoc/>
        public bool AddOrUpdateDefaultDevice(ISet<Device> devices)
        {
            // For example, a set of one controller and two acquisition devices filters to one
            // controller, which is passed on. A set with two controllers, or with none, returns
            // false without writing.
            List<Device> controller = devices.Where(dev => callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsController(dev.DeviceType)).ToList();

            if (controller.Count < 1)
            {
                logger.LogDebug("Passed set has no controller! Check Set.");
                return false;
            }

            if (controller.Count > 1)
            {
                logger.LogDebug("Passed set has more than one controller! Check Set.");
                return false;
            }

            // With exactly one element left, SingleOrDefault returns that element.
            Device c = controller.SingleOrDefault();

            if (c is null)
            {
                logger.LogDebug("Passed set has a data error (controller is null)! Check Set.");
                return false;
            }

            return AddOrUpdateDefaultDevice(c);
        }

        /// <inheritdoc/>
        public bool RemoveDefaultDevice()
        {
            // The reconnect flag is cleared before the preference is removed, and it stays cleared
            // even if the read-back below shows that the removal failed.
            appStateService.ReconnectRequired = false;
            preferenceStorageService.RemovePreference("LocalModeDefaultDevice");
            // Success means the read-back finds no default. Because GetDefaultDevice treats a
            // blank Id as absent, a stored device with a blank Id also counts as removed.
            var dev = GetDefaultDevice();

            if (dev is null || string.IsNullOrEmpty(dev.Id))
            {
                logger.LogInformation("Removed default device.");
                return true;
            }
            else
            {
                logger.LogDebug("Default device \"" + dev.Id + "\" not removed!");
                return false;
            }
        }

        #endregion DefaultDevice

        #region KnownDevices

        /// <inheritdoc/>
        public IEnumerable<Device> GetKnownConnectedDevices()
        {
            var knownDevice = preferenceStorageService.GetPreference<IEnumerable<Device>>("LocalModeKnownConnectedDevices");

            // An absent stored list and an empty one both yield a new empty list, never null, so
            // the add and remove methods can call ToList without a null check.
            if (knownDevice is null || !knownDevice.Any())
            {
                logger.LogDebug("No Device in known list!");
                return new List<Device>();
            }

            logger.LogDebug("Known Device list loaded.");
            return knownDevice;
        }

        /// <inheritdoc/>
        public bool AddKnownConnectedDevice(Device device)
        {
            if (!callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsController(device.DeviceType))
            {
                logger.LogDebug("Known device \"" + device.Id + "\" not added! Device is no Controller. Aquisition Device cannot be stored. Check passed device or use overloaded method instead");
                return false;
            }

            // Works on a copy of the stored list; storage changes only when SetPreference below
            // writes the whole list back.
            var knownDevices = GetKnownConnectedDevices().ToList();

            // A device whose Id is already listed is reported as success without rewriting, so the
            // stored entry keeps its earlier values.
            if (knownDevices.Exists(d => d.Id == device.Id))
            {
                logger.LogDebug("Device \"" + device.Id + "\" was already in known list!");
                return true;
            }

            knownDevices.Add(device);
            preferenceStorageService.SetPreference("LocalModeKnownConnectedDevices", knownDevices);

            // Reloads the list from storage and checks that the Id is present, so the result
            // reflects what was persisted.
            knownDevices = GetKnownConnectedDevices().ToList();

            if (knownDevices.Exists(d => d.Id == device.Id))
            {
                logger.LogInformation("Device \"" + device.Id + "\" added to known list!");
                return true;
            }

            logger.LogDebug("Device \"" + device.Id + "\" was not added to known list!");
            return false;
        }

        /// <inheritdoc/>
        public bool AddKnownConnectedDevice(ISet<Device> devices)
        {
            List<Device> controller = devices.Where(dev => callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsController(dev.DeviceType)).ToList();

            if (controller.Count < 1)
            {
                logger.LogDebug("Passed set has no controller! Check Set.");
                return false;
            }

            if (controller.Count > 1)
            {
                logger.LogDebug("Passed set has more than one controller! Check Set.");
                return false;
            }

            Device c = controller.SingleOrDefault();

            if (c is null)
            {
                logger.LogDebug("Passed set has a data error (controller is null)! Check Set.");
                return false;
            }

            return AddKnownConnectedDevice(c);
        }

        /// <inheritdoc/>
        public bool RemoveKnownConnectedDevice(Device device)
        {
            // Removal also accepts devices whose type is NOT_SET, which lets a device known only
            // by its identifier be removed; other non-controllers are refused.
            if (!callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsController(device.DeviceType) && device.DeviceType != Shared.Device.DeviceTypeEnum.NOT_SET)
            {
                logger.LogDebug("Known device \"" + device.Id + "\" not removeable! Device is no Controller. Aquisition Device cannot be removed. Check passed device or use overloaded method instead");
                return false;
            }

            var knownDevices = GetKnownConnectedDevices().ToList();
            var result = false;

            // Matching is by Id only, so the other fields of the passed device need not equal the
            // stored entry.
            if (knownDevices.Exists(d => d.Id == device.Id))
            {
                // SingleOrDefault relies on there being at most one entry per Id, which the Id
                // check when adding keeps for lists written through this class.
                var deviceToRemove = knownDevices.SingleOrDefault(d => d.Id == device.Id);
                if (deviceToRemove != null)
                    result = knownDevices.Remove(deviceToRemove);
            }
            else
            {
                // Removing a device that is not listed counts as success, so removing it again
                // returns true.
                logger.LogDebug("Device \"" + device.Id + "\" was already removed from known list!");
                return true;
            }

            // The shortened list is written back even when result is false.
            preferenceStorageService.SetPreference("LocalModeKnownConnectedDevices", knownDevices);
            knownDevices = GetKnownConnectedDevices().ToList();

            // If the Id is still present after the read-back, the removal failed whatever result
            // holds.
            if (knownDevices.Exists(d => d.Id == device.Id))
            {
                logger.LogDebug("Device \"" + device.Id + "\" not removed from known list!");
                return false;
            }

            if (result == false)
                logger.LogDebug("Device \"" + device.Id + "\" not removed from known list!");
            else
                logger.LogInformation("Device \"" + device.Id + "\" removed from known list.");

            return result;
        }

        /// <inheritdoc/>
        public bool RemoveKnownConnectedDevice(ISet<Device> devices)
        {
            // Searches only for controllers; with no controller in the set this gives null, and
            // the method returns false.
            var controller = devices.SingleOrDefault(dev => callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsController(dev.DeviceType));

            if (controller is null)
            {
                logger.LogDebug("Passed Set has no controller or more than one controller! Check Set.");
                return false;
            }

            return RemoveKnownConnectedDevice(controller);
        }

        /// <inheritdoc/>
        public bool RemoveKnownConnectedDevice(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                logger.LogDebug("Serialnumber not valid! (null || empty)");
                return false;
            }

            // Builds a Device from the serial number so that removal can match it by Id. The match
            // succeeds only if this constructor sets Id to serialNumber, and the type check passes
            // only if its DeviceType is a controller or NOT_SET.
            var device = new Device(serialNumber);
            return RemoveKnownConnectedDevice(device);
        }

        #endregion KnownDevices
    }
}
