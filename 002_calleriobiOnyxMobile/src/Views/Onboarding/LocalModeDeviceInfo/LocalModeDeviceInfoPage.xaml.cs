/*
 * Code-behind for a XAML page built on the shared titlebar page, with its markup compiled ahead of
 * time and excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.LocalModeDeviceInfo
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalModeDeviceInfoPage : Common.Pages.TitlebarPage
    {
        public LocalModeDeviceInfoPage()
        {
            // Loads the compiled XAML into this page, so its named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
