/*
 * Per-entry state: Unknown 0, Ok 1 and two error kinds.
 */
namespace callerio.biOnyx.Shared.Models.DTO.AccessPropertySharing
{
    public enum SvrNotStoredState
    {
        Unknown = 0,
        Ok = 1,
        ErrorForeign = 2,
        ErrorNotInApListDoc = 3,
    }
}
