/*
 * Maps the free-form security text a device reports to a NetworkSecurity value. It first tries an
 * exact enum name, then keyword matching on a normalised form. Checks run from the most specific
 * mode to the least, so their order decides the result.
 */
using System;
using callerio.biOnyx.Shared.Models.DTO.Device;

namespace callerio.biOnyx.Shared.Models.IoT
{
    /// <summary>
    /// Reads the security of a Wi-Fi network as a device reports it in text.
    /// </summary>
    public static class NetworkSecurityHelper
    {
        /// <summary>
        /// The security of the text (e.g. "WPA2-PSK", "wpa/wpa2", "WPA3", "OPEN", "WEP"); unknown text
        /// gives <see cref="NetworkSecurity.Unknown"/>.
        /// </summary>
        public static NetworkSecurity GetSecurityFromString(string security)
        {
            if (string.IsNullOrWhiteSpace(security))
            {
                return NetworkSecurity.Unknown;
            }

            // The match ignores case, so "wpa2psk" maps directly. TryParse also accepts numbers,
            // and IsDefined rejects undefined ones such as "99", which then go on to keyword
            // matching.
            if (Enum.TryParse(security.Trim(), true, out NetworkSecurity parsed) && Enum.IsDefined(typeof(NetworkSecurity), parsed))
            {
                return parsed;
            }

            // For example, "wpa/wpa2 psk" becomes "WPA/WPA2PSK".
            var text = security.Trim().ToUpperInvariant().Replace("_", "-").Replace(" ", string.Empty);
            bool wpa3 = text.Contains("WPA3", StringComparison.Ordinal) || text.Contains("SAE", StringComparison.Ordinal);
            bool wpa2 = text.Contains("WPA2", StringComparison.Ordinal);
            // WPA2 and WPA3 are removed first so that "WPA2-PSK" alone does not count as WPA,
            // while "WPA/WPA2" keeps "WPA/" and does.
            bool wpa1 = text.Replace("WPA2", string.Empty).Replace("WPA3", string.Empty).Contains("WPA", StringComparison.Ordinal);
            bool enterprise = text.Contains("EAP", StringComparison.Ordinal) || text.Contains("ENTERPRISE", StringComparison.Ordinal);

            // Only these exact words mean open, so "OPEN-NETWORK" falls through to Unknown.
            if (text == "OPEN" || text == "NONE" || text == "UNSECURE")
            {
                return NetworkSecurity.Open;
            }

            if (text.Contains("WEP", StringComparison.Ordinal))
            {
                return NetworkSecurity.Wep;
            }

            // Mixed modes come before single ones. "WPA2/WPA3" gives Wpa2Wpa3Psk, while
            // "WPA3-SAE", even with EAP, gives Wpa3Psk because enterprise is only checked with
            // WPA2.
            if (wpa2 && wpa3)
            {
                return NetworkSecurity.Wpa2Wpa3Psk;
            }

            if (wpa3)
            {
                return NetworkSecurity.Wpa3Psk;
            }

            if (wpa2 && enterprise)
            {
                return NetworkSecurity.Wpa2Enterprise;
            }

            if (wpa1 && wpa2)
            {
                return NetworkSecurity.WpaWpa2Psk;
            }

            if (wpa2)
            {
                return NetworkSecurity.Wpa2Psk;
            }

            // Plain WPA is split on whether "PSK" appears: "WPA-PSK" gives WpaPsk and "WPA" gives
            // Wpa.
            if (wpa1)
            {
                return text.Contains("PSK", StringComparison.Ordinal) ? NetworkSecurity.WpaPsk : NetworkSecurity.Wpa;
            }

            return NetworkSecurity.Unknown;
        }
    }
}
