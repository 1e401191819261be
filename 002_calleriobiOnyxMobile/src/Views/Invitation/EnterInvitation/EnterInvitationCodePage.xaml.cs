/*
 * Code-behind for a XAML page built on TitlebarPage, compiled ahead of time, with no logic beyond
 * loading its markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Mobile.XamlExtensions;
using callerio.biOnyx.Mobile.Controls.Customs;
using callerio.biOnyx.Mobile.Common.Pages;

namespace callerio.biOnyx.Mobile.Views.Invitation.EnterInvitation
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterInvitationCodePage : TitlebarPage
    {
        public EnterInvitationCodePage()
        {
            // Builds the controls declared in the XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
