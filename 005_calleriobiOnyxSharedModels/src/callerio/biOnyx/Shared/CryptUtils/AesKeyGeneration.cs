using System;
using System.Security.Cryptography;

namespace callerio.biOnyx.Shared.CryptUtils
{
    /// <summary>
    /// New random AES keys as Base64 text (the form in which the app keeps backup keys and shows
    /// them as QR code).
    /// </summary>
    public static class AesKeyGeneration
    {
        /// <summary>
        /// A new random 128-bit key, Base64 encoded (24 characters).
        /// </summary>
        public static string GenerateAesKey128() => GenerateAesKey(128);

        /// <summary>
        /// A new random 256-bit key, Base64 encoded (44 characters).
        /// </summary>
        public static string GenerateAesKey256() => GenerateAesKey(256);

        /// <summary>
        /// A new random key of <paramref name="bits"/> (128, 192 or 256), Base64 encoded.
        /// </summary>
        public static string GenerateAesKey(int bits)
        {
            if (bits != 128 && bits != 192 && bits != 256)
            {
                throw new ArgumentOutOfRangeException(nameof(bits), bits, "AES keys are 128, 192 or 256 bits long.");
            }

            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(bits / 8));
        }
    }
}
