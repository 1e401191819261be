/*
 * Validates the name fields of a webhook summary against length caps and one shared naming
 * pattern, and defines a property validator for webhook symbols that accepts every value.
 */
using FluentValidation;
using FluentValidation.Validators;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
    public class FunctionWebhookSummaryDTOValidator : AbstractValidator<FunctionWebhookSummaryDTO>
    {
        /// <summary>
        /// A name may not start with a digit or whitespace, may hold letters, numbers, punctuation
        /// and plain spaces, and must end in a non-space, so "Acme " and "1st" both fail.
        /// </summary>
        private const string NamePattern = "^(?![\\d\\s])[\\p{L}\\p{N}\\p{P}\\u0020]*[\\p{L}\\p{N}\\p{P}]$";

        public FunctionWebhookSummaryDTOValidator()
        {
            RuleFor(dto => dto.FunctionWebhookId);
            RuleFor(dto => dto.IntegrationName).NotEmpty().MinimumLength(0).MaximumLength(128).Matches(NamePattern);
            RuleFor(dto => dto.LocationName).MinimumLength(0).MaximumLength(128).Matches(NamePattern);
            RuleFor(dto => dto.FunctionName).MinimumLength(0).MaximumLength(50).Matches(NamePattern);
            RuleFor(dto => dto.ExpiresAt);
            RuleFor(dto => dto.ModificationState);
        }
    }

    public class FunctionWebhookSymbolValidator : IPropertyValidator<InternalFunctionWebhookSummaryDTO, FunctionWebhookSymbol>
    {
        public bool IsValid(ValidationContext<InternalFunctionWebhookSummaryDTO> context, FunctionWebhookSymbol value) => true;
        public string GetDefaultMessageTemplate(string errorCode) => errorCode ?? string.Empty;
        public string Name => nameof(FunctionWebhookSymbolValidator);
    }
}
