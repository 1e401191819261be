
/*
 * Device categories in tens; aliases chain onto them, e.g. Fingerscanner to FingerScanner to
 * Fingerprint (10). None is 37, not 0, so the default is Unknown.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    [TypewriterEnabled]
    public enum DeviceCategoryEnum
    {
        Unknown = 0,
        Fingerprint = 10,
        Controller = 20,
        CombinationDevice = 30,
        Actor = Controller,
        FingerScanner = Fingerprint,
        Fingerscanner = FingerScanner,
        IdentMedium = Fingerprint,
        Identification = Fingerprint,
        IdentificationDevice = Fingerprint,
        MotionBles = 36,
        None = 37,
    }
}
