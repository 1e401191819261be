namespace callerio.biOnyx.Shared.Models.DTO.AccessProperty
{
    [TypewriterEnabled]
    public enum AccessPropertyTypeEnum
    {
        Unknown = 0,
        /// <summary>
        /// These numbers match FunctionTriggerSourceType, so the two enums convert by value.
        /// </summary>
        Finger = 10,
        Smartphone = 20,
        BleFob = 30,
        RfidCard = 40,
        DigitalInput = 50,
        AUDIO_RECORDING = 51,
        Button = 52,
        Card = 53,
        EnrollmentFingerprint = 54,
        Fingerprint = Finger,
        IdentificationMedium = 56,
        KeyFob = BleFob,
        MANUAL_INPUT = 58,
        MobileAccessApp = 59,
        MobileId = Smartphone,
        NavigatorFinger = 61,
        Owner = 62,
        PinCode = 63,
        SmartphoneDongle = 64,
        Transponder = 65,
    }
}
