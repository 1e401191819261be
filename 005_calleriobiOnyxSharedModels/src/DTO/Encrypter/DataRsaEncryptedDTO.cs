/*
 * Holds the version, key hash and timestamp describing RSA-encrypted data; CreationTime is read
 * and written under the JSON key timestamp.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace callerio.biOnyx.Shared.Models.DTO.Encrypter
{
	[ExcludeFromCodeCoverage]
	public class DataRsaEncryptedDTO
	{
		[JsonProperty("version")]
        [Required]
		public int Version { get; set; }

		[JsonProperty("keyHash")]
        [Required]
		public string KeyHash { get; set; }

		[JsonProperty("timestamp")]
        [Required]
		public long CreationTime { get; set; }
	}
}
