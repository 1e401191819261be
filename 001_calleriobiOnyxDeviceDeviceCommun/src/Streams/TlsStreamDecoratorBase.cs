/*
 * Wraps an IStreamInterface in TLS and exposes it again as an IStreamInterface. ConnectAsync
 * connects the inner stream and adapts it to a Stream. It then runs the handshake through the
 * subclass's ConnectInternalAsync on a fresh SslStream and accepts only TLS 1.2. SendData and
 * SendDataAsync write to that SslStream under a one-permit semaphore shared with ConnectAsync, and
 * a long-running receiver task reads it and raises DataReceivedHandler. The m_isConnected flag
 * links these paths: only a successful handshake sets it, and failed writes, failed reads and a
 * closed peer clear it, so ConnectAsync must succeed before any send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.Exceptions;
using callerio.biOnyx.Device.DeviceCommunication.SerialProtocol;
using Microsoft.Extensions.Logging;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;

namespace callerio.biOnyx.Device.DeviceCommunication.Streams
{
    public abstract class TlsStreamDecoratorBase : IStreamInterface, IDisposable
    {
        protected readonly X509Certificate2Collection m_myCert;
        protected readonly X509Certificate2Collection m_chainForAuthentication;
        protected readonly ILogger<TlsStreamDecoratorBase> logger;
        private readonly IStreamInterface m_internalIStream;
        private StreamFromIStreamInferface streamFromIStreamInferface;
        protected SslStream m_secureStream;
        /// <summary>
        /// Used as the SslStream's ReadTimeout in milliseconds; 120000 ms is two minutes.
        /// </summary>
        private const int SslPingMs = 120000;
        private Task m_receiveTask;
        private bool m_isConnected;
        protected bool isServer;
        /// <summary>
        /// One permit, so ConnectAsync and both send paths never overlap, and a send and its retry
        /// run within one hold. It is not re-entrant: code holding it must not call ConnectAsync or
        /// SendData.
        /// </summary>
        private readonly SemaphoreSlim SyncSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set true each time ReceiveTask starts and cleared by Dispose. The loop checks it only
        /// between cycles, so a Read already blocked finishes first.
        /// </summary>
        private bool runReceiverThread;
        /// <summary>
        /// When null, or when every entry is null or empty, the callback does no serial-number
        /// check.
        /// </summary>
        private readonly IEnumerable<string> serialNumbers;

        #region Constructor

        /// <summary>
        /// Base class for Tls
        /// </summary>
        /// <param name="internalIStream">e.g. TCP or UDP stream</param>
        /// <param name="myCert">Certificate handle of server / own</param>
        /// <param name="chainForAuthentication">certs for the partner network stream</param>
        /// <param name="serialNumbers"></param>
        /// <param name="isServer"></param>
        protected TlsStreamDecoratorBase(IStreamInterface internalIStream, X509Certificate2Collection myCert, X509Certificate2Collection chainForAuthentication, IEnumerable<string> serialNumbers, ILogger<TlsStreamDecoratorBase> logger, bool isServer)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            m_internalIStream = internalIStream ?? throw new ArgumentNullException(nameof(internalIStream));
            m_myCert = myCert;
            m_chainForAuthentication = chainForAuthentication;
            this.isServer = isServer;
            this.serialNumbers = serialNumbers;

            // With no chain, CertificateValidationCallback returns true for any peer certificate.
            if (m_chainForAuthentication == null)
            {
                this.logger.LogWarning("Using TLS Decorator without Partner-Authentication. Hope you know what you are doing");
            }

            // Create receive task! It blocks on its reads for as long as the link lives, so it runs
            // on a thread of its own and does not hold one of the pool's.
            m_receiveTask = new Task(ReceiveTask, TaskCreationOptions.LongRunning);

            // A server listens from construction. A client's receiver is started by
            // StartReception, which the first send also calls.
            if (isServer)
            {
                this.StartReception();
            }
        }

        #endregion

        #region Event Handler / Events / Delegates

        public event EventHandler<DataReceivedEventArgs> DataReceivedHandler;

        public bool SendData(byte[] data)
        {
            SyncSemaphore.Wait();
            // CheckTlsConnection inside SendDataInternal throws NoTlsConnectionException when not
            // connected; the finally still releases the semaphore before it propagates.
            try
            {
                // Restarts a receiver that has ended, for example a client receiver that quit
                // after three idle cycles.
                this.StartReception();

                // if first connection fails, do retry on the same synchronized task.
                var res = this.SendDataInternal(data);
                if (!res && this.m_isConnected)
                    res = this.SendDataInternal(data);

                return res;
            }
            finally
            {
                SyncSemaphore.Release();
            }
        }

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through IStreamInterface. The
        /// token cancels only the semaphore wait, not the write.
        /// </summary>
        async Task<bool> IStreamInterface.SendDataAsync(byte[] data, CancellationToken token)
        {
            await SyncSemaphore.WaitAsync(token).ConfigureAwait(false);
            try
            {
                this.StartReception();

                // if first connection fails, do retry on the same synchronized task.
                var res = await this.SendDataInternalAsync(data).ConfigureAwait(false);
                if (!res && this.m_isConnected)
                    res = await this.SendDataInternalAsync(data).ConfigureAwait(false);

                return res;
            }
            finally
            {
                SyncSemaphore.Release();
            }
        }

        #endregion

        #region PUBLIC Methods

        /// <summary>
        /// Takes no semaphore itself. It throws when no handshake has succeeded; on a write error
        /// it returns false and clears m_isConnected, so the next ConnectAsync performs a new
        /// handshake.
        /// </summary>
        public bool SendDataInternal(byte[] data)
        {
            // Sanity check of tls connection
            this.CheckTlsConnection();

            // Try to send data via secure stream
            try
            {
                this.m_secureStream.Write(data);

                return true;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Exception in SendDataInternal");
                m_isConnected = false;
                return false;
            }
        }

        public async Task<bool> SendDataInternalAsync(byte[] data)
        {
            // Sanity check of tls connection
            this.CheckTlsConnection();

            // Try to send data via secure stream
            try
            {
                await this.m_secureStream.WriteAsync(data).ConfigureAwait(false);

                return true;
            }
            catch (Exception e)
            {
                this.logger.LogError(e, "Exception in Tls write");
                this.m_isConnected = false;
                return false;
            }
        }

        /// <summary>
        /// A Task can be started only once, so a receiver that has left any state other than
        /// Created or Running is replaced by a new LongRunning task.
        /// </summary>
        public void StartReception()
        {
            // If not already started, start receiver task
            if (m_receiveTask.Status == TaskStatus.Created)
            {
                this.logger.LogDebug($@"{nameof(TlsStreamDecoratorBase)}.Connect: Start Receiver Task!");
                m_receiveTask.Start();
            }
            else if (m_receiveTask.Status != TaskStatus.Running)
            {
                this.logger.LogDebug($@"{nameof(TlsStreamDecoratorBase)}.Connect: Restart Receiver Task!");

                m_receiveTask = new Task(ReceiveTask, TaskCreationOptions.LongRunning);
                m_receiveTask.Start();
            }
        }

        /// <summary>
        /// The inner stream's ConnectAsync is called on every call, but the TLS part runs only
        /// while m_isConnected is false. A second call on a live link therefore keeps the existing
        /// SslStream.
        /// </summary>
        public async Task ConnectAsync()
        {
            await SyncSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                await this.m_internalIStream.ConnectAsync().ConfigureAwait(false);

                if (!this.m_isConnected)
                {
                    this.logger.LogDebug($@"{nameof(TlsStreamDecoratorBase)}.Connect: Start connecting tls!");

                    if (streamFromIStreamInferface != null)
                    {
                        // Each handshake gets a new adapter; the previous one is disposed first so
                        // it is not left open beside the new one.
                        await streamFromIStreamInferface.DisposeAsync().ConfigureAwait(false);
                    }
                    streamFromIStreamInferface = new StreamFromIStreamInferface(m_internalIStream);

                    // Special case SslStream => Leave network connection for editstream open by using leaveInnerStreamOpen=true
                    m_secureStream = new SslStream(streamFromIStreamInferface, true, CertificateValidationCallback)
                    {
                        // Option to send automatic TLS Pings (Important for Linux)
                        ReadTimeout = SslPingMs
                    };

                    // Connect da Stream / Initiate Handshake
                    if (await this.ConnectInternalAsync().ConfigureAwait(false))
                    {
                        // The protocol is checked only after ConnectInternalAsync reports success.
                        // Any version other than TLS 1.2 throws here with m_isConnected still
                        // false, and the finally releases the semaphore.
                        if (this.m_secureStream.SslProtocol != SslProtocols.Tls12)
                        {
                            throw new InvalidTlsProtocolException("Invalid TLS Protocol: " + this.m_secureStream.SslProtocol);
                        }

                        this.m_isConnected = true;
                    }
                    else
                    {
                        this.m_isConnected = false;
                    }
                }
            }
            finally
            {
                SyncSemaphore.Release();
            }
        }

        #endregion

        #region PRIVATE Methods

        /// <summary>
        /// Derives from SecurityException, so callers can catch a rejected protocol version as a
        /// SecurityException.
        /// </summary>
        private sealed class InvalidTlsProtocolException : SecurityException
        {
            public InvalidTlsProtocolException(string message) : base(message)
            {
            }

            public InvalidTlsProtocolException()
            {
            }

            public InvalidTlsProtocolException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }

        private void CheckTlsConnection()
        {
            if (this.m_isConnected)
                return;
            throw new NoTlsConnectionException("No TLS connection established. Call ConnectAsync first.");
        }

        /// <summary>
        /// Runs the handshake on m_secureStream, which ConnectAsync has just created; true marks
        /// success and lets the SslProtocol check run.
        /// </summary>
        protected abstract Task<bool> ConnectInternalAsync();

        /// <summary>
        /// Reads run on this dedicated thread, and handlers are invoked on it. okCycles counts
        /// consecutive cycles without a live link and is reset whenever one is seen. Example: a
        /// client that is not connected sleeps 100 ms per cycle and leaves after three cycles,
        /// about 300 ms. A server stays in the loop until Dispose clears runReceiverThread.
        /// </summary>
        private void ReceiveTask()
        {
            this.runReceiverThread = true;
            var okCycles = 0;

            // Run until server is gone
            while (this.runReceiverThread && (okCycles < 3 || this.isServer))
            {
                // on error in tls connection, abort thread
                try
                {
                    if (this.m_isConnected)
                    {
                        okCycles = 0;

                        // Read from secure stream
                        var buffer = new byte[1024];
                        // A new 1024-byte buffer per read, copied down to len bytes, so each
                        // handler receives exactly the bytes read and may keep the array.
                        var len = this.m_secureStream.Read(buffer, 0, 1024);

                        if (len > 0)
                        {
                            // Inform class user

                            this.DataReceivedHandler?.Invoke(this, new DataReceivedEventArgs
                            {
                                Payload = buffer.Take(len).ToArray()
                            });
                        }
                        else
                        {
                            // Stream closed by partner, mark as disconnected
                            this.m_isConnected = false;
                            // A Read returning 0 means the peer closed the TLS stream; the next
                            // cycles then count as idle.
                            Thread.Sleep(100);
                        }
                    }
                    else
                    {
                        okCycles++;

                        // Hold off and wait for external tls connection
                        Thread.Sleep(100);
                    }
                }
                catch (AuthenticationException)
                {
                    // A certificate rejection ends the receiver entirely; StartReception is needed
                    // to run it again.
                    this.logger.LogError("Invalid partner certificate. Wait for other partner..");
                    break;
                }
                catch (Exception e)
                {
                    // An ObjectDisposedException wrapped inside the exception ends the task
                    // without logging. Other exceptions, including those thrown by a
                    // DataReceivedHandler subscriber, count as a failed cycle and clear
                    // m_isConnected.
                    if (e.InnerException is ObjectDisposedException)
                    {
                        return;
                    }
                    okCycles++;

                    this.logger.LogError(e, "Exception in tls receive");
                    Thread.Sleep(100);

                    this.m_isConnected = false;
                }
            }

            this.logger.LogDebug("TlsStreamDecoratorBase.ReceiveTask: Leaving ReceiveTask");
        }

        /// <summary>
        /// Checks run in order: optional serial match against the subject CN, then the signature
        /// against the last certificate of the authentication chain, then the validity period. Any
        /// exception, including an empty chain making index count - 1 invalid, is logged and
        /// returns false.
        /// </summary>
        private bool CertificateValidationCallback(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // Accepts all certifcates when none is provided
            if (this.m_chainForAuthentication == null)
            {
                this.logger.LogWarning("TLS Decorator will now accept someone. Lets hope it's our legitimate partner.");
                return true;
            }

            try
            {
                var theircert = DotNetUtilities.FromX509Certificate(certificate);

                // Compose of Common Name (CN)
                var cn = theircert.SubjectDN.GetValueList(X509Name.CN).Cast<string>().FirstOrDefault() ?? "";

                // An empty or missing CN skips the serial check and goes straight to the signature
                // check.
                if (!string.IsNullOrEmpty(cn))
                {
                    if (this.serialNumbers != null)
                    {
                        // Check if serial belongs to the given serial numbers
                        if (this.serialNumbers.Any(s => !string.IsNullOrEmpty(s)) && !this.serialNumbers.Any(s => !string.IsNullOrEmpty(s) && cn.Contains(s)))
                        {
                            this.logger.LogError("TLS Decorator will not accept devices with wrong serial number in certificate's subject!");
                            return false;
                        }
                    }
                }

                var count = this.m_chainForAuthentication.Count;
                var mainca = DotNetUtilities.FromX509Certificate(this.m_chainForAuthentication[count - 1]);

                // Throws when the peer certificate was not signed by that key, which the catch
                // turns into false.
                theircert.Verify(mainca.GetPublicKey());

                // Reject certificates outside their validity period
                theircert.CheckValidity();

                return true;
            }
            catch (Exception e)
            {
                this.logger.LogError(e, "Cannot validate the server certifcate.");
                return false;
            }
        }

        #endregion

        #region Cleanup

        public void CleanUp()
        {

        }

        #endregion

        #region IDisposable Support

        private bool disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        /// <summary>
        /// Streams are disposed only after a handshake has created m_secureStream: first the
        /// SslStream, then the adapter it was told to leave open, then the inner stream. Detaching
        /// DataReceivedHandler stops later reads from reaching old subscribers. Errors are logged,
        /// and the object is still marked disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        // CleanUp Thread
                        this.runReceiverThread = false;

                        // Shut down possible SSL Connection
                        if (this.m_secureStream != null)
                        {
                            m_secureStream.Dispose();
                            m_secureStream = null;
                            streamFromIStreamInferface.Dispose();
                            streamFromIStreamInferface = null;

                            this.m_internalIStream.Dispose();
                        }

                        this.DataReceivedHandler = null;
                    }
                    catch (Exception e)
                    {
                        this.logger.LogError(e, "Cannot dispose TLS");
                    }
                }

                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
