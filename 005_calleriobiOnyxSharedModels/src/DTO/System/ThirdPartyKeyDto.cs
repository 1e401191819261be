/*
 * Holds a public and private key pair, with a FluentValidation validator that requires both keys
 * to be present.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.System
{
    public class ThirdPartyKeyDto
    {
        public string PublicKey { get; set; }
        public string PrivateKey { get; set; }
    }

    public class EnableThirdPartyDtoValidator : AbstractValidator<ThirdPartyKeyDto>
    {
        public EnableThirdPartyDtoValidator()
        {
            // Whitespace-only keys also fail NotEmpty, and each key is checked on its own.
            RuleFor(dto => dto.PublicKey).NotEmpty();
            RuleFor(dto => dto.PrivateKey).NotEmpty();
        }
    }
}
