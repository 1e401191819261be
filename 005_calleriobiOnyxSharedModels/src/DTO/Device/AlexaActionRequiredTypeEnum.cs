
/*
 * Required action; None is 0, so an unset value means nothing is required.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    [TypewriterEnabled]
    public enum AlexaActionRequiredTypeEnum
    {
        None = 0,
        ActivationRequired = 1,
        UnlockExpiresSoon = 2
    }
}
