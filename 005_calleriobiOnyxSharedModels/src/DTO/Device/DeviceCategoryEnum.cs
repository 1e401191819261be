
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    [TypewriterEnabled]
    public enum DeviceCategoryEnum
    {
        /// <summary>
        /// Zero is Unknown; CombinationDevice is a separate category from the other two.
        /// </summary>
        Unknown = 0,
        Fingerprint = 10,
        Controller = 20,
        CombinationDevice = 30,
        Actor = 31,
        FingerScanner = 32,
        Fingerscanner = FingerScanner,
        IdentMedium = 33,
        Identification = 34,
        IdentificationDevice = 35,
        MotionBles = 36,
        None = 37,
    }
}
