/*
 * A XAML markup extension that returns the text for Key from the Translations resources, for the
 * current UI culture.
 */
using callerio.biOnyx.Mobile.Core.Localization;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.XamlExtensions
{
    [ContentProperty(nameof(Key))]
    public class TranslateExtension : IMarkupExtension
    {
        public string Key { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Fails when the XAML loads rather than showing blank text.
            if (string.IsNullOrEmpty(Key))
                throw new InvalidOperationException("Key must not be null or empty.");

            // ResourceManager.GetString returns null for a key it doesn't know.
            return Translations.ResourceManager.GetString(Key);
        }
    }
}
