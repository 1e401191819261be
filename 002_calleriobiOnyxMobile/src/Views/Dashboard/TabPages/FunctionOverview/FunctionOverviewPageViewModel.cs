/*
 * Loads the current user and the current system's function overview and turns each function that
 * has an operation into a card view model for the tab. Every load goes through LoadFunctionsAsync,
 * which four paths call: tab activation, pull-to-refresh, a true "ForceReload" navigation
 * parameter, and a card's RefreshDashboardAction after it has run. Assigning CurrentUser also
 * copies the user into the tab header. Assigning Functions re-raises NoFunctions. Errors end in
 * one of two ways: a ForbiddenException opens the logged-out page, and any other exception is
 * logged and shown as a connection error. The busy state is cleared on the success path and in
 * both error paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Controls.Functions;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.DeviceReset;
using callerio.biOnyx.Mobile.FormsServices.ResetAndDeleteDevice;
using callerio.biOnyx.Mobile.FormsServices.DeviceUpdate;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Mobile.Views.Dashboard.Components;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Relay;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Xamarin.Essentials.Interfaces;

namespace callerio.biOnyx.Mobile.Views.Dashboard.TabPages.FunctionOverview
{
    /// <summary>
    /// View model for the function tab: lists the functions the current user may trigger, each as
    /// a card whose long press runs it.
    /// </summary>
    public class FunctionOverviewPageViewModel : TabViewModel
    {
        private readonly IServiceClientProvider<IFunctionServiceClient> functionClientProvider;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IHapticFeedback hapticFeedback;
        private readonly IDeviceUpdateService deviceUpdateService;
        private readonly IDeviceResetService deviceResetService;
        private readonly INoBackupKeyManager noBackupKeyManager;
        private readonly IStatusCodeAlertService statusCodeAlertService;
        private readonly IDeviceCommunicationFailureService deviceCommunicationFailureService;
        private readonly ILogger<FunctionOverviewPageViewModel> logger;

        private UserDTO currentUser;
        private IList<FunctionViewModel> functions;
        private bool isRefreshing;

        /// <summary>
        /// The client is read from its provider on every access rather than kept in a field.
        /// </summary>
        private IFunctionServiceClient FunctionClient => functionClientProvider.ServiceClient;

        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        public UserDTO CurrentUser
        {
            get => currentUser;
            set
            {
                SetProperty(ref currentUser, value);
                // Keeps the tab header's user in step with the user loaded here, so the header
                // shows the same account as the list.
                TabHeaderViewModel.CurrentUser = CurrentUser;
            }
        }

        public IList<FunctionViewModel> Functions
        {
            get => functions;
            set
            {
                SetProperty(ref functions, value);
                // NoFunctions is computed from Functions and has no setter that could raise its
                // own change, so it is raised here after each assignment.
                RaisePropertyChanged(nameof(NoFunctions));
            }
        }

        /// <summary>
        /// Null before the first load, so the hint shows only after a real, empty load.
        /// </summary>
        public bool NoFunctions => Functions?.Count == 0;

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        public ICommand RefreshCommand { get; }

        public FunctionOverviewPageViewModel(
            IServiceClientProvider<IFunctionServiceClient> functionClientProvider,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IUserInteractionService userInteractionService,
            IHapticFeedback hapticFeedback,
            IDeviceUpdateService deviceUpdateService,
            IDeviceResetService deviceResetService,
            INoBackupKeyManager noBackupKeyManager,
            IStatusCodeAlertService statusCodeAlertService,
            IDeviceCommunicationFailureService deviceCommunicationFailureService,
            TabHeaderComponentViewModel tabHeaderViewModel,
            IBaseServices baseServices,
            IRuntimePlatform runtimePlatform,
            ILogger<FunctionOverviewPageViewModel> logger)
            : base(baseServices, tabHeaderViewModel, runtimePlatform)
        {
            this.functionClientProvider = functionClientProvider ?? throw new ArgumentNullException(nameof(functionClientProvider));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            // These services are stored as given, without the null checks used above, and this
            // class only passes them on to each FunctionViewModel.
            this.hapticFeedback = hapticFeedback;
            this.deviceUpdateService = deviceUpdateService;
            this.deviceResetService = deviceResetService;
            this.noBackupKeyManager = noBackupKeyManager;
            this.statusCodeAlertService = statusCodeAlertService;
            this.deviceCommunicationFailureService = deviceCommunicationFailureService;
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // The refresh spinner is reset only after the load has finished. LoadFunctionsAsync
            // catches the exceptions of its own loads, so a failed load still reaches the reset.
            RefreshCommand = this.CreateCommand(async () =>
            {
                await LoadFunctionsAsync(true).ConfigureAwait(true);
                IsRefreshing = false;
            });
        }

        /// <summary>
        /// Passes false as the refresh flag to both client calls, while the other three load paths
        /// pass true.
        /// </summary>
        public override async void TabActivated()
        {
            base.TabActivated();
            await LoadFunctionsAsync(false).ConfigureAwait(true);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Reloads only when the parameter is present and true; a missing parameter, a false
            // value or null parameters leave the list as it is.
            if (parameters != null && parameters.TryGetValue("ForceReload", out bool forceReload) && forceReload)
            {
                await LoadFunctionsAsync(true).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// The refresh flag is handed unchanged to both client calls. A successful load replaces
        /// the whole card list with a new one.
        /// </summary>
        private async Task LoadFunctionsAsync(bool refresh)
        {
            logger.LogDebug("enter FunctionOverviewPage");

            try
            {
                // The user is loaded before the overview, so a failure here skips the overview
                // load and falls into the catch blocks below.
                CurrentUser = await UserClient.GetCurrentUserAsync(refresh).ConfigureAwait(true);
                var functionOverview = await FunctionClient.GetFunctionOverviewForCurrentSystemAsync(refresh).ConfigureAwait(true);

                // Functions without an operation cannot be triggered, so they get no card. Each
                // card reloads the tab after it ran, since running may change the list.
                Functions = functionOverview
                    .Where(function => function.Operation != RelayOperationEnum.None)
                    .Select(function => new FunctionViewModel(function, FunctionClient, userInteractionService, hapticFeedback,
                        deviceUpdateService, deviceResetService, noBackupKeyManager, statusCodeAlertService, deviceCommunicationFailureService)
                    {
                        RefreshDashboardAction = () => LoadFunctionsAsync(true)
                    })
                    .ToList();

                // The busy state is cleared in the success path and in each catch block, so it
                // ends however the load turns out.
                DeactivateBusyDelayed();
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed();
                // A forbidden response is not shown as an error; the app leaves the tab for the
                // logged-out page instead.
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed();
                logger.LogError(ex, "FunctionOverviewPage catch an exception");
                // Any other failure, including a failure to build the cards, is logged first and
                // then handed to the connection-error handling.
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }
    }
}
