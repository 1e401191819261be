/*
 * Builds a page from its compiled XAML layout and blocks the hardware back button, so the user
 * cannot leave it that way.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.XamlExtensions;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.DeleteAdminDone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAdminDonePage : BasePage
    {
        public DeleteAdminDonePage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so Xamarin.Forms does not pop this
            // page from the navigation stack.
            return true;
        }
    }
}
