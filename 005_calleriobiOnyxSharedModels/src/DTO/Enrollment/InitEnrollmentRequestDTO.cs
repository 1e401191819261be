/*
 * Request that starts enrollment of one finger for a user, with a validator on the user id and the
 * finger.
 */
using System;
using FluentValidation;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;

namespace callerio.biOnyx.Shared.Models.DTO.Enrollment
{
    public class InitEnrollmentRequestDTO
    {
        public Guid UserId { get; set; }
        
        public FingerIdentifier FingerId { get; set; }
        public bool IsReEnrollment { get; set; }

        public InitEnrollmentRequestDTO() { }
    }

    public class InitEnrollmentRequestDTOValidator : AbstractValidator<InitEnrollmentRequestDTO>
    {
        public InitEnrollmentRequestDTOValidator()
        {
            // Guid.Empty fails this rule. IsReEnrollment has no rule, so either value passes.
            RuleFor(dto => dto.UserId)
                .NotEmpty()
                .NotEmpty();
            // The finger must be a declared FingerIdentifier member.
            RuleFor(dto => dto.FingerId)
                .IsInEnum();
        }
    }
}
