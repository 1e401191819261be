// Stands in for Xamarin.CommunityToolkit.Markup's Bind extension.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Markup
{
    public static class BindableObjectExtensions
    {
        /// <summary>Binds <paramref name="targetProperty"/> to <paramref name="path"/> and returns the object for chaining.</summary>
        public static TBindable Bind<TBindable>(
            this TBindable bindable,
            BindableProperty targetProperty,
            string path = Binding.SelfPath,
            BindingMode mode = BindingMode.Default,
            IValueConverter converter = null,
            object converterParameter = null,
            string stringFormat = null,
            object source = null)
            where TBindable : BindableObject
        {
            bindable.SetBinding(targetProperty, new Binding(path, mode, converter, converterParameter, stringFormat, source));
            return bindable;
        }
    }
}
