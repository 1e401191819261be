
/*
 * Consent state; NotAsked equals None (0), Yes and Given equal Accepted, and No and Refused equal
 * Denied.
 */
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [TypewriterEnabled]
    public enum TelemetryConsentEnum
    {
        None = 0,
        Accepted = 10,
        Denied = 20,
        Given = Accepted,
        No = Denied,
        NotAsked = None,
        Refused = Denied,
        Yes = Accepted,
    }
}
