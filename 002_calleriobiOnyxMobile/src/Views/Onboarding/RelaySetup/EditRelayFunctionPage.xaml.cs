/*
 * Code-behind for a XAML page built on TitlebarPage, with its markup compiled at build time.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditRelayFunctionPage : TitlebarPage
    {
        public EditRelayFunctionPage()
        {
            // Builds the controls declared in the XAML markup for this page.
            InitializeComponent();
        }
    }
}
