
/*
 * Invitation lifecycle in tens, from Created to Cancelled; Unknown 0 is the default.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Invitation
{
    [TypewriterEnabled]
    public enum InvitationStatusEnum
    {
        Unknown = 0,
        Created = 10,
        Accepted = 20,
        Completed = 30,
        Cancelled = 40
    }
}
