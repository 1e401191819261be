/*
 * Returns true for a bound value that is present. A string counts as present only when it is not
 * empty, so "" gives false, the inverse of IsNullConverter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Converters
{
    public class IsNotNullConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string textValue)
            {
                return !string.IsNullOrEmpty(textValue);
            }

            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returning the instance lets XAML use the converter directly as a markup extension,
        /// without declaring it as a resource.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
