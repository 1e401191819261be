/*
 * Adds rules for the refresh token, the token endpoint, the scope and the authorization endpoint
 * to the OAuth2 client-ID rules.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty;

public class OAuth2IssuedRefreshTokenAuthenticationMethodDTOValidator : AbstractValidator<OAuth2IssuedRefreshTokenAuthenticationMethodDTO>
{
    public OAuth2IssuedRefreshTokenAuthenticationMethodDTOValidator()
    {
        Include(new OAuth2AuthenticationMethodDTOValidator());

        RuleFor(dto => dto.RefreshToken)
            .NotEmpty()
            .MinimumLength(0)
            .MaximumLength(128)
            .Matches("^[\u0020-\u007E]{0,128}$");

        RuleFor(dto => dto.TokenEndpoint)
            .NotEmpty()
            .MinimumLength(8)
            .MaximumLength(1024)
            .Matches("^http(s?)://([:/?#[\\]@!$\u0026\u0027()*+,;\u003DA-Za-z0-9\\-._~]|(%[0-9A-Fa-f]{2}))+$");

        // Scope has no NotEmpty, and FluentValidation's length and regex rules skip null, so a
        // null scope passes. A non-null scope must be tokens drawn from '#' through '~', excluding
        // backslash, separated by single spaces.
        RuleFor(dto => dto.Scope)
            .MinimumLength(0)
            .MaximumLength(128)
            .Matches("^[\\u0023-\\u005B\\u005D-\\u007E]+(\\u0020[\\u0023-\\u005B\\u005D-\\u007E]+)*$");

        // The same optional treatment applies here: a null endpoint passes, and a present one must
        // match the token-endpoint URL pattern.
        RuleFor(dto => dto.AuthorizationEndpoint)
            .MinimumLength(8)
            .MaximumLength(1024)
            .Matches("^http(s?)://([:/?#[\\]@!$\u0026\u0027()*+,;\u003DA-Za-z0-9\\-._~]|(%[0-9A-Fa-f]{2}))+$");
    }
}
