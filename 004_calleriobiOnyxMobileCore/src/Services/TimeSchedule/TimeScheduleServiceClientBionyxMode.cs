/*
 * Calls the biOnyx time-schedule endpoints for the current system and keeps two cached reads, the
 * time-window list and the user assignments, each keyed by its request URL. Every write that can
 * alter one of those lists removes the matching cache entry before sending its request, and the
 * read methods take refresh to do the same on demand. Device support is decided locally from the
 * firmware app API version reported by the device client. Most methods return the dataAccess Task
 * directly without awaiting, so argument and URL errors surface as soon as the method is called.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Shared.Models.DTO.TimeSchedule;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Caching;
using callerio.biOnyx.Mobile.Core.ApiVersioning;
using callerio.biOnyx.Shared.Models.Device;

namespace callerio.biOnyx.Mobile.Core.Services.TimeSchedule
{
    /// <summary>
    /// Implements <see cref="ITimeScheduleServiceClient"/>. Makes direct calls to biOnyx API.
    /// </summary>
    public class TimeScheduleServiceClientBionyxMode : ITimeScheduleServiceClient
    {
        /// <summary>
        /// Third path segment, after "System/{system}/".
        /// </summary>
        private const string RestController = "TimeSchedule"; 

        private readonly IDataAccess dataAccess;
        private readonly IAppStateService appStateService;
        /// <summary>
        /// The DeviceClient property reads ServiceClient on every use, so the client used is
        /// whatever the provider returns at that moment.
        /// </summary>
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        /// <summary>
        /// Holds entries only under the TimeWindow and assign URLs.
        /// </summary>
        private readonly CachingService cachingService;
        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeScheduleServiceClientBionyxMode"/> class.
        /// </summary>
        public TimeScheduleServiceClientBionyxMode(IDataAccess dataAccess, IAppStateService appStateService, IServiceClientProvider<IDeviceServiceClient> deviceClientProvider, CachingService cachingService)
        {
            // Each dependency is checked here, so a missing one fails at construction rather than
            // at the first request.
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.cachingService = cachingService ?? throw new ArgumentNullException(nameof(cachingService));
        }

        /// <inheritDoc />
        public Task<TimeScheduleOverviewDTO> GetTimeScheduleOverviewAsync()
        {
            var timeScheduleOverviewUrl = GetTimeScheduleOverviewUrl();

            // Not cached: every call issues a GET.
            return this.dataAccess.GetAsync<TimeScheduleOverviewDTO>(timeScheduleOverviewUrl);
        }

        /// <inheritDoc />
        public Task<CreateTimeWindowResult> CreateTimeWindowAsync(CreateTimeWindowDTO createTimeWindowDTO)
        {
            // a new time window will add users to existing time windows => the GetTimeWindows() call cache is outdated
            InvalidateGetTimeWindowsCache();

            // Create posts to the same URL that serves as the time-window list cache key.
            var createTimeWindowUri = GetTimeWindowUrl();

            return this.dataAccess.PostWithResultAsync<CreateTimeWindowResult, CreateTimeWindowDTO>(createTimeWindowUri, createTimeWindowDTO);
        }

        /// <inheritDoc />
        public Task<IEnumerable<TimeWindowDTO>> GetTimeWindowsAsync(bool refresh = false)
        {
            string url = this.GetTimeWindowUrl();

            // With refresh true, the entry under url is removed first, so GetAndUpdateAsync below
            // finds nothing stored under that key.
            if (refresh)
            {
                InvalidateGetTimeWindowsCache();
            }

            return this.cachingService.GetAndUpdateAsync(url, () => dataAccess.GetAsync<IEnumerable<TimeWindowDTO>>(url));
        }

        /// <inheritDoc />
        public void InvalidateGetTimeWindowsCache()
        {
            this.cachingService.Remove(this.GetTimeWindowUrl());
        }

        /// <inheritDoc />
        public Task UpdateTimeWindowAsync(UpdateTimeWindowDTO updateTimeWindowDTO)
        {
            // Checked before invalidation, so a null argument leaves the cache untouched.
            if (updateTimeWindowDTO is null)
            {
                throw new ArgumentNullException(nameof(updateTimeWindowDTO));
            }

            // a time window update can result changes of assigned users => the GetTimeWindows() call cache is outdated
            InvalidateGetTimeWindowsCache();

            // TimeWindowId 5 gives "System/{system}/TimeSchedule/TimeWindow/5", which is patched
            // with the whole DTO.
            var updateTimeWindowUrl = this.GetTimeWindowDetailsUrl(updateTimeWindowDTO.TimeWindowId);

            return this.dataAccess.PatchAsync(updateTimeWindowUrl, updateTimeWindowDTO);
        }

        /// <inheritDoc />
        public Task DeleteTimeWindowAsync(int timeWindowId)
        {
            // a time window delete can result changes of assigned users => the GetTimeWindows() call cache is outdated
            InvalidateGetTimeWindowsCache();

            // Only the time-window list entry is removed; the assignments entry is left as it is.
            var deleteTimeWindowUrl = this.GetTimeWindowDetailsUrl(timeWindowId);

            return this.dataAccess.DeleteAsync(deleteTimeWindowUrl);
        }

        /// <inheritDoc />
        public Task<IEnumerable<TimeScheduleUserAssignmentDTO>> GetTimeScheduleAssignmentsAsync(bool refresh = false)
        {
            string url = this.GetTimeScheduleAssignmentUrl();

            if (refresh)
            {
                InvalidateGetTimeScheduleAssignmentsCache();
            }

            // Same pattern as GetTimeWindowsAsync, under the "assign" URL key.
            return this.cachingService.GetAndUpdateAsync(url, () => this.dataAccess.GetAsync<IEnumerable<TimeScheduleUserAssignmentDTO>>(url));
        }

        /// <inheritDoc />
        public void InvalidateGetTimeScheduleAssignmentsCache()
        {
            this.cachingService.Remove(this.GetTimeScheduleAssignmentUrl());
        }

        /// <inheritDoc />
        public Task AssignUsersToTimeScheduleAsync(AssignTimeScheduleDTO assignTimeScheduleDTO)
        {
            // assigning users changes the assignments => the GetTimeScheduleAssignments() call cache is outdated
            InvalidateGetTimeScheduleAssignmentsCache();

            // The "assign" URL serves the GET list, this POST and the cache key removed above.
            var assignUsersToTimeScheduleUrl = GetTimeScheduleAssignmentUrl();

            return this.dataAccess.PostAsync(assignUsersToTimeScheduleUrl, assignTimeScheduleDTO);
        }

        private string GetTimeWindowUrl()
        {
            // Gives "System/{system}/TimeSchedule/TimeWindow"; the system id is read on each call,
            // so the key follows a change of system.
            return $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/TimeWindow";
        }

        private string GetTimeWindowDetailsUrl(int timeWindowId)
        {
            return $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/TimeWindow/{timeWindowId}";
        }

        private string GetTimeScheduleOverviewUrl()
        {
            return $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/overview";
        }

        private string GetTimeScheduleAssignmentUrl()
        {
            // Used as both the assignments cache key and the POST target, so these must stay one
            // helper.
            return $"System/{this.appStateService.GetCurrentSystemId()}/{RestController}/assign";
        }

        /// <inheritdoc cref="ITimeScheduleServiceClient" />
        public async Task<bool> IsDeviceSupportingTimeScheduleAsync(string deviceId)
        {
            // Null is rejected before the device client is resolved or any request is made.
            if (deviceId == null)
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            // Fetches the firmware app API version of the controller connected to deviceId, and
            // DeviceVersionHelper.SupportsTimeSchedule turns that version into the answer.
            return DeviceVersionHelper.SupportsTimeSchedule(await this.DeviceClient.GetFirmwareAppApiVersionOfConnectedControllerAsync(deviceId).ConfigureAwait(false));
        }
    }
}
