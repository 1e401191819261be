using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using callerio.biOnyx.Mobile.Core.Localization;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters
{
    /// <summary>
    /// Shows a value (an enum member, a key) by its translation: the translation whose key is the
    /// value's name, or the name itself when there is none.
    /// </summary>
    public class TranslationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // An enum value that several names share is translated by the name declared first.
            string key = (value is Enum
                ? value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(field => field.GetValue(null).Equals(value))?.Name
                : null) ?? value.ToString();
            return Translations.ResourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
