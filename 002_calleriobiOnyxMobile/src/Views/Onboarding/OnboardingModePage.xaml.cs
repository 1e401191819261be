/*
 * Code-behind for a page, built on TitlebarPage, whose layout comes from XAML compiled at build
 * time.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingModePage : TitlebarPage
    {
        public OnboardingModePage()
        {
            // Builds the page's content from its XAML; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
