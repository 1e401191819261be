/*
 * Maps a device system status to one of three values that XAML sets through the Online, Offline
 * and Updating properties, and ConvertBack maps those values back to the status. Convert tests for
 * Updating first and hands every other status to GetOnlineStatus.
 */
using System;
using System.Globalization;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Converters
{
    public class SystemStatusToConstantConverter : IMarkupExtension,IValueConverter
    {
        /// <summary>
        /// The three properties can hold any object. ConvertBack compares against them with Equals,
        /// so if two of them are equal, the first match wins.
        /// </summary>
        public object Online { get; set; }

        public object Offline { get; set; }

        public object Updating { get; set; }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DeviceOverviewSystemStatusEnum deviceOverviewStatusEnum)
            {
                if (deviceOverviewStatusEnum == DeviceOverviewSystemStatusEnum.Updating)
                {
                    return Updating;
                }
                return GetOnlineStatus(deviceOverviewStatusEnum);
            }

            // Null or a value of another type throws ArgumentException, so the binding must always
            // supply the enum.
            throw new ArgumentException("The given value was not a valid DeviceOverviewStatusEnum!", nameof(value));
        }

        private object GetOnlineStatus(DeviceOverviewSystemStatusEnum deviceOnlineStatus)
        {
            // Any status other than Online shows the Offline value, including unlisted enum
            // values.
            return deviceOnlineStatus switch
            {
                DeviceOverviewSystemStatusEnum.Online => Online,
                DeviceOverviewSystemStatusEnum.Offline => Offline,
                _ => Offline,
            };
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Compares in the order Online, Offline, Updating. A null value throws before any
            // comparison, because Equals is called on it.
            if (value.Equals(Online))
            {
                return DeviceOverviewSystemStatusEnum.Online;
            }
            else if (value.Equals(Offline))
            {
                return DeviceOverviewSystemStatusEnum.Offline;
            }
            else if (value.Equals(Updating))
            {
                return DeviceOverviewSystemStatusEnum.Updating;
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
