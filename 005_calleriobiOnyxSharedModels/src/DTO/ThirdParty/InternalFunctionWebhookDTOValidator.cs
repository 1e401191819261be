/*
 * Validates an internal function webhook by applying the internal summary rules, then requiring a
 * non-empty definition that passes the function definition rules.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
	public class InternalFunctionWebhookDTOValidator : AbstractValidator<InternalFunctionWebhookDTO>
	{
		public InternalFunctionWebhookDTOValidator()
		{
			Include(new InternalFunctionWebhookSummaryDTOValidator());
			RuleFor(dto => dto.Definition)
				.NotEmpty()
				.SetValidator(new FunctionWebhookDefinitionDTOValidator());
		}
	}
}
