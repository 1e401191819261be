/*
 * Backs the setup choice page, where the user either onboards the current system themself or
 * invites an electrician. On navigation it loads the current user and sets whether they hold the
 * onboarding permission for the current system; the self-onboarding command returns early without
 * that permission, and otherwise starts the onboarding wizard and navigates to the route it
 * returns. The invite path builds an electrician admin step with all default permissions, passes
 * it and the system's first group through the admin wizard, and navigates to its result. Across
 * these handlers a ForbiddenException leads to the logged-out page, and other errors are logged
 * and shown through the interaction service.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Services.Group;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Controls.Permissions;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.Wizard;
using Prism.Navigation;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Models.Helper;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Mobile.Core.Logging;

namespace callerio.biOnyx.Mobile.Views.Onboarding.SetupChoice
{
    public class SetupChoicePageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;

        /// <summary>
        /// Stays false until HandleOnNavigatedToAsync has checked the user's permissions, so
        /// self-onboarding does nothing before the check completes.
        /// </summary>
        private bool isOnboardingAllowed;

        private readonly ILogger<SetupChoicePageViewModel> logger;
        private readonly IAppStateService appState;
        private readonly INewAdminWizard adminWizard;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IServiceClientProvider<IGroupServiceClient> groupClientProvider;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        private readonly IUserInteractionService userInteractionService;


        /// <summary>
        /// Each access reads the provider's current client rather than keeping one from
        /// construction.
        /// </summary>
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        private IGroupServiceClient GroupClient => groupClientProvider.ServiceClient;

        private ISystemServiceClient SystemClient => systemClientProvider.ServiceClient;

        public ICommand UserOnboardingCommand { get; set; }
        public ICommand InviteElectricianCommand { get; set; }
        public ICommand BackCommand { get; set; }

        public bool IsOnboardingAllowed
        {
            get => isOnboardingAllowed;
            set
            {
                SetProperty(ref isOnboardingAllowed, value);
                // UserOnboardingOpacity is computed from the field, so without this notification a
                // binding would keep showing the old opacity.
                RaisePropertyChanged(nameof(UserOnboardingOpacity));
            }
        }

        /// <summary>
        /// Dims the self-onboarding option: allowed gives 1, not allowed gives 0.5.
        /// </summary>
        public double UserOnboardingOpacity => isOnboardingAllowed ? 1 : 0.5;


        public SetupChoicePageViewModel(IServiceClientProvider<IUserServiceClient> userClientProvider, IServiceClientProvider<ISystemServiceClient> systemClientProvider, IServiceClientProvider<IGroupServiceClient> groupClientProvider, IAppStateService appState, IOnboardingWizard onboardingWizard, IUserInteractionService userInteractionService, IBaseServices baseServices, INewAdminWizard adminWizard, ILogger<SetupChoicePageViewModel> logger) : base(baseServices)
        {
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
            this.groupClientProvider = groupClientProvider ?? throw new ArgumentException(null, nameof(groupClientProvider));
            this.appState = appState ?? throw new ArgumentNullException(nameof(appState));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.adminWizard = adminWizard ?? throw new ArgumentException(null, nameof(adminWizard));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            UserOnboardingCommand = this.CreateCommand(OnUserOnboardingAsync);
            InviteElectricianCommand = this.CreateCommand(OnInviteElectricianAsync);
            BackCommand = this.CreateCommand(OnBackAsync);
        }


        /// <summary>
        /// Has to be async void to override the navigation callback; HandleOnNavigatedToAsync
        /// catches its own exceptions, so none escape into the void method.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            await HandleOnNavigatedToAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Checks the user's system roles against the current system for the System group's
        /// OnboardSystemOrUpdate permission. On a ForbiddenException the flag keeps its previous
        /// value and the page navigates away; on any other error it is forced to false.
        /// </summary>
        internal async Task HandleOnNavigatedToAsync()
        {
            try
            {
                var user = await UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);
                IsOnboardingAllowed = PermissionHelper.CheckPermissionForUser(user.SystemRoles, appState.CurrentSystemId, Shared.Models.DTO.User.PermissionGroupEnum.System, Shared.Models.DTO.User.PermissionTypeEnum.OnboardSystemOrUpdate);
            }
            catch (ForbiddenException)
            {
                await NavigationService.NavigateAsync(nameof(SystemChoice.SystemForbidden.UserLoggedOutPage)).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                IsOnboardingAllowed = false;
                logger.LogError(e.Message);
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
            }
        }

        async Task OnBackAsync()
        {
            string nextRoute = await CheckBackNavigationAsync().ConfigureAwait(true);

            // An empty route means CheckBackNavigationAsync failed and already handled the error,
            // so the page stays where it is.
            if(!string.IsNullOrEmpty(nextRoute))
            {
                await NavigationService.NavigateAsync(nextRoute).ConfigureAwait(true);
            }
        }

        async Task OnUserOnboardingAsync()
        {
            // The option is only dimmed and can still be tapped, so this guard is what actually
            // blocks users without the permission.
            if (!IsOnboardingAllowed)
            {
                return;
            }

            var setupChoiceResult = onboardingWizard.StartSetupSelf();

            await NavigationService.NavigateAsync(setupChoiceResult).ConfigureAwait(true);
        }

        /// <summary>
        /// Flattens the default grouping into one enabled, permitted view model per permission;
        /// permissions under the same key share one group view model, so they end up in the same
        /// group when regrouped by PermissionGroup.
        /// </summary>
        public List<IGrouping<PermissionTypeGroupViewModel, PermissionTypeViewModel>> InitializePermissions()
        {
            return DefaultPermissionConstants.DefaultPermissionGrouping
                .SelectMany(permissionGroup =>
                {
                    var groupPermissions = new PermissionTypeGroupViewModel(permissionGroup.Key, null, true);

                    return permissionGroup.Value.Select(permission => new PermissionTypeViewModel(permission, null, isEnabled: true, permitted: true, groupPermissions)).ToList();
                }).GroupBy(permissions => permissions.PermissionGroup).ToList();
        }

        async Task OnInviteElectricianAsync()
        {

            var permissions = InitializePermissions();

            // The electrician invite is valid from now until the same time the next day, for
            // example 10:00 today to 10:00 tomorrow; DateTime.Now is read twice, so the two times
            // can differ slightly.
            var adminResult = new AdminStepResult(Shared.Models.DTO.User.UserRole.Electrician, Converter.ToDTOs(permissions), DateTime.Now, DateTime.Now.AddDays(1));


            // Passed into the group step, marking the flow as a support invite and sending back
            // navigation to the user welcome page.
            var param = new NavigationParameters { { "isSupport", true }, { "BackNavigationPath", "/UserWelcomePage" } };

            WizardNavigationResult result;
            try
            {
                // Groups are loaded before FinishedAddAdmin, so a failed load leaves the admin
                // wizard untouched.
                var groups = await GroupClient.GetGroupOverviewForCurrentSystemAsync().ConfigureAwait(true);

                adminWizard.FinishedAddAdmin(adminResult);

                // Takes the first group of the current system. First throws if the system has no
                // groups, which is handled by the catch below.
                result = adminWizard.FinishedAddGroup(groups.First().Id, param);
            }
            catch (ForbiddenException)
            {
                await NavigationService.NavigateAsync(nameof(SystemChoice.SystemForbidden.UserLoggedOutPage)).ConfigureAwait(true);
                return;
            }
            catch (Exception e)
            {
                logger.LogError(e.Message);
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
                return;
            }

            // Reached only when both wizard steps succeeded; an exception from this navigation is
            // not caught here.
            await NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }

        /// <summary>
        /// Returns an empty route on any failure, which OnBackAsync reads as "do not navigate"; the
        /// forbidden case has already navigated to the logged-out page itself.
        /// </summary>
        async Task<string> CheckBackNavigationAsync()
        {
            string nextRoute = string.Empty;
            try
            {
                // A missing current system becomes Guid.Empty, so it can only match if the user's
                // own system id is also empty.
                var currentSystemId = appState.CurrentSystemId ?? Guid.Empty;
                var user = await UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);
                var ownSystemId = user.OwnSystemId;

                // Because of the short-circuit, the onboarding status is queried only when the
                // user is on their own system. Own system and onboarded leads to the system choice
                // page.
                if (ownSystemId == currentSystemId && await SystemClient.IsOnboardedAsync(currentSystemId).ConfigureAwait(true))
                {
                    nextRoute = nameof(SystemChoice.SystemChoicePage);
                }
                else
                {
                    // Any other case uses an absolute route to the dashboard with the device
                    // overview tab selected.
                    nextRoute = $"/{nameof(Dashboard.DashboardMainPage)}?selectedTab={nameof(Dashboard.TabPages.DeviceOverview.DeviceOverviewPage)}";
                }
            }
            catch (ForbiddenException)
            {
                await NavigationService.NavigateAsync(nameof(SystemChoice.SystemForbidden.UserLoggedOutPage)).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                logger.LogError(e.Message);
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
            }
            return nextRoute;
        }
    }
}
