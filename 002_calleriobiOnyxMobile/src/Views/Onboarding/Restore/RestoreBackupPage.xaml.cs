/*
 * Code-behind for a page derived from the shared titlebar page; its XAML is compiled at build
 * time, and the constructor only loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Restore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RestoreBackupPage : Common.Pages.TitlebarPage
    {
        public RestoreBackupPage()
        {
            // Builds the controls declared in the XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
