/*
 * Code-behind for a XAML-compiled page derived from TitlebarPage; it only loads its markup when
 * constructed.
 */
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.DeviceFunction.DeviceFunctionDetail.DeviceFunctionAssignments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceFunctionAssignmentsPage : TitlebarPage
    {
        public DeviceFunctionAssignmentsPage()
        {
            // Builds the controls declared in the paired XAML; without this call the page shows
            // none of them.
            InitializeComponent();
        }
    }
}
