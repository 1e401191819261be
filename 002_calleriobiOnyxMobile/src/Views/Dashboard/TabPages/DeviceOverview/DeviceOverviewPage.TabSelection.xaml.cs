/*
 * Code-behind for the device overview page that re-runs the device filter whenever the selected
 * tab changes.
 */
using System.Diagnostics.CodeAnalysis;
using callerio.biOnyx.Mobile.Common.Pages;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.DeviceOverview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ExcludeFromCodeCoverage]
    public partial class DeviceOverviewPage : BasePage
    {
        public DeviceOverviewPage()
        {
            InitializeComponent();
        }
        private void TabHostView_SelectedTabIndexChanged(object sender, SelectedPositionChangedEventArgs e)
        {
            // Does nothing until the binding context is this view model and its filtered-devices
            // view model exists.
            if (BindingContext is DeviceOverviewPageViewModel vm && vm.FilteredDevicesViewModel != null)
            {
                // Passes null because the filter command is run without a parameter.
                vm.FilteredDevicesViewModel.FilterCommand.Execute(null);
            }
        }
    }
}
