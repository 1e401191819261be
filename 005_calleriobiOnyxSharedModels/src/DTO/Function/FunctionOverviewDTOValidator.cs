/*
 * Validates a function overview's name, enum fields and duration; the access point overview
 * validator pulls in these same rules through Include.
 */
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Relay;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.Function;

public class FunctionOverviewDTOValidator : AbstractValidator<FunctionOverviewDTO>
{
    public FunctionOverviewDTOValidator()
    {
        RuleFor(dto => dto.Name).NotEmpty();
        RuleFor(dto => dto.Type).IsInEnum();
        RuleFor(dto => dto.Operation).IsInEnum();
        RuleFor(dto => dto.OnlineStatus).IsInEnum();
        // Zero is allowed; only negative durations fail.
        RuleFor(dto => dto.Duration).GreaterThanOrEqualTo(0);
    }
}
