/*
 * Shows the details of one access point. The selected id arrives as a navigation parameter, and
 * the details are fetched from the access point service and wrapped in AccessPointDetailViewModel.
 * The embedded identification device view model is then initialized with that access point's id
 * and name. CurrentAccessPointDetails must be filled by setup before OnNavigatedTo runs, because
 * the device setup and the logs, edit and delete commands all read its AccessPoint. Deleting asks
 * for confirmation, refreshes the device rules shared document and goes back with a reload flag,
 * while the back command honours an optional custom return path.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Mobile.Views.AccessPoint.Devices.AccessPointIdentificationDevice;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.AccessPoint.Details
{
    public class AccessPointDetailPageViewModel : PageViewModel, IInitializeAsync
    {
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IDeviceRulesServiceClient deviceRulesServiceClient;

        private AccessPointIdentificationDeviceViewViewModel accessPointDeviceViewViewModel;
        public AccessPointIdentificationDeviceViewViewModel AccessPointDeviceViewViewModel
        {
            get => accessPointDeviceViewViewModel;
            set => SetProperty(ref accessPointDeviceViewViewModel, value);
        }

        private IAccessPointServiceClient AccessPointClient => accessPointClientProvider.ServiceClient;

        /// <summary>
        /// Optional target for BackCommand, taken from the BackNavigationPath parameter; it is null
        /// when that parameter was absent, and GoBackAsync then pops the navigation stack instead.
        /// </summary>
        private string backNavigationPath;

        protected override Color StatusBarColor => (Color)ResourceLocalizer.GetResourceByName(ResourceLocalizer.StatusBarLightColorString);

        private AccessPointDetailViewModel currentAccessPointDetails;
        public AccessPointDetailViewModel CurrentAccessPointDetails
        {
            get => currentAccessPointDetails;
            set => SetProperty(ref currentAccessPointDetails, value);
        }

        public ICommand BackCommand { get; }
        public ICommand GoToLogsCommand { get; }
        public ICommand EditAccessPointCommand { get; }
        public ICommand DeleteCommand { get; }

        public AccessPointDetailPageViewModel(IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider,
                                              IUserInteractionService userInteractionService,
                                              IDeviceRulesServiceClient deviceRulesClient,
                                              IBaseServices baseServices,
                                              AccessPointIdentificationDeviceViewViewModel accessPointDeviceViewViewModel)
                                              : base(baseServices)
        {
            // The device view model is injected rather than created here, and it is stored through
            // the property setter so SetProperty raises a change notification for it.
            AccessPointDeviceViewViewModel = accessPointDeviceViewViewModel ?? throw new ArgumentNullException(nameof(accessPointDeviceViewViewModel));
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            deviceRulesServiceClient = deviceRulesClient ?? throw new ArgumentNullException(nameof(deviceRulesClient));

            BackCommand = CreateCommand(GoBackAsync);
            GoToLogsCommand = CreateCommand(GoToLogsAsync);
            EditAccessPointCommand = CreateCommand(EditAccessPointAsync);
            DeleteCommand = LoadingCommand(DeleteAccessPointAsync);
        }

        #region Setup

        public async Task SetupAccessPointDetailsAsync(INavigationParameters parameters)
        {
            // Parameter reading, the fetch and the assignment are handed to the helper as one
            // delegate, so CurrentAccessPointDetails is only assigned when the id lookup and the
            // service call have both succeeded.
            await ExceptionHelper.HandleForbiddenAndShowDataAccessErrorOnExceptionAsync(async () =>
            {
                int accessPointId = RetrieveAccessPointDetailsFromParameters(parameters);
                backNavigationPath = RetrieveBackNavigationPathFromParameters(parameters);

                AccessPointDetailViewModel details = await GetAccessPointDetailsAsync(accessPointId).ConfigureAwait(true);
                CurrentAccessPointDetails = details;
            },
            NavigationService,
            userInteractionService).ConfigureAwait(true);
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            await SetupAccessPointDetailsAsync(parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// This is async void because it overrides a void navigation callback; nothing can await
        /// it, so all exception handling lives in HandleOnNavigatedToAsync.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            await HandleOnNavigatedToAsync(parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Returns a Task, unlike OnNavigatedTo, so it can be awaited directly. It reads
        /// CurrentAccessPointDetails.AccessPoint and therefore relies on setup having run; if the
        /// details are still null, the NullReferenceException falls into the general catch and is
        /// shown as a data access error.
        /// </summary>
        internal async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            // Each of the three exits below calls DeactivateBusyDelayed, which pairs it with this
            // activation.
            ActivateBusyDelayed(1000);

            try
            {

                var parametersForIdentificationDevices = new NavigationParameters()
                {
                    { "SelectedAccessPointId", CurrentAccessPointDetails.AccessPoint.Id },
                    { "SelectedAccessPointName", CurrentAccessPointDetails.AccessPoint.Name }
                };

                await AccessPointDeviceViewViewModel.InitializeAsync(parametersForIdentificationDevices).ConfigureAwait(true);
                // Raised again after initialization because the child view model's contents
                // changed even though its reference did not.
                RaisePropertyChanged(nameof(AccessPointDeviceViewViewModel));
                DeactivateBusyDelayed();
            }
            catch (ForbiddenException)
            {
                // A forbidden response leaves this page for the logged-out page instead of showing
                // an error dialog.
                DeactivateBusyDelayed();
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                DeactivateBusyDelayed();
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, exception).ConfigureAwait(true);
            }
        }

        private int RetrieveAccessPointDetailsFromParameters(INavigationParameters parameters)
        {
            // The id defaults to 0; when the SelectedAccessPointId key is missing, the helper is
            // asked to throw an ArgumentNullException naming parameters.
            int accessPointId = 0;
            if (parameters.TryGetValue("SelectedAccessPointId",
                                       out int accessPointIdResult))
            {
                accessPointId = accessPointIdResult;
            }
            else
            {
                Common.Errors.ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "SelectedAccessPointId");
            }

            return accessPointId;
        }

        private string RetrieveBackNavigationPathFromParameters(INavigationParameters parameters)
        {
            // This parameter is optional: absence returns null, which GoBackAsync treats the same
            // as an empty path.
            if (parameters.TryGetValue("BackNavigationPath",
                                    out string backNavigationPath))
            {
                return backNavigationPath;
            }
            else
            {
                return null;
            }
        }

        private async Task<AccessPointDetailViewModel> GetAccessPointDetailsAsync(int accessPointId)
        {
            var detailDto = await AccessPointClient
                                        .GetAccessPointDetailAsync(accessPointId)
                                        .ConfigureAwait(true);

            // The wrapper constructor throws ArgumentNullException if the DTO or its AccessPoint
            // is null, so a successful return always carries an access point.
            return new AccessPointDetailViewModel(detailDto);
        }

        private async Task GoToLogsAsync()
        {
            // The logs page receives only the id, under the same key this page reads in setup.
            var parameters = new NavigationParameters()
            {
                { "SelectedAccessPointId", CurrentAccessPointDetails.AccessPoint.Id }
            };

            await NavigationService.NavigateAsync("LogsPage", parameters).ConfigureAwait(true);
        }

        private async Task DeleteAccessPointAsync()
        {
            // The buttons are Delete and Cancel; anything other than confirmation returns before
            // the server is contacted.
            bool confirmed = await userInteractionService.DisplayDialogAsync(
                                            Translations.DeleteAccessPointConfirmationTitle,
                                            Translations.DeleteAccessPointConfirmationText,
                                            Translations.Delete,
                                            Translations.Cancel).ConfigureAwait(true);

            if (!confirmed)
            {
                return;
            }

            // Deletion, the success dialog, the rules update and the back navigation run in order
            // inside one try. A failure in any of them, including the rules update after the
            // server has already deleted the point, is reported under the DeleteAccessPointFailed
            // title.
            try
            {
                await AccessPointClient
                                .DeleteAccessPointAsync(CurrentAccessPointDetails.AccessPoint.Id)
                                .ConfigureAwait(true);

                await userInteractionService.DisplayDialogAsync(
                                                string.Empty,
                                                Translations.DeleteAccessPointSuccess,
                                                Translations.Ok).ConfigureAwait(true);

                // The device rules shared document for the current system is refreshed only after
                // the server call has deleted the access point.
                await deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);

                // ForceReload=true is handed to the page being returned to through GoBackAsync,
                // rather than by navigating forward.
                var parameters = new NavigationParameters
                {
                    { "ForceReload", true }
                };

                await NavigationService.GoBackAsync(parameters).ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                await userInteractionService.DisplayErrorAsync(Translations.DeleteAccessPointFailed,
                                                              Translations.DataAccessErrorMessage,
                                                              exception).ConfigureAwait(true);
            }
        }

        private async Task GoBackAsync()
        {
            // Example: an absent or empty BackNavigationPath pops one page, while any other value
            // navigates to that path instead.
            if (string.IsNullOrEmpty(backNavigationPath))
            {
                await NavigationService.GoBackAsync().ConfigureAwait(true);
            }
            else
            {
                await NavigationService.NavigateAsync(backNavigationPath).ConfigureAwait(true);
            }
        }

        private async Task EditAccessPointAsync()
        {
            // The whole AccessPointOverviewDTO is passed under AccessPointDetails, not just its
            // id, so the edit page receives the same object reference this page displays.
            var parameters = new NavigationParameters()
            {
                { "AccessPointDetails", CurrentAccessPointDetails.AccessPoint }
            };

            await NavigationService.NavigateAsync("EditAccessPointPage", parameters).ConfigureAwait(true);
        }

        #endregion
    }

    #region Models

    /// <summary>
    /// Bindable wrapper that exposes only the AccessPoint overview part of an AccessPointDetailDTO.
    /// </summary>
    public class AccessPointDetailViewModel : BindableBase
    {
        private AccessPointOverviewDTO accessPointDetailsDTO;
        public AccessPointOverviewDTO AccessPoint
        {
            get => accessPointDetailsDTO;
            set => SetProperty(ref accessPointDetailsDTO, value);
        }

        public AccessPointDetailViewModel(AccessPointDetailDTO accessPointDetails)
        {
            // The null-conditional together with ?? makes both a null DTO and a DTO with a null
            // AccessPoint throw, and both cases are reported under the accessPointDetails
            // parameter name.
            var accessPoint = accessPointDetails?.AccessPoint ?? throw new ArgumentNullException(nameof(accessPointDetails));
            AccessPoint = accessPoint;
        }
    }

    #endregion
}
