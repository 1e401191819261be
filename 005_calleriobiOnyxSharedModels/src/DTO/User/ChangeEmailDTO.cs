/*
 * Requests a new email address together with a language code. The validator applies
 * FluentValidation's ASP.NET Core–compatible email check and requires a code of exactly two
 * characters.
 */
using FluentValidation;
using System.Diagnostics.CodeAnalysis;

namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [TypewriterEnabled]
    [ExcludeFromCodeCoverage]
    public class ChangeEmailDTO
    {
        public string NewEmail { get; set; }

        /// <summary>
        /// 2 letter language code, like en, de....
        /// </summary>
        public string TwoLetterIsoLangCode { get; set; }
    }

    public class ChangeEmailDTOValidator : AbstractValidator<ChangeEmailDTO>
    {
        public ChangeEmailDTOValidator()
        {
#pragma warning disable CS0618
            // CS0618 is the obsolete-member warning, and it is silenced only around this rule
            // because the rule uses the AspNetCoreCompatible mode.
            this.RuleFor(dto => dto.NewEmail).EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible);
#pragma warning restore CS0618
            // Length(2) checks only the character count, so any two characters pass and a null
            // code is not rejected.
            this.RuleFor(dto => dto.TwoLetterIsoLangCode).Length(2);
        }
    }
}
