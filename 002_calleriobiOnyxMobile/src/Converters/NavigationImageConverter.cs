using System;
using System.Globalization;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters
{
    /// <summary>
    /// Picks the image at the end of a list entry: the info image when tapping the entry only
    /// shows more information (true), the arrow when it leads on (false or null).
    /// </summary>
    public class NavigationImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? "info_grey" : "arrow_right";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
