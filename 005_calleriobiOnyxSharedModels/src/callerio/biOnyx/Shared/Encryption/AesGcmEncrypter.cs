using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace callerio.biOnyx.Shared.Encryption
{
    /// <summary>
    /// AES-GCM encryption. A ciphertext is laid out as nonce (12 bytes), encrypted data and tag (16 bytes).
    /// </summary>
    public static class AesGcmEncrypter
    {
        public const int NonceSize = 12;
        public const int TagSize = 16;
        private const int SaltSize = 16;
        private const int DefaultIterations = 4096;

        /// <summary>
        /// Encrypts with a random nonce and binds the associated data to the ciphertext.
        /// </summary>
        public static byte[] AesGcmEncryptWithAssociatedText(byte[] data, byte[] key, byte[] associatedData)
        {
            var nonce = RandomNumberGenerator.GetBytes(NonceSize);
            return Encrypt(data, ToAesKey(key), nonce, associatedData);
        }

        /// <summary>
        /// Decrypts a ciphertext of <see cref="AesGcmEncryptWithAssociatedText"/>. Returns null when the key,
        /// the associated data or the ciphertext do not match.
        /// </summary>
        public static byte[] AesGcmDecrypt(byte[] encryptedData, byte[] key, byte[] associatedData)
        {
            try
            {
                return Decrypt(encryptedData, ToAesKey(key), associatedData);
            }
            catch (CryptographicException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Encrypts with a random nonce. A key that is not 16, 24 or 32 bytes long is first hashed to
        /// 32 bytes with SHA-256.
        /// </summary>
        public static byte[] AesGcmEncrypt(byte[] data, byte[] key)
        {
            return AesGcmEncryptWithAssociatedText(data, key, null);
        }

        /// <summary>
        /// Decrypts a ciphertext of <see cref="AesGcmEncrypt(byte[], byte[])"/>; throws when the key does
        /// not match.
        /// </summary>
        public static byte[] AesGcmDecrypt(byte[] encryptedData, byte[] key)
        {
            return Decrypt(encryptedData, ToAesKey(key), null);
        }

        /// <summary>
        /// Encrypts with a key derived from a password (PBKDF2-SHA256) and returns Base64 text of
        /// salt, nonce, encrypted data and tag. Salt and nonce are derived from the password and the
        /// data, so the same data and password always give the same text.
        /// </summary>
        public static string AesGcmEncrypt(byte[] data, string password, int iterations = DefaultIterations)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            var salt = HMACSHA256.HashData(Encoding.UTF8.GetBytes(password), data).Take(SaltSize).ToArray();
            var key = Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, 32);
            var nonce = HMACSHA256.HashData(key, data).Take(NonceSize).ToArray();
            var encrypted = Encrypt(data, key, nonce, null);

            var result = new byte[SaltSize + encrypted.Length];
            Buffer.BlockCopy(salt, 0, result, 0, SaltSize);
            Buffer.BlockCopy(encrypted, 0, result, SaltSize, encrypted.Length);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Decrypts the text of <see cref="AesGcmEncrypt(byte[], string, int)"/>; throws when the password does
        /// not match.
        /// </summary>
        public static byte[] AesGcmDecrypt(string encryptedData, string password, int iterations = DefaultIterations)
        {
            if (encryptedData == null)
            {
                throw new ArgumentNullException(nameof(encryptedData));
            }

            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            var raw = Convert.FromBase64String(encryptedData);
            if (raw.Length < SaltSize + NonceSize + TagSize)
            {
                throw new CryptographicException("Encrypted data is too short.");
            }

            var salt = raw.Take(SaltSize).ToArray();
            var key = Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, 32);
            return Decrypt(raw.Skip(SaltSize).ToArray(), key, null);
        }

        private static byte[] Encrypt(byte[] data, byte[] key, byte[] nonce, byte[] associatedData)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var cipher = new byte[data.Length];
            var tag = new byte[TagSize];
            using (var aes = new AesGcm(key, TagSize))
            {
                aes.Encrypt(nonce, data, cipher, tag, associatedData);
            }

            var result = new byte[NonceSize + cipher.Length + TagSize];
            Buffer.BlockCopy(nonce, 0, result, 0, NonceSize);
            Buffer.BlockCopy(cipher, 0, result, NonceSize, cipher.Length);
            Buffer.BlockCopy(tag, 0, result, NonceSize + cipher.Length, TagSize);
            return result;
        }

        private static byte[] Decrypt(byte[] encryptedData, byte[] key, byte[] associatedData)
        {
            if (encryptedData == null || encryptedData.Length < NonceSize + TagSize)
            {
                throw new CryptographicException("Encrypted data is too short.");
            }

            var nonce = new byte[NonceSize];
            var cipher = new byte[encryptedData.Length - NonceSize - TagSize];
            var tag = new byte[TagSize];
            Buffer.BlockCopy(encryptedData, 0, nonce, 0, NonceSize);
            Buffer.BlockCopy(encryptedData, NonceSize, cipher, 0, cipher.Length);
            Buffer.BlockCopy(encryptedData, NonceSize + cipher.Length, tag, 0, TagSize);

            var plain = new byte[cipher.Length];
            using (var aes = new AesGcm(key, TagSize))
            {
                aes.Decrypt(nonce, cipher, tag, plain, associatedData);
            }

            return plain;
        }

        private static byte[] ToAesKey(byte[] key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            return key.Length == 16 || key.Length == 24 || key.Length == 32 ? key : SHA256.HashData(key);
        }
    }
}
