using System;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Converters
{
    /// <summary>
    /// Gives a typed value in XAML where a property takes an object, for example the constants of
    /// a converter, so that "true" arrives as a bool and not as a string.
    /// </summary>
    public class SystemTypeExtension : IMarkupExtension
    {
        public bool Bool { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Bool;
        }
    }
}
