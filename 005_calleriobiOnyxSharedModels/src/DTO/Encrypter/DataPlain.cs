/*
 * Models the plain Erp data payload, a creation time plus a message string mapped to JSON keys,
 * and validates that both are supplied.
 */
using System.Diagnostics.CodeAnalysis;
using FluentValidation;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace callerio.biOnyx.Shared.Models.DTO.Encrypter
{
    /// <summary>
    /// Data which comes in Erp schema
    /// {"data":{"creationTime":"1600181413","msg":"CAQoAA=="}}
    /// </summary>
	[ExcludeFromCodeCoverage]
	public class DataPlainDTO
    {
        [JsonProperty("creationTime")]
        [Required]
        public long CreationTime { get; set; }

        [JsonProperty("msg")] [Required] public string Msg { get; set; }
    }

    [ExcludeFromCodeCoverage]
	public class DataPlainDTOValidator : AbstractValidator<DataPlainDTO>
	{
		public DataPlainDTOValidator()
		{
			// NotEmpty on this long rejects 0, its default value.
			RuleFor(dto => dto.CreationTime)
				.NotEmpty();
			// Null, empty or whitespace-only messages fail.
			RuleFor(dto => dto.Msg)
				.NotEmpty();
		}
	}
}
