/*
 * Code-behind for a TitlebarPage whose layout is defined in XAML compiled at build time; it adds
 * no logic.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.Information
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInformationPage : TitlebarPage
    {
        public DeviceInformationPage()
        {
            // Builds the page from its XAML; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
