/*
 * Request to start or restart enrollment on a single device for an access property.
 */
using System;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Enrollment
{
    public class StartEnrollmentForSingleDeviceRequestDTO
    {
        public string DeviceId { get; set; }
        public Guid AccessPropertyId { get; set; }
        /// <summary>
        /// Optional. A null session passes validation.
        /// </summary>
        public int? SessionId { get; set; }
        public bool IsReEnrollment { get; set; }
        
        public StartEnrollmentForSingleDeviceRequestDTO()
        {
        }
    }

    public class StartEnrollmentForSingleDeviceRequestDTOValidator : AbstractValidator<StartEnrollmentForSingleDeviceRequestDTO>
    {
        public StartEnrollmentForSingleDeviceRequestDTOValidator()
        {
            // FluentValidation NotEmpty on a string rejects null, "" and whitespace-only device
            // ids.
            RuleFor(dto => dto.DeviceId)
                .NotEmpty();
            RuleFor(dto => dto.AccessPropertyId)
                .NotEmpty();
        }
    }
}
