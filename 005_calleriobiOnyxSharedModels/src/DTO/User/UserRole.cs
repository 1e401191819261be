
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [TypewriterEnabled]
    public enum UserRole
    {
        /// <summary>
        /// The values leave gaps, so roles can be added in between.
        /// </summary>
        None = 0,


        UserWithAppFunctions = 3,


        CallerioPartner = 5,

        Administrator = 20,
        SystemAdministrator = 30
    }
}
