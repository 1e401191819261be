/*
 * Secure-storage key names. The first three equal their own identifiers through nameof, and the
 * last is a fixed snake-case string.
 */
namespace callerio.biOnyx.Mobile.Core.Constants
{
    public static class SecureStorageKeys
    {
        public const string SysKey = nameof(SysKey);
        public const string MobileClientSecret = nameof(MobileClientSecret);
        public const string MobileClientSecretPrivateKey = nameof(MobileClientSecretPrivateKey);
        public const string CachedDeviceTokenKey = "cached_device_token";
    }
}
