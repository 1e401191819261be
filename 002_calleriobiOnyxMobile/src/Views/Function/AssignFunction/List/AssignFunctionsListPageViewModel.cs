/*
 * Lists the functions that can still be assigned, optionally narrowed to one access point, and
 * sends the user's selection back to the previous page. Initialize reads the navigation parameters
 * into fields, and OnNavigatedTo or RefreshCommand then loads the access point details and builds
 * the filterable list, so Initialize has to run first or the already-assigned list is missing.
 * Loading takes functions for the system or for a given user, drops those already assigned, keeps
 * only those linked to the access point, and appends encrypted webhooks. DoneCommand returns the
 * selected entries; BackCommand returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Mobile.Controls.Functions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.ThirdParty;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.DeviceUpdate;
using callerio.biOnyx.Mobile.FormsServices.ResetAndDeleteDevice;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Xamarin.Essentials.Interfaces;

namespace callerio.biOnyx.Mobile.Views.Function.AssignFunction.List
{
    public class AssignFunctionsListPageViewModel : PageViewModel, IInitialize
    {
        #region Fields
        /// <summary>
        /// Each client property below reads ServiceClient from its provider on every access, so no
        /// client instance is kept in this class.
        /// </summary>
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IServiceClientProvider<IFunctionServiceClient> functionClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly IHapticFeedback hapticFeedback;
        private readonly IDeviceUpdateService deviceUpdateService;
        private readonly IDeviceResetService deviceResetService;
        private readonly IServiceClientProvider<IFunctionWebhookServiceClient> functionWebhookClientProvider;
        private readonly ILogger<AssignFunctionsListPageViewModel> logger;
        private string title;
        private AccessPointDetailDTO? accessPoint;
        /// <summary>
        /// Stays Guid.Empty when no CurrentUser parameter is passed, which makes loading use the
        /// system-wide function overview instead of one user's functions.
        /// </summary>
        private Guid currentUserId;
        /// <summary>
        /// When null, no access point details are fetched and the function list is not narrowed to
        /// an access point.
        /// </summary>
        private int? accessPointId;
        /// <summary>
        /// Set in Initialize from the required AssignedFunctions parameter and used to exclude
        /// those functions and their webhooks from the list.
        /// </summary>
        private List<FunctionViewModel>? alreadyAssignedFunctions;
        private FilterableCollectionComponentViewModel<FunctionViewModel>? functions;
        #endregion

        #region Properties
        private IFunctionWebhookServiceClient FunctionWebhookServiceClient => functionWebhookClientProvider.ServiceClient;

        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        private IFunctionServiceClient FunctionClient => functionClientProvider.ServiceClient;

        private IAccessPointServiceClient AccessPointClient => accessPointClientProvider.ServiceClient;

        public FilterableCollectionComponentViewModel<FunctionViewModel>? Functions
        {
            get => functions;
            set
            {
                // SetProperty notifies only for Functions itself, so the derived height needs its
                // own notification.
                SetProperty(ref functions, value);
                // The height is calculated, so we need to raise a property change for the corresponding property.
                RaisePropertyChanged(nameof(FilteredFunctionsCollectionHeight));
            }
        }

        /// <summary>
        /// Computed from AccessPoint, so it is raised by hand once the access point has been
        /// loaded.
        /// </summary>
        public bool HasAccessPoint => AccessPoint?.AccessPoint != null;

        /// <summary>
        /// The count falls back to zero when Functions or its filtered collection is null, so the
        /// height is still calculated before loading finishes.
        /// </summary>
        public double FilteredFunctionsCollectionHeight => FunctionCollectionHeightCalculator.CalculateCollectionHeight(Functions?.FilteredCollection?.Count ?? 0);

        public string? Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        public AccessPointDetailDTO? AccessPoint
        {
            get => accessPoint;
            set => SetProperty(ref accessPoint, value);
        }

        /// <summary>
        /// A plain auto-property with no change notification; Device depends on it and is raised by
        /// hand after loading.
        /// </summary>
        public AccessPointDeviceDetailsDTO? AccessPointDeviceDetails { get; set; }

        /// <summary>
        /// Only the first identification device is shown; null when there are no details or no
        /// devices.
        /// </summary>
        public DeviceAccessPointOverviewDTO? Device => AccessPointDeviceDetails?.IdentificationDevices?.FirstOrDefault();
        #endregion

        #region ICommands
        public ICommand BackCommand { get; }

        public ICommand RefreshCommand { get; }

        public ICommand DoneCommand { get; }
        #endregion

        public AssignFunctionsListPageViewModel(IServiceClientProvider<IUserServiceClient> userClientProvider,
                                                IServiceClientProvider<IFunctionServiceClient> functionClientProvider,
                                                IUserInteractionService userInteractionService,
                                                IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider,
                                                IBaseServices baseServices,
                                                ILogger<AssignFunctionsListPageViewModel> logger,
                                                IHapticFeedback hapticFeedback,
                                                IDeviceUpdateService deviceUpdateService,
                                                IDeviceResetService deviceResetService,
                                                IServiceClientProvider<IFunctionWebhookServiceClient> functionWebhookClientProvider) : base(baseServices)
        {
            this.hapticFeedback = hapticFeedback ?? throw new ArgumentNullException(nameof(hapticFeedback));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.functionClientProvider = functionClientProvider ?? throw new ArgumentNullException(nameof(functionClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceUpdateService = deviceUpdateService ?? throw new ArgumentNullException(nameof(deviceUpdateService));
            this.deviceResetService = deviceResetService ?? throw new ArgumentException(null, nameof(deviceResetService));
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.functionWebhookClientProvider = functionWebhookClientProvider ?? throw new ArgumentNullException(nameof(functionWebhookClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Stays busy from construction until the first load ends, either successfully or with
            // an error.
            IsBusy = true;
            BackCommand = this.CreateCommand(NavigateBackAsync);
            // Refresh runs the same load path as navigation, reloading the access point and
            // rebuilding the whole list.
            RefreshCommand = this.CreateCommand(HandleOnNavigatedToAsync);
            DoneCommand = this.CreateCommand(DoneAsync);
        }

        #region Methods

        /// <summary>
        /// Prism calls this before OnNavigatedTo, so the fields used by the load are in place when
        /// it runs.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            CheckAndRetrieveParameters(parameters);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // ConfigureAwait(true) resumes on the captured context, so the property changes raised
            // during loading happen there.
            await HandleOnNavigatedToAsync().ConfigureAwait(true);
        }

        internal async Task HandleOnNavigatedToAsync()
        {
            try
            {
                if (accessPointId != null)
                {
                    var accessPoint = await AccessPointClient.GetAccessPointDetailAsync(accessPointId.Value).ConfigureAwait(true);
                    AccessPoint = accessPoint;
                    var deviceDetails = await AccessPointClient.GetDevicesForAccessPointAsync(accessPointId.Value).ConfigureAwait(true);
                    AccessPointDeviceDetails = deviceDetails;
                    // AccessPoint and AccessPointDeviceDetails are set first because both derived
                    // properties read them.
                    RaisePropertyChanged(nameof(HasAccessPoint));
                    RaisePropertyChanged(nameof(Device));
                }
                var functions = await LoadFunctionsAndFilterAlreadyAssignedAsync().ConfigureAwait(true);
                Functions = functions;
                // Busy is cleared on both the success and the error path, so the page never stays
                // busy after a failed load.
                DeactivateBusyDelayed();
            }
            catch (Exception exception)
            {
                DeactivateBusyDelayed();
                // On failure Functions keeps its previous value, and the error is shown to the
                // user instead of being thrown.
                await userInteractionService.DisplayErrorAsync(Translations.GetFunctionOverviewErrorTitle, Translations.GetFunctionOverviewErrorMessage, exception).ConfigureAwait(true);
            }
        }

        private void CheckAndRetrieveParameters(INavigationParameters parameters)
        {
            // TitleText is required; if it is missing, the helper throws for parameters.
            if (parameters.TryGetValue("TitleText", out string title))
            {
                Title = title;
            }
            else
            {
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "TitleText");
            }

            // CurrentUser is optional; if it is missing, currentUserId stays Guid.Empty.
            if (parameters.TryGetValue("CurrentUser", out Guid userId))
            {
                currentUserId = userId;
            }

            // AssignedFunctions is required, because the loading filter dereferences this list.
            if (parameters.TryGetValue("AssignedFunctions", out List<FunctionViewModel> assignedFunctions))
            {
                alreadyAssignedFunctions = assignedFunctions;
            }
            else
            {
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "AssignedFunctions");
            }

            // SelectedAccessPointId is optional; if it is missing, accessPointId stays null.
            if (parameters.TryGetValue("SelectedAccessPointId", out int selectedAccessPointId))
            {
                accessPointId = selectedAccessPointId;
            }
        }

        private async Task<FilterableCollectionComponentViewModel<FunctionViewModel>> LoadFunctionsAndFilterAlreadyAssignedAsync()
        {
            IEnumerable<FunctionOverviewDTO> functionsDTO;
            // With no user id the system overview is requested with false; otherwise only that
            // user's functions are loaded.
            if (currentUserId == Guid.Empty)
            {
                functionsDTO = await FunctionClient.GetFunctionOverviewForCurrentSystemAsync(false).ConfigureAwait(true);
            }
            else
            {
                functionsDTO = await UserClient.GetFunctionsForUserAsync(currentUserId).ConfigureAwait(true);
            }
            // Compares only by Id: with functions 1, 2 and 3 loaded and function 2 already
            // assigned, 1 and 3 remain.
            functionsDTO = functionsDTO.Where(function => !alreadyAssignedFunctions.Exists(assignedFunction => assignedFunction.Function.Id == function.Id));
            // Makes one request per remaining function, in sequence; for example, 5 functions mean
            // 5 awaited GetAccessPointsForFunctionAsync calls before the list appears.
            if (accessPointId != null)
            {
                var functionsForAccessPoint = new List<FunctionOverviewDTO>();
                foreach (FunctionOverviewDTO function in functionsDTO)
                {
                    var accessPoints = await AccessPointClient.GetAccessPointsForFunctionAsync(function.Id).ConfigureAwait(true);
                    foreach (var accessPoint in accessPoints)
                    {
                        // A function is kept only if one of its access points has the selected id.
                        if (accessPoint.Id == accessPointId)
                        {
                            functionsForAccessPoint.Add(function);
                        }
                    }
                }
                // Replaces the deferred query with the materialized list, so the later Select does
                // not re-run the access point lookups.
                functionsDTO = functionsForAccessPoint;
            }

            List<FunctionViewModel> functionsForAssignment;
            // Each DTO is wrapped with the same shared services, and the result is a list so
            // webhooks can be appended to it.
            functionsForAssignment = functionsDTO.Select(function => new FunctionViewModel(function, FunctionClient, userInteractionService, hapticFeedback, deviceUpdateService, deviceResetService))
                                                                                    .ToList();

            // A webhook failure is only logged, so the regular functions are still returned and
            // shown.
            try
            {
                var webhooks = await FunctionWebhookServiceClient.GetEncryptedFunctionWebhooksAsync().ConfigureAwait(true);
                if (webhooks != null)
                {
                    // Webhooks are excluded by FunctionId against the already-assigned list, but
                    // they are not narrowed by accessPointId.
                    foreach (var webhook in webhooks.Where(webhook => !alreadyAssignedFunctions.Exists(assignedFunction => assignedFunction.Function.Id == webhook.FunctionId)))
                    {
                        var assignWebhook = new FunctionViewModel(webhook, FunctionClient, userInteractionService, hapticFeedback, deviceUpdateService, deviceResetService);
                        functionsForAssignment.Add(assignWebhook);
                    }
                }
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Error loading function webhooks in AssignedFunctionsListPage");
            }

            // FilterFunctions is passed in as the filter predicate that decides which entries are
            // visible for the current filter text.
            return new FilterableCollectionComponentViewModel<FunctionViewModel>(functionsForAssignment, FilterFunctions);
        }

        /// <summary>
        /// Takes the selection state from the currently filtered collection by Id and keeps
        /// selected entries visible whatever the text. For example, with "Light" selected and the
        /// filter text "door", "Light" still passes, and an unselected "Front door" passes because
        /// of the name match.
        /// </summary>
        private bool FilterFunctions(FunctionViewModel functionViewModel, string filterText)
        {
            if (Functions.FilteredCollection!.Any(function => function.Function.Id == functionViewModel.Function.Id && function.IsSelected))
            {
                functionViewModel.IsSelected = true;
            }
            else
            {
                functionViewModel.IsSelected = false;
            }
            // The name check is culture-aware substring matching against the filter text.
            return functionViewModel.IsSelected || functionViewModel.Function.Name.ContainsSubstringCultureAware(filterText);
        }
        /// <summary>
        /// Reads only FilteredCollection, which is enough because FilterFunctions always keeps
        /// selected entries visible.
        /// </summary>
        private async Task DoneAsync()
        {
            var parameters = new NavigationParameters
            {
                { "AssignedFunctions", Functions.FilteredCollection.Where(function => function.IsSelected).ToList() }
            };

            await NavigationService.GoBackAsync(parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Returns an empty AssignedFunctions list, so the previous page receives a parameter but
        /// nothing new to assign.
        /// </summary>
        private async Task NavigateBackAsync()
        {
            var parameters = new NavigationParameters
            {
                { "AssignedFunctions", new List<FunctionViewModel>() }
            };
            await NavigationService.GoBackAsync(parameters).ConfigureAwait(true);
        }
        #endregion
    }
}
