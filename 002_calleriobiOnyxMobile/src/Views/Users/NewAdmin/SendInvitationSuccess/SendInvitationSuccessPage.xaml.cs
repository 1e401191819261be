/*
 * Code-behind for a titlebar page whose content comes entirely from its compiled XAML markup.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.NewAdmin.SendInvitationSuccess {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendInvitationSuccessPage : TitlebarPage {
        
        /// <summary>
        /// InitializeComponent builds the XAML-defined controls; without it the page stays empty.
        /// </summary>
        public SendInvitationSuccessPage() => InitializeComponent();
    }
}
