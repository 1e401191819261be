/*
 * Code-behind for a XAML page derived from TitlebarPage, with its markup compiled at build time.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.DeviceRestore
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceRestorePage : TitlebarPage
    {
        /// <summary>
        /// InitializeComponent builds the page's elements from the XAML.
        /// </summary>
        public DeviceRestorePage() => InitializeComponent();
    }
}
