/*
 * Drives the onboarding step where the user names the current location or keeps a suggested
 * default name. The Location text starts empty, and while it is blank the translated suggestion is
 * used instead of the typed name. Saving writes the chosen name onto the app state's current
 * location and sends it to the location service client. The onboarding wizard then picks the next
 * page from whether the service returned a non-zero result. A forbidden response leads to the
 * logged-out page, and any other failure is logged and shown as a connection error.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.DataAccess.Location;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Models.DTO.Location;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Onboarding.NameLocation
{
    public class NameLocationPageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<ILocationServiceClient> locationService;
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IUserInteractionService userInteractionService;
        private readonly IAppStateService appState;
        private readonly ILogger<NameLocationPageViewModel> logger;

        private string location;


        #region Public Properties

        /// <summary>
        /// True for null, empty or whitespace-only text such as "   ", in which case the suggested
        /// name is what gets saved and validated.
        /// </summary>
        public bool IsDefaultName
        {
            get
            {
                return string.IsNullOrWhiteSpace(location);
            }
        }

        public string Location
        {
            get { return location; }
            set
            {
                SetProperty(ref location, value);
                // IsDefaultName has no backing field of its own, so its change notice is raised
                // here to keep bindings on it in step with the text.
                RaisePropertyChanged(nameof(IsDefaultName));
            }
        }

        #endregion Public Properties

        #region Commands

        public ICommand SaveLocationCommand { get; set; }

        public ICommand ToggleDefaultNameCommand { get; set; }

        public ICommand BackCommand { get; set; }

        #endregion Commands

        #region Private Properties

        private ILocationServiceClient LocationClient
        {
            get
            {
                return locationService.ServiceClient;
            }
        }

        #endregion Private Properties

        #region Constructors

        public NameLocationPageViewModel(
            IServiceClientProvider<ILocationServiceClient> locationService,
            IOnboardingWizard onboardingWizard,
            IUserInteractionService userInteractionService,
            IAppStateService appStateService,
            IBaseServices baseServices,
            ILogger<NameLocationPageViewModel> logger) : base(baseServices)
        {
            this.locationService = locationService ?? throw new ArgumentNullException(nameof(locationService));
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            appState = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Starting empty puts the page into the default-name state until the user types
            // something.
            Location = string.Empty;

            // ObservesProperty makes the command re-query CanSave after every Location change, so
            // saving is enabled or disabled as the text is edited.
            SaveLocationCommand = CreateCommand(OnSaveLocationAsync, CanSave)
                .ObservesProperty(() => Location);

            ToggleDefaultNameCommand = CreateCommand<object>(OnToggleDefaultName);

            BackCommand = CreateCommand(GoBackAsync);
        }

        #endregion Constructors

        #region Command Functions

        private async Task GoBackAsync()
        {
            await NavigationService.GoBackAsync().ConfigureAwait(true);
        }

        private void OnToggleDefaultName(object commandParameter)
        {
            // Clearing the text is what selects the default name again; the command parameter is
            // ignored.
            Location = string.Empty;
        }

        private async Task OnSaveLocationAsync()
        {
            // The busy state is turned off again on each path below, after navigation succeeds or
            // before the error handling runs.
            ActivateBusyDelayed(1000);

            try
            {
                bool success = await CreateAndNameLocationAsync().ConfigureAwait(true);

                WizardNavigationResult navResult = onboardingWizard.LocationCreatedAndNamed(success);

                await NavigationService.NavigateAsync(navResult).ConfigureAwait(true);
                DeactivateBusyDelayed(0);
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed(0);
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed(0);
                logger.LogError(ex.Message);
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        #endregion Command Functions

        #region Functions

        private async Task<bool> CreateAndNameLocationAsync()
        {
            LocationDTO location = appState.CurrentLocation;
            // Blank text means the translated suggestion is sent, so the stored name is never
            // empty because of an untouched field.
            location.Name = IsDefaultName ? Translations.LocationNameSuggestion : Location;

            int createOrUpdate = await LocationClient.CreateOrUpdateLocationAsync(location).ConfigureAwait(true);

            // Any non-zero result counts as success; 0 gives false, which is passed to the
            // wizard's LocationCreatedAndNamed(false).
            return createOrUpdate != 0;
        }

        #endregion Functions

        #region Validation

        private bool CanSave()
        {
            // In default mode the suggestion, not the empty text, is checked, which matches the
            // name that CreateAndNameLocationAsync will send.
            if (IsDefaultName)
            {
                return DisplayNameValidator.IsValid(Translations.LocationNameSuggestion);
            }

            return DisplayNameValidator.IsValid(Location);
        }

        #endregion Validation
    }
}
