/*
 * Email confirmation lifecycle in tens; Unknown 0 is the default.
 */
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    public enum EmailConfirmationStatusEnum
    {
        Unknown = 0,
        Created = 10,
        Confirmed = 20,
        Expired = 30
    }
}
