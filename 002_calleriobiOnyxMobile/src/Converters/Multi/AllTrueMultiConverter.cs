using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Converters.Multi
{
    /// <summary>
    /// True when every bound value is the boolean true, so an element shows only while all its
    /// conditions hold; a value that is not a boolean (a binding not yet resolved) counts as false.
    /// </summary>
    public class AllTrueMultiConverter : IMultiValueConverter, IMarkupExtension
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values != null && values.All(value => value is bool boolValue && boolValue);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
