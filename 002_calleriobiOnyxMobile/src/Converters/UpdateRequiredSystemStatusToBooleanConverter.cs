/*
 * Converts a bound device system status to true only when it is UpdateRequired, for the chip's
 * visibility. ProvideValue returns the instance, so XAML can use it inline without a resource
 * entry.
 */
using System;
using System.Globalization;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Converters
{
    /// <summary>
    /// True when the device system status is UpdateRequired; shows the update required chip.
    /// </summary>
    public class UpdateRequiredSystemStatusToBooleanConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, any other status or a value of another type gives false.
            return value is DeviceSystemStatus systemStatus && systemStatus == DeviceSystemStatus.UpdateRequired;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
