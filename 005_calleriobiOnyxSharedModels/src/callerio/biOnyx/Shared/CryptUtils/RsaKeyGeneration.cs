using System;
using System.Security.Cryptography;

namespace callerio.biOnyx.Shared.CryptUtils
{
    /// <summary>
    /// An RSA key pair as text: the public key as PEM (SubjectPublicKeyInfo), the private key as Base64
    /// of its PKCS#1 form. <see cref="RsaEncrypter"/> reads both.
    /// </summary>
    public class RsaKeyPair
    {
        public RsaKeyPair(string publicKey, string privateKey)
        {
            PublicKey = publicKey;
            PrivateKey = privateKey;
        }

        public string PublicKey { get; }

        public string PrivateKey { get; }
    }

    public static class RsaKeyGeneration
    {
        public const int KeySize = 2048;

        /// <summary>
        /// A new key pair.
        /// </summary>
        public static RsaKeyPair SetupRsaPublicKey()
        {
            using var rsa = RSA.Create(KeySize);
            var publicKey = "-----BEGIN PUBLIC KEY-----\n" + Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo(), Base64FormattingOptions.InsertLineBreaks) + "\n-----END PUBLIC KEY-----";
            var privateKey = Convert.ToBase64String(rsa.ExportRSAPrivateKey());
            return new RsaKeyPair(publicKey, privateKey);
        }
    }
}
