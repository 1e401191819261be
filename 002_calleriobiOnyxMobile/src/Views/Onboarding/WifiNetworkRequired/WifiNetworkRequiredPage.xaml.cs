/*
 * Code-behind for a XAML page built on TitlebarPage, compiled at build time and excluded from
 * coverage, that only loads its markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Mobile.Common.Pages;

namespace callerio.biOnyx.Mobile.Views.Onboarding.WifiNetworkRequired
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class WifiNetworkRequiredPage : TitlebarPage
    {
        public WifiNetworkRequiredPage()
        {
            // Builds the elements declared in the matching XAML; named elements are null until
            // this runs.
            InitializeComponent();
        }
    }
}
