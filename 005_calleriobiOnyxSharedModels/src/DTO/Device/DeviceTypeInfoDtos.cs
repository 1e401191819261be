/*
 * Turns the production facts a device announces over BLE into device and product types.
 * DeviceTypeInfoDto maps one device's unit type, line and variant to a DeviceTypeEnum.
 * AddOnboardingDeviceTypeInfoDto pairs a primary device with an optional secondary one and derives
 * the onboarding product from the primary's line and whether a secondary is present. Its two
 * static factories build that pair either from a parsed version 2 advertisement or, for version 1,
 * by rebuilding the type facts from the onboarding type and the serial. Both factories return null
 * instead of an object without a usable primary device.
 */
using System.Linq;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    /// <summary>
    /// What a device is by production: unit type, product line, variant and flags, as its BLE
    /// advertisement tells.
    /// </summary>
    public class DeviceTypeInfoDto
    {
        /// <summary>
        /// Both factories set DeviceId and Sn to the same serial. Secondary devices built here get
        /// null for both.
        /// </summary>
        public string DeviceId { get; set; }
        public string Sn { get; set; }
        public DeviceUnitType DevUnitType { get; set; }
        public DeviceLine DevLine { get; set; }
        public DeviceVariant DevVar { get; set; }
        /// <summary>
        /// Copied raw from the advertisement's RawFlags and not interpreted here. The version 1
        /// path leaves them at 0.
        /// </summary>
        public byte DevFlags { get; set; }

        /// <summary>
        /// The device type of this unit type in this product line.
        /// </summary>
        public DeviceTypeEnum GetDeviceType()
        {
            // Any unit type other than Controller, Unknown included, takes the non-controller
            // branch. For example, an Unknown unit in the X line yields Fingerscanner.
            bool controller = DevUnitType == DeviceUnitType.Controller;
            switch (DevLine)
            {
                case DeviceLine.Xline:
                    return controller ? DeviceTypeEnum.DoorController : DeviceTypeEnum.Fingerscanner;
                case DeviceLine.Dline:
                    if (controller)
                    {
                        return DeviceTypeEnum.WallController;
                    }

                    // In the D line a non-controller is a TorredexFingerPrint only for the two
                    // Torredex variants. DevVar Callerio, for example, gives Fingerscanner.
                    return DevVar == DeviceVariant.Torredex || DevVar == DeviceVariant.torredexFingerprint
                        ? DeviceTypeEnum.TorredexFingerPrint
                        : DeviceTypeEnum.Fingerscanner;
                case DeviceLine.Sline:
                    return controller ? DeviceTypeEnum.LockController : DeviceTypeEnum.Fingerscanner;
                case DeviceLine.Gateway:
                    return DeviceTypeEnum.GATEWAY;
                // All module lines map alike: a controller gives LockController and any other unit
                // type gives ReaderController.
                case DeviceLine.Modules:
                case DeviceLine.DeviceLineBeemProfessional:
                case DeviceLine.DeviceLineBeemEssential:
                case DeviceLine.DeviceLineBeemLite:
                case DeviceLine.DeviceLineNfc:
                    return controller ? DeviceTypeEnum.LockController : DeviceTypeEnum.ReaderController;
                // Any other line, Unknown included, gives Unknown.
                default:
                    return DeviceTypeEnum.Unknown;
            }
        }

        public bool IsController()
        {
            return DevUnitType == DeviceUnitType.Controller;
        }

        /// <summary>
        /// This is not the negation of IsController: a unit of type Unknown is neither.
        /// </summary>
        public bool IsIdentificationDevice()
        {
            return DevUnitType == DeviceUnitType.Acquisition;
        }

        /// <summary>
        /// Known unit type and line, and (once set) a serial number as device id.
        /// </summary>
        public bool IsValid()
        {
            // DeviceId may be null, as it always is for secondary devices built here, so only a
            // non-null id is checked against the serial number rules.
            return DevUnitType != DeviceUnitType.Unknown &&
                   DevLine != DeviceLine.Unknown &&
                   (DeviceId == null || DeviceSerialnumber.IsValid(DeviceId, false));
        }

        public override string ToString()
        {
            return $"{{DeviceId: {DeviceId}, Sn: {Sn}, Unit: {DevUnitType}, Line: {DevLine}, Variant: {DevVar}, Flags: {DevFlags}}}";
        }
    }

    /// <summary>
    /// The production type information of a device (and the second device of a combination) found
    /// while scanning, which is stored in the cloud after onboarding.
    /// </summary>
    public class AddOnboardingDeviceTypeInfoDto
    {
        public DeviceTypeInfoDto PrimaryDevice { get; set; }
        public DeviceTypeInfoDto SecondaryDevice { get; set; }
        public DeviceOnboardingBleFlags Flags { get; set; }
        public int ApiVersion { get; set; }

        /// <summary>
        /// Each flag test masks Flags and compares the result with the flag itself, so other set
        /// bits don't matter. With Flags None, all four properties are false.
        /// </summary>
        public bool IsPrimaryDeviceWiredConnected => (Flags & DeviceOnboardingBleFlags.EthernetOnbordingCapable) == DeviceOnboardingBleFlags.EthernetOnbordingCapable;

        public bool IsBleUpdatePossible => (Flags & DeviceOnboardingBleFlags.BleUpdatePossible) == DeviceOnboardingBleFlags.BleUpdatePossible;

        public bool IsBleUpdateRequired => (Flags & DeviceOnboardingBleFlags.BleUpdateRequired) == DeviceOnboardingBleFlags.BleUpdateRequired;

        public bool IsChargeablePlusMode => (Flags & DeviceOnboardingBleFlags.ChargeablePlusMode) == DeviceOnboardingBleFlags.ChargeablePlusMode;

        public bool IsValid()
        {
            // A missing secondary is accepted, but a present one must be valid itself.
            return PrimaryDevice != null && PrimaryDevice.IsValid() && (SecondaryDevice == null || SecondaryDevice.IsValid());
        }

        /// <summary>
        /// The product the devices make up.
        /// </summary>
        public OnboardingDeviceType GetOnboardingType()
        {
            if (PrimaryDevice == null)
            {
                return OnboardingDeviceType.Unknown;
            }

            // A secondary whose unit type is Unknown counts as absent, just as
            // CreateV2OnboardingInfos drops such a secondary.
            bool hasSecondary = SecondaryDevice != null && SecondaryDevice.DevUnitType != DeviceUnitType.Unknown;
            switch (PrimaryDevice.DevLine)
            {
                case DeviceLine.Xline:
                    if (hasSecondary)
                    {
                        return PrimaryDevice.IsController() ? OnboardingDeviceType.XLineCombidFingerprint : OnboardingDeviceType.XLineCombi;
                    }

                    return PrimaryDevice.IsController() ? OnboardingDeviceType.XLineController : OnboardingDeviceType.XLineFingerprint;
                case DeviceLine.Dline:
                    // In the D line any secondary gives DLineCombidUL, whichever unit type the
                    // primary has.
                    if (hasSecondary)
                    {
                        return OnboardingDeviceType.DLineCombidUL;
                    }

                    return PrimaryDevice.IsController() ? OnboardingDeviceType.DLineController : OnboardingDeviceType.DLine;
                case DeviceLine.Sline:
                    // The S line ignores the unit type: without a secondary the result is SLineFs
                    // even when the primary is a controller.
                    return hasSecondary ? OnboardingDeviceType.SLineCombi : OnboardingDeviceType.SLineFs;
                case DeviceLine.Gateway:
                    return OnboardingDeviceType.Gateway;
                case DeviceLine.Modules:
                case DeviceLine.DeviceLineBeemProfessional:
                case DeviceLine.DeviceLineBeemEssential:
                case DeviceLine.DeviceLineBeemLite:
                case DeviceLine.DeviceLineNfc:
                    // With a secondary, a controller primary gives TypicalControllerCombined and
                    // any other primary gives InverseControllerCombined. The single-device cases
                    // below follow the same split.
                    if (hasSecondary)
                    {
                        return PrimaryDevice.IsController() ? OnboardingDeviceType.TypicalControllerCombined : OnboardingDeviceType.InverseControllerCombined;
                    }

                    return PrimaryDevice.IsController() ? OnboardingDeviceType.TypicalControllerIdCards : OnboardingDeviceType.InverseControllerIdentCards;
                default:
                    return OnboardingDeviceType.Unknown;
            }
        }

        /// <summary>
        /// From a version 2 advertisement; null when it names no primary device.
        /// </summary>
        public static AddOnboardingDeviceTypeInfoDto CreateV2OnboardingInfos(BleAdvertisementV2ParsedProps props)
        {
            // The null-conditional check returns null for a null props as well as for a missing or
            // Unknown primary.
            if (props?.PrimDev == null || props.PrimDev.UnitTyp == DeviceUnitType.Unknown)
            {
                return null;
            }

            // The serial may be null when the advertisement carries none. The primary then has a
            // null DeviceId, which still passes IsValid.
            var serial = props.Serial?.Serialnumber;
            return new AddOnboardingDeviceTypeInfoDto
            {
                Flags = props.Flags,
                ApiVersion = props.ApiVersion,
                PrimaryDevice = ToTypeInfo(props.PrimDev, serial),
                SecondaryDevice = props.SecDev == null || props.SecDev.UnitTyp == DeviceUnitType.Unknown ? null : ToTypeInfo(props.SecDev, null),
            };
        }

        /// <summary>
        /// From a version 1 advertisement, which tells only the serial number and the onboarding type;
        /// null for an unknown onboarding type or serial number.
        /// </summary>
        public static AddOnboardingDeviceTypeInfoDto CreateLegacyOnboardingInfos(OnboardingDeviceType onboardingType, bool ethernetOnboardingCapable, string serial)
        {
            // A serial for which DeviceSerialnumber.Create returns null ends the build with null,
            // and so do the None and Unknown onboarding types.
            var serialnumber = DeviceSerialnumber.Create(serial, false);
            if (serialnumber == null || onboardingType == OnboardingDeviceType.None || onboardingType == OnboardingDeviceType.Unknown)
            {
                return null;
            }

            var deviceType = onboardingType.ToDeviceType();
            // The line is found by testing X line, D line, S line and gateway in that order. Any
            // other device type falls through to Modules.
            DeviceLine line = deviceType.IsXline() ? DeviceLine.Xline : deviceType.IsDline() ? DeviceLine.Dline : deviceType.IsSline() ? DeviceLine.Sline : deviceType.IsGateway() ? DeviceLine.Gateway : DeviceLine.Modules;
            // The unit type is Acquisition for fingerprint device types and Controller otherwise.
            // The variant is always Callerio because the version 1 input carries no variant, and
            // ApiVersion stays 0.
            var result = new AddOnboardingDeviceTypeInfoDto
            {
                Flags = ethernetOnboardingCapable ? DeviceOnboardingBleFlags.EthernetOnbordingCapable : DeviceOnboardingBleFlags.None,
                PrimaryDevice = new DeviceTypeInfoDto
                {
                    DeviceId = serialnumber.Serialnumber,
                    Sn = serialnumber.Serialnumber,
                    DevUnitType = deviceType.IsFingerprint() ? DeviceUnitType.Acquisition : DeviceUnitType.Controller,
                    DevLine = line,
                    DevVar = DeviceVariant.Callerio,
                },
            };

            // Only these three onboarding types get a secondary device. It is always an
            // Acquisition unit in the same line with no id, and other combination types get no
            // secondary.
            if (new[] { OnboardingDeviceType.DLineCombidUL, OnboardingDeviceType.XLineCombidFingerprint, OnboardingDeviceType.TwoDevicesCombi }.Contains(onboardingType))
            {
                result.SecondaryDevice = new DeviceTypeInfoDto
                {
                    DevUnitType = DeviceUnitType.Acquisition,
                    DevLine = line,
                    DevVar = DeviceVariant.Callerio,
                };
            }

            return result;
        }

        /// <summary>
        /// Used for both the primary and the secondary device; the caller decides whether a serial
        /// is attached.
        /// </summary>
        private static DeviceTypeInfoDto ToTypeInfo(BleAdvertisementV2DevProps device, string serial)
        {
            return new DeviceTypeInfoDto
            {
                DeviceId = serial,
                Sn = serial,
                DevUnitType = device.UnitTyp,
                DevLine = device.Line,
                DevVar = device.Variant,
                DevFlags = device.RawFlags,
            };
        }
    }
}
