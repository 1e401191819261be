/*
 * Code-behind for a XAML page derived from TitlebarPage, with its markup compiled at build time
 * and excluded from coverage.
 */
namespace callerio.biOnyx.Mobile.Views.Users.NewAdmin.InvitationCodeLM
{
    using System.Diagnostics.CodeAnalysis;
    using callerio.biOnyx.Mobile.Common.Pages;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvitationCodeLMPage : TitlebarPage
    {
        public InvitationCodeLMPage()
        {
            // Builds the controls declared in the XAML; without this call the page would show none
            // of them.
            InitializeComponent();
        }
    }
}
