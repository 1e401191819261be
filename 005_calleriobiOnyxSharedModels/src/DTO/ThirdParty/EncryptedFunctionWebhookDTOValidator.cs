/*
 * Validates an encrypted function webhook with the function summary rules plus a Base64 check on
 * the encrypted definition.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
  public class EncryptedFunctionWebhookDTOValidator : AbstractValidator<EncryptedFunctionWebhookDTO>
  {
    public EncryptedFunctionWebhookDTOValidator()
    {
      Include(new InternalFunctionWebhookSummaryDTOValidator());
      RuleFor(dto => dto.EncryptedDefinition).Matches(Validations.SerializationPatterns.Base64);
    }
  }
}
