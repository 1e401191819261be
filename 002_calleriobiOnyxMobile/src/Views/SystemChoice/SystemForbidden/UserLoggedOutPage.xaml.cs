/*
 * Code-behind for a XAML page built on the shared titlebar page base, with no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.SystemChoice.SystemForbidden
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserLoggedOutPage : Common.Pages.TitlebarPage
    {
        public UserLoggedOutPage()
        {
            // Builds the page's controls from its compiled XAML markup.
            InitializeComponent();
        }
    }
}
