/*
 * Code-behind for a XAML page derived from TitlebarPage, with its XAML compiled at build time and
 * excluded from coverage.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;
namespace callerio.biOnyx.Mobile.Views.Users.EditLmUser
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditLmUserPage : TitlebarPage
    {
        public EditLmUserPage()
        {
            // Builds the page from its XAML; named elements stay null until this call.
            this.InitializeComponent();
        }
    }
}
