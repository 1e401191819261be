/*
 * Code-behind for a XAML resource dictionary, compiled at build time and hidden from editor
 * completion lists.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// ReSharper disable once CheckNamespace
namespace callerio.biOnyx.Mobile
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimePickerStyles : ResourceDictionary
    {
        /// <summary>
        /// InitializeComponent fills this dictionary from its paired XAML markup.
        /// </summary>
        public TimePickerStyles() => InitializeComponent();
    }
}
