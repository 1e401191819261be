/*
 * Response to a single-device enrollment start. It is built from an IoT EnrollmentResponse or
 * filled in by a deserializer.
 */
using System;
using FluentValidation;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment.Responses;

namespace callerio.biOnyx.Shared.Models.DTO.Enrollment
{
    public class StartEnrollmentForSingleDeviceResponseDTO
    {
        /// <summary>
        /// Copies the success flag and the property and session ids out of
        /// enrollmentResponse.Result. enrollmentResponse must not be null.
        /// </summary>
        public StartEnrollmentForSingleDeviceResponseDTO(EnrollmentResponse enrollmentResponse)
        {
            IsSuccessful = enrollmentResponse.IsSuccessful;
            AccessPropertyId = enrollmentResponse.Result.AccessPropertyId;
            SessionId = enrollmentResponse.Result.SessionId;
        }

        /// <remarks>
        /// Needed for deserialization.
        /// </remarks>
        public StartEnrollmentForSingleDeviceResponseDTO()
        {
        }

        /// <summary>
        /// Settable so the parameterless constructor path can populate every field.
        /// </summary>
        public bool IsSuccessful { get; set; }

        public Guid AccessPropertyId { get; set; }

        public int? SessionId { get; set; }
    }

    public class StartEnrollmentForSingleDeviceResponseDTOValidator : AbstractValidator<StartEnrollmentForSingleDeviceResponseDTO>
    {
        public StartEnrollmentForSingleDeviceResponseDTOValidator()
        {
            // The only rule. A response with IsSuccessful false and a null SessionId still
            // validates.
            RuleFor(dto => dto.AccessPropertyId)
                .NotEmpty();
        }
    }
}
