using System;

namespace callerio.biOnyx.Mobile.Core.Exceptions
{
    /// <summary>
    /// No Bluetooth LE connection to the device could be made or kept.
    /// </summary>
    [Serializable]
    public class NoBleConnectException : Exception
    {
        public NoBleConnectException()
        {
        }

        public NoBleConnectException(string message)
            : base(message)
        {
        }

        public NoBleConnectException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
