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
        public int MaxTimeWindowCount { get; set; }
        public int MaxForeignSystemsCount { get; set; }

        /// <summary>
        /// Whether devices of this system are onboarded as usual even when they advertise the
        /// chargeable plus mode.
        /// </summary>
        public bool IgnoreChargeablePlusMode { get; set; }
    }
}
