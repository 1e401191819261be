/*
 * Code-behind for a XAML page, compiled at build time and excluded from coverage, that only builds
 * its markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Onboarding.NameDevice
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class NameDevicePage
    {
        public NameDevicePage()
        {
            // Generated from the XAML; the page's declared controls exist only after this call.
            InitializeComponent();
        }
    }
}
