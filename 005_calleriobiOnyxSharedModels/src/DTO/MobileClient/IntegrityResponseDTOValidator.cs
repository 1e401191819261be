/*
 * Checks that an integrity result has a nonce and an app verdict, and that its creation time is
 * after a fixed cutoff.
 */
using System;

using FluentValidation;

#nullable enable

namespace callerio.biOnyx.Shared.Models.DTO.MobileClient
{
    public class IntegrityResponseDTOValidator : AbstractValidator<IntegrityResultDTO>
    {
        public IntegrityResponseDTOValidator()
        {
            RuleFor(dto => dto.Nonce)
                .NotEmpty();
            RuleFor(dto => dto.AppRecognitionVerdict)
                .NotEmpty();
            RuleFor(dto => dto.Created)
                .NotNull()
                .GreaterThan(new DateTime(2020, 5, 1));
        }
    }
}
