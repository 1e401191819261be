/*
 * Checks an encrypted integrity token: the nonce and token must be non-empty, and the nonce time
 * must be after a fixed cutoff.
 */
using System;

using FluentValidation;

#nullable enable

namespace callerio.biOnyx.Shared.Models.DTO.MobileClient
{
    public class EncryptedIntegrityResponseDTOValidator : AbstractValidator<EncryptedIntegrityTokenDTO>
    {
        public EncryptedIntegrityResponseDTOValidator()
        {
            RuleFor(dto => dto.Nonce)
                .NotEmpty();
            RuleFor(dto => dto.IntegrityToken)
                .NotEmpty();
            RuleFor(dto => dto.NonceCreated)
                .NotNull()
                .GreaterThan(new DateTime(2020, 5, 1));
        }
    }
}
