/*
 * Runs the welcome step of onboarding. The continue command names the app state's current location
 * with a translated suggestion, saves it through the location service client, and passes the
 * outcome to the onboarding wizard, which returns the navigation target. A forbidden response
 * sends the user to the logged-out page instead. A shared flag then tells the outer method to skip
 * wizard navigation. Any other failure is logged, shown as a connection error and counted as an
 * unsuccessful save.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.DataAccess.Location;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Models.DTO.Location;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Welcome
{
    public class WelcomePageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<ILocationServiceClient> locationService;
        private readonly IUserInteractionService userInteractionService;
        private readonly IAppStateService appState;
        private readonly IOnboardingWizard onboardingWizard;
        private readonly ILogger<WelcomePageViewModel> logger;
        /// <summary>
        /// Set only when the save call throws ForbiddenException, and cleared at the start of each
        /// continue so a previous run cannot block navigation.
        /// </summary>
        private bool sessionForbidden;

        public ICommand ContinueCommand { get; set; }

        public WelcomePageViewModel(
            IServiceClientProvider<ILocationServiceClient> locationService,
            IUserInteractionService userInteractionService,
            IAppStateService appState,
            IOnboardingWizard onboardingWizard,
            IBaseServices baseServices,
            ILogger<WelcomePageViewModel> logger)
            : base(baseServices)
        {
            this.locationService = locationService ?? throw new ArgumentNullException(nameof(locationService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.appState = appState ?? throw new ArgumentNullException(nameof(appState));
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            ContinueCommand = this.CreateCommand(ContinueAsync);
        }

        private async Task ContinueAsync()
        {
            sessionForbidden = false;
            bool success = await OnSaveLocationAsync().ConfigureAwait(true);
            // The logged-out page has already been opened, so navigating to the wizard's target
            // here would replace it.
            if (sessionForbidden)
            {
                return;
            }
            // Both true and false results go to the wizard, so a failed save still moves on to
            // whatever page the wizard picks for that case.
            var result = onboardingWizard.LocationCreatedAndNamed(success);
            await NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }

        private async Task<bool> OnSaveLocationAsync()
        {
            ActivateBusyDelayed(1000);

            try
            {
                bool success = await CreateAndNameLocationAsync().ConfigureAwait(true);

                // The success path and both catch blocks each clear the busy state with zero delay
                // before returning, navigating or showing an error.
                DeactivateBusyDelayed(0);

                return success;
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed(0);
                sessionForbidden = true;
                await NavigationService.NavigateAsync("UserLoggedOutPage", null).ConfigureAwait(true);
                return false;
            }
            catch (Exception e)
            {
                DeactivateBusyDelayed(0);

                logger.LogError(e.Message);

                await userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
                return false;
            }
        }

        private async Task<bool> CreateAndNameLocationAsync()
        {
            LocationDTO dto = appState.CurrentLocation;
            // Any existing name on the current location is overwritten with the suggestion before
            // saving.
            dto.Name = Translations.LocationNameSuggestion;

            int id = await locationService.ServiceClient.CreateOrUpdateLocationAsync(dto).ConfigureAwait(true);

            // A returned id of 0 counts as failure: an id of 42 yields true, while 0 yields false.
            return id != 0;
        }
    }
}
