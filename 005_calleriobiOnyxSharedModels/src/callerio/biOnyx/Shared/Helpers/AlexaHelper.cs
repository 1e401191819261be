using System.Globalization;

namespace callerio.biOnyx.Shared.Helpers
{
    public static class AlexaHelper
    {
        /// <summary>
        /// The Alexa endpoint (smart lock) of a relay of a device: "{deviceId}-{relayNumber}".
        /// </summary>
        public static string CreateEndpointId(string deviceId, int relayNumber)
        {
            return deviceId + "-" + relayNumber.ToString(CultureInfo.InvariantCulture);
        }
    }
}
