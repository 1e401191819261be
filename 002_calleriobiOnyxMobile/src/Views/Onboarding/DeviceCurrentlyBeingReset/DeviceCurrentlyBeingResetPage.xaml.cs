/*
 * Code-behind for a XAML page derived from TitlebarPage, with XAML compiled at build time and no
 * logic beyond loading its markup.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.DeviceCurrentlyBeingReset
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceCurrentlyBeingResetPage : TitlebarPage
    {
        public DeviceCurrentlyBeingResetPage()
        {
            // Builds the controls declared in the page's XAML; they are unavailable until this
            // returns.
            InitializeComponent();
        }
    }
}
