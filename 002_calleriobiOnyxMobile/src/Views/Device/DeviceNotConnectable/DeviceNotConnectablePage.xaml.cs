/*
 * Code-behind for a page derived from TitlebarPage, whose XAML layout is compiled at build time.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.DeviceNotConnectable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceNotConnectablePage : TitlebarPage
    {
        public DeviceNotConnectablePage()
        {
            // Builds the controls declared in the paired XAML; without this call the page has no
            // content.
            InitializeComponent();
        }
    }
}
