/*
 * Backs a page that shows the signed-in user's email address and polls the user service until the
 * account's PendingConfirmation value differs from Confirmed, then navigates to the page that the
 * startup service picks. Arriving on the page loads the user once. If the page is still shown
 * after that, it subscribes to the app's Resume and Sleep events and starts the polling loop.
 * Leaving the page unsubscribes and stops the loop. The loop, the lifecycle handlers and
 * navigation share runMonitor and monitorGeneration. Commands resend the confirmation email and
 * sign out, and their failures are logged and shown to the user.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Integrity;
using callerio.biOnyx.Mobile.FormsServices.Startup;
using Microsoft.Extensions.Logging;
using Prism.AppModel;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.ConfirmEmail
{
    public class ConfirmEmailPageViewModel : PageViewModel, IApplicationLifecycleAware
    {
        #region Constants
        /// <summary>
        /// Normal wait between polling passes. After a failed pass the loop waits 2 × 10 plus 10,
        /// which is 30 seconds, before it polls again.
        /// </summary>
        private const int pollingDelaySeconds = 10;
        #endregion //Constants

        #region Fields
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IAuthenticationService authenticationService;
        private readonly Core.AppLifecycle.IAppLifecycleEvents appLifecycleEvents;
        private readonly ApplicationStartupService applicationStartupService;
        private readonly IIntegrityEvaluationService integrityEvaluationService;

        private readonly ILogger<ConfirmEmailPageViewModel> logger;

        /// <summary>
        /// Read by the loop before each pass. It is cleared on Sleep, on navigating away, or just
        /// before the loop redirects.
        /// </summary>
        private bool runMonitor = false;
        /// <summary>
        /// Each StartMonitoringAsync call increments this and keeps its own copy, and a loop
        /// continues only while the two match. Example: loop A takes 1, then a Resume starts loop B
        /// with 2. When A finishes its delay it sees 1 ≠ 2 and exits, so only one loop keeps
        /// polling.
        /// </summary>
        private int monitorGeneration;
        /// <summary>
        /// Lets OnNavigatedTo detect that OnNavigatedFrom ran during its awaited load, so handlers
        /// are not registered for a page that has already been left.
        /// </summary>
        private bool isNavigatedTo;
        #endregion //Fields

        #region Constructor
        public ConfirmEmailPageViewModel(IServiceClientProvider<IUserServiceClient> userClientProvider,
            IAuthenticationService authenticationService,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            Core.AppLifecycle.IAppLifecycleEvents appLifecycleEvents,
            ApplicationStartupService applicationStartupService,
            IIntegrityEvaluationService integrityEvaluationService,
            ILogger<ConfirmEmailPageViewModel> logger)
            : base(baseServices)
        {
            this.userClientProvider = userClientProvider
                ?? throw new ArgumentNullException(nameof(userClientProvider));

            this.userInteractionService = userInteractionService
                ?? throw new ArgumentNullException(nameof(userInteractionService));

            this.authenticationService = authenticationService
                ?? throw new ArgumentNullException(nameof(authenticationService));

            this.appLifecycleEvents = appLifecycleEvents
                ?? throw new ArgumentNullException(nameof(appLifecycleEvents));

            this.applicationStartupService = applicationStartupService
                ?? throw new ArgumentNullException(nameof(applicationStartupService));

            this.integrityEvaluationService = integrityEvaluationService
                ?? throw new ArgumentNullException(nameof(integrityEvaluationService));
            this.logger = logger
                ?? throw new ArgumentNullException(nameof(logger));

            this.ResendConfirmEmailCommand = this.CreateCommand(this.OnResendConfirmEmailAsync);
            this.LogOutCommand = this.CreateCommand(this.OnLogOutAsync);
        }
        #endregion //Constructor

        #region Methods
        /// <summary>
        /// Each call adds the handlers again, so calls must stay paired with UnRegisterLiveCycle to
        /// avoid duplicate subscriptions.
        /// </summary>
        private void RegisterLiveCycle()
        {
            this.runMonitor = true;
            this.appLifecycleEvents.Resume += this.OnAppResume;
            this.appLifecycleEvents.Sleep += this.OnAppSleep;

            // Fire-and-forget on the calling thread. Failures inside a pass are caught by the loop
            // itself.
            _ = this.StartMonitoringAsync();
        }

        private void UnRegisterLiveCycle()
        {
            // This does not cancel a request or delay already in progress. A running loop ends at
            // its next condition check.
            this.runMonitor = false;
            this.appLifecycleEvents.Resume -= this.OnAppResume;
            this.appLifecycleEvents.Sleep -= this.OnAppSleep;
        }

        private void OnAppSleep(object sender, System.EventArgs e)
        {
            // Sleep only stops polling. OnAppResume restarts it under a new generation.
            this.runMonitor = false;
        }

        private void OnAppResume(object sender, System.EventArgs e)
        {
            this.runMonitor = true;

            _ = this.StartMonitoringAsync();
        }

        public async override void OnNavigatedTo(Prism.Navigation.INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            this.isNavigatedTo = true;

            // Registration waits until the first load finishes, so the loop does not start while
            // that load may still be navigating away.
            await this.HandleOnNavigatedToAsync().ConfigureAwait(true);

            // Checked again because the user may have navigated away while the load was awaited.
            if (this.isNavigatedTo)
            {
                this.RegisterLiveCycle();
            }
        }

        public override void OnNavigatedFrom(Prism.Navigation.INavigationParameters parameters)
        {
            this.isNavigatedTo = false;
            this.UnRegisterLiveCycle();
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Fetches the user with GetCurrentUserAsync(true) and formats the email into the
        /// translated text. When PendingConfirmation is anything but Confirmed, it sets
        /// EmailWasConfirmed and navigates to the URL from HandleDefaultSystemAsync. Unlike the
        /// loop, it skips the integrity check and leaves runMonitor as it is. Any failure is logged
        /// and shown as the generic user data error.
        /// </summary>
        internal async Task HandleOnNavigatedToAsync()
        {
            try
            {
                var user = await this.UserClient.GetCurrentUserAsync(true).ConfigureAwait(true);

                this.EmailInfoText = string.Format(Translations.ConfirmEmailText, user.Email);
                // EmailInfoText is an auto-property with no notification, so the change is raised
                // here explicitly.
                this.RaisePropertyChanged(nameof(this.EmailInfoText));

                if (user.PendingConfirmation != callerio.biOnyx.Shared.Models.DTO.User.EmailConfirmationTypeEnum.Confirmed)
                {
                    this.applicationStartupService.EmailWasConfirmed = true;
                    var nextPageUrl = await this.applicationStartupService.HandleDefaultSystemAsync(user, checkForPendingInvitations: true).ConfigureAwait(true);

                    await this.NavigationService.NavigateAsync(nextPageUrl, parameters: null).ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Failed to confirm email");
                await this.userInteractionService.DisplayErrorAsync(Translations.UserDataErrorTitle, Translations.UserDataError).ConfigureAwait(true);
            }
        }

        private async Task OnResendConfirmEmailAsync()
        {
            try
            {
                // Sends only the two-letter language code, for example "en" for en-US, to the
                // service.
                var culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                await this.UserClient.ResendEmailChangeEmailAsync(culture).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Failed to resend email confirmation");
                await this.userInteractionService.DisplayErrorAsync(Translations.SendEmailErrorTitle, Translations.ResendingOnboardingConfirmEmailFailed).ConfigureAwait(true);
            }
        }

        private async Task OnLogOutAsync()
        {
            try
            {
                await this.authenticationService.SignOutAsync().ConfigureAwait(true);
                // The leading slash makes Prism navigate absolutely, replacing the navigation
                // stack instead of pushing onto it.
                await this.NavigationService.NavigateAsync("/UserWelcomePage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Failed to sign out user");
                await this.userInteractionService.DisplayErrorAsync(Translations.UserDataErrorTitle, Translations.UserDataError).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Runs the same load as navigation when the app resumes. Errors are caught inside
        /// HandleOnNavigatedToAsync, so this async void method does not throw.
        /// </summary>
        public async void OnResume()
        {
            await this.HandleOnNavigatedToAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Polls every interval while runMonitor is set and this call's generation is still
        /// current. Once PendingConfirmation differs from Confirmed, it asks the startup service
        /// for the next page, checks device integrity, stops the loop and navigates. A failed pass
        /// is logged and waits longer before retrying, so the loop keeps running after errors.
        /// </summary>
        internal async Task StartMonitoringAsync()
        {
            var interval = TimeSpan.FromSeconds(pollingDelaySeconds);
            var generation = ++this.monitorGeneration;

            while (this.runMonitor && generation == this.monitorGeneration)
            {
                try
                {
                    var user = await this.UserClient.GetCurrentUserAsync(true).ConfigureAwait(true);

                    if (user.PendingConfirmation != callerio.biOnyx.Shared.Models.DTO.User.EmailConfirmationTypeEnum.Confirmed)
                    {
                        this.applicationStartupService.EmailWasConfirmed = true;
                        var nextPageUrl = await this.applicationStartupService.HandleDefaultSystemAsync(user, true).ConfigureAwait(true);

                        // When the backend reports that integrity does not hold, the intended page
                        // is stored on the integrity service and the warning page is shown
                        // instead.
                        if (!await this.integrityEvaluationService.GetIntegrityFromBackendAsync().ConfigureAwait(true))
                        {
                            this.logger.LogError("device does not meet integrity policy.");

                            this.integrityEvaluationService.NextPageUrl = nextPageUrl;
                            nextPageUrl = this.integrityEvaluationService.GetIntegrityWarningPagePath();
                        }

                        // Cleared before navigating so this loop stops after the current pass
                        // whether or not OnNavigatedFrom runs.
                        this.runMonitor = false;

                        await this.NavigationService.NavigateAsync(nextPageUrl, parameters: null).ConfigureAwait(true);
                    }
                }
                catch (Exception ex)
                {
                    this.logger.LogError(ex, "Error at StartDeviceStatusMonitoring");

                    // This extra delay adds to the normal one at the end of the pass.
                    await Task.Delay(2 * interval).ConfigureAwait(true);
                }

                await Task.Delay(interval).ConfigureAwait(true);
            }
        }

        public void OnSleep()
        {
        }
        #endregion //Methods

        #region Properties
        public ICommand ResendConfirmEmailCommand { get; }

        public ICommand LogOutCommand { get; }

        /// <summary>
        /// Read from the provider on each access rather than cached in a field.
        /// </summary>
        private IUserServiceClient UserClient => this.userClientProvider.ServiceClient;
        /// <summary>
        /// The public setter raises no change notification, so code that assigns it must raise one
        /// itself.
        /// </summary>
        public string EmailInfoText { get; set; }
        #endregion //Properties
    }
}
