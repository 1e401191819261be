/*
 * Replacement modes; no member is 0, so the default names neither mode.
 */
namespace callerio.biOnyx.Shared.Models.DTO.NotificationAPI
{
    public enum ReplacerMode
    {
        JsonReplacement = 10,
        StringReplacement = 20,
    }
}
