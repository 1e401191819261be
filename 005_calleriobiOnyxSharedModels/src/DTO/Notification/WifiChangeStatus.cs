namespace callerio.biOnyx.Shared.Models.DTO.Notification
{
    /// <summary>
    /// Outcome of a Wi-Fi change a device reports in a notification ("changeStatus").
    /// </summary>
    public enum WifiChangeStatus
    {
        Unknown = 0,
        Success = 1,
        Failed = 2,
    }
}
