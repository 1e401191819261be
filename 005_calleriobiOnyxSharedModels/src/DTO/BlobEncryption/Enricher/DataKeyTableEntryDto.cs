using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.DTO.BlobEncryption.Enricher
{
    /// <summary>
    /// One entry of a blob's data key table: the blob's data key, encrypted with the key named by its hash.
    /// </summary>
    public class DataKeyTableEntryDto
    {
        [JsonProperty("keyHash")]
        public string KeyHash { get; set; }

        [JsonProperty("keyType")]
        public DataKeyType KeyType { get; set; }

        /// <summary>
        /// Base64 of the encrypted data key.
        /// </summary>
        [JsonProperty("encDataKey")]
        public string EncDataKey { get; set; }
    }
}
