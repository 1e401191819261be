namespace callerio.biOnyx.Shared.Models.DTO.System
{
    /// <summary>
    /// The limits of a system.
    /// </summary>
    public class SystemLimitsDto
    {
        public int MaxAdminAndUsersCount { get; set; }
        public int MaxAdminCount { get; set; }
        public int MaxFingerprintDeviceCount { get; set; }
        public int MaxFpCountPerUser { get; set; }
        public int MaxFunctionWebhookCount { get; set; }
    }
}
