/*
 * Code-behind for a TitlebarPage whose XAML is compiled at build time and loaded on construction.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.MoveNearXLine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveNearXLinePage : TitlebarPage
    {
        public MoveNearXLinePage()
        {
            // Creates the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
