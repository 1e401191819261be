/*
 * Lets the user pick a controller device and returns it to the previous page. InitializeAsync
 * fetches the current system's device overviews, keeps only controller types and wraps each one as
 * a selectable item. ExecuteCommand then reads the selection and navigates back with it. Devices
 * stays null until InitializeAsync finishes, so the command relies on initialization running
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Views.AccessPoint.Devices.AddDevice;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.WebhookDevice
{
    public class WebhookSelectDevicePageViewModel : PageViewModel, IInitializeAsync
    {
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;

        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        public List<SelectableDeviceViewModel> Devices { get; set; }

        #region EntryPoint

        public WebhookSelectDevicePageViewModel(
            IBaseServices baseServices,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider)
            : base(baseServices)
        {
            this.deviceClientProvider = deviceClientProvider ?? throw new System.ArgumentNullException(nameof(deviceClientProvider));
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // ConfigureAwait(true) resumes on the captured context, so the assignment and the
            // change notification below run back on the calling thread.
            IEnumerable<DeviceOverviewDTO> devices = await DeviceClient!.GetDeviceOverviewForCurrentSystemAsync(false).ConfigureAwait(true);
            Devices = devices
                    .Where(x => DeviceTypeHelper.IsController(x.DeviceType))
                    .Select(x => new SelectableDeviceViewModel(x))
                    .ToList();

            // Devices is replaced, not mutated, so bindings refresh only through this
            // notification.
            RaisePropertyChanged(nameof(Devices));
        }

        #endregion

        #region Command

        public ICommand ExecuteCommand => LoadingCommand(OnExecuteAsync);

        private async Task OnExecuteAsync()
        {
            // Find takes the first selected item. With nothing selected, null is sent back.
            var selectedDevice = Devices.Find(x => x.IsSelected);
            var navParameters = new NavigationParameters
            {
                { "ActorDeviceId", selectedDevice?.Device }
            };

            await NavigationService.GoBackAsync(navParameters).ConfigureAwait(true);
        }
        #endregion
    }
}
