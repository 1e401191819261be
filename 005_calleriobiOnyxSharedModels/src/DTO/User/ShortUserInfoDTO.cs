/*
 * Holds a user's id and display name, with a validator that requires both.
 */
using System;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.User {
    [TypewriterEnabled]
    [Serializable]
    public class ShortUserInfoDTO
    {
        /// <summary>
        /// Id of the user
        /// </summary>
        public Guid Id { get; set; }
        
        /// <summary>
        /// Displayed name
        /// </summary>
        public String Name{ get; set; }
    }
    
    public class ShortUserInfoDTOValidator : AbstractValidator<ShortUserInfoDTO>
    {
        public ShortUserInfoDTOValidator()
        {
            // Guid.Empty fails; for Name, NotEmpty also rejects null and whitespace-only strings.
            RuleFor(dto => dto.Id).NotNull().NotEmpty();
            RuleFor(dto => dto.Name).NotEmpty();
        }
    }
}
