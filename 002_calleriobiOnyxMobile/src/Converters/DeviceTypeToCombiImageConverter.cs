/*
 * Returns a combined-device image name for XLineCombi, DLineCombi and DLineController. Every other
 * listed type, and any non-enum input, gives an empty string. An enum value outside the listed
 * cases throws ArgumentOutOfRangeException, so each DeviceTypeEnum member needs a case here to
 * convert without an exception.
 */
using System;
using System.Globalization;
using callerio.biOnyx.Shared.Device;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters
{
    public class DeviceTypeToCombiImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DeviceTypeEnum)
            {
                var deviceType = (DeviceTypeEnum)value;
                switch (deviceType)
                {
                    // Unknown, the fingerprint types and the SLine types are listed explicitly
                    // with empty results, which keeps them out of the throwing default.
                    case DeviceTypeEnum.Unknown:
                        return string.Empty;
                    case DeviceTypeEnum.XLineCombi:
                        return "xLineCombi";
                    case DeviceTypeEnum.DLineCombi:
                        return "dLineCombi";
                    case DeviceTypeEnum.DLineController:
                        return "dLineController";
                    case DeviceTypeEnum.XLineFingerPrint:
                        return string.Empty;
                    case DeviceTypeEnum.TorredexFingerPrint:
                        return string.Empty;
                    case DeviceTypeEnum.SLineFs:
                        return string.Empty;
                    case DeviceTypeEnum.SLineGateway:
                        return string.Empty;
                    default:
                        // Reached only by a value outside the listed cases, such as an integer
                        // cast to DeviceTypeEnum.
                        throw new ArgumentOutOfRangeException($"The given DeviceType {deviceType} is not supported");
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
