/*
 * Supplies fixed permission defaults: the roles that get defaults, the permission types in each
 * group, the exact set granted to a CallerioPartner, and default validity periods for two roles.
 * All members are static and built once when the type initializes, so every caller shares the same
 * instances.
 */
using System.Collections.Generic;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Mobile.Constants
{
    public static class DefaultPermissionConstants
    {
        /// <summary>
        /// Three roles, wrapped with AsReadOnly so callers holding the list cannot add or remove
        /// entries through it.
        /// </summary>
        public static IReadOnlyList<UserRole> DefaultPermissionRoles { get; } = new List<UserRole>
        {
            UserRole.CallerioPartner,
            UserRole.LiftOperator,
            UserRole.Administrator
        }.AsReadOnly();

        /// <summary>
        /// Maps each of the three groups to its specific permission types; Access appears in none
        /// of these lists.
        /// </summary>
        public static IReadOnlyDictionary<PermissionGroupEnum, IReadOnlyList<PermissionTypeEnum>> DefaultPermissionGrouping { get; } = new Dictionary<PermissionGroupEnum, IReadOnlyList<PermissionTypeEnum>>
        {
            {PermissionGroupEnum.Callerio, new List<PermissionTypeEnum>() {PermissionTypeEnum.Management}.AsReadOnly()},
            {PermissionGroupEnum.Maintenance, new List<PermissionTypeEnum>() {PermissionTypeEnum.InteractWithDevices, PermissionTypeEnum.CallOutOfOrderService}},
            {PermissionGroupEnum.Safety, new List<PermissionTypeEnum>() {PermissionTypeEnum.RegularHoisting, PermissionTypeEnum.LowerHoisting}}
        };

        /// <summary>
        /// Unlike the grouping above, these also grant Access in each group, e.g. Callerio gets
        /// Access plus Management.
        /// </summary>
        public static IReadOnlyList<UserPermissionDTO> DefaultCallerioPartnerPermissions { get; } = new List<UserPermissionDTO>
        {
            new UserPermissionDTO(PermissionGroupEnum.Callerio, PermissionTypeEnum.Access),
            new UserPermissionDTO(PermissionGroupEnum.Callerio, PermissionTypeEnum.Management),
            new UserPermissionDTO(PermissionGroupEnum.Safety, PermissionTypeEnum.Access),
            new UserPermissionDTO(PermissionGroupEnum.Safety, PermissionTypeEnum.RegularHoisting),
            new UserPermissionDTO(PermissionGroupEnum.Safety, PermissionTypeEnum.LowerHoisting)
        }.AsReadOnly();
        
        /// <summary>
        /// The values carry no unit here; the Administrator default is seven times the
        /// CallerioPartner default of 1.
        /// </summary>
        public const int DefaultValidityTimePeriodAdministrator = 7;
        public const int DefaultValidityTimePeriodCallerioPartner = 1;
    }
}
