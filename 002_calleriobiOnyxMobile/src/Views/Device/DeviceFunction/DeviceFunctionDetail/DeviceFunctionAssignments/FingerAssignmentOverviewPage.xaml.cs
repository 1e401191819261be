/*
 * Code-behind for a page whose XAML is compiled at build time and which only loads that markup
 * when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Device.DeviceFunction.DeviceFunctionDetail.DeviceFunctionAssignments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FingerAssignmentOverviewPage
    {
        public FingerAssignmentOverviewPage()
        {
            // Builds the controls declared in the paired XAML; until this runs, the page has no
            // content.
            InitializeComponent();
        }
    }
}
