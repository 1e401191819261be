/*
 * Keeps a cache of per-device online states and runs a background loop that repeatedly re-checks
 * devices considered offline, raising OnDeviceStatusUpdate with each new result.
 * StartIotDeviceStatusService launches StartDeviceStatusMonitoringAsync, which first seeds the
 * cache from the device overview and then, every cycle, calls UpdateOnlineStatusAsync only while
 * CheckPreconditions holds. Each cycle rebuilds the updateTasks list from devices reported offline
 * by the server or by the cache, picks at most five due tasks, and queries them concurrently
 * through UpdateDeviceStatusAsync. The results flow back into deviceOnlineStates, which in turn
 * decides which devices the next cycle checks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.AppLifecycle;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.IotDeviceStatus;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.EncryptedCommands;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.Device;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Shared.Device;
using CoreConstants = callerio.biOnyx.Shared.Constants;
using OnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode.OnboardingMode;

namespace callerio.biOnyx.Mobile.FormsServices.IotDeviceStatus
{
    public class IotDeviceStatusService : IIotDeviceStatusService
    {
        private const string Tag = nameof(IotDeviceStatusService);

        /// <summary>
        /// Set by StartIotDeviceStatusService and cleared by StopIotDeviceStatusService; Start
        /// returns early while it is true, so only one loop is launched per start.
        /// </summary>
        private bool isRunning = false;

        /// <summary>
        /// Incremented by each new monitoring loop; a loop keeps running only while this still
        /// equals the value it took, so a stop followed by a quick start leaves just the newest
        /// loop alive.
        /// </summary>
        private int monitoringGeneration;

        /// <summary>
        /// Caps the tasks taken per cycle; with eight due tasks, the five least recently updated
        /// run now and the other three wait for the next cycle.
        /// </summary>
        private const int maximumNumberOfDevicesToCheckDeviceStatusSimultaneously = 5;

        /// <summary>
        /// true, when app was sent into background
        /// </summary>
        private bool isAppInBackground;

        /// <summary>
        /// Used both as the startup delay before seeding the cache and as the minimum gap passed to
        /// IsWithinUpdateThreshold when choosing which tasks are due.
        /// </summary>
        private readonly TimeSpan deviceUpdateThreshold = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Used as the wait before the first cycle and, via StartIotDeviceStatusService, as the
        /// loop interval between cycles.
        /// </summary>
        private readonly TimeSpan pauseBetweenUpdateCycles = TimeSpan.FromSeconds(30);

        /// <summary>
        /// One entry per device currently being polled; only SyncWithCurrentUpdateTasks adds or
        /// removes entries, and the loop cancels all of them when preconditions fail.
        /// </summary>
        private readonly List<IotDeviceStatusUpdateTask> updateTasks = new List<IotDeviceStatusUpdateTask>();

        /// <summary>
        /// Shared cache of the last known state per device id; read by FilterForOfflineDevices and
        /// GetDeviceOnlineStatus, written by seeding, polling and SetDeviceOnlineStatus.
        /// </summary>
        private readonly ConcurrentDictionary<string, DeviceOnlineStatus> deviceOnlineStates = new ConcurrentDictionary<string, DeviceOnlineStatus>();

        /// <summary>
        /// Counter of callers wanting periodic checks; polling needs it above zero, so each
        /// AddPeriodicUpdateRequest call is meant to be matched by a RemovePeriodicUpdateRequest
        /// call.
        /// </summary>
        private short activePeriodicUpdateRequests;

        private readonly IServiceClientProvider<IEncryptedCommandsServiceClient> encryptedCommandsProvider;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IAppLifecycleEvents appLifecycleEvents;
        private readonly IRuntimePlatform runtimePlatform;
        private readonly IAppStateService appStateService;
        private readonly ILogger<IotDeviceStatusService> logger;

        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;
        private IEncryptedCommandsServiceClient EncryptedCommands => this.encryptedCommandsProvider.ServiceClient;

        public event EventHandler<DeviceStatusUpdatedEventArgs> OnDeviceStatusUpdate;

        public IotDeviceStatusService(IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IServiceClientProvider<IEncryptedCommandsServiceClient> encryptedCommandsProvider,
            IAppLifecycleEvents appLifecycleEvents,
            IRuntimePlatform runtimePlatform,
            IAppStateService appStateService,
            ILogger<IotDeviceStatusService> logger)
        {
            this.deviceClientProvider = deviceClientProvider ??
                                        throw new ArgumentNullException(nameof(deviceClientProvider));
            this.encryptedCommandsProvider = encryptedCommandsProvider ??
                                             throw new ArgumentNullException(nameof(encryptedCommandsProvider));
            this.appLifecycleEvents = appLifecycleEvents ??
                                      throw new ArgumentNullException(nameof(appLifecycleEvents));
            this.runtimePlatform = runtimePlatform ??
                                   throw new ArgumentNullException(nameof(runtimePlatform));
            this.appStateService = appStateService ??
                                   throw new ArgumentNullException(nameof(appStateService));
            this.logger = logger ??
                          throw new ArgumentException(null, nameof(logger));

            // Subscribes to the app's Resume and Sleep events, which feed the background check in
            // CheckPreconditions.
            Init();
        }

        public void AddPeriodicUpdateRequest()
        {
            this.activePeriodicUpdateRequests++;
        }

        public void RemovePeriodicUpdateRequest()
        {
            this.activePeriodicUpdateRequests--;
        }

        private void Init()
        {
            this.appLifecycleEvents.Resume += OnAppResume;
            this.appLifecycleEvents.Sleep += OnAppSleep;
            this.deviceOnlineStates.Clear();
        }

        /// <summary>
        /// Skips the whole cycle outside the default onboarding mode; otherwise it fetches the
        /// overview, keeps offline devices, aligns the task list with them and runs the due tasks.
        /// </summary>
        public async Task UpdateOnlineStatusAsync()
        {
            if (this.appStateService.OnboardingMode != OnboardingMode.Default)
            {
                return;
            }

            var result = await this.DeviceClient.GetDeviceOverviewForCurrentSystemAsync(false)
                .ConfigureAwait(true);
            // A device counts as offline if either the server overview or the local cache says so;
            // devices that become online in both drop out and their tasks are removed by the sync.
            var devices = FilterForOfflineDevices(result);

            SyncWithCurrentUpdateTasks(devices);
            await UpdateDeviceStatusesAsync(this.updateTasks)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// The first cycle starts only after seeding, which itself waits 15 seconds, plus a
        /// 30-second pause, so polling begins about 45 seconds after start.
        /// </summary>
        private async Task StartDeviceStatusMonitoringAsync(TimeSpan interval)
        {
            var generation = System.Threading.Interlocked.Increment(ref this.monitoringGeneration);

            try
            {
                // Seeding failures are logged and ignored so the loop still starts with an empty
                // or partial cache.
                await SetInitalValuesAsync()
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                this.logger.LogError(e, "Error at SetInitalValues");
            }

            await Task.Delay(this.pauseBetweenUpdateCycles)
                .ConfigureAwait(false);

            // isRunning is only read between cycles, so a stop takes effect after the current
            // delay ends; a loop also ends once a newer loop has been started.
            while (this.isRunning &&
                   generation == System.Threading.Volatile.Read(ref this.monitoringGeneration))
            {
                try
                {
                    if (CheckPreconditions())
                    {
                        await UpdateOnlineStatusAsync()
                            .ConfigureAwait(true);
                    }
                    else
                    {
                        // When nobody requests updates, the app is in the background or no handler
                        // is attached, in-flight device queries are cancelled instead of starting
                        // new ones.
                        CancelRunningTasks();
                    }
                }
                catch (Exception e)
                {
                    this.logger.LogError(e, "Error at StartDeviceStatusMonitoring");
                    // After a failed cycle the loop waits twice the interval and then the normal
                    // interval as well, so with 30 seconds the next attempt comes 90 seconds
                    // later.
                    await Task.Delay(2 * interval)
                        .ConfigureAwait(true);
                }

                await Task.Delay(interval)
                    .ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Copies every device's server-reported state into the cache without raising events.
        /// </summary>
        private async Task SetInitalValuesAsync()
        {
            await Task.Delay(deviceUpdateThreshold)
                .ConfigureAwait(false);

            var result = await DeviceClient.GetDeviceOverviewForCurrentSystemAsync(false)
                .ConfigureAwait(true);

            foreach (var device in result)
            {
                SetDeviceOnlineStatus(device.Id, device.OnlineStatus);
            }
        }

        private IEnumerable<DeviceOverviewDTO> FilterForOfflineDevices(IEnumerable<DeviceOverviewDTO> devices)
        {
            return devices.Where(d => d.OnlineStatus == DeviceOnlineStatus.Offline ||
                                      GetDeviceOnlineStatus(d.Id) == DeviceOnlineStatus.Offline);
        }

        /// <summary>
        /// Any exception while selecting or running tasks is caught here, so the monitoring loop
        /// continues to its normal delay.
        /// </summary>
        private async Task UpdateDeviceStatusesAsync(List<IotDeviceStatusUpdateTask> devicesToUpdate)
        {
            try
            {
                List<IotDeviceStatusUpdateTask> tasksToExecute = FilterTasksToExecuteOnNextCycle(devicesToUpdate);

                await ExecuteUpdateTasksAsync(tasksToExecute)
                    .ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        private async Task ExecuteUpdateTasksAsync(List<IotDeviceStatusUpdateTask> devicesToUpdate)
        {
            // Select is lazy, so each task is flagged as enqueued just before its query starts, as
            // Task.WhenAll enumerates the sequence; the flag keeps it out of later selections
            // until UpdateDeviceStatusAsync clears it.
            await Task.WhenAll(devicesToUpdate.Select(t =>
            {
                t.IsEnqueued = true;
                return UpdateDeviceStatusAsync(t);
            })).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns up to five tasks that are neither running nor updated within the 15-second
        /// threshold, oldest LastUpdated first, so devices are rotated fairly across cycles.
        /// </summary>
        private List<IotDeviceStatusUpdateTask> FilterTasksToExecuteOnNextCycle(
            List<IotDeviceStatusUpdateTask> devicesToMonitor)
        {
            return devicesToMonitor
                .Where(iotDeviceStatusUpdateTask => iotDeviceStatusUpdateTask.IsEnqueued == false &&
                                                    iotDeviceStatusUpdateTask.IsWithinUpdateThreshold(
                                                        deviceUpdateThreshold) == false)
                .OrderBy(iotDeviceStatusUpdateTask => iotDeviceStatusUpdateTask.LastUpdated)
                .Take(maximumNumberOfDevicesToCheckDeviceStatusSimultaneously)
                .ToList();
        }

        /// <summary>
        /// Produces one status per device: Online with status data on a successful status reply,
        /// Online without it on an unsuccessful reply, None when the firmware lacks the status
        /// command or when the network is down, and Offline when the query throws while the
        /// internet is up.
        /// </summary>
        private async Task UpdateDeviceStatusAsync(IotDeviceStatusUpdateTask iotDeviceStatusUpdateTask)
        {
            DeviceStatusUpdatedDto updateDto = null;

            try
            {
                // Stamped before the request, so a device whose query fails or hangs still moves
                // to the back of the ordering for the next cycle.
                iotDeviceStatusUpdateTask.LastUpdated = DateTime.UtcNow;

                this.logger.LogInformation(
                    $"IotDeviceStatusService.UpdateDeviceStatus: Get device status for [{iotDeviceStatusUpdateTask.Device.Id}].");

                DeviceVersionDTO deviceVersionDto;
                if (DeviceTypeHelper.IsFingerprint(iotDeviceStatusUpdateTask.Device.DeviceType) &&
                    iotDeviceStatusUpdateTask.Device.ConnectedDevicesIds != null &&
                    iotDeviceStatusUpdateTask.Device.ConnectedDevicesIds.Count > 0)
                {
                    // For fingerprint devices the device version is queried from the connected lock.
                    deviceVersionDto = await DeviceClient.GetDeviceVersionAsync(iotDeviceStatusUpdateTask.Device.ConnectedDevicesIds[0])
                        .ConfigureAwait(true);
                }
                else
                {
                    // Default case which is used for biOnyx Locks
                    deviceVersionDto = await DeviceClient.GetDeviceVersionAsync(iotDeviceStatusUpdateTask.Device.Id)
                        .ConfigureAwait(true);
                }

                // The firmware API version from the version query decides whether the status
                // command can be sent at all.
                if (((CoreConstants.FirmwareAppApiVersion)deviceVersionDto.FirmwareAppApiVersion).SupportsGetStatusCommand())
                {
                    // A fresh cancellation token per query lets Cancel on the task, called from
                    // RemoveUpdateTasks or CancelRunningTasks, abort the request.
                    var response = await this.EncryptedCommands.GetStatusAsync(deviceVersionDto.FirmwareAppApiVersion,
                                    iotDeviceStatusUpdateTask.Device.Id, iotDeviceStatusUpdateTask.GetNewCancellationToken())
                                .ConfigureAwait(true);

                    if (response.IsSuccessful)
                    {
                        updateDto = new DeviceStatusUpdatedDto()
                        {
                            DeviceId = iotDeviceStatusUpdateTask.Device.Id,
                            OnlineStatus = DeviceOnlineStatus.Online,
                            DeviceStatus = response.Result
                        };
                    }
                    else
                    {
                        updateDto = new DeviceStatusUpdatedDto()
                        {
                            DeviceId = iotDeviceStatusUpdateTask.Device.Id,
                            OnlineStatus = DeviceOnlineStatus.Online
                        };
                    }
                }
                else
                {
                    updateDto = new DeviceStatusUpdatedDto()
                    {
                        DeviceId = iotDeviceStatusUpdateTask.Device.Id,
                        OnlineStatus = DeviceOnlineStatus.None
                    };
                }
            }
            catch (Exception)
            {
                if (this.runtimePlatform.IsConnectedToInternet())
                {
                    // device not reachable but internet is up --> device is offline
                    updateDto = new DeviceStatusUpdatedDto()
                    {
                        DeviceId = iotDeviceStatusUpdateTask.Device.Id,
                        OnlineStatus = DeviceOnlineStatus.Offline
                    };
                }
                else
                {
                    // device is not reachable because the network is missing --> no status is set
                    updateDto = new DeviceStatusUpdatedDto()
                    {
                        DeviceId = iotDeviceStatusUpdateTask.Device.Id,
                        OnlineStatus = DeviceOnlineStatus.None
                    };
                }
            }
            finally
            {
                // Cleared in finally so that a failed query never leaves the task permanently
                // excluded from selection.
                iotDeviceStatusUpdateTask.IsEnqueued = false;
            }

            // A None result also overwrites the cache; a device previously cached as Offline then
            // stays in the polling set only if the server still reports it offline.
            deviceOnlineStates.AddOrUpdate(iotDeviceStatusUpdateTask.Device.Id, updateDto.OnlineStatus,
                (_, __) => updateDto.OnlineStatus);

            // None results are stored but not announced, since NotifyListeners filters them out.
            NotifyListeners(updateDto);
        }

        /// <summary>
        /// Both queries are lazy and run only when RemoveUpdateTasks and AddUpdateTasks enumerate
        /// them; because unknown devices are checked after removal and during adding, a device id
        /// appearing twice in the list gets only one task.
        /// </summary>
        private void SyncWithCurrentUpdateTasks(IEnumerable<DeviceOverviewDTO> devices)
        {
            IEnumerable<IotDeviceStatusUpdateTask> obsoleteTasksToRemove = this.updateTasks
                .Where(t => devices.Any(d => d.Id == t.Device.Id) == false);

            IEnumerable<DeviceOverviewDTO> unknownDevices = devices.Where(device =>
                this.updateTasks.Exists(t => t.Device.Id == device.Id) == false);

            RemoveUpdateTasks(obsoleteTasksToRemove);
            AddUpdateTasks(unknownDevices);
        }

        private void AddUpdateTasks(IEnumerable<DeviceOverviewDTO> devices)
        {
            foreach (var device in devices)
            {
                this.updateTasks.Add(new IotDeviceStatusUpdateTask(device));
            }
        }

        private void RemoveUpdateTasks(IEnumerable<IotDeviceStatusUpdateTask> tasks)
        {
            // The obsolete tasks are first copied into a separate list because the incoming
            // sequence is a lazy query over updateTasks, and removing from that list while
            // enumerating it would throw.
            List<IotDeviceStatusUpdateTask> outdatedTasksToRemove = new List<IotDeviceStatusUpdateTask>();

            foreach (var outdatedTask in tasks)
            {
                // Cancelled before removal so that a query still running for a device that is no
                // longer offline is aborted.
                outdatedTask.Cancel();
                outdatedTasksToRemove.Add(outdatedTask);
            }

            foreach (var removedTask in outdatedTasksToRemove)
            {
                this.updateTasks.Remove(removedTask);
            }
        }

        private bool CheckPreconditions()
        {
            // Checking for a handler avoids polling when no one would receive the results.
            bool IsEventListenerRegistered = OnDeviceStatusUpdate != null;
            return IsAnyPeriodicUpdateRequest() &&
                   this.isAppInBackground == false &&
                   IsEventListenerRegistered;
        }

        private void NotifyListeners(DeviceStatusUpdatedDto updateTaskResult)
        {
            // Null results and the None state never reach subscribers; only Online and Offline are
            // announced.
            if (updateTaskResult != null &&
                updateTaskResult.OnlineStatus != DeviceOnlineStatus.None)
            {
                this.OnDeviceStatusUpdate?.Invoke(this, new DeviceStatusUpdatedEventArgs()
                {
                    DeviceStatusUpdate = updateTaskResult
                });
            }
        }

        private void CancelRunningTasks()
        {
            // The tasks stay in the list; only their pending queries are cancelled, so they can be
            // selected again once preconditions hold.
            this.updateTasks.ForEach(t => t?.Cancel());
        }

        private bool IsAnyPeriodicUpdateRequest()
        {
            return this.activePeriodicUpdateRequests > 0;
        }

        private void OnAppSleep(object sender, EventArgs e)
        {
            this.isAppInBackground = true;
        }

        private void OnAppResume(object sender, EventArgs e)
        {
            this.isAppInBackground = false;
        }

        /// <summary>
        /// Null, empty or whitespace ids and ids missing from the cache all yield None.
        /// </summary>
        public DeviceOnlineStatus GetDeviceOnlineStatus(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return DeviceOnlineStatus.None;
            }

            return this.deviceOnlineStates.TryGetValue(deviceId, out DeviceOnlineStatus onlineStatus)
                ? onlineStatus
                : DeviceOnlineStatus.None;
        }

        /// <summary>
        /// Updates the cache unconditionally; an event is raised only on request, and even then not
        /// for None.
        /// </summary>
        public void SetDeviceOnlineStatus(string deviceId, DeviceOnlineStatus onlineStatus,
            bool notifyListener = false)
        {
            this.deviceOnlineStates.AddOrUpdate(deviceId, onlineStatus, (_, __) => onlineStatus);
            if (notifyListener)
            {
                NotifyListeners(new DeviceStatusUpdatedDto
                {
                    DeviceId = deviceId,
                    OnlineStatus = onlineStatus
                });
            }
        }

        /// <summary>
        /// Refuses to start outside the default onboarding mode; the loop runs on the thread pool
        /// and this method returns without awaiting it.
        /// </summary>
        public void StartIotDeviceStatusService()
        {
            if (this.isRunning)
            {
                return;
            }

            if (this.appStateService.OnboardingMode != OnboardingMode.Default)
            {
                return;
            }

            this.isRunning = true;
            Task.Run(() => StartDeviceStatusMonitoringAsync(pauseBetweenUpdateCycles));
        }

        /// <summary>
        /// Only clears the flag; the running loop notices it after its current delay and then
        /// exits.
        /// </summary>
        public void StopIotDeviceStatusService()
        {
            this.isRunning = false;
        }
    }
}
