/*
 * Checks a SystemKeyHashesDto with a single whole-object rule that passes only when IsValid
 * returns true.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.System;

public class SystemKeyHashesDtoValidator: AbstractValidator<SystemKeyHashesDto>
{
    public SystemKeyHashesDtoValidator()
    {
        RuleFor(dto => dto)
            .Must(d => d.IsValid());
    }
}
