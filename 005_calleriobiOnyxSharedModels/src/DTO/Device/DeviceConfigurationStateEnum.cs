
/*
 * Configuration state; Completed, Configured and Ok all equal FullConfigured (20), so one check
 * covers them.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    [TypewriterEnabled]
    public enum DeviceConfigurationStateEnum
    {
        Unknown = 0,
        Unconfigured = 10,
        FullConfigured = 20,
        Completed = FullConfigured,
        Configured = FullConfigured,
        Ok = FullConfigured,
    }
}
