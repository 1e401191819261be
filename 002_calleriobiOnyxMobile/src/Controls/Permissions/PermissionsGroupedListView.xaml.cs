/*
 * Flattens permission groups into a list of permission DTOs for a user. A group that is not
 * enabled adds nothing, and an enabled group adds one entry marking the group enabled, followed by
 * an entry for each of its permission types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using callerio.biOnyx.Shared.Models.DTO.User;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Controls.Permissions
{
    public static class Converter
    {
        
        public static List<UserPermissionDTO> ToDTOs(this List<IGrouping<PermissionTypeGroupViewModel, PermissionTypeViewModel>> permissions)
        {
            var res = new List<UserPermissionDTO>();
            foreach (var p in permissions)
            {
                // A disabled group is skipped whole, even its group-level enabled marker.
                if (!p.Key.IsEnabled)
                    continue;
                res.AddRange(p.ToDTOs());
            }
            return res;
        }
        
        public static List<UserPermissionDTO> ToDTOs(this IGrouping<PermissionTypeGroupViewModel, PermissionTypeViewModel> permissionGroup)
        {
            // The group marker comes first, so a group with three types, two enabled and
            // permitted, yields three DTOs.
            List<UserPermissionDTO> res = new List<UserPermissionDTO>()
            {
                new UserPermissionDTO(permissionGroup.Key.PermissionGroup, PermissionTypeEnum.enabled)
            };
            foreach (var pt in permissionGroup)
            {
                // A type must be both enabled and permitted to be emitted.
                if (!pt.IsEnabled || !pt.Permitted)
                    continue;
                UserPermissionDTO newPermission = new UserPermissionDTO(permissionGroup.Key.PermissionGroup, pt.PermissionType);
                res.Add(newPermission);
            }
            return res;
        }
    }
}
