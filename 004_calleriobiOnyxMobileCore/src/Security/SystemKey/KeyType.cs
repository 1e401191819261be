/*
 * Enumerates key types; AES_256_GCM is the only member defined.
 */
namespace callerio.biOnyx.Mobile.Core.Security.SystemKey
{
    public enum KeyType
    {
        AES_256_GCM
    }
}
