/*
 * Drives a page that checks for a usable backup key and offers two ways out. On arrival it fetches
 * the cloud copy of the key backup, compares it with the local key and exposes the result through
 * HasBackupCode. ResumeCommand moves on to the QR code page. LogoutCommand signs the user out and
 * restarts navigation at the welcome page, showing an error dialog if any step fails.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Integrity
{
    public class IntegrityIssuePageViewModel : PageViewModel
    {
        private readonly IAuthenticationService authenticationService;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<IntegrityIssuePageViewModel> logger;
        private readonly IBackupKeyHandlingService backupKeyHandlingService;

        /// <summary>
        /// Backing field for IsUserLoggedInAndConnectedToInternet, whose setter raises change
        /// notification through SetProperty.
        /// </summary>
        private bool isUserLoggedIn;

        /// <summary>
        /// Plain auto-property, so setting it raises no change notification by itself;
        /// OnNavigatedTo raises it explicitly.
        /// </summary>
        public bool HasBackupCode { get; set; }

        public ICommand LogoutCommand { get; set; }

        public ICommand ResumeCommand { get; set; }

        public bool IsUserLoggedInAndConnectedToInternet
        {
            get => isUserLoggedIn;
            set => SetProperty(ref isUserLoggedIn, value);
        }

        public IntegrityIssuePageViewModel(
            IAuthenticationService authenticationService,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            ILogger<IntegrityIssuePageViewModel> logger,
            IBackupKeyHandlingService backupKeyHandlingService) : base(baseServices)
        {
            // Every dependency is required, so a null argument fails at construction instead of at
            // first use.
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.backupKeyHandlingService = backupKeyHandlingService ?? throw new ArgumentException(null, nameof(backupKeyHandlingService));

            // Each command wraps its async method through CreateCommand.
            LogoutCommand = this.CreateCommand(LogoutAsync);
            ResumeCommand = this.CreateCommand(GoWelcomeAsync);

        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Async void is used because this overrides a void navigation hook, so an exception
            // thrown by either fetch is caught and logged here rather than escaping.
            try
            {
                // When the cloud returns null, HasBackupCode keeps its previous value, but the
                // notification below is still raised.
                var backupKeyDto = await this.backupKeyHandlingService.FetchKeyBackupFromCloudAsync().ConfigureAwait(true);
                if (backupKeyDto != null)
                {
                    // The ConfigureAwait(true) on the cloud fetch keeps everything after it,
                    // including this call and the property-change raise, on the UI thread.
                    var localBackupKey = await this.backupKeyHandlingService.GetBackupKeyAsync().ConfigureAwait(true);
                    // A non-empty matching key sets the flag to true; a null or empty result sets
                    // it to false.
                    var key = this.backupKeyHandlingService.GetMatchingBackupKey(localBackupKey, backupKeyDto);
                    if (!string.IsNullOrEmpty(key))
                        HasBackupCode = true;
                    else
                        HasBackupCode = false;
                }
                // Needed because HasBackupCode has no notifying setter; without it, bound views
                // would not see the new value.
                RaisePropertyChanged(nameof(HasBackupCode));
            }
            catch (Exception x)
            {
                // On failure the flag is left unchanged and no notification is raised.
                this.logger.LogError(x, "Failed to check backup key");
            }
        }

        private async Task GoWelcomeAsync()
        {
            await this.NavigationService.NavigateAsync("QrCodePage").ConfigureAwait(true);
        }
        
        private async Task LogoutAsync()
        {
            try
            {
                // Sign-out runs first; if it throws, navigation is skipped and the error dialog is
                // shown instead.
                await this.authenticationService.SignOutAsync().ConfigureAwait(true);
                var navigationParameters = new NavigationParameters
                    {
                        { "IgnoreNoCloudConnection", true },
                        { "LoggedOut", true },
                    };
                // The leading slash makes this an absolute Prism navigation, which replaces the
                // navigation stack. Both flags are passed as true to the welcome page.
                await this.NavigationService.NavigateAsync("/UserWelcomePage", navigationParameters).ConfigureAwait(true);
            }
            catch (Exception x)
            {
                this.logger.LogError(x, "Failed to Log Out");
                // Failures from both sign-out and navigation reach this dialog, with the exception
                // passed along.
                await this.userInteractionService.DisplayErrorAsync(Translations.LogOutErrorTitle, Translations.LogOutErrorMessage, x).ConfigureAwait(true);
            }
        }


    }
}
