/*
 * Represents one Wi-Fi network row. It stores the SSID, security and signal strength, and derives
 * from them whether the network can be joined, which icon to use, and the subtitle. The icon is
 * fixed when the object is built, while SubText, NavIcon and CanConnect are computed afresh on
 * every read.
 */
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.IoT;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Onboarding.AvailableNetworks
{
    public class WifiNetworkViewModel
    {
        /// <summary>
        /// Icon is computed last because CanConnect reads both ConnectionStrength and
        /// NetworkSecurity. Computing it before those assignments would base the icon on default
        /// values.
        /// </summary>
        public WifiNetworkViewModel(string ssid, NetworkSecurity networkSecurity, ConnectionStrength connectionStrength,ICommand connectCommand)
        {
            ConnectionStrength = connectionStrength;
            SsId = ssid ?? throw new ArgumentNullException(nameof(ssid));
            ConnectCommand = connectCommand ?? throw new ArgumentNullException(nameof(connectCommand));
            NetworkSecurity = networkSecurity;

            Icon = CreateWirelessIconResourceString(CanConnect,connectionStrength);
        }

        public string SsId { get; }

        /// <summary>
        /// Unknown strength is checked first, then Weak. Only a connectable network gets an empty
        /// subtitle; any other network shows the not-secure text.
        /// </summary>
        public string SubText
        {
            get
            {
                if (ConnectionStrength == ConnectionStrength.Unknown)
                {
                    return Translations.UnknownConnectionStrength;
                }
                if (ConnectionStrength == ConnectionStrength.Weak)
                {
                    return Translations.WeakSignal;
                }
                return CanConnect ? string.Empty : Translations.NetworkNotSecure;
            }
        }

        public NetworkSecurity NetworkSecurity { get; set; }

        public string NavIcon => GetNavIcon();

        /// <summary>
        /// Strength is compared as an integer against Weak, so the result depends on the enum's
        /// numeric values. Security must additionally be Open, WEP, WPA or WPA2; any other value
        /// blocks the connection.
        /// </summary>
        public bool CanConnect => (int)ConnectionStrength > (int)ConnectionStrength.Weak && (NetworkSecurity == NetworkSecurity.Open || NetworkSecurity == NetworkSecurity.WEP || NetworkSecurity == NetworkSecurity.WPA || NetworkSecurity == NetworkSecurity.WPA2);

        public string Icon { get; }

        public ICommand ConnectCommand { get; set; }

        public ConnectionStrength ConnectionStrength { get; }

        /// <summary>
        /// Builds a resource name from parts. For example, a connectable network with Good strength
        /// gives wifi_canConnect_good, and any non-connectable network gives wifi_canNotConnect. A
        /// connectable network whose strength has no case here also falls back to
        /// wifi_canNotConnect.
        /// </summary>
        private static string CreateWirelessIconResourceString(bool canConnect, ConnectionStrength connectionStrength)
        {
            var stringBuilder = new StringBuilder("wifi");
            if (canConnect)
            {
                stringBuilder.Append("_canConnect");
                switch (connectionStrength)
                {
                    case ConnectionStrength.Weak:
                        stringBuilder.Append("_weak");

                        break;

                    case ConnectionStrength.Average:
                        stringBuilder.Append("_average");

                        break;

                    case ConnectionStrength.Good:
                        stringBuilder.Append("_good");

                        break;

                    case ConnectionStrength.Strong:
                        stringBuilder.Append("_strong");

                        break;
                    default:
                        return "wifi_canNotConnect";
                }
            }
            else
            {
                stringBuilder.Append("_canNotConnect");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Non-connectable rows show an info icon instead of the forward arrow, which matches the
        /// dialog the page opens for them.
        /// </summary>
        private string GetNavIcon()
        {
            if (!CanConnect)
            {
                return "info_grey";
            }

            return "arrow_right";
        }

        /// <summary>
        /// Equality covers every stored and derived property, plus the command compared by
        /// reference.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is WifiNetworkViewModel model &&
                   SsId == model.SsId &&
                   NetworkSecurity == model.NetworkSecurity &&
                   CanConnect == model.CanConnect &&
                   Icon == model.Icon &&
                   ConnectionStrength == model.ConnectionStrength &&
                   EqualityComparer<ICommand>.Default.Equals(ConnectCommand, model.ConnectCommand);
        }

        /// <summary>
        /// The hash omits ConnectionStrength. Equal objects still get equal hashes, so this stays
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(SsId, NetworkSecurity, CanConnect, Icon, ConnectCommand);
        }
    }
}
