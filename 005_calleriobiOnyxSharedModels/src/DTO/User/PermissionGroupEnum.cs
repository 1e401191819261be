
/*
 * Permission groups; the plural aliases DeviceAccessPoints and Groups equal their singular forms.
 * Values 41 to 49 and 51 to 53 are packed around SystemManagement 50, and 100 to 103 form a
 * separate block.
 */
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [TypewriterEnabled]
    public enum PermissionGroupEnum
    {
        Unknown = 0,
        Dashboard = 10,
        User = 20,
        DeviceAccessPoint = 30,
        DeviceAccessPoints = DeviceAccessPoint,
        Group = 40,
        Groups = Group,
        App = 41,
        Callerio = 42,
        Credentials = 43,
        Device = 44,
        Functions = 45,
        Grouping = 46,
        Maintenance = 47,
        Safety = 48,
        Scope = 49,
        SystemManagement = 50,
        Systemfunction = 51,
        Systems = 52,
        UsersAccessProperties = 53,
        FunctionPush = 100,
        AuthorizedUsersLoadedTag = 101,
        DevicesLoaded = 102,
        System = 103,
    }
}
