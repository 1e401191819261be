using System;
namespace callerio.biOnyx.Mobile.Core.DeviceCommunication
{
    /// <summary>
    /// The Bionyx device response as Binary to be handled by the protocol converter
    /// </summary>
    public class DeviceResponse
    {
        /// <summary>
        /// Raw response bytes, left for the protocol converter to decode.
        /// </summary>
        public Byte[] Payload { get; set; }
    }
}
