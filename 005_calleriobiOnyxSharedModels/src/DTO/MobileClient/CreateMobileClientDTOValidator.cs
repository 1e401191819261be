/*
 * Checks that every field of a mobile client registration is filled in and that its creation time
 * is later than a fixed cutoff.
 */
using System;

using FluentValidation;

#nullable enable

namespace callerio.biOnyx.Shared.Models.DTO.MobileClient
{
    public class CreateMobileClientDTOValidator : AbstractValidator<CreateMobileClientDTO>
    {
        public CreateMobileClientDTOValidator()
        {
            RuleFor(dto => dto.DeviceId)
                .NotEmpty();
            RuleFor(dto => dto.DeviceTyp)
                .NotEmpty();
            RuleFor(dto => dto.DeviceName)
                .NotEmpty();
            RuleFor(dto => dto.PublicKey)
                .NotEmpty();
            // A default DateTime would be at or before the cutoff, so an unset Created fails this
            // rule.
            RuleFor(dto => dto.Created)
                .NotNull()
                .GreaterThan(new DateTime(2020, 5, 1));
        }
    }
}
