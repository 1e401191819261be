/*
 * Code-behind for a build-time-compiled XAML page, excluded from coverage, whose constructor only
 * builds its markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.WifiSettings
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WifiSettingsPage
    {
        public WifiSettingsPage()
        {
            // Loads the controls declared in the page's XAML; nothing named in markup exists
            // before this call.
            InitializeComponent();
        }
    }
}
