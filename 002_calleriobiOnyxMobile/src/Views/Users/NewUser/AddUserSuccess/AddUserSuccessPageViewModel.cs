/*
 * View model for the page shown once a new user has been added, offering either to finish or to go
 * on to enroll a fingerprint for that user. Initialize resets the new-user wizard, OnNavigatedTo
 * records which user was added, and the two commands each end by navigating to a
 * WizardNavigationResult. Enrollment only starts when the current system has at least one access
 * point and has devices. Otherwise a dialog explains why, and the wizard is exited instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.AccessPoint;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.AddUserSuccess
{
    public class AddUserSuccessPageViewModel : PageViewModel, IInitialize
    {
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        private readonly INewUserWizard newUserWizard;
        private readonly IAppStateService appStateService;
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider;
        private readonly IServiceClientProvider<IEnrollAccessPropertyWizard> enrollAccessPropertyWizardProvider;
        /// <summary>
        /// Set only from the "SelectedUserId" navigation parameter. If that key never arrives, this
        /// keeps its default value and enrollment runs for that value.
        /// </summary>
        private Guid selectedUserId;
        
        /// <summary>
        /// Both properties read the provider's ServiceClient on every access instead of caching it
        /// in a field.
        /// </summary>
        private ISystemServiceClient SystemClient => systemClientProvider.ServiceClient;
        private IEnrollAccessPropertyWizard EnrollAccessPropertyWizard => enrollAccessPropertyWizardProvider.ServiceClient;
        
        public ICommand DoneCommand { get; }
        public ICommand EnrollAccessPropertyCommand { get; }

        public AddUserSuccessPageViewModel(IServiceClientProvider<ISystemServiceClient> systemClientProvider,
            INewUserWizard newUserWizard, IAppStateService appStateService, IUserInteractionService userInteractionService,
            IServiceClientProvider<IAccessPointServiceClient> accessPointClientProvider,
            IServiceClientProvider<IEnrollAccessPropertyWizard> enrollAccessPropertyWizardProvider,
            IBaseServices baseServices)
            : base(baseServices)
        {
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
            this.newUserWizard = newUserWizard ?? throw new ArgumentNullException(nameof(newUserWizard));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.accessPointClientProvider = accessPointClientProvider ?? throw new ArgumentNullException(nameof(accessPointClientProvider));
            this.enrollAccessPropertyWizardProvider = enrollAccessPropertyWizardProvider ?? throw new ArgumentNullException(nameof(enrollAccessPropertyWizardProvider));

            DoneCommand = this.CreateCommand(OnDoneAsync);
            EnrollAccessPropertyCommand = this.CreateCommand(EnrollAccessPropertyAsync);
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Prism calls Initialize before OnNavigatedTo, so the wizard is reset as soon as the
            // page is set up. This happens before either command can run.
            newUserWizard.Reset();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The direct cast throws if the parameter holds something other than a Guid. A missing
            // key leaves the earlier value in place.
            if (parameters != null && parameters.ContainsKey("SelectedUserId"))
                selectedUserId = (Guid)parameters["SelectedUserId"];
        }

        private async Task OnDoneAsync()
        {
            var navigationResult = newUserWizard.ExitNewUser();
            // ConfigureAwait(true) resumes on the captured context, so navigation continues on the
            // UI thread.
            await NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
        }

        private async Task EnrollAccessPropertyAsync()
        {
            // Both lookups run one after the other before any branch is chosen, so the device
            // query is made even when there are no access points.
            var Accesspoints= await accessPointClientProvider.ServiceClient.GetAccessPointOverviewForCurrentSystemAsync().ConfigureAwait(true);
            WizardNavigationResult result;
            // CurrentSystemId.Value assumes a current system is set. Without one, reading Value
            // fails before any dialog is shown.
            var hasDevices = await SystemClient.HasDevicesAsync(appStateService.CurrentSystemId.Value).ConfigureAwait(true);
            // Access points are checked first. With no access points and no devices, only the
            // access-point dialog appears.
            if(!Accesspoints.Any())
            {
                await userInteractionService.DisplayDialogAsync(Translations.AccessPointNecessaryForEnrollmentTitle, Translations.AccessPointNecessaryForEnrollmentText, Translations.Cancel).ConfigureAwait(true);
                result = newUserWizard.ExitNewUser();
            }
            else if (!hasDevices)
            {
                await userInteractionService.DisplayDialogAsync(Translations.AccessPropertyCannotBeEnrolledTitle, Translations.AccessPropertyCannotBeEnrolledMessage, Translations.Cancel).ConfigureAwait(true);
                result = newUserWizard.ExitNewUser();
            } 
            else
            {
                // Marks the user as new, returns to user details after enrollment, skips function
                // assignment and preselects the right index finger.
                var enrollmentData = new FingerEnrollmentData(selectedUserId, isNewUser: true, returnToUserDetails: true, assignFunction: false, fid: FingerIdentifier.RightIndex);
                result = await EnrollAccessPropertyWizard.StartEnrollNewAccessPropertyAsync(enrollmentData).ConfigureAwait(true);
            }
            // All three branches meet here, so exactly one navigation happens per command
            // invocation.
            await NavigationService.NavigateAsync(result).ConfigureAwait(true);
        }
    }
}
