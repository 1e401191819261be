// Stands in for Xamarin.CommunityToolkit's VariableMultiValueConverter.
using System;
using System.Globalization;
using System.Linq;
using Xamarin.CommunityToolkit.Extensions.Internals;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    /// <summary>
    /// Turns several bound booleans into one: true when the number of true values meets
    /// <see cref="ConditionType"/> (against <see cref="Count"/> for Exact, GreaterThan, LessThan).
    /// </summary>
    public class VariableMultiValueConverter : MultiValueConverterExtension, IMultiValueConverter
    {
        public MultiBindingCondition ConditionType { get; set; }

        public int Count { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
            {
                return false;
            }

            // A value that is not a bool counts as false in this stub, whereas the toolkit's
            // converter returns false outright when any value is not a bool.
            var trueCount = values.Count(v => v is bool b && b);
            return this.ConditionType switch
            {
                MultiBindingCondition.All => trueCount == values.Length,
                MultiBindingCondition.None => trueCount == 0,
                MultiBindingCondition.Any => trueCount >= 1,
                MultiBindingCondition.Exact => trueCount == this.Count,
                MultiBindingCondition.GreaterThan => trueCount > this.Count,
                MultiBindingCondition.LessThan => trueCount < this.Count,
                _ => false,
            };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
