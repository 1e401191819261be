/*
 * Declares the FluentValidation rules an action webhook definition must pass, and hands body,
 * headers and authentication to their own validators.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
    public class ActionWebhookDefinitionDTOValidator : AbstractValidator<ActionWebhookDefinitionDTO>
    {
        public ActionWebhookDefinitionDTOValidator()
        {
            RuleFor(dto => dto.Method)
                .NotEmpty()
                .IsInEnum();
            RuleFor(dto => dto.Url)
                .NotEmpty()
                .MinimumLength(8)
                .MaximumLength(1024)
                .Matches("^http(s?)://[:/?#[\\]@!$\\u0026\\u0027()*+,;\\u003DA-Za-z0-9\\-._~]+$");
            RuleFor(dto => dto.Body)
                .SetValidator(new BodyDTOValidator());
            RuleFor(dto => dto.SecurityLevel)
                .NotEmpty()
                .IsInEnum();
            RuleFor(dto => dto.Timeout)
                .GreaterThanOrEqualTo(0)
                .LessThanOrEqualTo(60000);
            // Neither this rule nor the Body rule has NotEmpty, so a null value here skips its
            // child validator, unlike Authentication below.
            RuleFor(dto => dto.AdditionalHttpHeaders)
                .SetValidator(new ActionWebhookAdditionalHttpHeadersValidator());
            RuleFor(dto => dto.Authentication)
                .NotEmpty()
                .SetValidator(new AuthenticationMethodDTOValidator());
        }
    }
}
