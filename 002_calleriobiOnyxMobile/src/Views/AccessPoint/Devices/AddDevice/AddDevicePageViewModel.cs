/*
 * Drives a page where the user picks one device of a given category to assign to an access point.
 * Initialize reads the access point id, device category, access point name and currently assigned
 * device id, plus optional next and back navigation data; OnNavigatedTo then loads the candidate
 * devices and preselects the current one. Save is enabled only for a different, non-empty
 * selection. Saving assigns that device, triggers access property synchronization for the new and
 * the previous device, updates the device rules and navigates on. Forbidden errors lead to the
 * logged-out page, and other errors show an error dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.AccessPropertySharing;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Devices.AddDevice
{
    public class AddDevicePageViewModel : PageViewModel, IInitialize
    {
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IDeviceRulesServiceClient deviceRulesServiceClient;
        private readonly IServiceClientProvider<IAccessPropertySharingServiceClient> templateSharingClientProvider;
        private readonly ILogger<AddDevicePageViewModel> logger;

        private IAccessPointServiceClient AccessPointClient => accessPointClientProvider.ServiceClient;
        private IAccessPropertySharingServiceClient TemplateSharingServiceClient => templateSharingClientProvider.ServiceClient;

        /// <summary>
        /// Optional target after a successful save; when empty, NavigateBackAsync goes back with a
        /// refresh flag instead.
        /// </summary>
        private string NextNavigationPath;
        /// <summary>
        /// Used only by BackAsync; when empty, the back command pops the page instead of navigating
        /// to a path.
        /// </summary>
        private string BackNavigationPath;
        private int accessPointId;

        private bool isRefreshing;

        /// <summary>
        /// Recomputed on every read, so bindings see a new value only when a change for this
        /// property is raised, which the FilteredDevices setter does.
        /// </summary>
        public double CollectionHeight => CalculateCollectionHeight();

        private string title;
        private string text;

        /// <summary>
        /// Plain auto-property without notification, so PrepareBackNavigation raises the change
        /// itself after switching it.
        /// </summary>
        public string BackIcon { get; set; } = "BackArrowIcon";

        private DeviceCategoryEnum deviceType;
        /// <summary>
        /// Device assigned when the page opened; it preselects the list entry, disables Save while
        /// still selected, and is resynchronized after a reassignment unless it is empty.
        /// </summary>
        private string initialAssignedIdentificationDeviceId;
        private ObservableCollection<DeviceOverviewDTO> filteredDevices;
        private DeviceOverviewDTO selectedDevice;

        /// <summary>
        /// Starts empty so BackAsync passes a non-null parameter set unless PrepareBackNavigation
        /// replaces it.
        /// </summary>
        private INavigationParameters BackNavigationParameters = new NavigationParameters();

        public ObservableCollection<DeviceOverviewDTO> FilteredDevices
        {
            get => filteredDevices; set
            {
                SetProperty(ref filteredDevices, value);
                // The height depends on the list, so replacing the collection must also notify
                // CollectionHeight; only replacing the collection does this, adding or removing
                // items does not.
                RaisePropertyChanged(nameof(CollectionHeight));
            }
        }

        public DeviceOverviewDTO SelectedDevice { get => selectedDevice; set => SetProperty(ref selectedDevice, value); }

        public bool IsRefreshing { get => isRefreshing; set => SetProperty(ref isRefreshing, value); }


        public string Title { get => title; set => SetProperty(ref title, value); }
        public string Text { get => text; set => SetProperty(ref text, value); }

        public ICommand RefreshCommand { get; }

        public ICommand SaveCommand { get; }

        public ICommand BackCommand { get; }

        public AddDevicePageViewModel(
            IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider,
            IUserInteractionService userInteractionService,
            IDeviceRulesServiceClient deviceRulesServiceClient,
            IBaseServices baseServices,
            IServiceClientProvider<IAccessPropertySharingServiceClient> templateSharingClientProvider,
            ILogger<AddDevicePageViewModel> logger)
            : base(baseServices)
        {
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceRulesServiceClient = deviceRulesServiceClient ?? throw new ArgumentNullException(nameof(deviceRulesServiceClient));
            this.templateSharingClientProvider = templateSharingClientProvider ?? throw new ArgumentNullException(nameof(templateSharingClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Pull-to-refresh reuses the same load routine as the first navigation.
            RefreshCommand = this.CreateCommand(HandleOnNavigatedToAsync);
            // ObservesProperty makes Prism re-evaluate CanSave whenever SelectedDevice changes, so
            // the button follows the selection.
            SaveCommand = this.CreateCommand(SaveAsync, CanSave)
                .ObservesProperty(() => this.SelectedDevice);
            BackCommand = this.CreateCommand(BackAsync);
        }

        public void Initialize(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("SelectedAccessPointId", out int accessPointId))
            {
                this.accessPointId = accessPointId;
            }
            else
            {
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "SelectedAccessPointId");
            }

            if (parameters.TryGetValue("SelectedType", out DeviceCategoryEnum typeOfObject))
            {
                this.deviceType = typeOfObject;
                // Any category other than Actor gets the fingerscanner title.
                this.Title = deviceType == DeviceCategoryEnum.Actor ? Translations.AssignActorTitle : Translations.AssignFingerscannerTitle;
            }
            else
            {
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "SelectedType");
            }

            if (parameters.TryGetValue("SelectedAccessPointName", out string selectedAccessPointName))
            {
                // The access point name fills the first placeholder and the localized device kind
                // fills the second.
                this.Text = string.Format(Translations.AssignDeviceText, selectedAccessPointName, (deviceType == DeviceCategoryEnum.Actor ? Translations.ActorName : Translations.Fingerscanner));
            }
            else
            {
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "SelectedAccessPointName");
            }

            // The key must be present, but its value may be empty; an empty value counts as no
            // device assigned.
            if (parameters.TryGetValue("AssignedIdentificationDevice", out string initalAssignedIdentificationDeviceId))
            {
                this.initialAssignedIdentificationDeviceId = initalAssignedIdentificationDeviceId;
            }
            else
            {
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "AssignedIdentificationDevice");
            }

            // Optional; when missing, a successful save goes back instead.
            if (parameters.TryGetValue("NextNavigationPath", out string nextNavigationPath))
            {
                this.NextNavigationPath = nextNavigationPath;
            }

            this.PrepareBackNavigation(parameters);
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Loading is skipped when returning back to this page, so the list and selection keep
            // their state.
            if (!parameters.IsNavigationModeBack())
            {
                await HandleOnNavigatedToAsync().ConfigureAwait(true);
            }
        }

        internal async Task HandleOnNavigatedToAsync()
        {
            try
            {
                var deviceResponse = await LoadDevicesAsync().ConfigureAwait(true);
                this.FilteredDevices = new ObservableCollection<DeviceOverviewDTO>(deviceResponse);
                // Yields null when the assigned device is not in the loaded list, which leaves
                // Save disabled.
                this.SelectedDevice = this.FilteredDevices.FirstOrDefault((fd) => fd.Id == this.initialAssignedIdentificationDeviceId);
                // IsRefreshing is reset on every path, including both catch blocks, so the refresh
                // indicator always stops.
                this.IsRefreshing = false;
            }
            catch (ForbiddenException)
            {
                IsRefreshing = false;
                await this.NavigationService.NavigateAsync(nameof(callerio.biOnyx.Mobile.Views.SystemChoice.SystemForbidden.UserLoggedOutPage)).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                IsRefreshing = false;
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, ex).ConfigureAwait(true);
            }
        }

        private async Task<IEnumerable<DeviceOverviewDTO>> LoadDevicesAsync()
        {
            return await this.AccessPointClient.GetDeviceOverviewForAccessPointAssignmentAsync(deviceType).ConfigureAwait(true);
        }

        private bool CanSave()
        {
            // No selection, or a device without an id, cannot be saved.
            if (this.SelectedDevice == null || string.IsNullOrEmpty(this.SelectedDevice.Id))
            {
                return false;
            }

            // Example: initially "A"; selecting "A" gives false, selecting "B" gives true.
            return this.initialAssignedIdentificationDeviceId != this.SelectedDevice.Id;
        }

        private async Task SaveAsync()
        {
            // The check is repeated here because the method can run when the command's CanExecute
            // state is stale.
            if (!this.CanSave())
            {
                return;
            }

            this.IsBusy = true;

            var isSelectedDeviceAssignedToAnotherAccessPoint = this.SelectedDevice.IsAccessPointAssigned;
            // Only a fingerscanner already assigned to an access point asks for confirmation to
            // move it; actors are reassigned without asking.
            if (deviceType is DeviceCategoryEnum.Fingerscanner && isSelectedDeviceAssignedToAnotherAccessPoint)
            {
                var confirmation = await userInteractionService.DisplayDialogAsync(
                    Translations.MoveFingerscannerTitle,
                    Translations.MoveFingerscannerText,
                    Translations.Move,
                    Translations.Cancel).ConfigureAwait(true);
                if (!confirmation)
                {
                    // Cancelling must clear the busy flag, because the try block that normally
                    // resets it is never reached.
                    this.IsBusy = false;
                    return;
                }
            }

            try
            {
                // The steps run in sequence, and any exception skips the rest, including
                // navigation, and lands in the catch blocks below.
                await this.AssignSingleIdentificationDeviceToAccessPointAsync(this.accessPointId, this.SelectedDevice.Id).ConfigureAwait(true);
                await this.TemplateSharingServiceClient.TriggerSynchronizeAccessPropertiesForIdentificationDeviceAsync (this.SelectedDevice.Id).ConfigureAwait(true);

                // The previously assigned device is synchronized as well, unless none was
                // recorded.
                if (!string.IsNullOrEmpty(this.initialAssignedIdentificationDeviceId))
                {
                    await this.TemplateSharingServiceClient.TriggerSynchronizeAccessPropertiesForIdentificationDeviceAsync(this.initialAssignedIdentificationDeviceId).ConfigureAwait(true);
                }

                await this.deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);

                // Navigation happens before the busy flag is cleared, so the page stays busy until
                // navigation completes.
                await this.NavigateBackAsync().ConfigureAwait(true);

                this.IsBusy = false;
            }
            catch (ForbiddenException)
            {
                this.IsBusy = false;
                await this.NavigationService.NavigateAsync(nameof(callerio.biOnyx.Mobile.Views.SystemChoice.SystemForbidden.UserLoggedOutPage)).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                this.IsBusy = false;
                await this.userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, ex).ConfigureAwait(true);
            }
        }

        private async Task BackAsync()
        {
            // Without a path, the stored parameters go back with the pop; with a path, they go to
            // that target.
            if (string.IsNullOrEmpty(this.BackNavigationPath))
            {
                await this.NavigationService.GoBackAsync(this.BackNavigationParameters).ConfigureAwait(true);
            }
            else
            {
                await this.NavigationService.NavigateAsync(this.BackNavigationPath, this.BackNavigationParameters).ConfigureAwait(true);
            }
        }

        private async Task AssignSingleIdentificationDeviceToAccessPointAsync(int accessPointId, string selectedDeviceId)
        {
            // A null result from DeviceSerialnumber.Create raises InvalidOperationException, which
            // SaveAsync's general catch shows as a data access error.
            var dsn = DeviceSerialnumber.Create(selectedDeviceId, false);
            if (dsn is null)
            {
                throw new InvalidOperationException("AddDevicePageViewModel.AssignSingleIdentificationDeviceToAccessPointAsync: unexpected Device[" + selectedDeviceId + "]");
            }

            // The assignment category is always IdentificationDevice, whether the page was opened
            // for actors or fingerscanners.
            AccessPointUpdateDevicesDTO updateDevices = new AccessPointUpdateDevicesDTO()
            {
                DeviceIds = new[] { selectedDeviceId },
                DeviceCategoryForAssignment = DeviceCategoryEnum.IdentificationDevice,
            };

            // The DTO is interpolated, so the log shows whatever its ToString returns.
            this.logger.LogDebug($"AddDevicePageViewModel.AssignSingleIdentificationDeviceToAccessPointAsync: Assigning identification device [{updateDevices}] to accesspoint [{accessPointId}]");

            // The DTO sent here holds exactly one device id, the selected one.
            await this.AccessPointClient.AssignDevicesToAccessPointAsync(accessPointId, updateDevices).ConfigureAwait(true);
        }

        private async Task NavigateBackAsync()
        {
            if (!string.IsNullOrEmpty(NextNavigationPath))
            {
                // The next path is navigated to without parameters.
                await NavigationService.NavigateAsync(NextNavigationPath).ConfigureAwait(true);
            }
            else
            {
                // RefreshDevices tells the previous page to reload its devices after the
                // assignment.
                var parameters = new NavigationParameters
                {
                   {"RefreshDevices", true},
                };
                await NavigationService.GoBackAsync(parameters).ConfigureAwait(true);
            }
        }

        private double CalculateCollectionHeight()
        {
            // Example: null or empty gives 100; three devices give 100 + 3 × 84 = 352.
            if (this.FilteredDevices == null || this.FilteredDevices.Count == 0)
            {
                return 100;
            }

            var height = 100.0;
            foreach (var filteredDevice in this.FilteredDevices)
            {
                height += 84;
            }

            return height;
        }

        private void PrepareBackNavigation(INavigationParameters parameters)
        {
            // The path and the parameter set are read independently, so either one can be supplied
            // alone.
            var navigationPathFound = parameters.TryGetValue("BackNavigationPath", out string backNavigationPath);
            if (navigationPathFound)
            {
                this.BackNavigationPath = backNavigationPath;
            }

            var navigationParametersFound = parameters.TryGetValue("BackNavigationParameters", out INavigationParameters backNavigationParameters);
            if (navigationParametersFound)
            {
                // This replaces the default empty parameter set with the one the caller supplied.
                this.BackNavigationParameters = backNavigationParameters;
            }

            // When either back value was supplied, the back button shows ExitIcon instead of
            // BackArrowIcon.
            if (navigationPathFound || navigationParametersFound)
            {
                this.BackIcon = "ExitIcon";
                this.RaisePropertyChanged(nameof(this.BackIcon));
            }
        }
    }
}
