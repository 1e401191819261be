/*
 * Code-behind for a XAML-compiled page built on TitlebarPage, excluded from coverage measurement.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Users.NewAdmin.EditInvitation
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditInvitationPage : TitlebarPage
    {
        public EditInvitationPage()
        {
            // Builds the controls declared in the page's XAML; named elements are unset until this
            // runs.
            InitializeComponent();
        }
    }
}
