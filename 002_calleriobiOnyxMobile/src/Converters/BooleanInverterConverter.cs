/*
 * Negates a bound Boolean in both directions, so one instance serves two-way bindings. Convert and
 * ConvertBack both delegate to InvertBool, and ProvideValue lets XAML use the converter inline.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Converters
{
    public class BooleanInverterConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return InvertBool(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return InvertBool(value);
        }

        private bool InvertBool(object value)
        {
            // Null maps to false rather than true, so an unset source reads as false in either
            // direction.
            if (value == null)
            {
                return false;
            }

            if (value is bool)
            {
                var boolValue = (bool)value;
                return boolValue == false;
            }
            else
            {
                // Any non-Boolean throws, including a string such as "true", which is not parsed.
                throw new ArgumentException("The given value was not a valid Boolean");
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
