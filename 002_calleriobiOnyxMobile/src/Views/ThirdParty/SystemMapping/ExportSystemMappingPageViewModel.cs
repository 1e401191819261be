/*
 * Builds a JSON file that pairs user and device ids with their names for the current system, and
 * offers it through the share sheet. The create command runs the handler, which loads the system
 * owner, the user overview and the device overview from two service clients. It maps them into a
 * SystemMappingExport, serializes it, shares it as a file and then navigates back. A current
 * system id must be set before the command runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.FormsServices.Invitation;
using callerio.biOnyx.Shared.CryptUtils;
using callerio.biOnyx.Shared.Models;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.SystemMapping;
using Newtonsoft.Json;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.SystemMapping
{
    public class ExportSystemMappingPageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IInvitationService invitationService;

        /// <summary>
        /// The client is read from its provider on each access, so calls use whatever client the
        /// provider holds at that moment.
        /// </summary>
        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;

        private IUserServiceClient UserClient => this.userClientProvider.ServiceClient;

        /// <summary>
        /// A new loading command wrapping the create handler is built on every read of this
        /// property.
        /// </summary>
        public ICommand SystemMappingCreateCommand => LoadingCommand(OnSystemMappingCreateAsync);

        public ExportSystemMappingPageViewModel(
            IBaseServices baseServices,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IInvitationService invitationService)
            : base(baseServices)
        {
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.invitationService = invitationService ?? throw new ArgumentNullException(nameof(invitationService));
        }

        private async Task OnSystemMappingCreateAsync()
        {
            this.IsBusy = true;

            // The share step starts only after the whole mapping has been built and serialized.
            var mappingJson = await BuildSystemMappingAsync()
                .ConfigureAwait(true);
            await this.invitationService.ShareFileToSharesheetAsync(
                    Translations.CallerioBionyxNotificationApi,
                    mappingJson, "system_mapping_export.json")
                .ConfigureAwait(true);

            // The busy flag is cleared after the share call returns and before the page navigates
            // back.
            this.IsBusy = false;
            await NavigationService.GoBackAsync()
                .ConfigureAwait(true);
        }

        private async Task<string> BuildSystemMappingAsync()
        {
            // The null-forgiving Value access throws InvalidOperationException when no current
            // system id is set.
            var owner = await UserClient.GetSystemOwnerAsync(BaseServices.appStateService.CurrentSystemId!.Value)
                .ConfigureAwait(true);

            var users = await UserClient.GetUserOverviewForCurrentSystemAsync()
                .ConfigureAwait(true);
            var devices = await DeviceClient.GetDeviceOverviewForCurrentSystemAsync(false)
                .ConfigureAwait(true);

            var userMapping = new List<UserMapping>();
            foreach (var u in users)
            {
                // Each user id must be non-null, since Value is read. It passes through
                // ComputeHash.GetUserIdHash rather than being exported directly.
                var mapping = new UserMapping
                {
                    UserId = ComputeHash.GetUserIdHash(u.UserId!.Value),
                    UserName = u.Name
                };
                userMapping.Add(mapping);
            }

            var deviceMapping = new List<DeviceMapping>();
            foreach (var u in devices)
            {
                // Device ids are copied unchanged, unlike user ids.
                var mapping = new DeviceMapping
                {
                    DeviceId = u.Id,
                    DeviceName = u.Name
                };
                deviceMapping.Add(mapping);
            }

            // The owner's display name labels the whole export.
            var exportMapping = new SystemMappingExport
            {
                System = owner.DisplayName,
                Users = userMapping,
                Devices = deviceMapping
            };

            // Indented formatting produces multi-line JSON rather than a single line.
            return JsonConvert.SerializeObject(exportMapping, Formatting.Indented);
        }
    }
}
