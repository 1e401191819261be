/*
 * Holds the pinned CA public-key hashes; with none configured, HttpRequestInterceptor falls back
 * to ordinary TLS validation.
 */
using System.Collections.Generic;

namespace callerio.biOnyx.Mobile.Core.Environment
{
    public class CertPinningConfiguration
    {
        public IEnumerable<string> CaCertificateHashes { get; set; }
    }
}
