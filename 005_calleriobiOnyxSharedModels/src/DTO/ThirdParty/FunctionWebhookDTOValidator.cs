/*
 * Validates a complete function webhook by pulling in every summary rule through Include, then
 * requiring a Definition checked by its own validator.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
    public class FunctionWebhookDTOValidator : AbstractValidator<FunctionWebhookDTO>
    {
        public FunctionWebhookDTOValidator()
        {
            var summaryValidator = new FunctionWebhookSummaryDTOValidator();
            Include(summaryValidator);

            RuleFor(dto => dto.Definition)
                .NotEmpty()
                .SetValidator(new FunctionWebhookDefinitionDTOValidator());
        }
    }
}
