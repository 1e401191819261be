/*
 * Turns the bound value's text into a string array of alternatives separated by "|".
 */
using callerio.biOnyx.Shared.Extensions;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters
{
    public class RegexPatternListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Splits the text that Between returns for "(" and ")" on every "|", keeping empty
            // entries. The value must not be null, because ToString is called on it directly.
            return value.ToString().Between("(", ")").Split("|", StringSplitOptions.None);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
