/*
 * Validates an authentication method: the API authentication type must be a defined enum member,
 * and ExpiresIn must not be negative.
 */
using FluentValidation;
using FluentValidation.Validators;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
  public class AuthenticationMethodDTOValidator : AbstractValidator<AuthenticationMethodDTO>
  {
    public AuthenticationMethodDTOValidator()
    {
        // NotEmpty on an enum rejects its default (zero) value, even when zero is a declared
        // member.
        RuleFor(dto => dto.ApiAuthenticationType)
          .NotEmpty()
          .SetValidator(new AuthenticationMethodTypeValidator());
        RuleFor(dto => dto.ExpiresIn).GreaterThanOrEqualTo(0).LessThanOrEqualTo(int.MaxValue);
    }
  }
}
