
/*
 * Finger-learning result; Success is 0, and the failures are 1 and 2.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Cloudmanagement.Device
{
    [TypewriterEnabled]
    public enum DeviceLearnFingerResult
    {
        Success = 0,
        Notfound = 1,
        InvalidSerialnumber = 2,
    }
}
