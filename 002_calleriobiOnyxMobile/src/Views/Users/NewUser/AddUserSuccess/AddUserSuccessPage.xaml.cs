/*
 * Code-behind for a XAML page based on BasePage, compiled at build time, with no logic beyond
 * loading its markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.AddUserSuccess
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddUserSuccessPage : Common.Pages.BasePage
    {
        public AddUserSuccessPage()
        {
            // Builds the page from its compiled XAML; named controls exist only after this call.
            InitializeComponent();
        }
    }
}
