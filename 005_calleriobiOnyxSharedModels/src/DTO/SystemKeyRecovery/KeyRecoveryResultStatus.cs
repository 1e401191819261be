
/*
 * Recovery results; None 0 is the default, and DecryptionFailed, Expired and Failed are packed at
 * 41 to 43 after WrongSystem.
 */
namespace callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery
{
    [TypewriterEnabled]
    public enum KeyRecoveryResultStatus
    {
        None = 0,
        WrongUser = 10,
        AlreadyAccepted = 20,
        Cancelled = 30,
        WrongSystem = 40,
        DecryptionFailed = 41,
        Expired = 42,
        Failed = 43,
    }
}
