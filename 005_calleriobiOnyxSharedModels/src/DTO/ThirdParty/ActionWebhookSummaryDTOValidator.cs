using System.ComponentModel.DataAnnotations;
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
  /// <summary>
  /// Integration and location names allow up to 128 characters and function names up to 50; all
  /// must also match the shared identifier pattern, and NotEmpty rejects null, empty and
  /// whitespace-only text.
  /// </summary>
  public class ActionWebhookSummaryDTOValidator : AbstractValidator<ActionWebhookSummaryDTO>
  {
    /// <summary>
    /// Creates a new instance of ActionWebhookSummaryDTOValidator.
    /// </summary>
    public ActionWebhookSummaryDTOValidator()
    {
        RuleFor(dto => dto.ActionWebhookId);
        RuleFor(dto => dto.IntegrationName).NotEmpty().MinimumLength(1).MaximumLength(128).Matches(ManagementValidationExpressions.NonEmptyTextIdentifier);
        RuleFor(dto => dto.LocationName).NotEmpty().MinimumLength(1).MaximumLength(128).Matches(ManagementValidationExpressions.NonEmptyTextIdentifier);
        RuleFor(dto => dto.FunctionName).NotEmpty().MinimumLength(1).MaximumLength(50).Matches(ManagementValidationExpressions.NonEmptyTextIdentifier);
        RuleFor(dto => dto.ExpiresAt);
        // The state is text: only the names of the modification state enum pass, e.g.
        // "UpdateRequested"; any other text fails.
        RuleFor(dto => dto.ModificationState).IsEnumName(typeof(ActionWebhookSummaryDTO.ModificationStateEnum));
    }
  }
}
