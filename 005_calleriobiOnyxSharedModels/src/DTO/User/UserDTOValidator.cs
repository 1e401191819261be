/*
 * Declares the checks a UserDTO must pass. Each rule stops at its first failing check, so a null
 * Group or a null role entry never reaches its nested validator.
 */
namespace callerio.biOnyx.Shared.Models.DTO.User
{
    using FluentValidation;
    using FluentValidation.Validators;

    using callerio.biOnyx.Shared.Models.DTO.Group;

    public class UserDTOValidator : AbstractValidator<UserDTO>
    {
        public UserDTOValidator()
        {
            CascadeMode = CascadeMode.Stop;
            RuleFor(dto => dto.UserId).NotNull().NotEmpty();
            // UserObjectId may be absent, but when it is present it must not be Guid.Empty.
            RuleFor(dto => dto.UserObjectId).NotEmpty().Unless(dto => !dto.UserObjectId.HasValue);
            RuleFor(dto => dto.DisplayName).NotEmpty();
            // A null Email passes. A non-null value only needs one '@' that is neither the first
            // nor the last character.
            RuleFor(dto => dto.Email).EmailAddress(EmailValidationMode.AspNetCoreCompatible);
            RuleFor(dto => dto.OwnSystemId).NotEmpty().Unless(dto => !dto.UserObjectId.HasValue);
            RuleFor(dto => dto.SystemRoles).NotNull();
            // Each SystemRoles entry must be non-null before SystemRoleDTOValidator checks it.
            RuleForEach(dto => dto.SystemRoles).NotNull().SetValidator(new SystemRoleDTOValidator());
            RuleFor(dto => dto.Group).NotNull().SetValidator(new GroupOverviewDTOValidator());
            RuleFor(dto => dto.TelemetryConsent).IsInEnum();
            RuleFor(dto => dto.PendingConfirmation).IsInEnum();
            RuleFor(dto => dto.PushNotificationSettings).IsInEnum();
        }
    }
}
