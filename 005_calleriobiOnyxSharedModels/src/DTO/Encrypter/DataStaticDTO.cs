/*
 * Carries a purpose type and an optional feature-specific string for static data, with a validator
 * that requires only the purpose type.
 */
using System.Diagnostics.CodeAnalysis;
using FluentValidation;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace callerio.biOnyx.Shared.Models.DTO.Encrypter
{
    [ExcludeFromCodeCoverage]
	public class DataStaticDTO
	{
		[JsonProperty("purposeType")]
        [Required]
		public PurposeTypeEnum PurposeType { get; set; }

        [JsonProperty("featureSpecificData")]
        public string FeatureSpecificData { get; set; }
	}

    [ExcludeFromCodeCoverage]
	public class DataStatiDTOValidator : AbstractValidator<DataStaticDTO>
	{
		public DataStatiDTOValidator()
		{
            // NotEmpty rejects the enum's default, zero-valued member, not just a missing value.
            RuleFor(dto => dto.PurposeType)
                .NotEmpty();
        }
	}
}
