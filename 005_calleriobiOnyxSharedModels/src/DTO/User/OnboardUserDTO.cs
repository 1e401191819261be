using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [TypewriterEnabled]
    public class OnboardUserDTO
    {
        /// <summary>
        ///     Initial location name
        /// </summary>
        public string LocationName { get; set; }

        /// <summary>
        ///     Role that the user should have in the system
        /// </summary>
        public UserRole UserRole { get; set; }

        /// <summary>
        ///     User's preferred language
        /// </summary>
        public string TwoLetterIsoLangCode { get; set; }

        public override string ToString() => $"{{{nameof(LocationName)}={LocationName}, {nameof(UserRole)}={UserRole}, {nameof(TwoLetterIsoLangCode)}={TwoLetterIsoLangCode}}}";
    }

    
    public class OnboardUserDTOValidator : AbstractValidator<OnboardUserDTO>
    {
        /// <summary>
        /// Validates onboarding input: a location name, a defined role and a two-letter language
        /// code.
        /// </summary>
        public OnboardUserDTOValidator()
        {
            // An empty location name still passes; only null is rejected.
            RuleFor(dto => dto.LocationName).NotNull();
            RuleFor(dto => dto.UserRole).IsInEnum();
            // Length(2) counts characters only, so any two characters pass, and null is not
            // rejected.
            RuleFor(dto => dto.TwoLetterIsoLangCode).Length(2);
        }
    }
}
