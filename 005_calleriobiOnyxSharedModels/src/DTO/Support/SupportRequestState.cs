/*
 * Support request states in tens through 40, then five values packed at 50 to 54; InitialCreated 0
 * is the default.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Support
{
    public enum SupportRequestState
    {
        InitialCreated = 0,

        InitialPendingWaitSysAdmin = 10,

        PendingRecode = 20,

        ReadyToRead = 30,

        RefusedBySysAdmin = 40,

        DeletedBySupport = 50,
        ConfirmRejectedByApp = 51,
        DataRejectedByApp = 52,
        DataRejectedByBackend = 53,
        ProvidedByBackend = 54,
    }
}
