using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Devices.AddDevice
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDevicePage
    {
        public AddDevicePage()
        {
            // Builds the compiled XAML tree, whose bindings are typed against
            // AddDevicePageViewModel.
            InitializeComponent();
        }
    }
}
