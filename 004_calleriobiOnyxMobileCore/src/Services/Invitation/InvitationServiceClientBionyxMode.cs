/*
 * Sends invitation requests to server REST endpoints through the data access layer. Most paths
 * embed the current system id from app state, read fresh on each call.
 * InsureTemplateSyncActiveAsync uses the system and device clients instead. It reports whether no
 * unadministrable devices remain, clearing device caches when some do.
 */
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Invitation
{
    public class InvitationServiceClientBionyxMode : IInvitationServiceClient
    {
        private readonly IDataAccess dataAccess;
        private readonly IAppStateService appStateService;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;

        /// <summary>
        /// The client is read from its provider on every access rather than stored, so it follows
        /// whichever client the provider exposes at that moment.
        /// </summary>
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;
        private ISystemServiceClient SystemClient => systemClientProvider.ServiceClient;

        private const string RestController = "Invitation";

        public InvitationServiceClientBionyxMode(
            IDataAccess dataAccess,
            IAppStateService appStateService,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IServiceClientProvider<ISystemServiceClient> systemClientProvider)
        {
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
        }

        /// <summary>
        /// This is the only endpoint here without a system segment, so pending invitations are
        /// fetched across systems.
        /// </summary>
        public async Task<IEnumerable<InvitationDTO>> GetAllPendingInvitationsForUserAsync()
            => await dataAccess.GetAsync<IEnumerable<InvitationDTO>>($"{RestController}/allPending").ConfigureAwait(true);

        public async Task<Guid> SendInvitationAsync(InviteUserDTO invitation)
        {
            // The POST result comes back untyped and is turned into a Guid below.
            var result = await dataAccess.PostWithResultAsync<InviteUserDTO>($"{RestController}/invite", invitation).ConfigureAwait(true);

            var resultid = result?.ToString();

            if (!string.IsNullOrEmpty(resultid))
            {
                // Double quotes are stripped so that a value delivered as a quoted string, for
                // example "\"<guid>\"", can still pass Guid.TryParse.
                resultid = resultid.Replace("\"", "");
                if (Guid.TryParse(resultid, out var guidResult))
                {
                    return guidResult;
                }
            }
            // A null result, an empty string or text that is not a Guid all end here, so callers
            // must treat Guid.Empty as "no id returned".
            return Guid.Empty;
        }

        public async Task<string> SendInvitationSecureAsync(InviteUserDTO invitation)
        {
            var result = await dataAccess.PostWithResultAsync<InviteUserDTO>($"System/{appStateService.GetCurrentSystemId()}/{RestController}/inviteSec", invitation).ConfigureAwait(true);

            // Unlike SendInvitationAsync, no quote stripping or parsing happens: the caller gets
            // the raw text, or null when the result is null.
            var resultid = result?.ToString();
            return resultid;
        }

        public async Task<AcceptInvitationResultDTO> AcceptInvitationAsync(Guid onboardingInvitationID, string twoLetterIsoLangCode, string clientId)
        {
            // The language code becomes the last path segment, and clientId is sent as the PUT
            // body.
            var url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/{onboardingInvitationID}/acceptWithId/{twoLetterIsoLangCode}";
            return await dataAccess.PutWithResultAsync<AcceptInvitationResultDTO, string>(url, clientId).ConfigureAwait(true);
        }

        public Task<InvitationDTO> GetInvitationByIdAsync(Guid invitationId)
            => dataAccess.GetAsync<InvitationDTO>($"System/{appStateService.GetCurrentSystemId()}/{RestController}/{invitationId}");

        /// <summary>
        /// The system id comes from the argument, not app state, so this check can target any
        /// system. A null email is escaped as an empty query value.
        /// </summary>
        public Task<bool> CheckInvitationForEmailExistsAsync(string email, Guid systemId) => dataAccess.GetAsync<bool>($"System/{systemId}/{RestController}/exists?email={Uri.EscapeDataString(email ?? string.Empty)}");

        public Task CancelInvitationAsync(Guid invitationId) => dataAccess.DeleteAsync($"System/{appStateService.GetCurrentSystemId()}/{RestController}/{invitationId}");

        public async Task<AcceptInvitationResultDTO> VerifyInvitationAsync(Guid onboardingInvitationID, string clientId)
        {
            var url = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/{onboardingInvitationID}/verify";
            return await dataAccess.PutWithResultAsync<AcceptInvitationResultDTO, string>(url, clientId).ConfigureAwait(true);
        }

        public async Task<bool> InsureTemplateSyncActiveAsync()
        {
            // This runs before the device query, and any failure in it ends the method before
            // devices are checked.
            await SystemClient.SetMinimumFirmwareVersionAsync(null).ConfigureAwait(true);
            var unadminableDevices = await DeviceClient.GetUnadministrableDevicesAsync().ConfigureAwait(true);
            // A null device list is treated like an empty one and leads to true.
            if (unadminableDevices?.Any() == true)
            {
                // Both caches are invalidated so later device reads fetch fresh data instead of
                // stale entries for the returned devices.
                DeviceClient.InvalidateOverviewCache();
                DeviceClient.InvalidateDetailsCacheForDevices(unadminableDevices);
                return false;
            }
            return true;
        }
    }
}
