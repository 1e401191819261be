// Stands in for the fingerprint device's certificate store: the device certificate, signed by the
// device CA whose chain the app holds, that the device presents in the TLS handshake.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace FingerprintDevice
{
    internal static class DeviceCertificates
    {
        private const string ResourcePrefix = "FingerprintDevice.Certificates.";

        /// <summary>
        /// The certificate (with its private key) whose subject CN is the serial number: the one that
        /// comes with the project when the serial numbers match, else a new one signed by the device CA.
        /// </summary>
        public static X509Certificate2 CreateDeviceCertificate(string serialNumber)
        {
            using X509Certificate2 shipped = X509Certificate2.CreateFromPem(Read("device-cert.pem"), Read("device-key.pem"));
            if (string.Equals(shipped.GetNameInfo(X509NameType.SimpleName, false), serialNumber, StringComparison.Ordinal))
            {
                return Reload(shipped);
            }

            using X509Certificate2 ca = X509Certificate2.CreateFromPem(Read("device-ca-cert.pem"), Read("device-ca-key.pem"));
            using ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest(new X500DistinguishedName($"O=callerio biOnyx, CN={serialNumber}"), key, HashAlgorithmName.SHA256);
            // Valid from a day ago (or from when the CA became valid), for ten years at most and never
            // beyond the CA.
            DateTimeOffset caNotBefore = new DateTimeOffset(ca.NotBefore.ToUniversalTime());
            DateTimeOffset notBefore = DateTimeOffset.UtcNow.AddDays(-1) > caNotBefore ? DateTimeOffset.UtcNow.AddDays(-1) : caNotBefore;
            DateTimeOffset notAfter = notBefore.AddYears(10) < ca.NotAfter ? notBefore.AddYears(10) : new DateTimeOffset(ca.NotAfter.ToUniversalTime());
            using X509Certificate2 signed = request.Create(ca, notBefore, notAfter, RandomNumberGenerator.GetBytes(16));
            using X509Certificate2 withKey = signed.CopyWithPrivateKey(key);
            return Reload(withKey);
        }

        /// <summary>
        /// A certificate with a persisted key, as the TLS server needs it on every platform.
        /// </summary>
        private static X509Certificate2 Reload(X509Certificate2 certificate)
            => X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null, X509KeyStorageFlags.Exportable);

        private static string Read(string name)
        {
            using Stream stream = typeof(DeviceCertificates).Assembly.GetManifestResourceStream(ResourcePrefix + name)
                                  ?? throw new InvalidOperationException($"The device certificate resource {name} is missing.");
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }
}
