using System;
using Newtonsoft.Json.Linq;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication
{
    /// <summary>
    /// BionyxDevice request is either based on JObject to be converted to Json or a byte array to be sent as Binary
    /// </summary>
    public class DeviceRequest
    {
        /// <summary>
        /// The raw binary payload if the device request is sent as Binary
        /// </summary>
        /// <value>The payload.</value>
        public Byte[] Payload { get; set; }

        /// <summary>
        /// The JSON payload if the device request as JSON object to be converted
        /// </summary>
        /// <value>The json payload.</value>
        public JObject JsonPayload { get; set; }
    }
}
