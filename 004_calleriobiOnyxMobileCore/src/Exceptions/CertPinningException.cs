using System;

namespace callerio.biOnyx.Mobile.Core.Exceptions
{
    /// <summary>
    /// The server's certificate chain holds no certificate whose public key hash is pinned in the
    /// environment settings, so the connection is refused.
    /// </summary>
    [Serializable]
    public class CertPinningException : Exception
    {
        public CertPinningException()
        {
        }

        public CertPinningException(string message)
            : base(message)
        {
        }

        public CertPinningException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
