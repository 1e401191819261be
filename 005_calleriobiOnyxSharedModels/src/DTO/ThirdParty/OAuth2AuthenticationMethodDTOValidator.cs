/*
 * Checks an OAuth2 authentication method. It applies the base authentication-method rules, then
 * requires a non-empty client ID of at most 128 printable ASCII characters, from space through
 * tilde.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty;

public class OAuth2AuthenticationMethodDTOValidator : AbstractValidator<OAuth2AuthenticationMethodDTO>
{
    public OAuth2AuthenticationMethodDTOValidator()
    {
        Include(new AuthenticationMethodDTOValidator());
        
        RuleFor(dto => dto.ClientId)
            .NotEmpty()
            .MinimumLength(0)
            .MaximumLength(128)
            .Matches("^[\u0020-\u007E]{0,128}$");
    }
}
