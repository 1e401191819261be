/*
 * Code-behind for a Xamarin.Forms page based on TitlebarPage, with its XAML compiled at build
 * time.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectWithKnownWifi
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectWithKnownWifiPage : TitlebarPage
    {
        public ConnectWithKnownWifiPage()
        {
            // Builds the controls declared in the page's XAML; the page shows none of them without
            // this call.
            this.InitializeComponent();
        }
    }
}
