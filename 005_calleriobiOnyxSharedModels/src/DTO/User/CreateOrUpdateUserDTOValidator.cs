/*
 * Validates create-or-update user requests; each rule runs only when a nullable field is present,
 * so a DTO with all of them unset passes.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.User
{
    public class CreateOrUpdateUserDTOValidator : AbstractValidator<CreateOrUpdateUserDTO>
    {
        public CreateOrUpdateUserDTOValidator()
        {
            // Name is required only once UserObjectId has a value; a UserObjectId that is present
            // but Guid.Empty fails the next rule.
            RuleFor(dto => dto.Name)
                .NotEmpty()
                .Unless(dto => !dto.UserObjectId.HasValue);
            RuleFor(dto => dto.UserObjectId)
                .NotEmpty()
                .Unless(dto => !dto.UserObjectId.HasValue);
            RuleFor(dto => dto.TelemetryConsent)
                .IsInEnum()
                .Unless(dto => !dto.TelemetryConsent.HasValue);
            RuleFor(dto => dto.PushNotificationSettings)
                .IsInEnum()
                .Unless(dto => !dto.PushNotificationSettings.HasValue);
        }
    }
}
