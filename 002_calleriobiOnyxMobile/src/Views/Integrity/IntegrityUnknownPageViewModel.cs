/*
 * Backs a page that offers three actions: resume by opening the QR code page, ignore the integrity
 * result and continue to the page the evaluation service names, or sign out to the welcome page.
 * On arrival it fetches a key backup from the cloud and compares it with the locally held backup
 * keys to set HasBackupCode. It then raises a change notification so the view updates. The
 * constructor wires each command to a private async handler through CreateCommand, and all
 * navigation goes through the base class's NavigationService.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Integrity;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Integrity
{
    public class IntegrityUnknownPageViewModel : PageViewModel
    {
        private readonly IAuthenticationService authenticationService;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<IntegrityIssuePageViewModel> logger;
        private readonly IIntegrityEvaluationService integrityEvaluationService;
        private readonly IBackupKeyHandlingService backupKeyHandlingService;
        private bool isUserLoggedIn;

        /// <summary>
        /// A plain auto-property, so assigning it raises no notification; OnNavigatedTo raises one
        /// explicitly after setting it.
        /// </summary>
        public bool HasBackupCode { get; set; }
        public ICommand LogoutCommand { get; set; }
        public ICommand IgnoreCommand { get; set; }
        public ICommand ResumeCommand { get; set; }

        public bool IsUserLoggedInAndConnectedToInternet
        {
            get => isUserLoggedIn;
            set => SetProperty(ref isUserLoggedIn, value);
        }

        public IntegrityUnknownPageViewModel(
            IAuthenticationService authenticationService,
            IUserInteractionService userInteractionService,
            IIntegrityEvaluationService integrityEvaluationService,
            IBaseServices baseServices,
            ILogger<IntegrityIssuePageViewModel> logger,
            IBackupKeyHandlingService backupKeyHandlingService)
            : base(baseServices)
        {
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.integrityEvaluationService = integrityEvaluationService ?? throw new ArgumentNullException(nameof(integrityEvaluationService));
            this.backupKeyHandlingService = backupKeyHandlingService ?? throw new ArgumentNullException(nameof(backupKeyHandlingService));
            // Each command runs one of the private async handlers below.
            LogoutCommand = this.CreateCommand(OnLogoutAsync);
            ResumeCommand = this.CreateCommand(OnResumeAsync);
            IgnoreCommand = this.CreateCommand(OnIgnoreAsync);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // ConfigureAwait(true) keeps the rest of this method on the UI thread,
            // including the later property change notification.
            UserKeyBackupDTO keyBackupDTO = await backupKeyHandlingService.FetchKeyBackupFromCloudAsync().ConfigureAwait(true);

            // When the cloud has no backup, HasBackupCode is left as it was (false on a new
            // instance), but the notification below is still raised.
            if (keyBackupDTO is not null)
            {
                var baseBackupList = await backupKeyHandlingService.GetBackupKeyAsync().ConfigureAwait(true);

                // A non-empty string from the matcher means one of the local backup keys matches
                // the cloud backup; null or empty means none does.
                var matchingIndex = backupKeyHandlingService.GetMatchingBackupKey(baseBackupList, keyBackupDTO);

                if (!string.IsNullOrEmpty(matchingIndex))
                {
                    HasBackupCode = true;
                }
                else
                {
                    HasBackupCode = false;
                }
            }

            RaisePropertyChanged(nameof(HasBackupCode));
        }

        private async Task OnResumeAsync()
        {
            await NavigationService.NavigateAsync("QrCodePage").ConfigureAwait(true);
        }
        private async Task OnIgnoreAsync()
        {
            await integrityEvaluationService.IgnoreIntegrityResultAsync().ConfigureAwait(true);

            // If the service gives no next page, "../" goes back one page; its navigation
            // parameters are passed on as they are.
            string nextPageUrl = integrityEvaluationService.NextPageUrl ?? "../";

            await NavigationService.NavigateAsync(nextPageUrl, integrityEvaluationService.NextPageNavigationParameters).ConfigureAwait(true);
        }

        private async Task OnLogoutAsync()
        {
            // Any exception from signing out or from navigating is logged and shown as an error
            // dialog, and the user stays on this page.
            try
            {
                await authenticationService.SignOutAsync().ConfigureAwait(true);

                // These flags tell the welcome page that the user logged out and that a missing
                // cloud connection should be ignored.
                var navigationParameters = new NavigationParameters
                {
                    { "IgnoreNoCloudConnection", true },
                    { "LoggedOut", true }
                };

                // The leading "/" makes this an absolute navigation, so the welcome page replaces
                // the whole navigation stack.
                await NavigationService.NavigateAsync("/UserWelcomePage", navigationParameters).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to Log Out");
                await userInteractionService
                    .DisplayErrorAsync(Translations.LogOutErrorTitle, Translations.LogOutErrorMessage, ex)
                    .ConfigureAwait(true);
            }
        }
    }
}
