/*
 * Code-behind page whose layout comes entirely from its compiled XAML, on top of the shared
 * titlebar page base.
 */
namespace callerio.biOnyx.Mobile.Views.Onboarding.ScanWifi
{
    using System.Diagnostics.CodeAnalysis;
    using Xamarin.Forms.Xaml;

    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoNetworkFoundPage : callerio.biOnyx.Mobile.Common.Pages.TitlebarPage
    {
        public NoNetworkFoundPage()
        {
            // Builds the page from its XAML markup; any named elements are null until this runs.
            InitializeComponent();
        }
    }
}
