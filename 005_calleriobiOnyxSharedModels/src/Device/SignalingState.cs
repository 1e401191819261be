/*
 * Default is -1, so default(SignalingState) is NotSignaling (0), not Default.
 */
namespace callerio.biOnyx.Shared.Models.Device
{
    public enum SignalingState
    {
        Default = -1,
        Standby = 10,
        NotSignaling = 0,
        StandbyBrightness = 11,
    }
}
