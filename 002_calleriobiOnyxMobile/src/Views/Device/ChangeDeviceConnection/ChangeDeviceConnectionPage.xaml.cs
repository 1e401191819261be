/*
 * Code-behind for a TitlebarPage whose XAML is compiled at build time; it adds no logic beyond
 * loading that markup.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.ChangeDeviceConnection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeDeviceConnectionPage : TitlebarPage
    {
        public ChangeDeviceConnectionPage()
        {
            // Builds the controls declared in the XAML, so it must run before any named element is
            // used.
            InitializeComponent();
        }
    }
}
