using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace callerio.biOnyx.Shared.CryptUtils
{
    /// <summary>
    /// SHA-256 hashes used as identifiers: of keys, of user ids and of certificate public keys
    /// (certificate pinning).
    /// </summary>
    public static class ComputeHash
    {
        /// <summary>
        /// Base64 of the SHA-256 of the UTF-8 text.
        /// </summary>
        public static string ComputeSha256Hash(string value)
        {
            if (value == null)
            {
                return null;
            }

            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
        }

        public static byte[] ComputeSha256Hash(byte[] value)
        {
            return value == null ? null : SHA256.HashData(value);
        }

        /// <summary>
        /// The user id as the devices know it: the hash of its text form, so the id itself is not stored
        /// on devices.
        /// </summary>
        public static string GetUserIdHash(this Guid userId)
        {
            return ComputeSha256Hash(userId.ToString());
        }

        /// <summary>
        /// Null for no user.
        /// </summary>
        public static string GetUserIdHash(this Guid? userId)
        {
            return userId.HasValue ? userId.Value.GetUserIdHash() : null;
        }

        /// <summary>
        /// Base64 of the SHA-256 of the certificate's SubjectPublicKeyInfo (the pin of certificate pinning).
        /// </summary>
        public static string GetPublicKeyHash(this X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                return null;
            }

            return Convert.ToBase64String(SHA256.HashData(certificate.PublicKey.ExportSubjectPublicKeyInfo()));
        }

        /// <summary>
        /// The pin of a certificate given as PEM or Base64 DER text; null for no or unreadable text.
        /// </summary>
        public static string GetPublicKeyHash(string certificate)
        {
            if (string.IsNullOrWhiteSpace(certificate))
            {
                return null;
            }

            try
            {
                var der = Convert.FromBase64String(RsaEncrypter.RemovePemHeaderAndFooter(certificate));
                using var cert = X509CertificateLoader.LoadCertificate(der);
                return cert.GetPublicKeyHash();
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return null;
            }
        }
    }
}
