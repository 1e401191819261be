
/*
 * Deletion outcomes; Ok chains through OK to Success (0), and ProblemWithEncryption equals
 * FactoryResetError.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    [TypewriterEnabled]
    public enum DeleteDeviceResult
    {
        Success = 0,
        FactoryResetError = 1,
        Error = 2,
        Failed = Error,
        OK = Success,
        Ok = OK,
        ProblemWithEncryption = FactoryResetError,
    }
}
