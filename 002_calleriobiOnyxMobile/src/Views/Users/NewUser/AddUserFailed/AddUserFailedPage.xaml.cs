/*
 * Code-behind for a XAML page compiled at build time and excluded from code coverage; it holds no
 * logic.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.AddUserFailed
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddUserFailedPage
    {
        public AddUserFailedPage()
        {
            // Loads the page's layout from the paired XAML; named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
