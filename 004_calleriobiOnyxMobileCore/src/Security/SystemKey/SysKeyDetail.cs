/*
 * Describes one key entry as it maps to JSON: a numeric id, the key string, its type, and expiry
 * and optional invalidation dates kept as plain strings. The empty constructor leaves every member
 * at its default. The full constructor defaults the type to AES_256_GCM and the invalidation date
 * to null.
 */
using Newtonsoft.Json;

namespace callerio.biOnyx.Mobile.Core.Security.SystemKey;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public class SysKeyDetail
{
    public SysKeyDetail()
    {
    }

    public SysKeyDetail(
        int keyId,
        string key,
        string expDate,
        KeyType keyType = KeyType.AES_256_GCM,
        string? invalidationDate = null)
    {
        KeyId = keyId;
        Key = key;
        ExpDate = expDate;
        InvalidationDate = invalidationDate;
        KeyType = keyType;
    }

    [JsonProperty("keyId")]
    public int KeyId { get; set; }

    [JsonProperty("key")]
    public string Key { get; set; }

    [JsonProperty("keyType")]
    public KeyType KeyType { get; set; }

    [JsonProperty("expDate")]
    public string ExpDate { get; set; }

    [JsonProperty("invDate")]
    public string? InvalidationDate { get; set; }
}
