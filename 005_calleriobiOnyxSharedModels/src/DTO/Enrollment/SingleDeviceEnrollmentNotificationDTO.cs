/*
 * Reports enrollment progress for one access property: state, try and template counts, three stage
 * results and a four-sided satellite pattern. SessionId and Area are optional. The validator
 * requires a non-empty property id and non-negative counts, and every enum value, including each
 * pattern side, must be a declared member.
 */
using System;
using FluentValidation;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment;

namespace callerio.biOnyx.Shared.Models.DTO.Enrollment
{
    public class EnrollmentNotificationDTO
    {
        public Guid AccessPropertyId { get; set; }

        public NotifyEnrollmentState State { get; set; }

        /// <summary>
        /// Count of attempts so far. The validator allows 0 but not negative values.
        /// </summary>
        public int TryCount { get; set; }

        public int TemplateCount { get; set; }

        public ExtractionResult ExtractionResult { get; set; }

        public AcceptanceResult AcceptanceResult { get; set; }

        public ConstructionResult ConstructionResult { get; set; }

        public SatellitePattern Pattern { get; set; }
        
        /// <summary>
        /// Neither SessionId nor Area has a rule, so null passes for both.
        /// </summary>
        public int? SessionId { get; set; }

        public int? Area { get; set; }

        public EnrollmentNotificationDTO() { }
    }

    public class EnrollmentNotificationDTOValidator : AbstractValidator<EnrollmentNotificationDTO>
    {
        public EnrollmentNotificationDTOValidator()
        {
            RuleFor(dto => dto.AccessPropertyId)
                .NotEmpty();
            RuleFor(dto => dto.State)
                .IsInEnum();
            // Zero is accepted for both counts, for example at the first notification, before any
            // template exists.
            RuleFor(dto => dto.TryCount)
                .GreaterThanOrEqualTo(0);
            RuleFor(dto => dto.TemplateCount)
                .GreaterThanOrEqualTo(0);
            RuleFor(dto => dto.ExtractionResult)
                .IsInEnum();
            RuleFor(dto => dto.AcceptanceResult)
                .IsInEnum();
            RuleFor(dto => dto.ConstructionResult)
                .IsInEnum();
            // Each pattern side has its own rule, so a failure is reported against that side's
            // property path.
            RuleFor(dto => dto.Pattern.Bottom)
                .IsInEnum();
            RuleFor(dto => dto.Pattern.Top)
                .IsInEnum();
            RuleFor(dto => dto.Pattern.Right)
                .IsInEnum();
            RuleFor(dto => dto.Pattern.Left)
                .IsInEnum();
        }
    }
}
