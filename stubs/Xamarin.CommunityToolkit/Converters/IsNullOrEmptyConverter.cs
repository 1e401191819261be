// Stands in for Xamarin.CommunityToolkit's IsNullOrEmptyConverter.
using System;
using System.Globalization;
using Xamarin.CommunityToolkit.Extensions.Internals;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    /// <summary>True when the value is null or (for a string) empty or white space.</summary>
    public class IsNullOrEmptyConverter : ValueConverterExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is string text ? string.IsNullOrWhiteSpace(text) : value == null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
