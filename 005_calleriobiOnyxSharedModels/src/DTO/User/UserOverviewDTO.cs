/*
 * Describes one user row in a listing. Its validator checks optional fields only when they carry a
 * value, and each rule stops at its first failure.
 */
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    using global::System;

    using FluentValidation;

    [Serializable, global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [TypewriterEnabled]
    public class UserOverviewDTO
    {
        public Guid? UserId { get; set; }
        public Guid? UserObjectId { get; set; }
        public string Name { get; set; }
        public UserRole UserRole { get; set; }
        public int? GroupId { get; set; }
        public string GroupName { get; set; }
        public bool IsInvited { get; set; }
        public Guid? InvitationId { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsTimeScheduleAssigned { get; set; }
        public int NumberOfTimeWindows { get; set; }
    }

    public class UserOverviewDTOValidator : AbstractValidator<UserOverviewDTO>
    {
        public UserOverviewDTOValidator()
        {
            CascadeMode = CascadeMode.Stop;
            // A null id passes. A present id must not be Guid.Empty.
            RuleFor(dto => dto.UserId).NotEmpty().Unless(dto => !dto.UserId.HasValue);
            RuleFor(dto => dto.UserObjectId).NotEmpty().Unless(dto => !dto.UserObjectId.HasValue);
            RuleFor(dto => dto.Name).NotEmpty();
            // Rejects a number outside the defined UserRole values, such as a cast from an unknown
            // integer.
            RuleFor(dto => dto.UserRole).IsInEnum();
            // GroupName is required only when GroupId is set. With GroupId null, an empty name
            // passes.
            RuleFor(dto => dto.GroupName).NotEmpty().Unless(dto => !dto.GroupId.HasValue);
            RuleFor(dto => dto.InvitationId).NotEmpty().Unless(dto => !dto.InvitationId.HasValue);
        }
    }
}
