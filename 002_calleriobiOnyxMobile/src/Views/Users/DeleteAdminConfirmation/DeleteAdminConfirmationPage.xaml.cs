/*
 * Code-behind for a XAML page derived from TitlebarPage; the page's only code loads its compiled
 * XAML layout when constructed.
 */
using callerio.biOnyx.Mobile.Common.Pages;

using callerio.biOnyx.Mobile.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.DeleteAdminConfirmation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAdminConfirmationPage : TitlebarPage
    {
        public DeleteAdminConfirmationPage()
        {
            // Builds the controls declared in the XAML; without this call the page shows none of
            // them.
            InitializeComponent();
        }
    }
}
