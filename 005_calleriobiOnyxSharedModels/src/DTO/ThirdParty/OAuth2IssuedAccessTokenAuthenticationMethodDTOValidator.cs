/*
 * Adds an access-token rule to the OAuth2 client-ID rules. The token must be non-empty, at most
 * 128 characters long, and made only of printable ASCII characters from space through tilde.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty;

public class OAuth2IssuedAccessTokenAuthenticationMethodDTOValidator : AbstractValidator<OAuth2IssuedAccessTokenAuthenticationMethodDTO>
{
    public OAuth2IssuedAccessTokenAuthenticationMethodDTOValidator()
    {
        Include(new OAuth2AuthenticationMethodDTOValidator());

        RuleFor(dto => dto.AccessToken)
            .NotEmpty()
            .MinimumLength(0)
            .MaximumLength(128)
            .Matches("^[\u0020-\u007E]{0,128}$");
    }
}
