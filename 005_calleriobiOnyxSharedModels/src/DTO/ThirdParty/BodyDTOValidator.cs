/*
 * Validates a request body: non-empty content up to 1024 characters, with an allowed content type.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
  public class BodyDTOValidator : AbstractValidator<BodyDTO>
  {
    public BodyDTOValidator()
    {
      // A null content type skips this pattern check.
      RuleFor(dto => dto.ContentType).Matches(ManagementValidationExpressions.RequestBodyContentTypes);
      RuleFor(dto => dto.Content)
        .NotEmpty()
        .MaximumLength(1024);
    }
  }
}
