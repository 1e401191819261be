/*
 * Carries one finger's enrollment record for an access property and checks it with
 * FluentValidation: the id must be non-empty, the finger identifier must be a defined enum value,
 * and the template storage path must be non-empty.
 */
using System;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO
{
    public class FingerDTO
    {
        public Guid AccessPropertyId { get; set; }

        public FingerIdentifier FingerId { get; set; }

        public bool IsEnrolled { get; set; }

        public string FingerTemplateStoragePath { get; set; }
    }

    public class FingerDTOValidator : AbstractValidator<FingerDTO>
    {
        public FingerDTOValidator()
        {
            // Each rule stops at its first failing check, so an empty id yields a single error
            // instead of one per check.
            this.CascadeMode = CascadeMode.Stop;

            this.RuleFor(dto => dto.AccessPropertyId)
                .NotNull()
                .NotEmpty();
            this.RuleFor(dto => dto.FingerId).IsInEnum();
            this.RuleFor(dto => dto.FingerTemplateStoragePath).NotEmpty();
        }
    }
}
