/*
 * Builds a connection image name by appending a suffix to the common prefix wifi_canConnect. The
 * connection type decides the suffix, and for WLAN the signal strength selects one of four
 * suffixes. Unmatched types, unmatched strengths and values that are not a ConnectionOverviewDTO
 * all give an empty string.
 */
using System;
using System.Globalization;
using System.Text;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters
{
    internal class ConnectionOverviewToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ConnectionOverviewDTO connectionOverview)
            {
                // Every successful branch appends to this prefix. For example, WLAN with Good
                // strength yields wifi_canConnect_goodGreen.
                var imageName = new StringBuilder("wifi_canConnect");

                if (connectionOverview.Type == ConnectionTypeEnum.LAN)
                {
                    // The suffixes do not follow the enum names: LAN appends _busConnection, and
                    // Online appends _lanConnection.
                    return imageName.Append("_busConnection").ToString();
                }

                if (connectionOverview.Type == ConnectionTypeEnum.Online)
                {
                    return imageName.Append("_lanConnection").ToString();
                }

                if (connectionOverview.Type == ConnectionTypeEnum.WLAN)
                {
                    switch (connectionOverview.ConnectionStrength)
                    {
                        case Shared.Models.IoT.ConnectionStrength.Weak:
                            return imageName.Append("_weakGreen").ToString();
                        case Shared.Models.IoT.ConnectionStrength.Average:
                            return imageName.Append("_averageGreen").ToString();
                        case Shared.Models.IoT.ConnectionStrength.Good:
                            return imageName.Append("_goodGreen").ToString();
                        case Shared.Models.IoT.ConnectionStrength.Strong:
                            return imageName.Append("_strongGreen").ToString();
                        // An unlisted strength returns an empty string rather than the bare
                        // prefix.
                        default:
                            return string.Empty;
                    }
                }
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
