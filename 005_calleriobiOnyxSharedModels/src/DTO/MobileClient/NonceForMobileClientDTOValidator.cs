/*
 * Checks that a nonce request has a device id and a nonce, and that its creation time is after a
 * fixed cutoff.
 */
using System;

using FluentValidation;

#nullable enable

namespace callerio.biOnyx.Shared.Models.DTO.MobileClient
{
    public class NonceForMobileClientDTOValidator : AbstractValidator<CreateNonceForMobileClientDTO>
    {
        public NonceForMobileClientDTOValidator()
        {
            RuleFor(dto => dto.DeviceId)
                .NotEmpty();
            RuleFor(dto => dto.Nonce)
                .NotEmpty();
            RuleFor(dto => dto.Created)
                .NotNull()
                .GreaterThan(new DateTime(2020, 5, 1));
        }
    }
}
