/*
 * Code-behind for a XAML-compiled page derived from TitlebarPage.
 */
using Xamarin.Forms;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.UserWelcome {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotLoggedInPage: TitlebarPage {
        public NotLoggedInPage() {
            // Builds the controls declared in the page's XAML.
            this.InitializeComponent();
        }
    }
}
