
/*
 * NotDefined is -1, so default(LearnFingerState) is Disabled, not NotDefined.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    [TypewriterEnabled]
    public enum LearnFingerState
    {
        NotDefined = -1,
        Disabled = 0,
        Enabled = 1
    }
}
