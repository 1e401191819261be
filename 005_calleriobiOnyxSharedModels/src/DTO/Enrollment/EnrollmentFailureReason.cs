
namespace callerio.biOnyx.Shared.Models.DTO.Enrollment
{
    /// <summary>
    /// Describes the reason for enrollment failures.
    /// </summary>
    public enum EnrollmentFailureReason
    {
        /// <summary>
        /// Zero is Unknown; DuplicateFound is the only reason that concerns the data rather than
        /// the process.
        /// </summary>
        Unknown = 0,
        DeviceFailure = 1,
        TooManyTries = 2,
        User = 3,
        DuplicateFound = 4,
        InternalFailure = DeviceFailure,
    }
}
