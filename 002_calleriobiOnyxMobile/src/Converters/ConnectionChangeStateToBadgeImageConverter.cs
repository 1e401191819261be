/*
 * Chooses a badge image name from a device's connection-change state. For connectable devices, the
 * binding parameter acts as an in-range flag. Undefined and non-enum values give an empty string,
 * and enum values outside the listed cases throw ArgumentOutOfRangeException.
 */
using System;
using System.Globalization;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Mobile.Views.Device.ChangeDeviceConnection;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters
{
    public class ConnectionChangeStateToBadgeImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Without a parameter, the device counts as in range. A non-null parameter is cast
            // directly to bool, so a parameter of any other type throws InvalidCastException.
            var isInRange = true;

            if (parameter != null)
            {
                isInRange = (bool)parameter;
            }

            if (value is ConnectionChangeStateEnum)
            {
                var connectionStatus = (ConnectionChangeStateEnum)value;
                switch (connectionStatus)
                {
                    case ConnectionChangeStateEnum.Undefined:
                        return string.Empty;
                    case ConnectionChangeStateEnum.New:
                        return "badgeNew";
                    case ConnectionChangeStateEnum.Locked:
                        return "badgeLock";
                    case ConnectionChangeStateEnum.Connectable:
                        // Example: Connectable with parameter false gives badgeOutOfRange, while
                        // Connectable with no parameter gives badgeConnected.
                        return isInRange ? "badgeConnected" : "badgeOutOfRange";
                    default:
                        throw new ArgumentOutOfRangeException($"The given ConnectionChangeState {connectionStatus} is not supported");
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
