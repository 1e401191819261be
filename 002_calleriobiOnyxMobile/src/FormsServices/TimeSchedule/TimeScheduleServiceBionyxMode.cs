/*
 * Decides whether time schedules may be configured or assigned in the current system by combining
 * the current user's role, the device versions from the device service and the user overview for
 * the system. IsTimeScheduleConfigurationAllowedAsync requires a non-empty current system id, an
 * Admin, Superadmin or Owner role in that system, and at least one controller whose firmware API
 * version supports time schedules. PreventFunctionAssignmentAsync first asks the time schedule
 * client about one device and consults IsGlobalTimeScheduleFullyConfiguredAsync only when that
 * device lacks support. ShowAssignmentNotPossibleDialogAsync shows the matching error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.TimeSchedule;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Shared.Models.DTO.User;
using System.Linq;

namespace callerio.biOnyx.Mobile.FormsServices.TimeSchedule
{
    public class TimeScheduleServiceBionyxMode : ITimeScheduleService
    {
        private readonly IServiceClientProvider<ITimeScheduleServiceClient> timeScheduleServiceClientProvider;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IAppStateService appStateService;
        private readonly IUserInteractionService userInteractionService;

        /// <summary>
        /// Each client is fetched from its provider on every access instead of being stored at
        /// construction.
        /// </summary>
        private ITimeScheduleServiceClient TimeScheduleServiceClient => this.timeScheduleServiceClientProvider.ServiceClient;

        private IUserServiceClient UserClient => this.userClientProvider.ServiceClient;

        private IDeviceServiceClient DeviceServiceClient => this.deviceClientProvider.ServiceClient;

        public TimeScheduleServiceBionyxMode(
            IServiceClientProvider<ITimeScheduleServiceClient> timeScheduleServiceClientProvider,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IAppStateService appStateService,
            IUserInteractionService userInteractionService)
        {
            this.timeScheduleServiceClientProvider = timeScheduleServiceClientProvider ?? throw new ArgumentNullException(nameof(timeScheduleServiceClientProvider));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
        }

        /// <inheritdoc />
        public async Task<bool> IsTimeScheduleConfigurationAllowedAsync(bool refresh = false)
        {
            // Check if current user has the permission for assigning a time schedule.
            UserDTO userDto = await UserClient.GetCurrentUserAsync(refresh).ConfigureAwait(true);
            // A null user, or a user with no role entry for the current system, falls back to
            // Guest, which then fails the role check below.
            var systemRole = userDto?.SystemRoles?.FirstOrDefault(x => x.SystemId == this.appStateService.CurrentSystemId);
            UserRole selectedUserRole = systemRole?.UserRole ?? UserRole.Guest;
            var deviceVersions = (await this.DeviceServiceClient.GetDeviceVersionsAsync(refresh: refresh).ConfigureAwait(false))
                .Where(d =>
                {
                    // Keys that Create cannot turn into a serial come back null and are dropped,
                    // as are serials that are not controllers, so only controller firmware decides
                    // support.
                    var serial = global::callerio.biOnyx.Shared.Device.DeviceSerialnumber.Create(d.Key, true);
                    if(serial == null) return false;
                    return serial.IsController();
                })
                .ToDictionary(d => d.Key, d => d.Value);
            // A null CurrentSystemId becomes Guid.Empty through GetValueOrDefault and fails the
            // first check. A null or empty device map gives false through the == true comparison.
            // Example: an Owner in a set system with one controller whose firmware supports
            // schedules gets true; an Admin of the same system with no controllers gets false.
            return this.appStateService.CurrentSystemId.GetValueOrDefault() != Guid.Empty && (selectedUserRole == UserRole.Admin || selectedUserRole == UserRole.Superadmin || selectedUserRole == UserRole.Owner) && (deviceVersions?.Any(d => d.Value.FirmwareAppApiVersion.SupportsTimeSchedule()) == true);
        }

        /// <summary>
        /// True only when some user of the current system has an assigned schedule with at least
        /// one time window; a null or empty overview yields false.
        /// </summary>
        public async Task<bool> IsGlobalTimeScheduleFullyConfiguredAsync()
        {
            var usersResult = await UserClient.GetUserOverviewForCurrentSystemAsync().ConfigureAwait(false);
            // Allow when at least one user has a time schedule with configured time windows.
            return usersResult?.Any(user => user.IsTimeScheduleAssigned && user.NumberOfTimeWindows > 0) == true;
        }

        public async Task ShowAssignmentNotPossibleDialogAsync()
        {
            //Same UI as all the other calls
            await this.userInteractionService.DisplayErrorAsync(
                Translations.AssigningNotPossibleTitle,
                Translations.UpdateRequiredText).ConfigureAwait(true);
        }

        /// <summary>
        /// Example: a device that supports schedules returns false without the user query; an
        /// unsupported device returns true when some user has schedule windows, otherwise false.
        /// </summary>
        public async Task<bool> PreventFunctionAssignmentAsync(string deviceId)
        {
            // Only null is rejected here; an empty id is passed on to the client.
            if (deviceId == null) 
                throw new ArgumentNullException(nameof(deviceId));

            var preventAssignment = !await this.TimeScheduleServiceClient.IsDeviceSupportingTimeScheduleAsync(deviceId).ConfigureAwait(false);
            if (preventAssignment)
            {
                preventAssignment = await this.IsGlobalTimeScheduleFullyConfiguredAsync().ConfigureAwait(false);
            }

            return preventAssignment;
        }
    }
}
