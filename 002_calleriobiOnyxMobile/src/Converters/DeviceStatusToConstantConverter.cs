/*
 * Maps a device online status to one of two constants set from XAML, Online or Offline, and maps
 * them back again. Every status other than Online yields the Offline constant. ProvideValue lets
 * XAML use the converter inline.
 */
using System;
using System.Globalization;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Converters
{
    public class DeviceStatusToConstantConverter : IMarkupExtension, IValueConverter
    {
        public object Online { get; set; }

        public object Offline { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DeviceOnlineStatus)
            {
                var deviceOnlineStatus = (DeviceOnlineStatus)value;
                return deviceOnlineStatus == DeviceOnlineStatus.Online ? Online : Offline;
            }

            // Unlike BooleanToConstantConverter, this converter does not map null to a constant.
            // Null throws here like any other value that is not a DeviceOnlineStatus.
            throw new ArgumentException("The given value was not a valid boolean!", nameof(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Online is compared first, so if both constants are equal, a match converts back to
            // Online. Equals is called on value, so a null value throws NullReferenceException.
            if (value.Equals(Online))
            {
                return DeviceOnlineStatus.Online;
            }
            else if (value.Equals(Offline))
            {
                return DeviceOnlineStatus.Offline;
            }
            else
            {
                throw new ArgumentException("The given value was not one of the given constants!", nameof(value));
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
