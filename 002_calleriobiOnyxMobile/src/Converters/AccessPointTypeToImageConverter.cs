/*
 * Maps an access point type to the name of its closed-state image for a XAML binding. Garage and
 * Gate have their own images, and every other enum value falls back to the door image. Input that
 * is not an AccessPointTypeEnum, including null, gives an empty string instead of an exception.
 * Converting back is not supported.
 */
using System;
using System.Globalization;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters
{
    public class AccessPointTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AccessPointTypeEnum)
            {
                var accessPointType = (AccessPointTypeEnum)value;
                switch (accessPointType)
                {
                    case AccessPointTypeEnum.Garage:
                        return "accessPoint_garagedoor_closed";
                    case AccessPointTypeEnum.Gate:
                        return "accessPoint_gate_closed";
                    default:
                        return "accessPoint_door_closed";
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
