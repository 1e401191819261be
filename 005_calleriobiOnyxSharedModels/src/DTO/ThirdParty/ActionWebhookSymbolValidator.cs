/*
 * Property validator for a webhook summary's symbol: IsValid returns true for every value, and the
 * message template is the error code, or empty when null.
 */
using FluentValidation;
using FluentValidation.Validators;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
  public class ActionWebhookSymbolValidator : IPropertyValidator<InternalActionWebhookSummaryDTO, ActionWebhookSymbol>
  {
    public bool IsValid(ValidationContext<InternalActionWebhookSummaryDTO> context, ActionWebhookSymbol value)
    {
        return true;
    }

    public string GetDefaultMessageTemplate(string errorCode)
        => errorCode ?? string.Empty;

    public string Name => "ActionWebhookSymbolValidator";
  }
}
