// Stands in for Xamarin.CommunityToolkit's ValueConverterExtension (converters usable as markup extensions).
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.Extensions.Internals
{
    /// <summary>Lets a converter be written in XAML as a markup extension ({ns:SomeConverter}).</summary>
    public abstract class ValueConverterExtension : BindableObject, IMarkupExtension<IValueConverter>
    {
        public IValueConverter ProvideValue(IServiceProvider serviceProvider) => (IValueConverter)this;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this.ProvideValue(serviceProvider);
    }

    /// <summary>Same as <see cref="ValueConverterExtension"/> for multi-value converters.</summary>
    public abstract class MultiValueConverterExtension : BindableObject, IMarkupExtension<IMultiValueConverter>
    {
        public IMultiValueConverter ProvideValue(IServiceProvider serviceProvider) => (IMultiValueConverter)this;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this.ProvideValue(serviceProvider);
    }
}
