using System;
using System.Globalization;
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

            string key = value.ToString();
            return Translations.ResourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
