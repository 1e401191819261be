/*
 * Three outcomes, each with an alias sharing its value: Success and Successful are 0, Failed and
 * Error 1, AllowSupportFailed and UserDecline 2.
 */
namespace callerio.biOnyx.Mobile.Core.Support
{
    public enum SupportProcessingResultEnum
    {
        Success,
        Failed,
        AllowSupportFailed,
        Successful = Success,
        Error = Failed,
        UserDecline = AllowSupportFailed
    }
}
