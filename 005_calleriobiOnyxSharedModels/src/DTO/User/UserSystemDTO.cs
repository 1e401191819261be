/*
 * Describes a system as one user sees it, with its locations, owner and lifetime. Its validator
 * hands locations and the owner to their own validators.
 */
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    using global::System;
    using global::System.Collections.Generic;

    using FluentValidation;

    using callerio.biOnyx.Shared.Models.DTO.Location;

    [Serializable]
    [TypewriterEnabled]
    public class UserSystemDTO
    {
        public IList<LocationDTO> Locations { get; set; }
        public Guid SystemId { get; set; }
        public UserRole UserRole { get; set; }
        public ShortUserInfoDTO Owner { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Started { get; set; }
        public DateTime? Expires { get; set; }
        public bool? Onboarded { get; set; }
    }

    public class UserSystemDTOValidator : AbstractValidator<UserSystemDTO>
    {
        public UserSystemDTOValidator()
        {
            // Each rule stops at its first failing check, so a null owner or a null location is
            // reported without running the nested validator.
            CascadeMode = CascadeMode.Stop;
            RuleFor(dto => dto.Locations).NotNull();
            RuleForEach(dto => dto.Locations).NotNull().SetValidator(new LocationDTOValidator());
            RuleFor(dto => dto.SystemId).NotNull().NotEmpty();
            RuleFor(dto => dto.UserRole).IsInEnum();
            RuleFor(dto => dto.Owner).NotNull().SetValidator(new ShortUserInfoDTOValidator());
            RuleFor(dto => dto.Created).NotNull().GreaterThan(new DateTime(2019, 3, 1));
            // Started and Expires may be null. A present value must fall after the same cutoff
            // used for Created.
            RuleFor(dto => dto.Started).GreaterThan(new DateTime(2019, 3, 1)).Unless(dto => !dto.Started.HasValue);
            RuleFor(dto => dto.Expires).GreaterThan(new DateTime(2019, 3, 1)).Unless(dto => !dto.Expires.HasValue);
        }
    }
}
