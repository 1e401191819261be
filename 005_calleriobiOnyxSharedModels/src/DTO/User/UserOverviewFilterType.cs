
/*
 * User list filters; All is 0, so it is the default.
 */
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [TypewriterEnabled]
    public enum UserOverviewFilterType
    {
        All = 0,
        OnlySystemUsers = 10,
        SystemUsersAndInvited = 20,
    }
}
