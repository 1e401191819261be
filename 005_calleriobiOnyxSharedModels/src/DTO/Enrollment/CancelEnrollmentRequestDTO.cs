/*
 * Request to cancel an enrollment for an access property, with an optional session and a
 * re-enrollment flag. The paired FluentValidation validator checks only the property id.
 */
using System;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Enrollment
{
    public class CancelEnrollmentRequestDTO
    {
        public Guid AccessPropertyId { get; set; }

        public int? SessionId { get; set; }

        public bool IsReEnrollment { get; set; }
        
        /// <summary>
        /// Leaves AccessPropertyId as Guid.Empty, which the validator rejects until a value is set.
        /// </summary>
        public CancelEnrollmentRequestDTO()
        {
        }

        public CancelEnrollmentRequestDTO(Guid accessPropertyId, int? sessionId, bool isReEnrollment)
        {
            AccessPropertyId = accessPropertyId;
            SessionId = sessionId;
            IsReEnrollment = isReEnrollment;
        }
    }

    public class CancelEnrollmentRequestDTOValidator : AbstractValidator<CancelEnrollmentRequestDTO>
    {
        public CancelEnrollmentRequestDTOValidator()
        {
            // NotEmpty on a Guid rejects Guid.Empty. A null SessionId is accepted.
            RuleFor(dto => dto.AccessPropertyId)
                .NotEmpty();
        }
    }
}
