namespace callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog
{
    /// <summary>
    /// What a device did with an access attempt.
    /// </summary>
    public enum AccessLogResultTypeEnum
    {
        Unknown = 0,
        Allowed = 1,
        Rejected = 2,
        IgnoredDuplicate = 3,
    }
}
