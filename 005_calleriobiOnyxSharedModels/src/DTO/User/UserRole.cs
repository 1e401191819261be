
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
        SystemAdministrator = 30,
        Admin = Administrator,
        App = 32,
        Callerio = CallerioPartner,
        Deactivated = 34,
        DeviceAdmin = SystemAdministrator,
        FloorAdmin = 36,
        General = 37,
        Guest = 38,
        GuestAdmin = 39,
        Installer = 40,
        LiftOperator = 41,
        LockInstaller = 42,
        LockManager = 43,
        LockUser = 44,
        MainAdmin = 45,
        Manager = 46,
        NoRole = None,
        NonMember = 48,
        NotAvailable = 49,
        Operator = 50,
        OrganizationAdmin = 51,
        Owner = 52,
        RegularUserWithAppFunctions = UserWithAppFunctions,
        RehaeSystemAdmin = 54,
        SalesPartner = 55,
        Setup = 56,
        SubAdmin = 57,
        SuperAdmin = 58,
        Superadmin = SuperAdmin,
        Support = 59,
        SysAdmin = 60,
        System = 61,
        SystemAdmin = SystemAdministrator,
        SystemMaster = 63,
        Unknown = 64,
        Unspecified = 65,
        User = 66,
        UserAppOnly = 67,
        administrator = Administrator,
        biOnyx = 68,
        unregistered = 69,
        user = User,
        Partner = CallerioPartner,
        Electrician = 100,
        BuildingManager = 101,
        Mobileuser = 102,
        AppFunctionsMarker = 103,
        AppFunctions = 104,
        anonymous = None,
    }
}
