/*
 * Holds the name, security type, connection strength and state of one Wi-Fi network, and prints
 * all four as one line.
 */
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.IoT;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication
{
    public class WifiInfo
    {
        public string Ssid { get; set; }
        public NetworkSecurity Security { get; set; }
        public ConnectionStrength ConnectionStrength { get; set; }
        public WifiState State { get; set; }

        public override string ToString()
        {
            // The doubled braces produce literal braces, giving text such as {Ssid=Home,
            // Security=…, ConnectionStrength=…, State=…}.
            return $"{{{nameof(Ssid)}={Ssid}, {nameof(Security)}={Security}, {nameof(ConnectionStrength)}={ConnectionStrength}, {nameof(State)}={State}}}";
        }
    }
}
