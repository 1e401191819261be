/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Devices.AccessPointIdentificationDevice
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessPointIdentificationDeviceView : Xamarin.Forms.ContentView
    {
        public AccessPointIdentificationDeviceView()
        {
            // Builds the controls declared in the paired XAML; without it the view stays empty.
            InitializeComponent();
        }
    }
}
