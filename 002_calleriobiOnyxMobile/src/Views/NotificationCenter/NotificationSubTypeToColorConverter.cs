/*
 * Chooses an application resource color for a notification subtype. Successful device updates and
 * Wi-Fi changes use DeviceOnlineColor, and their failures use DeviceOfflineColor. Every other
 * value, including one that is not a NotificationSubType, uses AccentColor.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.NotificationCenter
{
    public class NotificationSubTypeToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var extendedColorResource = "AccentColor";

            if (value is NotificationSubType notificationSubType)
            {
                switch (notificationSubType)
                {
                    case NotificationSubType.DeviceUpdateDoneSuccess:
                    case NotificationSubType.WifiChangedSuccess:
                        extendedColorResource = "DeviceOnlineColor";
                        break;
                    case NotificationSubType.DeviceUpdateDoneFailure:
                    case NotificationSubType.WifiChangedError:
                        extendedColorResource = "DeviceOfflineColor";
                        break;
                }
            }

            // If the key is not in Application.Current.Resources, TryGetValue leaves accentColor
            // null and null is returned.
            Application.Current.Resources.TryGetValue(extendedColorResource, out var accentColor);
            return accentColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }
    }
}
