/*
 * Decides whether a user's roles grant a permission in one system. A missing system id denies
 * access and a system administrator role grants everything. Otherwise the first role found for
 * that system must list a permission with exactly that group and type.
 */
using callerio.biOnyx.Shared.Models.DTO.User;
using System;
using System.Collections.Generic;
using System.Linq;

namespace callerio.biOnyx.Shared.Models.Helper
{
    public static class PermissionHelper
    {
        public static bool CheckPermissionForUser(this IEnumerable<SystemRoleDTO> userSystemRoles, Guid? systemId, PermissionGroupEnum group, PermissionTypeEnum type)
        {
            if (!systemId.HasValue) { return false;  }

            var usersSystemRole = userSystemRoles.FirstOrDefault(sr => sr.SystemId == systemId);

            if (usersSystemRole?.UserRole == UserRole.SystemAdministrator)
            {
                return true;
            }

            return usersSystemRole?.Permissions.FirstOrDefault(perm => perm.Group == group && perm.Type == type) != null;
        }
    }
}
