/*
 * Access property kinds in steps of ten, with many alias names mapped onto existing kinds. Aliases
 * share values, so PinCode compares equal to Smartphone and the two can't be told apart after a
 * cast.
 */
namespace callerio.biOnyx.Shared.Models.DTO.AccessProperty
{
    [TypewriterEnabled]
    public enum AccessPropertyTypeEnum
    {
        Unknown = 0,
        Finger = 10,
        Smartphone = 20,
        BleFob = 30,
        RfidCard = 40,
        DigitalInput = 50,
        /// <summary>
        /// AUDIO_RECORDING takes 51, directly after DigitalInput, outside the steps of ten.
        /// </summary>
        AUDIO_RECORDING = 51,
        Button = DigitalInput,
        Card = Finger,
        EnrollmentFingerprint = Finger,
        Fingerprint = Finger,
        IdentificationMedium = RfidCard,
        KeyFob = BleFob,
        MANUAL_INPUT = DigitalInput,
        MobileAccessApp = Smartphone,
        MobileId = Smartphone,
        NavigatorFinger = Smartphone,
        Owner = Smartphone,
        PinCode = Smartphone,
        SmartphoneDongle = Smartphone,
        Transponder = BleFob,
    }
}
