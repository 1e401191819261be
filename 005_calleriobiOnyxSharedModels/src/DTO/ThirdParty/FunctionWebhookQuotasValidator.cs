/*
 * Rejects negative Free or Used counts in a quota record; zero passes for both because each bound
 * is inclusive.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
    public class FunctionWebhookQuotasValidator : AbstractValidator<FunctionWebhookQuotas>
    {
        public FunctionWebhookQuotasValidator()
        {
            RuleFor(dto => dto.Free)
                .GreaterThanOrEqualTo(0);

            RuleFor(dto => dto.Used)
                .GreaterThanOrEqualTo(0);
        }
    }
}
