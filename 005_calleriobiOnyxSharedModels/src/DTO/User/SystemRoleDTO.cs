/*
 * Describes a user's role and permissions in one system. Its validator requires a non-empty
 * SystemId, a defined UserRole and a non-null permission list whose items each pass
 * UserPermissionDTOValidator.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [Serializable]
    [TypewriterEnabled]
    [ExcludeFromCodeCoverage]
    public class SystemRoleDTO
    {
        public Guid SystemId { get; set; }
        public UserRole UserRole { get; set; }
        public IList<UserPermissionDTO> Permissions { get; set; }


        /// <summary>
        /// Permissions are left out of the text, so the output shows only the system and role.
        /// </summary>
        public override string ToString()
            => $"{{{nameof(SystemId)}={SystemId}, {nameof(UserRole)}={UserRole}}}";
    }

    
    public class SystemRoleDTOValidator : AbstractValidator<SystemRoleDTO>
    {
        public SystemRoleDTOValidator()
        {
            CascadeMode = CascadeMode.Stop;
            RuleFor(dto => dto.SystemId).NotNull().NotEmpty();
            RuleFor(dto => dto.UserRole).IsInEnum();
            RuleFor(dto => dto.Permissions).NotNull();
            RuleForEach(dto => dto.Permissions).NotNull().SetValidator(new UserPermissionDTOValidator());
        }
    }
}
