/*
 * Hosts the dashboard tabs and trims them to what the app state and the current user allow. Each
 * time the page appears, it checks the onboarding mode. In BionyxMode it fetches the current user
 * and removes the function, user and device tabs whose permission groups are missing for the
 * current system; local mode changes nothing. After that, and on every tab switch, a
 * NotificationRefreshEvent is published when the selected page has a binding context. In local
 * mode the back button also tears down the connection and, on Android, closes the app.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Permissions;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Reconnect;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace callerio.biOnyx.Mobile.Views.Dashboard
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardMainPage : TabbedPage
    {
        private readonly IReconnectService reconnectService;
        private readonly IAppStateService appState;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IEventAggregator eventAggregator;
        private readonly IUserInteractionService userInteractionService;
        private readonly ICloseApplication closeApplication;
        private readonly IRuntimePlatform runtimePlatform;
        private readonly ILogger<DashboardMainPage> logger;

        /// <summary>
        /// Evaluated through the provider on every access rather than cached, so each call uses
        /// whatever client the provider holds at that moment.
        /// </summary>
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        public DashboardMainPage(
            IAppStateService appStateService,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IEventAggregator eventAggregator,
            IUserInteractionService userInteractionService,
            IReconnectService reconnectService,
            ICloseApplication closeApplication,
            IRuntimePlatform runtimePlatform,
            ILogger<DashboardMainPage> logger)
        {
            appState = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.reconnectService = reconnectService ?? throw new ArgumentNullException(nameof(reconnectService));
            this.closeApplication = closeApplication ?? throw new ArgumentNullException(nameof(closeApplication));
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Set before the view is built, so shared app state is marked as needing a reconnect
            // whenever this page is constructed.
            appStateService.ReconnectRequired = true;

            InitializeComponent();
        }

        /// <summary>
        /// This is async void because it overrides a void lifecycle hook. The try/catch stops a
        /// failure while fetching the user or removing tabs from escaping the hook, and shows it in
        /// an error dialog instead.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // ConfigureAwait(true) resumes on the captured UI context, which the later
                // Children edits and event publishing run on.
                await AdjustChildTabsAsync().ConfigureAwait(true);

                // Publishes only when the selected tab has a binding context, the same guard that
                // OnCurrentPageChanged applies.
                if (CurrentPage?.BindingContext is not null)
                {
                    eventAggregator.GetEvent<NotificationRefreshEvent>().Publish();
                }

                logger.LogDebug("OnAppearing: Appeared");
            }
            catch (Exception ex)
            {
                await userInteractionService
                    .DisplayErrorAsync(Translations.ProhibitedTitle, Translations.ProhibitedSystemMessage, ex)
                    .ConfigureAwait(true);
            }
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            if (CurrentPage?.BindingContext is not null)
            {
                eventAggregator.GetEvent<NotificationRefreshEvent>().Publish();
            }
        }

        private async Task AdjustChildTabsAsync()
        {
            if (appState.OnboardingMode == SetOnboardingMode.OnboardingMode.BionyxMode)
            {
                await AdjustChildTabsForBionyxModeAsync().ConfigureAwait(true);
            }
            else
            {
                AdjustChildTabsForLocalMode();
            }
        }

        private async Task AdjustChildTabsForBionyxModeAsync()
        {
            var user = await UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);

            // A user viewing their own system keeps every tab, so permission groups are only
            // looked up for another system.
            if (user.OwnSystemId == appState.CurrentSystemId)
            {
                return;
            }

            var allowedPermissionGroups = PermissionHelper.GetTabPermissionsForUser(user, appState.CurrentSystemId);

            // Tabs are only ever removed, never added back, so a removal lasts through later
            // appearances. Removing a tab that is already gone on a repeat call leaves Children
            // unchanged.
            if (!allowedPermissionGroups.Contains(Shared.Models.DTO.User.PermissionGroupEnum.FunctionPush))
            {
                Children.Remove(functionTab);
            }

            if (!allowedPermissionGroups.Contains(Shared.Models.DTO.User.PermissionGroupEnum.AuthorizedUsersLoadedTag))
            {
                Children.Remove(userTab);
            }

            if (!allowedPermissionGroups.Contains(Shared.Models.DTO.User.PermissionGroupEnum.DevicesLoaded))
            {
                Children.Remove(deviceTab);
            }
        }

        private void AdjustChildTabsForLocalMode()
        {
        }

        /// <summary>
        /// Returning false lets Xamarin.Forms carry out its default back handling in every mode;
        /// the cleanup is only started in local mode.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (appState.OnboardingMode == SetOnboardingMode.OnboardingMode.LocalMode)
            {
                // Started without awaiting because this override must return a bool synchronously.
                // SafeFireAndForget handles exceptions from the cleanup so they do not go
                // unobserved.
                DisconnectAndCloseAppAsync().SafeFireAndForget();
            }

            return false;
        }

        private async Task DisconnectAndCloseAppAsync()
        {
            // With ConfigureAwait(false), the code after this await, including CloseApp, may run
            // off the UI thread.
            await reconnectService.CleanupConnectionAsync().ConfigureAwait(false);

            // This is an ordinal, case-sensitive match, so any other platform value gets only the
            // connection cleanup and the app stays open.
            if (runtimePlatform.Platform.Equals("Android", StringComparison.Ordinal))
            {
                closeApplication.CloseApp();
            }
        }
    }
}
