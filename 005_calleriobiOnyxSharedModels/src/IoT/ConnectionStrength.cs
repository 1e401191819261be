/*
 * Maps a Wi-Fi RSSI in dBm to a ConnectionStrength step by fixed thresholds, and a step back to a
 * typical dBm value. The string overload parses with the invariant culture and then defers to the
 * int overload. For Bad through Excellent, the reverse map returns a value inside that step's
 * band, so converting it forward gives the same step again.
 */
using System.Globalization;

namespace callerio.biOnyx.Shared.Models.IoT
{
    /// <summary>
    /// Strength of a Wi-Fi connection, in steps.
    /// </summary>
    public enum ConnectionStrength
    {
        None = 0,
        Unknown = 1,
        Bad = 2,
        Weak = 3,
        Average = 4,
        Good = 5,
        Strong = 6,
        Excellent = 7,
    }

    /// <summary>
    /// Converts between the RSSI (dBm) a device reports and <see cref="ConnectionStrength"/>.
    /// </summary>
    public static class ConnectionStrengthHelper
    {
        public static ConnectionStrength GetConnectionStrengthFromRssiValue(int rssi)
        {
            // Zero or positive readings give Unknown, not Excellent, and this method never returns
            // None.
            if (rssi >= 0)
            {
                return ConnectionStrength.Unknown;
            }

            // Thresholds are lower bounds checked from strongest down; e.g. -70 fails -50, -60 and
            // -67 but passes -75, giving Average.
            if (rssi >= -50)
            {
                return ConnectionStrength.Excellent;
            }

            if (rssi >= -60)
            {
                return ConnectionStrength.Strong;
            }

            if (rssi >= -67)
            {
                return ConnectionStrength.Good;
            }

            if (rssi >= -75)
            {
                return ConnectionStrength.Average;
            }

            if (rssi >= -85)
            {
                return ConnectionStrength.Weak;
            }

            // Anything below -85, e.g. -90, is Bad.
            return ConnectionStrength.Bad;
        }

        /// <summary>
        /// Text that is no number gives <see cref="ConnectionStrength.Unknown"/>.
        /// </summary>
        public static ConnectionStrength GetConnectionStrengthFromRssiValue(string rssi)
        {
            // NumberStyles.Integer allows surrounding whitespace and a leading sign; null or
            // decimal text fails to parse.
            return int.TryParse(rssi, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
                ? GetConnectionStrengthFromRssiValue(value)
                : ConnectionStrength.Unknown;
        }

        /// <summary>
        /// A typical RSSI of the strength (inside its range); 0 for none or unknown.
        /// </summary>
        public static int GetRssiValueFromConnectionStrength(ConnectionStrength strength)
        {
            switch (strength)
            {
                case ConnectionStrength.Excellent:
                    return -45;
                case ConnectionStrength.Strong:
                    return -55;
                case ConnectionStrength.Good:
                    return -63;
                case ConnectionStrength.Average:
                    return -70;
                case ConnectionStrength.Weak:
                    return -80;
                case ConnectionStrength.Bad:
                    return -90;
                default:
                    // None and Unknown both give 0, which the forward map turns into Unknown.
                    return 0;
            }
        }
    }
}
