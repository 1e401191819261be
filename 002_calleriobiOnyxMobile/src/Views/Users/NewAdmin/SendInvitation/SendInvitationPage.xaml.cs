/*
 * Code-behind for a TitlebarPage whose XAML markup is compiled at build time.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.NewAdmin.SendInvitation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendInvitationPage : TitlebarPage
    {
        public SendInvitationPage()
        {
            // Builds the controls declared in the XAML; without this call the page stays empty.
            InitializeComponent();
        }
    }
}
