/*
 * Pairs a user with the minimum Android and iOS app versions, and validates that both versions are
 * set and that the user passes UserDTOValidator.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.User
{
    [Serializable]
    [TypewriterEnabled]
    [ExcludeFromCodeCoverage]
    public class OutdatedApiDTO
    {
        public UserDTO User { get; set; }
        public Version MinVersionAndroid { get; set; }
        public Version MinVersionIos { get; set; }
    }
    
    public class OutdatedApiDTOValidator : AbstractValidator<OutdatedApiDTO>
    {
        public OutdatedApiDTOValidator()
        {
            // Stop ends each rule's chain at its first failure, so a null User reports only the
            // NotNull error.
            CascadeMode = CascadeMode.Stop;
            RuleFor(dto => dto.MinVersionAndroid).NotNull().NotEmpty();
            RuleFor(dto => dto.MinVersionIos).NotNull().NotEmpty();
            RuleFor(dto => dto.User).NotNull().SetValidator(new UserDTOValidator());
        }
    }
}
