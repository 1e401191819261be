/*
 * Validates an internal action webhook by applying all the internal summary rules, then requiring
 * a non-empty definition that also passes the action definition rules.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
	public class InternalActionWebhookDTOValidator : AbstractValidator<InternalActionWebhookDTO>
	{
		public InternalActionWebhookDTOValidator()
		{
			Include(new InternalActionWebhookSummaryDTOValidator());
			RuleFor(dto => dto.Definition)
				.NotEmpty()
				.SetValidator(new ActionWebhookDefinitionDTOValidator());
		}
	}
}
