/*
 * Holds the OAuth2 endpoints, client id and scope for a third-party login, either set by hand or
 * copied from the issued-refresh-token DTO, and validates them with FluentValidation.
 */
using System.Diagnostics.CodeAnalysis;
using FluentValidation;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;

namespace callerio.biOnyx.Mobile.Core.Authentication.ThirdParty.Models
{
    public class ThirdPartyAuthenticationConfig
    {
        public ThirdPartyAuthenticationConfig()
        {
        }

        /// <summary>
        /// Copies four values from the DTO; a null DTO throws NullReferenceException.
        /// </summary>
        public ThirdPartyAuthenticationConfig(OAuth2IssuedRefreshTokenAuthenticationMethodDTO oAuth2IssuedRefreshTokenAuthenticationMethodDTO)
        {
            AuthorizationUrl = oAuth2IssuedRefreshTokenAuthenticationMethodDTO.AuthorizationEndpoint;
            ClientId = oAuth2IssuedRefreshTokenAuthenticationMethodDTO.ClientId;
            TokenUrl = oAuth2IssuedRefreshTokenAuthenticationMethodDTO.TokenEndpoint;
            Scope = oAuth2IssuedRefreshTokenAuthenticationMethodDTO.Scope;
        }

        public string ClientId { get; set; }

        public string AuthorizationUrl { get; set; }

        public string TokenUrl { get; set; }

        public string Scope { get; set; }

        [SuppressMessage("Major Code Smell", "S1067:Expressions should not be too complex", Justification = "<Pending>")]
        public bool IsValid()
        {
            // A new validator is built on each call. Only AuthorizationUrl is checked, so a config
            // with empty ClientId, TokenUrl or Scope still passes.
            var validator = new ThirdPartyAuthenticationConfigValidator();
            return validator.Validate(this).IsValid;
        }
    }

    public class ThirdPartyAuthenticationConfigValidator : AbstractValidator<ThirdPartyAuthenticationConfig>
    {
        public ThirdPartyAuthenticationConfigValidator()
        {
            // The only rule: AuthorizationUrl must be neither null nor empty.
            RuleFor(dto => dto.AuthorizationUrl).NotEmpty();
        }
    }
}
