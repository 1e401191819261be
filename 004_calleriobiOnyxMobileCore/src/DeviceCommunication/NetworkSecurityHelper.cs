using System;
using System.Linq;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication
{
    /// <summary>
    /// Reads the security of a Wi-Fi network as the device reports it in its network list
    /// (for example "WPA2", "WPA2-PSK" or "WPA/WPA2-PSK").
    /// </summary>
    public static class NetworkSecurityHelper
    {
        /// <summary>
        /// Matches the name without case and without separators against the members of
        /// <see cref="NetworkSecurity"/>; a name that matches none gives Unknown.
        /// </summary>
        public static NetworkSecurity GetSecurityFromString(string security)
        {
            if (string.IsNullOrWhiteSpace(security))
            {
                return NetworkSecurity.Unknown;
            }

            var name = new string(security.Where(char.IsLetterOrDigit).ToArray());

            // Digits alone are not a name; Enum.TryParse would read them as a number.
            if (name.Length == 0 || name.All(char.IsDigit))
            {
                return NetworkSecurity.Unknown;
            }

            return Enum.TryParse(name, true, out NetworkSecurity result) ? result : NetworkSecurity.Unknown;
        }
    }
}
