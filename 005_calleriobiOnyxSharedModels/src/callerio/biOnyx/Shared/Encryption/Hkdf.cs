using System.Security.Cryptography;

namespace callerio.biOnyx.Shared.Encryption
{
    /// <summary>
    /// HMAC-based key derivation (RFC 5869) with SHA-256.
    /// </summary>
    public static class Hkdf
    {
        /// <summary>
        /// Length of the derived keys in bytes (an AES-256 key).
        /// </summary>
        public const int KeyLength = 32;

        /// <summary>
        /// Derives a 32-byte key from the input key material, the salt and the context information.
        /// </summary>
        public static byte[] DeriveKey(byte[] inputKeyMaterial, byte[] salt, byte[] info)
        {
            return HKDF.DeriveKey(HashAlgorithmName.SHA256, inputKeyMaterial, KeyLength, salt, info);
        }
    }
}
