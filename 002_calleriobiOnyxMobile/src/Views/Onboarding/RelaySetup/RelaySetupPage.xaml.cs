/*
 * Code-behind for a build-time-compiled XAML page that derives from TitlebarPage and adds no logic
 * beyond loading its markup.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.RelaySetup
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RelaySetupPage : TitlebarPage
    {
        public RelaySetupPage()
        {
            // Builds the controls declared in the XAML, so it must run before any code uses named
            // elements.
            InitializeComponent();
        }
    }
}
