using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace callerio.biOnyx.Shared.CryptUtils
{
    /// <summary>
    /// RSA encryption of small payloads (keys). Public keys are DER (SubjectPublicKeyInfo or PKCS#1),
    /// or PEM text of them; private keys are DER (PKCS#1 or PKCS#8) or Base64/PEM text of them.
    /// Data is padded with OAEP (SHA-256) unless a method says otherwise.
    /// </summary>
    public static class RsaEncrypter
    {
        private static readonly RSAEncryptionPadding DefaultPadding = RSAEncryptionPadding.OaepSHA256;

        /// <summary>
        /// Strips the PEM header and footer lines and all whitespace, leaving the Base64 body.
        /// </summary>
        public static string RemovePemHeaderAndFooter(string pem)
        {
            if (pem == null)
            {
                return null;
            }

            var body = Regex.Replace(pem, "-----(BEGIN|END)[^-]*-----", string.Empty);
            return Regex.Replace(body, "\\s", string.Empty);
        }

        public static byte[] RsaEncryptData(byte[] data, byte[] publicKey)
        {
            using var rsa = ImportPublicKey(publicKey);
            return rsa.Encrypt(data, DefaultPadding);
        }

        public static byte[] RsaEncryptData(byte[] data, string publicKey)
        {
            return RsaEncryptData(data, Convert.FromBase64String(RemovePemHeaderAndFooter(publicKey)));
        }

        /// <summary>
        /// Encrypts with a public key given as hex modulus and hex exponent.
        /// </summary>
        public static byte[] RsaEncryptData(byte[] data, string modulusHex, string exponentHex)
        {
            using var rsa = RSA.Create();
            rsa.ImportParameters(new RSAParameters
            {
                Modulus = Convert.FromHexString(modulusHex),
                Exponent = Convert.FromHexString(exponentHex),
            });
            return rsa.Encrypt(data, DefaultPadding);
        }

        /// <summary>
        /// Encrypts with PKCS#1 v1.5 padding, for receivers (devices) that only support it.
        /// </summary>
        public static byte[] RsaEncryptDataPkcs1(byte[] data, string publicKey)
        {
            using var rsa = ImportPublicKey(Convert.FromBase64String(RemovePemHeaderAndFooter(publicKey)));
            return rsa.Encrypt(data, RSAEncryptionPadding.Pkcs1);
        }

        /// <summary>
        /// Decrypts; returns null when the key does not fit the data.
        /// </summary>
        public static byte[] RsaDecryptData(byte[] data, byte[] privateKey)
        {
            if (data == null || privateKey == null)
            {
                return null;
            }

            using var rsa = ImportPrivateKey(privateKey);
            try
            {
                return rsa.Decrypt(data, DefaultPadding);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        public static byte[] RsaDecryptData(byte[] data, string privateKey)
        {
            return privateKey == null ? null : RsaDecryptData(data, Convert.FromBase64String(RemovePemHeaderAndFooter(privateKey)));
        }

        private static RSA ImportPublicKey(byte[] publicKey)
        {
            if (publicKey == null)
            {
                throw new ArgumentNullException(nameof(publicKey));
            }

            var rsa = RSA.Create();
            try
            {
                rsa.ImportSubjectPublicKeyInfo(publicKey, out _);
            }
            catch (CryptographicException)
            {
                rsa.ImportRSAPublicKey(publicKey, out _);
            }

            return rsa;
        }

        private static RSA ImportPrivateKey(byte[] privateKey)
        {
            var rsa = RSA.Create();
            try
            {
                rsa.ImportRSAPrivateKey(privateKey, out _);
            }
            catch (CryptographicException)
            {
                rsa.ImportPkcs8PrivateKey(privateKey, out _);
            }

            return rsa;
        }
    }
}
