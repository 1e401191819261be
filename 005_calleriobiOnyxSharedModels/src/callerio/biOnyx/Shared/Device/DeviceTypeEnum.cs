/*
 * Names the device types that the cloud and the devices report, grouped by product line and role,
 * and DeviceSerialnumber and DeviceTypeHelper classify them. Several names are aliases that share
 * one numeric value, so they cannot be told apart at run time, and Enum.ToString may return any of
 * the names for that value.
 */
namespace callerio.biOnyx.Shared.Device
{
    /// <summary>
    /// Type of a device, as the cloud and the devices report it. Members that differ only in spelling
    /// are the same type.
    /// </summary>
    public enum DeviceTypeEnum
    {
        Unknown = 0,
        /// <summary>
        /// Unkown has the value 0, so any test against Unknown also matches it.
        /// </summary>
        Unkown = Unknown,
        Unspecified = 1,
        Invalid = 2,
        NOT_SET = 3,

        // xLine
        XLineController = 10,
        XLineFingerPrint = 11,
        XLineFingerprint = XLineFingerPrint,
        XLineCombi = 12,
        /// <summary>
        /// XLineFs has value 11, like XLineFingerprint; no member has value 13.
        /// </summary>
        XLineFs = XLineFingerPrint,
        XLineBp = 14,
        Core = 15,

        // dLine
        DLineController = 20,
        DLineFingerprint = 21,
        DLineCombi = 22,
        /// <summary>
        /// DLineLegacyController, DLine2StateBp and DLineCombi all have value 22, and DLineBp
        /// equals DLineController (20). A switch can list only one name per value, because a second
        /// case with the same value does not compile.
        /// </summary>
        DLineLegacyController = DLineCombi,
        DLineFs = DLineFingerprint,
        DLineBp = DLineController,
        DLine2StateBp = DLineCombi,
        D_LINE_PAIRED = 27,
        D_LINE_UNPAIRED = 28,
        DigitalLineController = 29,
        DE = 30,
        DI = 31,
        /// <summary>
        /// The article number 450019 in DeviceSerialnumber maps to this name, so such a serial gets
        /// value 21 and counts as both dLine and fingerprint.
        /// </summary>
        TorredexFingerPrint = DLineFingerprint,

        // sLine
        SLineFs = 40,
        SLineFS = SLineFs,
        SLineGateway = 41,

        // gateways
        GATEWAY = 50,
        GW2 = 51,

        // controllers
        Controller = 60,
        ControlUnit = 61,
        ControllerProfessional = 62,
        ControllerEssential = 63,
        ControllerWalli = 64,
        CONTROLLER_PAIRED = 65,
        CONTROLLER_UNPAIRED = 66,
        CONTROLLER_CHARGEABLE = 67,
        CommercialController = 68,
        DoorController = 69,
        LockController = 70,
        WallController = 71,
        GateController = 72,
        ReaderController = 73,
        FingerprintController = 74,

        // identification devices
        Fingerprint = 80,
        FP = 81,
        Fingerscanner = 82,
        FingerScanner_R502 = 83,
        FingerScanner_FPC = 84,
        FaceBase = 85,
        TerminalXpro = 86,
        PinCodeKeypad = 87,
        MobileReader = 88,
        TripleCard = 89,
        IdentificationUnit = 90,
        IdentificationUnitRelay = 91,
        IdentificationUnitRelayOutput = 92,
        IdentificationUnitPinCode = 93,
        ReaderIpProfessional = 94,
        ReaderIpCoin = 95,
        ReaderIpLite = 96,
        SmartStationADAccessProIoT = 97,
        SmartStationADFaceVein = 98,
        Combi = 99,

        // firmware rollout groups
        ObyDigital = 110,
        ObdDlineFp = 111,
        ObdDlineCt = 112,
        ObdXlineFp = 113,
        ObdXlineCt = 114,
        ObdSlineFp = 115,

        // product families
        EltevioCloseRange = 120,
        EltevioLongRange = 121,
        Nio = 122,
        Gina = 123,
        SpotzaiV1 = 124,
        Bavariny = 125,
        Bonyx = 126,
        Kapalini = 127,
        Koniki = 128,
    }
}
