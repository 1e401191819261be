/*
 * Code-behind for a compiled XAML page derived from TitlebarPage, whose constructor only loads its
 * markup.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ContinueOnboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContinueOnboardingPage : TitlebarPage
    {
        public ContinueOnboardingPage()
        {
            // Controls named in the XAML stay null until this call builds them.
            InitializeComponent();
        }
    }
}
