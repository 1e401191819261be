/*
 * Looks up the bound value's string form as a key in the application's resource dictionary and
 * returns the stored object, or null when the key is absent. ProvideValue returns the instance
 * itself, so XAML can use the converter inline as a markup extension.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Converters
{
    public class AssetLocalizerConverter : IValueConverter, IMarkupExtension
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value is not checked before ToString, so it raises NullReferenceException.
            if (Xamarin.Forms.Application.Current.Resources.TryGetValue(value.ToString(), out var localizedObject))
            {
                return localizedObject;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
