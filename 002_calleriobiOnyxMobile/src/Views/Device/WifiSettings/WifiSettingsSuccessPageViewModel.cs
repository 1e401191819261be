/*
 * Takes a device id from the incoming navigation parameters and, when Done runs, opens the device
 * detail page for that device with the dashboard's device overview tab as its back path. The id
 * sits in a field between the two calls, so OnNavigatedTo must run before DoneAsync.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using Prism.Navigation;

using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Device.WifiSettings
{
    public class WifiSettingsSuccessPageViewModel : PageViewModel
    {
        private string deviceId;

        public ICommand DoneCommand { get; }

        public WifiSettingsSuccessPageViewModel(IBaseServices baseServices) : base(baseServices)
        {
            DoneCommand = this.CreateCommand(DoneAsync);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // If the key is missing, deviceId keeps its earlier value, which is null on a new
            // instance.
            if (parameters.TryGetValue("DeviceId", out string result))
            {
                deviceId = result;
            }
        }

        public async Task DoneAsync()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("SelectedDeviceId", deviceId);
            parameters.Add("BackNavigationPath", "/DashboardMainPage?selectedTab=DeviceOverviewPage");

            // ConfigureAwait(true) resumes on the captured context after navigation.
            await NavigationService.NavigateAsync(
                "DeviceDetailPage",
                parameters)
                .ConfigureAwait(true);
        }
    }
}
