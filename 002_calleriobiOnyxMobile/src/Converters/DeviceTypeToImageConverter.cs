/*
 * Maps a device type to its image name, and uses the binding parameter to choose between two
 * images for the Torredex fingerprint type. XLineCombi, DLineCombi and DLineController share
 * controller images. SLineGateway throws NotSupportedException, other unlisted enum values throw
 * ArgumentOutOfRangeException, and non-enum input yields an empty string.
 */
using System;
using System.Globalization;
using callerio.biOnyx.Shared.Device;
using Xamarin.Forms;


namespace callerio.biOnyx.Mobile.Converters
{
    public class DeviceTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays false when the parameter is missing or is not a bool, so the Torredex case
            // then returns dLineFingerprint.
            var isZoomableListItem = false;
            if (parameter is bool)
            {
                var isZoomable = (bool)parameter;
                isZoomableListItem = isZoomable;
            }

            if (value is DeviceTypeEnum)
            {
                var deviceType = (DeviceTypeEnum)value;
                switch (deviceType)
                {
                    case DeviceTypeEnum.Unknown:
                        return string.Empty;
                    case DeviceTypeEnum.XLineFingerPrint:
                        return "xLineFingerprint";
                    case DeviceTypeEnum.XLineCombi:
                        return "xLineController";
                    case DeviceTypeEnum.DLineCombi:
                        return "dLineController";
                    case DeviceTypeEnum.DLineController:
                        return "dLineController";
                    case DeviceTypeEnum.TorredexFingerPrint:
                        // Example: TorredexFingerPrint with parameter true gives
                        // torredexFingerprint; with false or no parameter it gives
                        // dLineFingerprint.
                        return isZoomableListItem ? "torredexFingerprint" : "dLineFingerprint";
                    case DeviceTypeEnum.SLineFs:
                        return "sLineFs";
                    case DeviceTypeEnum.SLineGateway:
                        // A gateway item bound through this converter throws instead of falling
                        // back to an empty image name.
                        throw new NotSupportedException();
                    default:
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
