/*
 * Code-behind for a XAML-compiled TitlebarPage that only loads its markup when constructed.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using callerio.biOnyx.Mobile.Controls.Cards;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAccessPointToRelayPage : TitlebarPage
    {
        public AddAccessPointToRelayPage()
        {
            // Builds the controls declared in the page's XAML; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
