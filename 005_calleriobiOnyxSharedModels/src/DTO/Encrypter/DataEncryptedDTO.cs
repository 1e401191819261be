/*
 * Holds the metadata that goes with an encrypted payload: key hash, kdf salt, creation time,
 * device id and two optional extra strings. Each field is mapped to a camelCase JSON name, and the
 * four marked Required are mandatory.
 */
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.DTO.Encrypter
{

    [ExcludeFromCodeCoverage]
    public class DataEncryptedDTO
    {
        [Required]
        [JsonProperty("keyHash")]
        public string KeyHash { get; set; }

        [Required]
        [JsonProperty("kdfSalt")]
        public string KdfSalt { get; set; }

        /// <summary>
        /// Serialized as "timestamp", not "creationTime". Required never fails on a non-nullable
        /// long, so a zero value still passes.
        /// </summary>
        [Required]
        [JsonProperty("timestamp")]
        public long CreationTime { get; set; }

        [JsonProperty("extraKdfData")]
        public string ExtraKdfData { get; set; }

        [Required]
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("extraData")]
        public string ExtraData { get; set; }
    }
}
