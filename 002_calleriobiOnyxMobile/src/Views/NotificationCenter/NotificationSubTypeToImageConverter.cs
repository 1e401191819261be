/*
 * Maps a notification subtype to an image name for the notification list. Trigger kinds, device
 * update states, Wi-Fi results, support, invitation, smart-home and key-recovery subtypes each get
 * a fixed name. Any unlisted subtype gets "cross", and a value that is not a NotificationSubType
 * gives an empty string.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.NotificationCenter
{
    public class NotificationSubTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is NotificationSubType notificationSubType)
            {
                // FunctionTriggeredByUserOrAdmin and FunctionTriggeredBySmartphone both map to
                // "smartphone". The discard arm catches every subtype not named here.
                return notificationSubType switch
                {
                    NotificationSubType.FunctionTriggeredByUserOrAdmin => "smartphone",
                    NotificationSubType.FunctionTriggeredByFinger => "fingerprint",
                    NotificationSubType.FunctionTriggeredBySmartphone => "smartphone",
                    NotificationSubType.FunctionTriggeredByBleFob => "blefob",
                    NotificationSubType.FunctionTriggeredByRfid => "rfidCard",
                    NotificationSubType.FunctionTriggeredByDigitalInput => "relais",
                    NotificationSubType.DeviceUpdateAvailable => "ic_update_yellow",
                    NotificationSubType.DeviceUpdateDoneSuccess => "ic_update_success",
                    NotificationSubType.DeviceUpdateDoneFailure => "ic_update_failure",
                    NotificationSubType.WifiChangedError => "fail",
                    NotificationSubType.WifiChangedSuccess => "done",
                    NotificationSubType.SupportDataRecodeNotification => "configure",
                    NotificationSubType.InvitationNotification => "add_user",
                    NotificationSubType.SmartHomeConnection => "ic_smarthome_connect_http",
                    NotificationSubType.KeyRecoveryRequest => "icons_warning_ic_waring_yellow",
                    _ => "cross"
                };
            }
            else
            {
                // Returns an empty string rather than null for input that is not a subtype,
                // including null.
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back from an image name is not supported, so only one-way use works.
            throw new NotSupportedException();
        }
    }
}
