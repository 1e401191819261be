/*
 * Wraps an IStreamInterface in TLS, with a client and a server side that both derive from
 * TlsStreamDecoratorBase and override ConnectInternalAsync to run the handshake on m_secureStream
 * using TLS 1.2 only and no revocation check. The client factory turns a base64 CA chain into a
 * certificate collection before construction. On failure, the client rethrows every exception,
 * while the server rethrows only authentication errors and reports any other error by returning
 * false.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;
using callerio.biOnyx.Device.DeviceCommunication.Utils;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Device.DeviceCommunication.Streams
{
    public class TlsStreamDecoratorClient : TlsStreamDecoratorBase
    {
        /// <summary>
        /// A null or empty caCertChain leaves chain null, so no CA collection reaches the base;
        /// serialNumbers are forwarded unchanged.
        /// </summary>
        public static TlsStreamDecoratorClient CreateTlsStreamDecoratorClient(IStreamInterface internalIStream,
            string caCertChain, IEnumerable<string> serialNumbers, ILogger<TlsStreamDecoratorBase> logger)
        {
            // Fill CertChain
            X509Certificate2Collection chain = null;
            if (!string.IsNullOrEmpty(caCertChain))
            {
                chain = CertificateHelper
                    .CreateCertificate2CollectionFromBase64Chain(caCertChain);
            }

            return new TlsStreamDecoratorClient(internalIStream, chain, serialNumbers, logger);
        }

        /// <summary>
        /// Passes null as the own certificate, so a client built here offers no client certificate.
        /// </summary>
        private TlsStreamDecoratorClient(IStreamInterface internalIStream,
            X509Certificate2Collection chainForAuthentication, IEnumerable<string> serialNumbers,
            ILogger<TlsStreamDecoratorBase> logger) : base(
            internalIStream, null, chainForAuthentication, serialNumbers, logger, false)
        {
        }

        /// <summary>
        /// Supplies the own certificate but no serial numbers.
        /// </summary>
        public TlsStreamDecoratorClient(IStreamInterface internalIStream,
            X509Certificate2Collection cert, X509Certificate2Collection chainForAuthentication,
            ILogger<TlsStreamDecoratorBase> logger) : base(
            internalIStream, cert, chainForAuthentication, null, logger, false)
        {
        }


        protected override async Task<bool> ConnectInternalAsync()
        {
            try
            {
                logger.LogDebug("TlsStreamDecoratorClient.ConnectInternal: Call Connect AuthenticateAsClient");
                // The target host is an empty string, and false turns off certificate revocation
                // checking.
                await m_secureStream
                    .AuthenticateAsClientAsync("", m_myCert, SslProtocols.Tls12, false)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Exception at TLS AuthenticateAsClientAsyn.");
                // Rethrowing means a failed client handshake always surfaces as an exception,
                // never as false.
                throw;
            }

            return true;
        }
    }

    public class TlsStreamDecoratorServer : TlsStreamDecoratorBase
    {
        public TlsStreamDecoratorServer(IStreamInterface internalIStream,
            X509Certificate2Collection myCert, X509Certificate2Collection chainForAuthentication,
            ILogger<TlsStreamDecoratorBase> logger) : base(internalIStream, myCert,
            chainForAuthentication, null, logger, true)
        {
        }

        protected override async Task<bool> ConnectInternalAsync()
        {
            try
            {
                // Takes the last entry of m_myCert as the server certificate, e.g. index 2 of
                // three. A client certificate is required only when a chain was supplied.
                await m_secureStream.AuthenticateAsServerAsync(m_myCert[m_myCert.Count - 1],
                    m_chainForAuthentication != null, SslProtocols.Tls12, false).ConfigureAwait(false);
            }
            catch (AuthenticationException e)
            {
                logger.LogError(e, "Authentication error");
                throw;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Exception in tls connect");
                // Non-authentication failures are reported as false instead of propagating.
                return false;
            }

            return true;
        }
    }
}
