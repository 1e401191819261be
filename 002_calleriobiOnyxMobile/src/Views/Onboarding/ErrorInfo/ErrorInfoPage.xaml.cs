/*
 * Code-behind for a build-time-compiled XAML page that derives from TitlebarPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ErrorInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorInfoPage : Common.Pages.TitlebarPage
    {
        public ErrorInfoPage()
        {
            // Builds the page from its XAML markup; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
