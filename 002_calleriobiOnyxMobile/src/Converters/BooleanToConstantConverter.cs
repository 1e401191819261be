/*
 * Turns a Boolean into one of two constants set from XAML, True or False, and maps those constants
 * back to a Boolean for two-way bindings. Both directions read the same two properties.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Converters
{
    public class BooleanToConstantConverter : IValueConverter, IMarkupExtension
    {
        public object True { get; set; }

        public object False { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                var boolVariable = (bool)value;
                return boolVariable == false ? False : True;
            }

            // Null counts as false and yields the False constant. Any other non-Boolean throws.
            if (value == null)
            {
                return False;
            }
            else
            {
                throw new ArgumentException("The given value was not a valid boolean!", nameof(value));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True is compared first, so if both constants are equal, a matching value converts
            // back to true. Equals is called on value, so a null value throws
            // NullReferenceException.
            if (value.Equals(True))
            {
                return true;
            }
            else if (value.Equals(False))
            {
                return false;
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
