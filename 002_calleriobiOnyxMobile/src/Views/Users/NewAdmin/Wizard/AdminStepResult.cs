/*
 * Holds what the admin step of the new-admin wizard collected: a role, a permission list, an
 * optional validity range, and a group id that is set after construction. Equality compares every
 * field by value, treats the permission lists as equal when both are null or hold equal elements
 * in the same order, and never treats a null list as equal to a non-null one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Mobile.Views.Users.NewAdmin.Wizard
{
    public class AdminStepResult
    {
        public AdminStepResult(
            UserRole userRole = UserRole.User,
            List<UserPermissionDTO> permissions = null,
            DateTime? permissionsValidFrom = null,
            DateTime? permissionValidTo = null)
        {
            this.UserRole = userRole;
            this.Permissions = permissions;
            this.PermissionsValidFrom = permissionsValidFrom;
            this.PermissionsValidTo = permissionValidTo;
        }

        public DateTime? PermissionsValidFrom { get; }

        public DateTime? PermissionsValidTo { get; }

        public List<UserPermissionDTO> Permissions { get; }

        public UserRole UserRole { get; }

        /// <summary>
        /// GroupId is the only settable member; NewAdminWizard.FinishedAddGroup assigns it after
        /// the result has been stored, and Equals and GetHashCode both include it.
        /// </summary>
        public int GroupId { get; set; }

        public override bool Equals(object obj)
        {
            // The reference check covers both lists being null; SequenceEqual then compares
            // elements in order with their default equality, so lists holding the same permissions
            // in a different order are not equal.
            if (obj is AdminStepResult result &&
                this.PermissionsValidFrom == result.PermissionsValidFrom &&
                this.PermissionsValidTo == result.PermissionsValidTo &&
                (this.Permissions == result.Permissions ||
                 (this.Permissions != null && result.Permissions != null &&
                  this.Permissions.SequenceEqual(result.Permissions))) &&
                this.UserRole == result.UserRole &&
                this.GroupId == result.GroupId)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hashes the Permissions count, not the list reference, so two results that Equals
        /// treats as equal hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(
                this.PermissionsValidFrom,
                this.PermissionsValidTo,
                this.Permissions?.Count,
                this.UserRole,
                this.GroupId);
        }
    }
}
