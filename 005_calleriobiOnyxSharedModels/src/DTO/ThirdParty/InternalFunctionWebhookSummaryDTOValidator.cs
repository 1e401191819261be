/*
 * Validates an internal function webhook summary by applying the shared summary rules, then
 * checking its symbol, a function id of at least 1 and a sixteen-digit actor device id.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
    public class InternalFunctionWebhookSummaryDTOValidator : AbstractValidator<InternalFunctionWebhookSummaryDTO>
    {
        public InternalFunctionWebhookSummaryDTOValidator()
        {
            // Base summary rules first, then the internal-only fields, as for action webhooks.
            Include(new FunctionWebhookSummaryDTOValidator());
            RuleFor(dto => dto.Symbol)
                .SetValidator(new FunctionWebhookSymbolValidator());
            // The upper bound is the largest int, so only the lower bound can fail; for example, 0
            // fails.
            RuleFor(dto => dto.FunctionId)
                .GreaterThanOrEqualTo(1)
                .LessThanOrEqualTo(int.MaxValue);
            RuleFor(dto => dto.ActorDeviceId)
                .MinimumLength(16)
                .MaximumLength(16)
                .Matches("^\\d{16}$");
        }
    }
}
