/*
 * Creation results; MaximumTimeWindowCountReached aliases TimeWindowLimitReached (1).
 */
namespace callerio.biOnyx.Shared.Models.DTO.TimeSchedule
{
    public enum CreateTimeWindowResult
    {
        Success = 0,
        TimeWindowLimitReached = 1,
        Error = 2,
        MaximumTimeWindowCountReached = TimeWindowLimitReached,
    }
}
