// Stands in for Xamarin.CommunityToolkit's MultiBindingCondition.
namespace Xamarin.CommunityToolkit.Converters
{
    /// <summary>How many of the bound booleans must be true for <see cref="VariableMultiValueConverter"/>.</summary>
    public enum MultiBindingCondition
    {
        None,
        All,
        Any,
        Exact,
        GreaterThan,
        LessThan,
    }
}
