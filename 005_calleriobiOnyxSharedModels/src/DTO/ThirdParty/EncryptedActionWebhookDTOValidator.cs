/*
 * Validates an encrypted action webhook with all the summary rules plus a Base64 check on the
 * encrypted definition.
 */
using System.ComponentModel.DataAnnotations;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
  public class EncryptedActionWebhookDTOValidator : AbstractValidator<EncryptedActionWebhookDTO>
  {
    public EncryptedActionWebhookDTOValidator()
    {
      Include(new InternalActionWebhookSummaryDTOValidator());
      RuleFor(dto => dto.EncryptedDefinition).Matches(Validations.SerializationPatterns.Base64);
    }
  }
}
