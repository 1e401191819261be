
/*
 * Confirmation kinds; Confirmed equals None (0), and Email equals Change (20).
 */
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [TypewriterEnabled]
    public enum EmailConfirmationTypeEnum
    {
        None = 0,
        Onboarding = 10,
        Change = 20,
        Confirmed = None,
        Email = Change,
    }
}
