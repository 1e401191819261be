using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace callerio.biOnyx.Device.DeviceCommunication.Utils
{
    /// <summary>
    /// Reads the CA chain the TLS decorators authenticate the partner with.
    /// </summary>
    public static class CertificateHelper
    {
        private const string PemCertificateBegin = "-----BEGIN CERTIFICATE-----";

        /// <summary>
        /// Builds the collection from a chain given as PEM text, as base64 of PEM text, or as base64
        /// of one DER certificate. The order of the chain is kept; the root CA is expected last.
        /// </summary>
        public static X509Certificate2Collection CreateCertificate2CollectionFromBase64Chain(string base64Chain)
        {
            if (string.IsNullOrWhiteSpace(base64Chain))
            {
                throw new ArgumentException("The certificate chain is empty.", nameof(base64Chain));
            }

            var collection = new X509Certificate2Collection();
            if (base64Chain.Contains(PemCertificateBegin, StringComparison.Ordinal))
            {
                collection.ImportFromPem(base64Chain);
                return collection;
            }

            byte[] raw = Convert.FromBase64String(base64Chain.Trim());
            string text = Encoding.ASCII.GetString(raw);
            if (text.Contains(PemCertificateBegin, StringComparison.Ordinal))
            {
                collection.ImportFromPem(text);
            }
            else
            {
                collection.Add(X509CertificateLoader.LoadCertificate(raw));
            }

            return collection;
        }
    }
}
