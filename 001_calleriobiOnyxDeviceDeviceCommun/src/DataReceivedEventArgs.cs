namespace callerio.biOnyx.Device.DeviceCommunication
{
    using System;

    /// <summary>
    /// Carries the bytes of one received message (or, on a stream, one received chunk).
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// The received bytes.
        /// </summary>
        public byte[] Payload { get; set; }
    }
}
