/*
 * Extends the shared action webhook summary rules with internal checks: the symbol goes through
 * its own validator and the function id must be at least 1.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
	public class InternalActionWebhookSummaryDTOValidator : AbstractValidator<InternalActionWebhookSummaryDTO>
	{
		public InternalActionWebhookSummaryDTOValidator()
		{
			Include(new ActionWebhookSummaryDTOValidator());

			RuleFor(dto => dto.Symbol)
				.SetValidator(new ActionWebhookSymbolValidator());

			RuleFor(dto => dto.FunctionId)
				.GreaterThanOrEqualTo(1)
				.LessThanOrEqualTo(int.MaxValue);

			// The device id must be exactly sixteen digits, so a 15-digit value or one containing
			// a letter fails.
			RuleFor(dto => dto.ActorDeviceId)
				.MinimumLength(16)
				.MaximumLength(16)
				.Matches("^\\d{16}$");

			RuleFor(dto => dto.AccessPropertyIds);
		}
	}
}
