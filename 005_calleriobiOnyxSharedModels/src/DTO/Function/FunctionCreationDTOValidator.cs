/*
 * Rejects function-creation requests with a blank name, undefined enum values, a null access point
 * list or a negative relay duration.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Function;

public class FunctionCreationDTOValidator : AbstractValidator<FunctionCreationDTO>
{
    public FunctionCreationDTOValidator()
    {
        RuleFor(dto => dto.Name).NotEmpty();
        RuleFor(dto => dto.FunctionType).IsInEnum();
        RuleFor(dto => dto.RelayOperation).IsInEnum();
        // An empty list passes this rule; only null fails.
        RuleFor(dto => dto.AccessPointIds).NotNull();
        RuleFor(dto => dto.RelayDuration).GreaterThanOrEqualTo(0);
    }
}
