
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [TypewriterEnabled]
    public enum PermissionTypeEnum
    {
        /// <summary>
        /// These are separate values, not bits, so a set of permissions cannot be held as one mask.
        /// </summary>
        Unknown = 0,
        Read = 10,
        Modify = 20,
        Create = 30,
        Execute = 40,
        ModifyUser = 50,
        ModifyAdmin = 60
    }
}
