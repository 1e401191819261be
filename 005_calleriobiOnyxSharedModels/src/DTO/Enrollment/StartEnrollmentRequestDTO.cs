/*
 * Request to start enrollment of a finger at an access point for an access property, with optional
 * session and re-enrollment flag.
 */
using System;
using FluentValidation;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;

namespace callerio.biOnyx.Shared.Models.DTO.Enrollment
{
    public class StartEnrollmentRequestDTO
    {
        public int AccessPointId { get; set; }

        public Guid AccessPropertyId { get; set; }
        public int? SessionId { get; set; }

        public FingerIdentifier FingerId { get; set; }
        public bool IsReEnrollment { get; set; }
        
        public StartEnrollmentRequestDTO()
        {
        }
    }

    public class StartEnrollmentRequestDTOValidator : AbstractValidator<StartEnrollmentRequestDTO>
    {
        public StartEnrollmentRequestDTOValidator()
        {
            // Only the property id is checked. AccessPointId 0 and undefined FingerId values pass
            // here, unlike the checks on AccessPointId and FingerId in the other enrollment
            // validators.
            RuleFor(dto => dto.AccessPropertyId)
                .NotEmpty();
        }
    }
}
