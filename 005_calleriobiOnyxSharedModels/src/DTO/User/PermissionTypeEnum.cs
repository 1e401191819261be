
/*
 * Permission kinds in which each alias directly follows its target, e.g. View after Read (10) and
 * EditAdmin after ModifyAdmin (60). The names from Access to enabled take consecutive values 61 to
 * 81, and OnboardSystemOrUpdate stands apart at 100.
 */
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [TypewriterEnabled]
    public enum PermissionTypeEnum
    {
        Unknown = 0,
        Read = 10,
        View = Read,
        Modify = 20,
        Edit = Modify,
        Create = 30,
        Execute = 40,
        ModifyUser = 50,
        EditUser = ModifyUser,
        ModifyAdmin = 60,
        EditAdmin = ModifyAdmin,
        Access = 61,
        AccessProperties = 62,
        CallOutOfOrderService = 63,
        Functions = 64,
        Guest = 65,
        InteractWithDevices = 66,
        Log = 67,
        LowerHoisting = 68,
        Manage = 69,
        Management = 70,
        MyProperty = 71,
        PhoneCall = 72,
        ProgramSchedules = 73,
        RegularHoisting = 74,
        Systems_AddAP = 75,
        Systems_ManageAP = 76,
        Tab = 77,
        Use = 78,
        UserPinChange = 79,
        Write = 80,
        enabled = 81,
        OnboardSystemOrUpdate = 100,
    }
}
