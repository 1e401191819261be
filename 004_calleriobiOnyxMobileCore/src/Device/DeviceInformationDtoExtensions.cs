using System.Linq;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.Device;

namespace callerio.biOnyx.Mobile.Core.Device
{
    /// <summary>
    /// Help access DeviceInformationDTO as DeviceSerialnumber.
    /// </summary>
    public static class DeviceInformationDtoExtensions
    {
        /// <summary>
        /// Parses the device serial and check for connected devices to resolve the devices used when reset or deleting device or combi.
        /// Targets resolved regarding filled-in device info type.
        /// </summary>
        /// <returns><c>true</c>, All device properly resolved, targets and secondaries.<c>false</c> otherwise.</returns>
        /// <param name="devInfoDto">Dev info dto.</param>
        /// <param name="deviceId">Device identifier.</param>
        /// <param name="targetDeviceSerial">Target device serial.</param>
        /// <param name="secondaryDeviceSerial">Secondary device serial.</param>
        public static bool ResolveDeviceIdForResetDeleteDevice(this DeviceInformationDTO devInfoDto, string deviceId, out DeviceSerialnumber targetDeviceSerial, out DeviceSerialnumber secondaryDeviceSerial)
        {
            // Both outputs start null, so every false return leaves the caller with no serials.
            targetDeviceSerial = secondaryDeviceSerial = null;

            if (string.IsNullOrEmpty(deviceId))
            {
                return false;
            }

            var devSerial = callerio.biOnyx.Shared.Device.DeviceSerialnumber.Create(deviceId, false);
            if (devSerial == null)
            {
                return false;
            }

            // With no connected devices the device stands alone and is the only target, with no
            // secondary.
            if (!devInfoDto.ConnectedDevices.Any())
            {
                targetDeviceSerial = devSerial;
                return true;
            }

            // Only the first connected device is used; any further entries are ignored.
            var connectedDevSerial = callerio.biOnyx.Shared.Device.DeviceSerialnumber.Create(devInfoDto.ConnectedDevices[0].DeviceId, false);
            if (connectedDevSerial == null)
            {
                return false;
            }

            // A controller stays the target and its connected device becomes the secondary;
            // otherwise the roles swap, so the connected device is targeted first.
            if (callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsController(devInfoDto.Type))
            {
                targetDeviceSerial = devSerial;
                secondaryDeviceSerial = connectedDevSerial;
                return true;
            }

            targetDeviceSerial = connectedDevSerial;
            secondaryDeviceSerial = devSerial;
            return true;
        }

        /// <summary>
        /// Parses the device serial and the device info dto and checks several things to resolve the actual device serial.
        /// Full device serial resolved when required.
        /// </summary>
        /// <returns><c>true</c>, for everything right.<c>false</c> otherwise.</returns>
        /// <param name="devInfoDto">Device info dto.</param>
        /// <param name="deviceId">Device identifier.</param>
        /// <param name="isCombiDevice">If set to <c>true</c> is combi device and fingerprint and controller set.<c>false</c> otherwise.</param>
        /// <param name="controllerDevice">Controller device.</param>
        /// <param name="fingerprintDevice">Fingerprint device.</param>
        public static bool ResolveToFullDeviceSerialnumber(this DeviceInformationDTO devInfoDto, string deviceId, out bool isCombiDevice, out DeviceSerialnumber controllerDevice, out DeviceSerialnumber fingerprintDevice)
        {
            // Outputs are cleared first so a false return never leaves stale serials behind.
            isCombiDevice = false;
            controllerDevice = fingerprintDevice = null;

            if (string.IsNullOrEmpty(deviceId))
            {
                return false;
            }

            var devSerial = callerio.biOnyx.Shared.Device.DeviceSerialnumber.Create(deviceId, false);
            if (devSerial == null)
            {
                return false;
            }

            // Any connected device makes this a combi; with none, exactly one of the two outputs
            // is set, chosen by the DTO type.
            isCombiDevice = devInfoDto.ConnectedDevices.Any();
            if (!isCombiDevice)
            {
                if (callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsFingerprint(devInfoDto.Type))
                {
                    fingerprintDevice = devSerial;
                }
                else
                {
                    controllerDevice = devSerial;
                }
                return true;
            }

            var connectedDevSerial = callerio.biOnyx.Shared.Device.DeviceSerialnumber.Create(devInfoDto.ConnectedDevices[0].DeviceId, false);
            if (connectedDevSerial == null)
            {
                return false;
            }

            CombiDevice combiDev;
            // CombiDevice.Create takes the fingerprint serial first, so the argument order flips
            // with the type of the device being resolved.
            if (callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsFingerprint(devInfoDto.Type))
            {
                combiDev = CombiDevice.Create(devSerial, connectedDevSerial);
                fingerprintDevice = devSerial;
            }
            else
            {
                combiDev = CombiDevice.Create(connectedDevSerial, devSerial);
            }

            // A null combi means the pair was rejected, and false is returned.
            if (combiDev == null)
            {
                return false;
            }

            // Both outputs are taken from the combi, which overwrites the fingerprint serial
            // assigned above.
            fingerprintDevice = combiDev.Fingerprint;
            controllerDevice = combiDev.Controller;
            return true;
        }
    }
}
