
/*
 * Acceptance outcomes; None 0 is the default, Error sits apart at 1000, and ClientUnknown and
 * EmailMismatch alias WrongClient and WrongEmail.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Invitation
{
    [TypewriterEnabled]
    public enum AcceptInvitationStatus
    {
        None = 0,
        WrongEmail = 10,
        AlreadyAccepted = 20,
        Cancelled = 30,
        WrongClient = 40,
        TooManyForeignSystems = 50,
        Error = 1000,
        ClientUnknown = WrongClient,
        EmailMismatch = WrongEmail,
    }
}
