/*
 * Lets the user choose which access point an identification device belongs to, then saves that
 * choice. InitializeAsync reads the device id from the navigation parameters. It then loads the
 * current system's access points and the device's present access point, whose id is kept in
 * initialSelectedAccessPointId. ContinueCommand is enabled only for a non-zero selection that
 * differs from that id. ContinueAsync confirms a move between two access points, assigns the
 * device, triggers access property synchronization and a device rules update, then navigates back
 * with the device id. A ForbiddenException leads to the logged-out page; other failures show a
 * data access error.
 */
namespace callerio.biOnyx.Mobile.Views.Device.AccessPoint
{
    using callerio.biOnyx.Mobile.Common.Commands;
    using callerio.biOnyx.Mobile.Common.Errors;
    using callerio.biOnyx.Mobile.Common.PageViewModels;
    using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
    using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
    using callerio.biOnyx.Mobile.Core.Localization;
    using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
    using callerio.biOnyx.Mobile.Core.Services.AccessPropertySharing;
    using callerio.biOnyx.Mobile.Core.Services.Common;
    using callerio.biOnyx.Mobile.Core.Services.Device;
    using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
    using callerio.biOnyx.Mobile.Core.UserInteraction;
    using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
    using callerio.biOnyx.Shared.Models.DTO.Device;
    using Microsoft.Extensions.Logging;
    using Prism.Navigation;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using callerio.biOnyx.Shared.Device;

    public class DeviceAccessPointPageViewModel : PageViewModel, IInitializeAsync
    {
        private const string Tag = nameof(DeviceAccessPointPageViewModel);

        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IDeviceRulesServiceClient deviceRulesServiceClient;
        private readonly IServiceClientProvider<IAccessPropertySharingServiceClient> templateSharingClientProvider;
        private readonly ILogger<DeviceAccessPointPageViewModel> logger;

        /// <summary>
        /// Set only from the "SelectedDeviceId" navigation parameter, and handed back under the
        /// same key whenever this page navigates back.
        /// </summary>
        private string deviceId;

        private ObservableCollection<AccessPointOverviewDTO> assignedAccessPoints;
        private ObservableCollection<AccessPointOverviewDTO> filterAvailableAccessPoints;
        private AccessPointOverviewDTO selectedAccessPoint;
        /// <summary>
        /// Id of the access point the device was assigned to when loaded, or after the last
        /// successful save; 0 means no assignment. CanContinue and ContinueAsync compare the
        /// selection against it.
        /// </summary>
        private int initialSelectedAccessPointId;

        public DeviceAccessPointPageViewModel(
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider,
            IUserInteractionService userInteractionService,
            IDeviceRulesServiceClient deviceRulesClient,
            IBaseServices baseServices,
            IServiceClientProvider<IAccessPropertySharingServiceClient> templateSharingClientProvider,
            ILogger<DeviceAccessPointPageViewModel> logger)
            : base(baseServices)
        {
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceRulesServiceClient = deviceRulesClient ?? throw new ArgumentNullException(nameof(deviceRulesClient));
            this.templateSharingClientProvider = templateSharingClientProvider ?? throw new ArgumentNullException(nameof(templateSharingClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            this.BackCommand = this.CreateCommand(this.NavigateBackAsync);
            // Prism re-evaluates CanContinue whenever SelectedAccessPoint raises a change
            // notification, which enables or disables the command.
            this.ContinueCommand = this.CreateCommand(this.ContinueAsync, this.CanContinue)
                .ObservesProperty(() => this.SelectedAccessPoint);
        }

        /// <summary>
        /// Recomputed on every read. Its change notification is raised only when
        /// FilterAvailableAccessPoints is replaced, not when items are added to the existing
        /// collection.
        /// </summary>
        public double CollectionHeight
        {
            get => this.CalculateCollectionHeight();
        }

        public ObservableCollection<AccessPointOverviewDTO> AssignedAccessPoints
        {
            get => this.assignedAccessPoints;
            set => this.SetProperty(ref this.assignedAccessPoints, value);
        }

        public ObservableCollection<AccessPointOverviewDTO> FilterAvailableAccessPoints
        {
            get => this.filterAvailableAccessPoints;
            set
            {
                this.SetProperty(ref this.filterAvailableAccessPoints, value);
                // The height depends on the item count, so the view must re-read it whenever the
                // list is swapped.
                this.RaisePropertyChanged(nameof(CollectionHeight));
            }
        }

        public AccessPointOverviewDTO SelectedAccessPoint
        {
            get => this.selectedAccessPoint;
            set => this.SetProperty(ref this.selectedAccessPoint, value);
        }

        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;

        private IAccessPointServiceClient AccessPointClient => this.accessPointClientProvider.ServiceClient;

        private IAccessPropertySharingServiceClient TemplateSharingServiceClient => this.templateSharingClientProvider.ServiceClient;

        public ICommand BackCommand { get; }

        public ICommand ContinueCommand { get; }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            this.CheckAndRetrieveNavigationParameters(parameters);
            await this.HandleAccessPointLoadingAsync().ConfigureAwait(true);
            // Notifies again after loading, so bindings and the ContinueCommand observer re-read
            // the loaded selection.
            this.RaisePropertyChanged(nameof(this.SelectedAccessPoint));
        }

        private void CheckAndRetrieveNavigationParameters(INavigationParameters parameters)
        {
            // Without a device id nothing on this page can be loaded or saved, so a missing key
            // goes to the exception helper instead of leaving deviceId null.
            if (parameters.TryGetValue("SelectedDeviceId", out string selectedDeviceId))
            {
                this.deviceId = selectedDeviceId;
            }
            else
            {
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "SelectedDeviceId");
            }
        }

        private async Task HandleAccessPointLoadingAsync()
        {
            try
            {
                await this.LoadAccessPointsAsync().ConfigureAwait(true);

                // The filter list starts as a separate copy of all loaded access points. If
                // loading throws, it stays null and CollectionHeight falls back to 100.
                this.FilterAvailableAccessPoints = new ObservableCollection<AccessPointOverviewDTO>(this.AssignedAccessPoints);
            }
            catch (ForbiddenException)
            {
                await this.NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await this.userInteractionService
                    .DisplayErrorAsync(
                        Translations.DataAccessErrorTitle,
                        Translations.DataAccessErrorMessage,
                        ex)
                    .ConfigureAwait(true);
            }
        }

        private async Task LoadAccessPointsAsync()
        {
            var accessPointsOverview = await this.AccessPointClient.GetAccessPointOverviewForCurrentSystemAsync().ConfigureAwait(true);
            this.AssignedAccessPoints = new ObservableCollection<AccessPointOverviewDTO>(accessPointsOverview);

            var selected = await this.DeviceClient.GetAccesspointForIdentificationDeviceAsync(this.deviceId).ConfigureAwait(true);
            // An Id of 0 from the device service means the device has no access point yet.
            if (selected.Id != 0)
            {
                // The selection must be an instance from AssignedAccessPoints so the list can show
                // it as selected. If the device's access point is missing from the system's list
                // (for example Id 7 absent), the selection becomes null and the initial id 0.
                this.SelectedAccessPoint = this.AssignedAccessPoints.FirstOrDefault(ac => ac.Id == selected.Id);
                this.initialSelectedAccessPointId = this.SelectedAccessPoint == null ? 0 : this.SelectedAccessPoint.Id;
            }
            else
            {
                this.SelectedAccessPoint = null;
                this.initialSelectedAccessPointId = 0;
            }
        }

        private async Task NavigateBackAsync()
        {
            var navigationParameters = new NavigationParameters
            {
                { "SelectedDeviceId", this.deviceId },
            };

            await this.NavigationService.GoBackAsync(navigationParameters).ConfigureAwait(true);
        }

        private async Task ContinueAsync()
        {
            // Covers both "nothing selected" and "selection equals the initial assignment". Either
            // way nothing is saved and the page simply goes back.
            if (!this.CanContinue())
            {
                this.logger.LogInformation($"{Tag}.{nameof(this.ContinueAsync)}: Device[{this.deviceId}] SelectedAccessPointId[{this.initialSelectedAccessPointId}]: Current and New value are identical: do nothing.");
                await this.NavigateBackAsync().ConfigureAwait(true);
                return;
            }

            this.IsBusy = true;
            try
            {
                // Confirmation is needed only when moving away from an existing assignment:
                // initial 3 and selected 5 shows the dialog, while initial 0 assigns directly.
                if (this.initialSelectedAccessPointId != 0 && this.initialSelectedAccessPointId != this.SelectedAccessPoint.Id)
                {
                    var displayDialogAsync = await this.userInteractionService
                        .DisplayDialogAsync(
                            Translations.MoveFingerscannerTitle,
                            Translations.MoveFingerscannerText,
                            Translations.Move,
                            Translations.Cancel)
                        .ConfigureAwait(true);
                    // Cancelling clears the busy flag and returns before any save, so the user
                    // stays on this page with the selection unchanged.
                    if (!displayDialogAsync)
                    {
                        this.IsBusy = false;
                        return;
                    }
                }

                // The assignment must come first. Synchronization and the rules update below act
                // on the new assignment, and if this call throws, both are skipped and the error
                // is shown.
                await this.AssignSingleIdentificationDeviceToAccessPointAsync(this.SelectedAccessPoint.Id, this.deviceId).ConfigureAwait(true);

                // Synchronizes access properties for the devices now assigned to the chosen access
                // point, which includes this device.
                await this.TemplateSharingServiceClient
                    .TriggerSynchronizeAccessPropertiesForAccessPointAssignedIdentificationDevicesAsync(this.SelectedAccessPoint.Id)
                    .ConfigureAwait(true);

                // Refreshes the current system's device rules shared document after the assignment
                // has changed.
                await this.deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);

                // Makes the saved selection the new baseline, so a repeated Continue with the same
                // selection becomes a no-op.
                this.initialSelectedAccessPointId = this.SelectedAccessPoint.Id;
                this.IsBusy = false;
            }
            catch (ForbiddenException)
            {
                this.IsBusy = false;
                await this.NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
                return;
            }
            catch (Exception ex)
            {
                // After the error is shown, execution falls through to navigate back even though
                // the save did not complete.
                this.IsBusy = false;
                await this.userInteractionService
                    .DisplayErrorAsync(
                        Translations.DataAccessErrorTitle,
                        Translations.DataAccessErrorMessage,
                        ex)
                    .ConfigureAwait(true);
            }

            // Runs after success and after a failed save alike; a cancelled move dialog keeps the
            // user on this page and the logged-out navigation returns early.
            await this.NavigateBackAsync().ConfigureAwait(true);
        }

        private async Task AssignSingleIdentificationDeviceToAccessPointAsync(int accessPointId, string selectedDeviceId)
        {
            // The parsed serial number is only checked for null and is otherwise unused. The
            // InvalidOperationException thrown here is caught by ContinueAsync's general handler
            // and shown as a data access error.
            var idDeviceNumber = DeviceSerialnumber.Create(selectedDeviceId, false);
            if (idDeviceNumber == null)
            {
                throw new InvalidOperationException($"{nameof(DeviceAccessPointPageViewModel)}.{nameof(this.AssignSingleIdentificationDeviceToAccessPointAsync)}: unexpected Device[{selectedDeviceId}]");
            }

            // Sends exactly one device id, tagged with the Identification category, for this
            // access point assignment.
            var updateDevicesDto = new AccessPointUpdateDevicesDTO
            {
                DeviceIds = new[] { selectedDeviceId },
                DeviceCategoryForAssignment = DeviceCategoryEnum.Identification,
            };

            this.logger.LogDebug($"{nameof(DeviceAccessPointPageViewModel)}.{nameof(this.AssignSingleIdentificationDeviceToAccessPointAsync)}: Assigning identification device [{updateDevicesDto}] to accesspoint [{accessPointId}]");
            await this.AccessPointClient.AssignDevicesToAccessPointAsync(accessPointId, updateDevicesDto).ConfigureAwait(true);
        }

        /// <summary>
        /// Gives a height of 100 plus 84 per item: three access points give 100 + 3 × 84 = 352,
        /// while an empty or null list gives 100.
        /// </summary>
        private double CalculateCollectionHeight()
        {
            if (this.FilterAvailableAccessPoints == null || this.FilterAvailableAccessPoints.Count == 0)
            {
                return 100d;
            }

            double ret = 100d;
            // The item is unused; the loop only counts entries.
            foreach (var item in this.FilterAvailableAccessPoints)
            {
                ret += 84d;
            }

            return ret;
        }

        /// <summary>
        /// Returns true only when a real access point (Id not 0) is selected and differs from the
        /// baseline. Initial 4 with selected 4 gives false, and initial 0 with selected 2 gives
        /// true.
        /// </summary>
        private bool CanContinue()
        {
            if (this.SelectedAccessPoint == null || this.SelectedAccessPoint.Id == 0)
            {
                return false;
            }

            return this.initialSelectedAccessPointId != this.SelectedAccessPoint.Id;
        }
    }
}
