/*
 * Request sent after enrollment has started, listing the device ids that enrolled successfully for
 * an access point and access property.
 */
using System;
using System.Collections.Generic;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Enrollment
{
    public class PostStartEnrollmentRequestDTO
    { 
        public List<string> SuccessfulEnrollmentDeviceIds { get; set; }

        public int AccessPointId { get; set; }

        public Guid AccessPropertyId { get; set; }
        public int? SessionId { get; set; }

        public PostStartEnrollmentRequestDTO()

        {
        }
    }

    public class PostStartEnrollmentRequestDTOValidator : AbstractValidator<PostStartEnrollmentRequestDTO>
    {
        public PostStartEnrollmentRequestDTOValidator()
        {
            // NotNull lets an empty list through, so zero successful devices is a valid request.
            RuleFor(dto => dto.SuccessfulEnrollmentDeviceIds)
                .NotNull();
            // NotEmpty on an int rejects 0, which is also the default left by the parameterless
            // constructor.
            RuleFor(dto => dto.AccessPointId)
                .NotEmpty();
            RuleFor(dto => dto.AccessPropertyId)
                .NotEmpty();
        }
    }
}
