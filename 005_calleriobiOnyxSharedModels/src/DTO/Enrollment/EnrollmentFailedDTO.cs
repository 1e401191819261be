/*
 * Wraps the reason an enrollment failed, and a validator that accepts only defined enum values.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Enrollment
{
    public class EnrollmentFailedDTO
    {
        public EnrollmentFailureReason Reason { get; set; }

        public EnrollmentFailedDTO(EnrollmentFailureReason reason)
        {
            Reason = reason;
        }

        public override string ToString()
        {
            // The tripled braces produce literal braces around the pair, giving "{Reason=<member
            // name>}".
            return $"{{{nameof(Reason)}={Reason}}}";
        }
    }

    public class EnrollmentFailedDTOValidator : AbstractValidator<EnrollmentFailedDTO>
    {
        public EnrollmentFailedDTOValidator()
        {
            // Rejects integers cast to the enum that match no declared member.
            RuleFor(dto => dto.Reason)
                .IsInEnum();
        }
    }
}
