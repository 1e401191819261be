/*
 * Manages the fingerscanner devices assigned to one access point as a single
 * AccessPointIdentificationDeviceGroupViewModel. InitializeAsync must run first: it stores the
 * access point id and name from the navigation parameters, which every later service call and
 * navigation uses, and then loads the devices unless RefreshDevices is false. Edits stay local
 * until OnDoneEditDevicesAsync sends every device id still in the group to the access point
 * service and leaves edit mode. Removal goes through that same path and then refreshes the device
 * rules document and invalidates the access point and device caches. Forbidden responses lead to
 * the logged-out page, and other failures lead to an error dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Microsoft.Extensions.Logging;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms.Internals;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Devices.AccessPointIdentificationDevice
{
    public class AccessPointIdentificationDeviceViewViewModel : PageViewModel
    {
        #region Derived Props

        private IAccessPointServiceClient AccessPointClient => accessPointClientProvider.ServiceClient;

        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        #endregion

        #region Props

        private AccessPointIdentificationDeviceGroupViewModel assignedDevices;
        public AccessPointIdentificationDeviceGroupViewModel AssignedDevices
        {
            get => assignedDevices;
            set => SetProperty(ref assignedDevices, value);
        }

        private bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        /// <summary>
        /// False while nothing has been loaded (AssignedDevices is null) and true only for a loaded
        /// but empty group. Because it is computed, it has to be raised by hand after each change
        /// to the group.
        /// </summary>
        public bool NoDevicesAssigned => AssignedDevices != null && !AssignedDevices.Any();

        #endregion

        public ICommand RemoveDeviceCommand { get; }

        public ICommand AddDeviceCommand { get; }

        public ICommand EditDevicesCommand { get; }

        public ICommand DoneEditDevicesCommand { get; }

        public ICommand RefreshCommand { get; }
        public ICommand BackCommand { get; }

        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IDeviceRulesServiceClient deviceRulesServiceClient;
        private readonly ILogger<AccessPointIdentificationDeviceViewViewModel> logger;

        public AccessPointIdentificationDeviceViewViewModel(IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider,
                                                            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
                                                            IUserInteractionService userInteractionService,
                                                            IDeviceRulesServiceClient deviceRulesServiceClient,
                                                            IBaseServices baseServices,
                                                            ILogger<AccessPointIdentificationDeviceViewViewModel> logger)
            : base(baseServices)
        {
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceRulesServiceClient = deviceRulesServiceClient ?? throw new ArgumentNullException(nameof(deviceRulesServiceClient));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            RemoveDeviceCommand = CreateCommand<AccessPointIdentificationDeviceViewModel>(OnRemoveFirstFingerPrintAndControllerAsync);
            AddDeviceCommand = CreateCommand<AccessPointIdentificationDeviceGroupViewModel>(OnAddIdentificationDeviceAsync);
            EditDevicesCommand = CreateCommand<AccessPointIdentificationDeviceGroupViewModel>(OnEditDevices);
            DoneEditDevicesCommand = CreateCommand<AccessPointIdentificationDeviceGroupViewModel>(OnDoneEditDevicesAsync);

            RefreshCommand = CreateCommand(HandleDeviceLoadingAsync);
            BackCommand = CreateCommand(NavigateBackAsync);
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            CheckAndRetrieveNavigationParameters(parameters);

            // RefreshDevices=false skips both the loading and the NoDevicesAssigned notification
            // below. RefreshDevices=true and an absent key both load the devices.
            if (parameters.TryGetValue<bool>("RefreshDevices", out var refresh))
            {
                if (!refresh)
                {
                    return;
                }

                await HandleDeviceLoadingAsync().ConfigureAwait(true);
            }
            else
            {
                await HandleDeviceLoadingAsync().ConfigureAwait(true);
            }

            RaisePropertyChanged(nameof(NoDevicesAssigned));
        }

        #region Navigation Parameters

        /// <summary>
        /// Both SelectedAccessPointId and SelectedAccessPointName are required and are checked in
        /// that order; a missing key goes to the helper that throws ArgumentNullException.
        /// </summary>
        private void CheckAndRetrieveNavigationParameters(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("SelectedAccessPointId",
                                       out int accessPointId))
            {
                this.accessPointId = accessPointId;
            }
            else
            {
                Common.Errors.ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "SelectedAccessPointId");
            }

            if (parameters.TryGetValue("SelectedAccessPointName",
                                       out string accessPointName))
            {
                this.accessPointName = accessPointName;
            }
            else
            {
                Common.Errors.ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "SelectedAccessPointName");
            }
        }

        #endregion


        /// <summary>
        /// Shared by InitializeAsync and RefreshCommand. IsRefreshing is set to false on every
        /// exit, success or failure, while AssignedDevices keeps its previous value when loading
        /// fails.
        /// </summary>
        private async Task HandleDeviceLoadingAsync()
        {
            try
            {
                var devices = await LoadDevicesAsync().ConfigureAwait(true);
                AssignedDevices = devices;
                RaisePropertyChanged(nameof(NoDevicesAssigned));
                IsRefreshing = false;
            }
            catch (ForbiddenException)
            {
                IsRefreshing = false;
                // Forbidden navigates to the logged-out page instead of showing an error.
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                IsRefreshing = false;
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, exception).ConfigureAwait(true);
            }
        }

        #region Load devices

        /// <summary>
        /// Set only by CheckAndRetrieveNavigationParameters; before InitializeAsync they hold 0 and
        /// null, and every request below uses them as they are.
        /// </summary>
        private int accessPointId;
        private string accessPointName;

        private async Task<AccessPointIdentificationDeviceGroupViewModel> LoadDevicesAsync()
        {
            // Every entry in IdentificationDevices is wrapped, and the whole list becomes one
            // group with the FingerScanner category; no filtering by device type happens here.
            var detailDto = await AccessPointClient.GetDevicesForAccessPointAsync(accessPointId).ConfigureAwait(true);

            // Select is deferred, so the device view models are created whenever the sequence is
            // enumerated, not at this line.
            var identificationDevices = detailDto.IdentificationDevices.Select(device =>
            {
                return new AccessPointIdentificationDeviceViewModel(device);
            });

            var deviceGroup = new AccessPointIdentificationDeviceGroupViewModel(Translations.ConnectedFingerscanners,
                                                                                DeviceCategoryEnum.FingerScanner,
                                                                                identificationDevices);

            return deviceGroup;
        }

        #endregion

        #region Remove device

        /// <summary>
        /// The device removed is whatever sits at index 0 of AssignedDevices, which may differ from
        /// pressedDevice. pressedDevice only feeds the log line and the cache invalidation list.
        /// </summary>
        private async Task OnRemoveFirstFingerPrintAndControllerAsync(AccessPointIdentificationDeviceViewModel pressedDevice)
        {
            logger.LogDebug($"OnRemoveDevice: Remove Device [{pressedDevice.Device.DeviceId}] from AccessPoint[ID[{accessPointId}] Name[{accessPointName}]]");

            string firstAssignedFingerPrintDeviceId = AssignedDevices[0].Device.DeviceId;

            // RemoveIdentificationDeviceAsync already submits the edited group and catches its own
            // errors, so this method carries on even when that submission failed.
            await RemoveIdentificationDeviceAsync(firstAssignedFingerPrintDeviceId).ConfigureAwait(true);

            var editedGroup = AssignedDevices;
            // The same group is submitted a second time here. Afterwards a non-empty group is put
            // back into edit mode, so the list stays editable after a removal, while an emptied
            // list stays out of edit mode.
            await OnDoneEditDevicesAsync(editedGroup).ConfigureAwait(true);

            if (editedGroup.Any())
            {
                editedGroup.EditDevices();
            }

            // Unlike the steps above, nothing in this method catches errors from the rules update
            // or from the cache calls.
            await deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);

            AccessPointClient.InvalidateOverviewCache();
            DeviceClient.InvalidateOverviewCache();
            // Details are invalidated for both the pressed id and the removed id; when they are
            // the same device, the list simply holds that id twice.
            DeviceClient.InvalidateDetailsCacheForDevices(new List<string>() { pressedDevice.Device.DeviceId, firstAssignedFingerPrintDeviceId });

            RaisePropertyChanged(nameof(NoDevicesAssigned));
        }

        private async Task RemoveIdentificationDeviceAsync(string deviceId)
        {
            try
            {
                // An empty group returns without entering edit mode or contacting the service.
                if (!AssignedDevices.Any())
                {
                    return;
                }

                var currentDevices = AssignedDevices;
                if (!currentDevices.Any())
                {
                    return;
                }

                // Edit mode is entered before the removal and is left by OnDoneEditDevicesAsync
                // only after the service accepts the new list.
                currentDevices.EditDevices();

                // IndexOf with a predicate comes from Xamarin.Forms.Internals. A result of -1
                // means no device has that id; nothing is removed, but the unchanged list is still
                // submitted.
                int fingerScannerIndex = currentDevices.IndexOf(e => e.Device.DeviceId == deviceId);
                if (fingerScannerIndex != -1)
                {
                    currentDevices.RemoveAt(fingerScannerIndex);
                }

                // OnDoneEditDevicesAsync handles its own errors, so the catches below only see
                // failures from EditDevices, the lookup or the removal.
                await OnDoneEditDevicesAsync(currentDevices).ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, exception).ConfigureAwait(true);
            }
        }
        #endregion

        #region Add
        private async Task OnAddIdentificationDeviceAsync(AccessPointIdentificationDeviceGroupViewModel group)
        {

            // Id of the first device in the group, or null for an empty group, passed on as
            // AssignedIdentificationDevice.
            string assignedIdentificationDeviceId = group.Select(device => device.Device.DeviceId).FirstOrDefault();

            var parameters = new NavigationParameters
            {
                { "SelectedType", group.DeviceType },
                { "SelectedAccessPointName", accessPointName },
                { "AssignedIdentificationDevice", assignedIdentificationDeviceId},
                { "SelectedAccessPointId", accessPointId }
            };

            // NoDevicesAssigned is raised before leaving for AddDevicePage; the group itself is
            // not changed in this method.
            RaisePropertyChanged(nameof(NoDevicesAssigned));

            await NavigationService.NavigateAsync("AddDevicePage", parameters).ConfigureAwait(true);
        }

        #endregion

        #region Edit

        /// <summary>
        /// Only switches the group into edit mode locally; nothing is sent until
        /// DoneEditDevicesCommand runs.
        /// </summary>
        private void OnEditDevices(AccessPointIdentificationDeviceGroupViewModel group)
        {
            logger.LogDebug("OnEditDevices: Edit Devices");

            group.EditDevices();

            RaisePropertyChanged(nameof(NoDevicesAssigned));
        }

        private async Task OnDoneEditDevicesAsync(AccessPointIdentificationDeviceGroupViewModel group)
        {
            try
            {
                // The full current id list is sent together with the group's category. Example:
                // after the second of three scanners is removed, the request holds the ids of the
                // two that remain.
                var deviceIds = group.Select(device => device.Device.DeviceId);

                var toAssign = new AccessPointUpdateDevicesDTO()
                {
                    DeviceIds = deviceIds,
                    DeviceCategoryForAssignment = group.DeviceType
                };

                logger.LogDebug($"OnDoneEditDevicesAsync: Assigning devices [{toAssign}] to accesspoint [{accessPointId}]");

                await AccessPointClient.AssignDevicesToAccessPointAsync(accessPointId, toAssign).ConfigureAwait(true);
                // DoneEditDevices runs only after the service call returns; on any failure the
                // group stays in edit mode and the user sees either an error dialog or the
                // logged-out page.
                group.DoneEditDevices();

                RaisePropertyChanged(nameof(NoDevicesAssigned));
            }
            catch (ForbiddenException)
            {
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, exception).ConfigureAwait(true);
            }
        }

        #endregion

        private async Task NavigateBackAsync()
        {
            // The access point id is handed back to the previous page under SelectedAccessPointId.
            var parameters = new NavigationParameters
            {
                { "SelectedAccessPointId", accessPointId }
            };

            await NavigationService.GoBackAsync(parameters).ConfigureAwait(true);
        }
    }
}
