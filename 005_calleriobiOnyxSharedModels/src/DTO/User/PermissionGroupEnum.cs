
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [TypewriterEnabled]
    public enum PermissionGroupEnum
    {
        /// <summary>
        /// Zero is Unknown.
        /// </summary>
        Unknown = 0,
        Dashboard = 10,
        User = 20,
        DeviceAccessPoint = 30,
        Group = 40
    }
}
