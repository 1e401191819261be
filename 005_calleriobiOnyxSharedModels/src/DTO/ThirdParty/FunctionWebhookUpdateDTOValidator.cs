/*
 * Checks a function webhook update: the location name may be up to 128 characters and the function
 * name up to 50, and both must fit one text pattern.
 */
using FluentValidation;

namespace callerio.biOnyx.Shared.Models.DTO.ThirdParty
{
	public class FunctionWebhookUpdateDTOValidator : AbstractValidator<FunctionWebhookUpdateDTO>
	{
		public FunctionWebhookUpdateDTOValidator()
		{
			RuleFor(dto => dto.LocationName)
				.MinimumLength(0)
				.MaximumLength(128)
				.Matches("^(?![\\d\\s])[\\p{L}\\p{N}\\p{P}\\u0020]*[\\p{L}\\p{N}\\p{P}]$");

			RuleFor(dto => dto.FunctionName)
				.MinimumLength(0)
				.MaximumLength(50)
				.Matches("^(?![\\d\\s])[\\p{L}\\p{N}\\p{P}\\u0020]*[\\p{L}\\p{N}\\p{P}]$");
		}
	}
}
