
/*
 * User roles with five distinct values: None 0, UserWithAppFunctions 3, a partner role at 5,
 * Administrator 20 and SystemAdministrator 30. Every other name is an alias of one of these.
 * Comparing roles therefore tells only which of the five values a user holds: Owner, MainAdmin and
 * SysAdmin are all 30, and Guest, Deactivated and System are all 0. The values ascend, so role >=
 * Administrator holds only for 20 and 30.
 */
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [TypewriterEnabled]
    public enum UserRole
    {
        None = 0,


        UserWithAppFunctions = 3,


        CallerioPartner = 5,

        Administrator = 20,
        SystemAdministrator = 30,
        Admin = Administrator,
        App = UserWithAppFunctions,
        Callerio = CallerioPartner,
        Deactivated = None,
        DeviceAdmin = SystemAdministrator,
        FloorAdmin = Administrator,
        General = UserWithAppFunctions,
        Guest = None,
        GuestAdmin = CallerioPartner,
        Installer = Administrator,
        LiftOperator = UserWithAppFunctions,
        LockInstaller = Administrator,
        LockManager = SystemAdministrator,
        LockUser = None,
        MainAdmin = SystemAdministrator,
        Manager = Administrator,
        NoRole = None,
        NonMember = None,
        NotAvailable = None,
        Operator = UserWithAppFunctions,
        OrganizationAdmin = SystemAdministrator,
        Owner = SystemAdministrator,
        RegularUserWithAppFunctions = UserWithAppFunctions,
        RehaeSystemAdmin = SystemAdministrator,
        SalesPartner = CallerioPartner,
        Setup = Administrator,
        SubAdmin = CallerioPartner,
        SuperAdmin = SystemAdministrator,
        Superadmin = SuperAdmin,
        Support = CallerioPartner,
        SysAdmin = SystemAdministrator,
        System = None,
        SystemAdmin = SystemAdministrator,
        SystemMaster = SystemAdministrator,
        /// <summary>
        /// Unknown maps to UserWithAppFunctions (3), not 0, so default(UserRole) is None, not
        /// Unknown.
        /// </summary>
        Unknown = UserWithAppFunctions,
        Unspecified = None,
        User = UserWithAppFunctions,
        UserAppOnly = UserWithAppFunctions,
        administrator = Administrator,
        biOnyx = Administrator,
        unregistered = None,
        /// <summary>
        /// user chains through User to UserWithAppFunctions; every alias chain ends at one of the
        /// five base values.
        /// </summary>
        user = User,
        Partner = CallerioPartner,
        Electrician = CallerioPartner,
        BuildingManager = SystemAdministrator,
        Mobileuser = CallerioPartner,
        AppFunctionsMarker = UserWithAppFunctions,
        AppFunctions = None,
        anonymous = Administrator,
    }
}
