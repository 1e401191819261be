/*
 * Works out which tab permission groups a user may see for a system, and passes single permission
 * checks on to the shared permission helper.
 */
using callerio.biOnyx.Shared.Models.DTO.User;
using System;
using System.Collections.Generic;
using System.Linq;

namespace callerio.biOnyx.Mobile.Core.Permissions
{
    public static class PermissionHelper
    {
        public static IReadOnlyList<PermissionGroupEnum> GetTabPermissionsForUser(UserDTO user, Guid? systemId)
        {
            List<PermissionGroupEnum> result = new List<PermissionGroupEnum>();
            // Without a selected system, the user gets only the User group, whatever roles they
            // hold.
            if (!systemId.HasValue)
            {
                result.Add(PermissionGroupEnum.User);
                return result.AsReadOnly();
            }

            SystemRoleDTO? systemRole = user.SystemRoles.FirstOrDefault(sr => sr.SystemId == systemId);
            // A system in which the user has no role yields an empty list. If several roles match,
            // only the first is read.
            if (systemRole == null)
            {
                return new List<PermissionGroupEnum>().AsReadOnly();
            }

            foreach (UserPermissionDTO permission in systemRole.Permissions)
            {
                // Only Tab-type permissions count. Groups keep the role's order, and duplicates
                // are not removed.
                if (permission.Type != PermissionTypeEnum.Tab)
                {
                    continue;
                }

                result.Add(permission.Group);
            }

            return result.AsReadOnly();
        }

        /// <summary>
        /// Checks the user's role in the given system, as the shared helper does for a list of
        /// system roles.
        /// </summary>
        public static bool CheckPermissionForUser(UserDTO user, Guid? systemId, PermissionGroupEnum group, PermissionTypeEnum type)
        {
            return callerio.biOnyx.Shared.Models.Helper.PermissionHelper.CheckPermissionForUser(user.SystemRoles, systemId, group, type);
        }
    }
}
