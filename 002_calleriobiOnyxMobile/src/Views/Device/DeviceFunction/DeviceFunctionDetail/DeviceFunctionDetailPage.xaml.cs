/*
 * Code-behind for a XAML-compiled Xamarin.Forms page, excluded from coverage, that only loads its
 * markup.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.DeviceFunction.DeviceFunctionDetail
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class DeviceFunctionDetailPage
    {
        public DeviceFunctionDetailPage()
        {
            // Builds the controls declared in the XAML; without this call the page stays empty.
            InitializeComponent();
        }
    }
}
