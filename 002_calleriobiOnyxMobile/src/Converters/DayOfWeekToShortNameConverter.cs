/*
 * Shortens a DayOfWeek to the first two letters of the binding culture's abbreviated day name.
 * When the parameter is the bool true, the result is upper-cased. Any other value gives an empty
 * string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Converters
{
    public class DayOfWeekToShortNameConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DayOfWeek)
            {
                var dayOfWeek = (DayOfWeek)value;
                // AbbreviatedDayNames starts with Sunday, which matches DayOfWeek numbering, so
                // the integer cast selects the correct entry.
                var abbreviatedName = culture.DateTimeFormat.AbbreviatedDayNames[(int)dayOfWeek];
                // Math.Min keeps names shorter than two characters whole instead of letting
                // Substring throw. For example, "Mon" becomes "Mo".
                var shortName = abbreviatedName.Substring(0, Math.Min(2, abbreviatedName.Length));
                if (GetParameter(parameter) == true)
                {
                    // Upper-casing uses the current culture, not the culture passed to Convert.
                    shortName = shortName.ToUpper(CultureInfo.CurrentCulture);
                }

                return shortName;
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// Only a real bool is honoured. Null or a string such as "true" counts as false.
        /// </summary>
        private bool GetParameter(object parameter)
        {
            if (parameter is bool)
            {
                return (bool)parameter;
            }

            return false;
        }
    }
}
