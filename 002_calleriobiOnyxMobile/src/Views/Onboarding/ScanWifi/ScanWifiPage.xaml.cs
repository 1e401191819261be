/*
 * Code-behind for a Xamarin.Forms page, whose XAML is compiled at build time and excluded from
 * coverage.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ScanWifi
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanWifiPage
    {
        public ScanWifiPage()
        {
            // Builds the controls declared in the page's XAML; without this call they are never
            // created.
            InitializeComponent();
        }
    }
}
