/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.DeleteAdminEmailCheck
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAdminEmailCheckPage
    {
        public DeleteAdminEmailCheckPage()
        {
            // Builds the XAML-declared controls, so named elements are null until this call runs.
            InitializeComponent();
        }
    }
}
