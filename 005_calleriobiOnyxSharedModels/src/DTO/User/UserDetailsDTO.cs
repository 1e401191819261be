/*
 * Extends a user with a role, access properties and access points, plus whether a time schedule is
 * assigned. Its validator requires every list and every list element to be non-null, and hands
 * each nested object to that type's validator.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using FluentValidation;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;

namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [Serializable]
    [TypewriterEnabled]
    [ExcludeFromCodeCoverage]
    public class UserDetailsDTO
    {
        public UserDTO User { get; set; }
        public UserRole UserRole { get; set; }
        public IList<AccessPropertyOverviewDTO> AccessProperties { get; set; }
        public IList<AccessPointOverviewDTO> AccessPoints { get; set; }
        public bool IsTimeScheduleAssigned { get; set; }
    }
    
    public class UserDetailsDTOValidator : AbstractValidator<UserDetailsDTO>
    {
        public UserDetailsDTOValidator()
        {
            // There is no CascadeMode.Stop in this validator, yet a null User still fails only
            // NotNull, because FluentValidation skips child validators for null values.
            RuleFor(dto => dto.User).NotNull().SetValidator(new UserDTOValidator());
            RuleFor(dto => dto.UserRole).IsInEnum();
            RuleFor(dto => dto.AccessProperties).NotNull();
            RuleForEach(dto => dto.AccessProperties).NotNull().SetValidator(new AccessPropertyOverviewDTOValidator());
            RuleFor(dto => dto.AccessPoints).NotNull();
            RuleForEach(dto => dto.AccessPoints).NotNull().SetValidator(new AccessPointOverviewDTOValidator());
        }
    }
}
