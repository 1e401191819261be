using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Converters.SwitchCase
{
    /// <summary>
    /// Maps a value to the <see cref="CaseExtension.Return"/> of the first case whose
    /// <see cref="CaseExtension.On"/> equals it, or to <see cref="Default"/> when none does. A
    /// result written in XAML as text ("True", "Transparent") is converted to the binding's
    /// target type.
    /// </summary>
    [ContentProperty(nameof(Cases))]
    public class SwitchConverter : IValueConverter
    {
        public object Default { get; set; }

        public List<CaseExtension> Cases { get; } = new List<CaseExtension>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (var @case in this.Cases)
            {
                if (Equals(@case.On, value))
                {
                    return ToTargetType(@case.Return, targetType);
                }
            }

            return ToTargetType(this.Default, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static object ToTargetType(object result, Type targetType)
        {
            if (!(result is string text) || targetType == null || targetType.IsAssignableFrom(typeof(string)))
            {
                return result;
            }

            var typeConverter = targetType.GetCustomAttribute<Xamarin.Forms.TypeConverterAttribute>();
            if (typeConverter != null)
            {
                var converterType = Type.GetType(typeConverter.ConverterTypeName);
                if (converterType != null && Activator.CreateInstance(converterType) is TypeConverter converter)
                {
                    return converter.ConvertFromInvariantString(text);
                }
            }

            return System.Convert.ChangeType(text, Nullable.GetUnderlyingType(targetType) ?? targetType, CultureInfo.InvariantCulture);
        }
    }
}
