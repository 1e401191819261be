/*
 * Carries a Wi-Fi network name and its password, with no validation.
 */
namespace callerio.biOnyx.Mobile.Core.DeviceCommunication
{
    public class WifiSettings
    {
        public string Ssid { get; set; }
        public string Password { get; set; }
    }
}
