/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Settings
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LmSettingsPage
    {
        public LmSettingsPage()
        {
            // Builds the page's controls from XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
