/*
 * Extension methods that sort device types into roles (controller, fingerprint, combi, gateway)
 * and into the dLine, xLine and sLine product lines, and that map onboarding types to device
 * types. Every check compares numeric values, so an alias name passes the same tests as its
 * primary name. The role lists and the line lists are kept separately, so one type can pass
 * several checks; DoorController, for example, is both a controller and xLine. The onboarding
 * IsController goes through ToDeviceType and then the device-type IsController, while the
 * onboarding IsCombiDevice uses its own list.
 */
namespace callerio.biOnyx.Shared.Device
{
    /// <summary>
    /// Classifies device types by role (controller, fingerprint, combi, gateway) and by product line.
    /// </summary>
    public static class DeviceTypeHelper
    {
        /// <summary>
        /// True for every type other than the unknown and unset markers.
        /// </summary>
        public static bool IsValidType(this DeviceTypeEnum type)
        {
            // Unkown is 0 and is excluded along with Unknown. Any other value passes, including a
            // cast number that no member has, such as 13.
            return type != DeviceTypeEnum.Unknown &&
                   type != DeviceTypeEnum.Unspecified &&
                   type != DeviceTypeEnum.Invalid &&
                   type != DeviceTypeEnum.NOT_SET;
        }

        /// <summary>
        /// Devices that switch an actor (door opener, relay).
        /// </summary>
        public static bool IsController(this DeviceTypeEnum type)
        {
            // The case labels hold values, so DLineBp (20) matches DLineController and
            // TorredexFingerPrint does not match here. Combi types (12, 22, 99) are not in this
            // list.
            switch (type)
            {
                case DeviceTypeEnum.XLineController:
                case DeviceTypeEnum.XLineBp:
                case DeviceTypeEnum.Core:
                case DeviceTypeEnum.DLineController:
                case DeviceTypeEnum.D_LINE_PAIRED:
                case DeviceTypeEnum.D_LINE_UNPAIRED:
                case DeviceTypeEnum.DigitalLineController:
                case DeviceTypeEnum.Controller:
                case DeviceTypeEnum.ControlUnit:
                case DeviceTypeEnum.ControllerProfessional:
                case DeviceTypeEnum.ControllerEssential:
                case DeviceTypeEnum.ControllerWalli:
                case DeviceTypeEnum.CONTROLLER_PAIRED:
                case DeviceTypeEnum.CONTROLLER_UNPAIRED:
                case DeviceTypeEnum.CONTROLLER_CHARGEABLE:
                case DeviceTypeEnum.CommercialController:
                case DeviceTypeEnum.DoorController:
                case DeviceTypeEnum.LockController:
                case DeviceTypeEnum.WallController:
                case DeviceTypeEnum.GateController:
                // FingerprintController counts as a controller only and fails IsFingerprint.
                case DeviceTypeEnum.FingerprintController:
                // The firmware rollout groups ending in Ct count as controllers, and the groups
                // ending in Fp count as fingerprint devices below.
                case DeviceTypeEnum.ObdDlineCt:
                case DeviceTypeEnum.ObdXlineCt:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Devices that identify a person by finger (or another biometric/credential reader).
        /// </summary>
        public static bool IsFingerprint(this DeviceTypeEnum type)
        {
            switch (type)
            {
                // Value 11 also covers XLineFingerprint and XLineFs, value 21 covers DLineFs and
                // TorredexFingerPrint, and value 40 covers SLineFS.
                case DeviceTypeEnum.XLineFingerPrint:
                case DeviceTypeEnum.DLineFingerprint:
                case DeviceTypeEnum.SLineFs:
                case DeviceTypeEnum.Fingerprint:
                case DeviceTypeEnum.FP:
                case DeviceTypeEnum.Fingerscanner:
                case DeviceTypeEnum.FingerScanner_R502:
                case DeviceTypeEnum.FingerScanner_FPC:
                case DeviceTypeEnum.FaceBase:
                case DeviceTypeEnum.TerminalXpro:
                // ReaderController (article number 450012) counts as a fingerprint device and
                // fails IsController.
                case DeviceTypeEnum.ReaderController:
                case DeviceTypeEnum.ObdDlineFp:
                case DeviceTypeEnum.ObdXlineFp:
                case DeviceTypeEnum.ObdSlineFp:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A single device that holds both the fingerprint sensor and the controller.
        /// </summary>
        public static bool IsCombiDevice(this DeviceTypeEnum type)
        {
            // DLineCombi also matches DLineLegacyController and DLine2StateBp, because all three
            // are 22.
            return type == DeviceTypeEnum.XLineCombi || type == DeviceTypeEnum.DLineCombi || type == DeviceTypeEnum.Combi;
        }

        public static bool IsGateway(this DeviceTypeEnum type)
        {
            // SLineGateway passes both this check and IsSline.
            return type == DeviceTypeEnum.GATEWAY || type == DeviceTypeEnum.GW2 || type == DeviceTypeEnum.SLineGateway;
        }

        public static bool IsDline(this DeviceTypeEnum type)
        {
            switch (type)
            {
                case DeviceTypeEnum.DLineController:
                case DeviceTypeEnum.DLineFingerprint:
                case DeviceTypeEnum.DLineCombi:
                case DeviceTypeEnum.D_LINE_PAIRED:
                case DeviceTypeEnum.D_LINE_UNPAIRED:
                case DeviceTypeEnum.DigitalLineController:
                case DeviceTypeEnum.ObdDlineFp:
                case DeviceTypeEnum.ObdDlineCt:
                // WallController (article number 450020) counts as dLine even though it is listed
                // among the general controllers.
                case DeviceTypeEnum.WallController:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsXline(this DeviceTypeEnum type)
        {
            switch (type)
            {
                case DeviceTypeEnum.XLineController:
                case DeviceTypeEnum.XLineFingerPrint:
                case DeviceTypeEnum.XLineCombi:
                case DeviceTypeEnum.XLineBp:
                case DeviceTypeEnum.Core:
                case DeviceTypeEnum.ObdXlineFp:
                case DeviceTypeEnum.ObdXlineCt:
                // DoorController (article number 450008) counts as xLine, which is the type
                // ToDeviceType returns for most xLine onboarding types.
                case DeviceTypeEnum.DoorController:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsSline(this DeviceTypeEnum type)
        {
            // LockController counts as sLine, and it is also the fallback of ToDeviceType, so
            // every unlisted onboarding type ends up as an sLine controller.
            return type == DeviceTypeEnum.SLineFs || type == DeviceTypeEnum.SLineGateway || type == DeviceTypeEnum.ObdSlineFp || type == DeviceTypeEnum.LockController;
        }

        /// <summary>
        /// Whether the device connected for this onboarding type is a controller.
        /// </summary>
        public static bool IsController(this OnboardingDeviceType type)
        {
            // For example, XLineCombidFingerprint maps to DoorController and gives true.
            // XLineCombi maps to XLineCombi and gives false, because combi types are not
            // controllers. None maps to Unknown and gives false, and any unlisted type maps to
            // LockController and gives true.
            return type.ToDeviceType().IsController();
        }

        /// <summary>
        /// Whether the onboarding type is a combination of devices (a controller with an identification
        /// device) set up together.
        /// </summary>
        public static bool IsCombiDevice(this OnboardingDeviceType type)
        {
            // This list does not depend on ToDeviceType. Home is combi here, while its mapped type
            // DoorController fails the device-type IsCombiDevice.
            switch (type)
            {
                case OnboardingDeviceType.XLineCombi:
                case OnboardingDeviceType.XLineCombidFingerprint:
                case OnboardingDeviceType.DLineCombi:
                case OnboardingDeviceType.DLineCombidUL:
                case OnboardingDeviceType.SLineCombi:
                case OnboardingDeviceType.VSystemCombi:
                case OnboardingDeviceType.OperaCombi:
                case OnboardingDeviceType.eAssistCombi:
                case OnboardingDeviceType.Home:
                case OnboardingDeviceType.GalmeVex:
                case OnboardingDeviceType.GalmeVexWithRelay:
                case OnboardingDeviceType.TypicalControllerCombined:
                case OnboardingDeviceType.InverseControllerCombined:
                case OnboardingDeviceType.XFaceBaseDocked:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The type of the device that is connected over BLE when a product of this onboarding type is
        /// set up: the controller for combinations of devices, else the device itself.
        /// </summary>
        public static DeviceTypeEnum ToDeviceType(this OnboardingDeviceType type)
        {
            // The result feeds IsController above, so any change here also changes which
            // onboarding types count as controllers.
            switch (type)
            {
                case OnboardingDeviceType.XLineController:
                case OnboardingDeviceType.XLineCombidFingerprint:
                case OnboardingDeviceType.xLineWithButtons:
                case OnboardingDeviceType.xLineHospital:
                case OnboardingDeviceType.Home:
                case OnboardingDeviceType.Comfort:
                    return DeviceTypeEnum.DoorController;
                case OnboardingDeviceType.XLineFingerprint:
                    // Fingerscanner is neither xLine nor sLine in the line checks, although it
                    // passes IsFingerprint.
                    return DeviceTypeEnum.Fingerscanner;
                case OnboardingDeviceType.XLineCombi:
                    return DeviceTypeEnum.XLineCombi;
                case OnboardingDeviceType.XBase:
                case OnboardingDeviceType.XFaceBaseDocked:
                    return DeviceTypeEnum.FaceBase;
                case OnboardingDeviceType.DLine:
                case OnboardingDeviceType.DLineController:
                case OnboardingDeviceType.DLineCombidUL:
                case OnboardingDeviceType.DLinePaired:
                case OnboardingDeviceType.DLineWithButtons:
                case OnboardingDeviceType.DController:
                case OnboardingDeviceType.DNode:
                    return DeviceTypeEnum.DLineController;
                case OnboardingDeviceType.DLineCombi:
                    return DeviceTypeEnum.DLineCombi;
                case OnboardingDeviceType.SLineFs:
                case OnboardingDeviceType.SLineCombi:
                case OnboardingDeviceType.sLineEntry:
                case OnboardingDeviceType.sLineEntryHospital:
                case OnboardingDeviceType.Fs10:
                    // The sLine onboarding types map to Fingerscanner, not SLineFs, so IsSline
                    // returns false for the result.
                    return DeviceTypeEnum.Fingerscanner;
                case OnboardingDeviceType.Gateway:
                case OnboardingDeviceType.GatewayPremiumMode:
                    return DeviceTypeEnum.GATEWAY;
                case OnboardingDeviceType.ControllerChargeable:
                case OnboardingDeviceType.Chargeable:
                    // CONTROLLER_CHARGEABLE is a controller but belongs to no product line.
                    return DeviceTypeEnum.CONTROLLER_CHARGEABLE;
                case OnboardingDeviceType.ControllerPairedUnpaired:
                    return DeviceTypeEnum.CONTROLLER_PAIRED;
                case OnboardingDeviceType.ControllerUnpaired:
                    return DeviceTypeEnum.CONTROLLER_UNPAIRED;
                case OnboardingDeviceType.SpotzaiV1:
                    return DeviceTypeEnum.SpotzaiV1;
                case OnboardingDeviceType.SmartStationAD:
                    return DeviceTypeEnum.SmartStationADFaceVein;
                case OnboardingDeviceType.SmartStationADAccessProSecondaryDevice:
                    return DeviceTypeEnum.SmartStationADAccessProIoT;
                case OnboardingDeviceType.None:
                case OnboardingDeviceType.Unknown:
                    // Unknown fails IsValidType and every role and line check.
                    return DeviceTypeEnum.Unknown;
                default:
                    // Every onboarding type not listed above lands here, including any value added
                    // to the enum later, and it then counts as a controller and as sLine.
                    return DeviceTypeEnum.LockController;
            }
        }
    }
}
