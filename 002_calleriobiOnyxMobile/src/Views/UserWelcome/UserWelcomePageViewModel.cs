/*
 * Runs the welcome screen's sign-in flow. On each arrival it drops a connected local-mode device
 * unless a migration is flagged. It then runs a login, sign-up or combined flow requested through
 * navigation parameters, or tries a silent sign-in from cached accounts, or goes to the welcome
 * page. Every successful authentication goes through HandleStartupAsync, which runs the startup
 * service with retries, reacts to its result code, checks integrity with the backend and navigates
 * to the page the result names. Failures end on the no-connection page, on a sign-out with an
 * error dialog, or on the page held in signInFailedPage.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.DataAccess.Polly;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Security.ClientSecret;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Integrity;
using callerio.biOnyx.Mobile.FormsServices.Startup;
using callerio.biOnyx.Mobile.Helper;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using Polly;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.UserWelcome
{
    public class UserWelcomePageViewModel : PageViewModel
    {
        private readonly IAuthenticationService authenticationService;
        private readonly ApplicationStartupService applicationStartupService;
        private readonly IUserInteractionService userInteractionService;
        private readonly IRuntimePlatform runtimePlatform;
        private readonly IClientSecretHandlingService clientSecretHandlingService;
        private readonly IIntegrityEvaluationService integrityEvaluationService;
        private readonly ILogger<UserWelcomePageViewModel> logger;
        /// <summary>
        /// Target of OnLoginCanceledOrFailedAsync. It defaults to "ChooseModePage" and is replaced
        /// by a non-empty "SignInFailedPage" navigation parameter in HandleSignInSignUpAsync, after
        /// which the new value stays for later failures on this instance.
        /// </summary>
        private string signInFailedPage = "ChooseModePage";

        private bool isFieldtest;
        public string ApplicationVersionInfo { get; }
        public ICommand LoginCommand { get; set; }
        public ICommand SignUpCommand { get; set; }
        public ICommand SignUpSignInCommand { get; set; }
        public bool IsFieldtest
        {
            get => isFieldtest;
            set => SetProperty<bool>(ref isFieldtest, value);
        }

        public UserWelcomePageViewModel(IAuthenticationService authenticationService,
            ApplicationStartupService applicationStartupService,
            IApplicationInfo appInfo,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            IRuntimePlatform runtimePlatform,
            IClientSecretHandlingService clientSecretHandlingService,
            IIntegrityEvaluationService integrityEvaluationService,
            ILogger<UserWelcomePageViewModel> logger) : base(baseServices)
        {
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.applicationStartupService = applicationStartupService ?? throw new ArgumentNullException(nameof(applicationStartupService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
            this.clientSecretHandlingService = clientSecretHandlingService ?? throw new ArgumentNullException(nameof(clientSecretHandlingService));
            this.integrityEvaluationService = integrityEvaluationService ?? throw new ArgumentNullException(nameof(integrityEvaluationService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // appInfo gets no null check of its own here; GetAppVersionInfo throws
            // ArgumentNullException for it. Example: version "1.2" and build "45" give "callerio
            // bionyx app 1.2 45".
            ApplicationVersionInfo = GetAppVersionInfo(appInfo);

            // The page starts in the busy state before any navigation logic has run.
            IsBusy = true;

            // LoginCommand wraps OnLoginAsync in a lambda so both optional flags keep their false
            // defaults; the other two handlers take no arguments and are passed directly.
            LoginCommand = CreateCommand(() => OnLoginAsync());
            SignUpCommand = CreateCommand(OnSignUpAsync);
            SignUpSignInCommand = CreateCommand(OnSignUpSignInAsync);

            this.integrityEvaluationService = integrityEvaluationService;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // In local mode, a device connection still open on arrival here is dropped, unless the
            // app state flags a migration, in which case the connection is kept.
            if (IsLocalMode && BaseServices.appStateService.CurrentDeviceConnection != null && BaseServices.appStateService.CurrentDeviceConnection.IsConnected)
            {
                if (!BaseServices.appStateService.Migrate)
                {
                    BaseServices.KnownConnectedDevicesClient.RemoveDefaultDevice();
                    // The connection is disconnected while the reference is still held, then
                    // nulled, and the stored system id and location are cleared last.
                    await BaseServices.appStateService.CurrentDeviceConnection.DisconnectAsync().ConfigureAwait(true);
                    BaseServices.appStateService.CurrentDeviceConnection = null;
                    BaseServices.appStateService.ClearSystemIdAndLocation();
                }
            }

            // Explicit-flow branch: taken on back navigation when no "AutomaticLogin" parameter is
            // present, or whenever "StartComfortMode" is true. Example: a back navigation carrying
            // AutomaticLogin=false fails the first test because the key exists, so it takes the
            // cached sign-in branch unless StartComfortMode is set.
            if ((parameters.IsNavigationModeBack() && !parameters.TryGetValue("AutomaticLogin", out bool automaticLogin) && !automaticLogin) ||
                (parameters.TryGetValue("StartComfortMode", out bool startComfortMode) && startComfortMode))
            {
                IsBusy = true;
                try
                {
                    // True means a login, sign-up or combined flow ran and did its own navigation,
                    // so nothing more happens here; false means no flow flag was set.
                    if (await HandleSignInSignUpAsync(parameters).ConfigureAwait(true))
                    {
                        return;
                    }
                }
                finally
                {
                    // IsBusy is reset even when a flow throws, and before the welcome-page
                    // navigation below.
                    IsBusy = false;
                }

                await NavigateToWelcomePageAsync().ConfigureAwait(true);
            }
            else
            {
                // Without cached accounts there is nothing to sign in silently, so the user goes
                // straight to the welcome page.
                var hasAccounts = await authenticationService.HasAccountsAsync().ConfigureAwait(true);
                if (hasAccounts)
                {
                    await HandleOnNavigatedToAsync(hasAccounts, parameters).ConfigureAwait(true);
                }
                else
                {
                    await NavigateToWelcomePageAsync().ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Unless the "IgnoreNoCloudConnection" parameter is true, an offline device goes to the
        /// no-connection page and no sign-in is tried. Otherwise the "AutomaticLogin" parameter,
        /// false when absent, becomes the forceDirectLogin flag for SignInFromCacheAsync. The
        /// delayed busy indicator is started with 1000 and always stopped in the finally block.
        /// </summary>
        internal async Task HandleOnNavigatedToAsync(bool hasAccounts, INavigationParameters parameters)
        {
            if (!RetrieveIgnoreNoCloudConnectionFromParameters(parameters) && !runtimePlatform.IsConnectedToInternet())
            {
                await NavigationService.NavigateAsync("NoCloudConnectionPage").ConfigureAwait(true);
                return;
            }

            ActivateBusyDelayed(1000);
            try
            {
                parameters.TryGetValue("AutomaticLogin", out bool automaticLogin);

                if (hasAccounts)
                {
                    await SignInFromCacheAsync(automaticLogin).ConfigureAwait(true);
                }
            }
            finally
            {
                DeactivateBusyDelayed();
            }
        }


        /// <summary>
        /// Signs out first, so a requested flow starts without the cached session. It then reads
        /// the flow flags, with missing keys read as false, and runs only the first one set, in the
        /// order login, sign-up, combined. Example: DoSignUp and DoSusi both true runs only
        /// OnSignUpAsync and returns true.
        /// </summary>
        internal async Task<bool> HandleSignInSignUpAsync(INavigationParameters parameters)
        {
            await authenticationService.SignOutAsync().ConfigureAwait(true);

            parameters.TryGetValue("DoLogin", out bool doLogin);
            parameters.TryGetValue("DoSignUp", out bool doSignUp);
            parameters.TryGetValue("DoSusi", out bool doSusi);
            parameters.TryGetValue("SignInFailedPage", out string failedPage);
            if (!string.IsNullOrEmpty(failedPage))
            {
                signInFailedPage = failedPage;
            }

            if (doLogin)
            {
                await OnLoginAsync().ConfigureAwait(true);
                return true;
            }
            if (doSignUp)
            {
                await OnSignUpAsync().ConfigureAwait(true);
                return true;
            }
            if (doSusi)
            {
                await OnSignUpSignInAsync().ConfigureAwait(true);
                return true;
            }

            return false;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Tries the silent sign-in up to three times, pausing one second after every unsuccessful
        /// attempt, including the last, so three failures take about three seconds. The final
        /// result, whatever it is, goes to HandleAuthenticationResultEnumAsync.
        /// </summary>
        private async Task SignInFromCacheAsync(bool forceDirectLogin)
        {
            // None is only the starting value; the loop always runs at least once and overwrites
            // it.
            AuthenticationResultEnum isLoggedIn = AuthenticationResultEnum.None;
            const int maxRetry = 3;
            for (var retry = 0; retry < maxRetry; retry++)
            {
                isLoggedIn = await authenticationService.TrySignInFromCacheAsync().ConfigureAwait(true);
                if(isLoggedIn == AuthenticationResultEnum.Success)
                {
                    break;
                }

                await Task.Delay(1000).ConfigureAwait(true);
            }

            await HandleAuthenticationResultEnumAsync(isLoggedIn, forceDirectLogin).ConfigureAwait(true);
        }

        /// <summary>
        /// NoCloudConnection goes to the no-connection page. Success continues to startup after a
        /// fresh internet check. Every other result is treated as not signed in and handled by
        /// HandleDeepLinkStartupLogoutAsync.
        /// </summary>
        private async Task HandleAuthenticationResultEnumAsync(AuthenticationResultEnum isLoggedIn, bool forceDirectLogin)
        {
            if (isLoggedIn == AuthenticationResultEnum.NoCloudConnection)
            {
                await NavigationService.NavigateAsync("NoCloudConnectionPage").ConfigureAwait(true);
            }
            else if (isLoggedIn == AuthenticationResultEnum.Success)
            {
                if (!runtimePlatform.IsConnectedToInternet())
                {
                    await NavigationService.NavigateAsync("NoCloudConnectionPage").ConfigureAwait(true);
                }
                else
                {
                    try
                    {
                        await HandleStartupAsync(forceDirectLogin: forceDirectLogin).ConfigureAwait(true);
                    }
                    catch (ForbiddenException)
                    {
                        DeactivateBusyDelayed();
                        await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
                    }
                    catch (Exception ex)
                    {
                        // Other exceptions stop the busy indicator before the error dialog, then
                        // navigate to signInFailedPage.
                        DeactivateBusyDelayed();
                        await userInteractionService.DisplayErrorAsync(
                        Translations.DataAccessErrorTitle,
                        Translations.DataAccessErrorMessage,
                        ex).ConfigureAwait(true);
                        await OnLoginCanceledOrFailedAsync().ConfigureAwait(true);
                    }
                }
            }
            else
            {
                await HandleDeepLinkStartupLogoutAsync().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Reports a failed onboarding deep link before returning to the welcome page. A non-empty
        /// invitation id takes precedence and shows the invitation-failed texts. Otherwise a
        /// non-empty email-confirmation link shows the confirmation-failed texts and passes
        /// CancelInsteadOfSignUp. With neither, only the welcome navigation happens.
        /// </summary>
        private async Task HandleDeepLinkStartupLogoutAsync()
        {
            if (applicationStartupService.OnboardingInvitationId != Guid.Empty)
            {
                NavigationParameters navigationParameters = new NavigationParameters
                {
                    { "NotLoggedInTitle", Translations.EmailInvitationFailedTitle },
                    { "NotLoggedInMessage", Translations.EmailInvitationFailedMessage }
                };
                await NavigationService.NavigateAsync("NotLoggedInPage", navigationParameters).ConfigureAwait(true);
            }
            else if (!string.IsNullOrEmpty(applicationStartupService.OnboardingSendGridLink))
            {
                NavigationParameters navigationParameters = new NavigationParameters
                {
                    { "NotLoggedInTitle", Translations.EmailConfirmationFailedTitle },
                    { "NotLoggedInMessage", Translations.EmailConfirmationFailedMessage },
                    { "CancelInsteadOfSignUp", true }
                };
                await NavigationService.NavigateAsync("NotLoggedInPage", navigationParameters).ConfigureAwait(true);
            }

            // Runs in every case, including after NotLoggedInPage was shown; the leading slash
            // makes it an absolute Prism navigation.
            await NavigateToWelcomePageAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// A missing "IgnoreNoCloudConnection" key counts as false, so the offline check stays
        /// active by default.
        /// </summary>
        private bool RetrieveIgnoreNoCloudConnectionFromParameters(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("IgnoreNoCloudConnection", out bool ignoreNoCloudConnection))
            {
                return ignoreNoCloudConnection;
            }

            return false;
        }

        private string GetAppVersionInfo(IApplicationInfo appInfo)
        {
            if (appInfo == null) throw new ArgumentNullException(nameof(appInfo));
            return $"callerio bionyx app {appInfo.VersionString} {appInfo.BuildVersion}";
        }

        /// <summary>
        /// Interactive sign-in. Offline, it calls HandleExceptionAndLogOutAsync with no exception,
        /// which navigates to the no-connection page. On Success, startup runs with the passed
        /// flags; any other result causes no navigation here, and only the busy indicator stops.
        /// Any exception goes to HandleLoginExceptionAsync.
        /// </summary>
        private async Task OnLoginAsync(bool newLogin = false, bool forceDirectLogin = false)
        {
            if (runtimePlatform.IsConnectedToInternet())
            {
                ActivateBusyDelayed(1000);
                try
                {
                    var loginResult = await authenticationService.SignInAsync().ConfigureAwait(true);
                    if (loginResult == AuthenticationResultEnum.Success)
                    {
                        await HandleStartupAsync(newLogin, forceDirectLogin).ConfigureAwait(true);
                    }

                    DeactivateBusyDelayed();
                }
                catch (Exception ex)
                {
                    await HandleLoginExceptionAsync(ex).ConfigureAwait(true);
                }
            }
            else
            {
                await HandleExceptionAndLogOutAsync(null).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// On Success the stored email confirmation id is reset and startup runs as a new login,
        /// which adds client secret handling. Any other result or exception ends on
        /// signInFailedPage; an exception first shows a login error dialog.
        /// </summary>
        private async Task OnSignUpAsync()
        {
            if (runtimePlatform.IsConnectedToInternet())
            {
                ActivateBusyDelayed(1000);
                try
                {
                    var result = await authenticationService.SignUpAsync().ConfigureAwait(true);
                    if (result == AuthenticationResultEnum.Success)
                    {
                        applicationStartupService.ResetEmailConfirmationId();
                        await HandleStartupAsync(true).ConfigureAwait(true);
                    }
                    else
                    {
                        await OnLoginCanceledOrFailedAsync().ConfigureAwait(true);
                    }

                    DeactivateBusyDelayed();
                }
                catch (Exception ex)
                {
                    DeactivateBusyDelayed();
                    await userInteractionService.DisplayErrorAsync(
                        Translations.LoginErrorTitle,
                        Translations.LoginErrorMessage,
                        ex).ConfigureAwait(true);
                    await OnLoginCanceledOrFailedAsync().ConfigureAwait(true);
                }
            }
            else
            {
                await HandleExceptionAndLogOutAsync(null).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Mirrors OnSignUpAsync but calls the combined sign-up/sign-in operation of the
        /// authentication service.
        /// </summary>
        private async Task OnSignUpSignInAsync()
        {
            if (runtimePlatform.IsConnectedToInternet())
            {
                ActivateBusyDelayed(1000);
                try
                {
                    var result = await authenticationService.SignUpSignInAsync().ConfigureAwait(true);
                    if (result == AuthenticationResultEnum.Success)
                    {
                        applicationStartupService.ResetEmailConfirmationId();
                        await HandleStartupAsync(true).ConfigureAwait(true);
                    }
                    else
                    {
                        await OnLoginCanceledOrFailedAsync().ConfigureAwait(true);
                    }

                    DeactivateBusyDelayed();
                }
                catch (Exception ex)
                {
                    DeactivateBusyDelayed();
                    await userInteractionService.DisplayErrorAsync(
                        Translations.LoginErrorTitle,
                        Translations.LoginErrorMessage,
                        ex).ConfigureAwait(true);
                    await OnLoginCanceledOrFailedAsync().ConfigureAwait(true);
                }
            }
            else
            {
                await HandleExceptionAndLogOutAsync(null).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Polly retries on any exception three times after the first call, waiting
        /// PollyConstants.SleepDuration each time, so func runs at most four times. If the fourth
        /// call also throws, that exception reaches the caller.
        /// </summary>
        private async Task<T> CallOrRetryAsync<T>(Func<Task<T>> func)
        {
            return await Policy.Handle<Exception>().WaitAndRetryAsync(3, retryAttempt => PollyConstants.SleepDuration)
                              .ExecuteAsync(func).ConfigureAwait(true);
        }

        /// <summary>
        /// Ok and BackupKeyMissing count as success, and only a new login also runs client secret
        /// handling. Other results reset the related onboarding state, usually sign out and show an
        /// error. Either way, the integrity check and navigation to the result's page follow. Any
        /// exception, including one left after the retries, ends in HandleExceptionAndLogOutAsync.
        /// </summary>
        private async Task HandleStartupAsync(bool newLogin = false, bool forceDirectLogin = false)
        {
            try
            {
                var result = await CallOrRetryAsync<ApplicationStartupResult>(() => applicationStartupService.StartupAsync(forceDirectLogin)).ConfigureAwait(true);

                switch (result.Result)
                {
                    case ApplicationStartupResultEnum.Ok:
                    case ApplicationStartupResultEnum.BackupKeyMissing:
                        // continue processing
                        if (newLogin)
                        {
                            await clientSecretHandlingService.ClientSecretStartupHandlingAsync().ConfigureAwait(true);
                        }
                        break;

                    default:
                        // Results not named in the inner switch keep these empty strings as dialog
                        // title and message.
                        string title = "";
                        string message = "";
                        switch (result.Result)
                        {
                            // Email confirmation, invitation-accept, onboard-system and
                            // user-system-info failures sign the user out. The wrong-email and
                            // unknown-client invitation results only reset the invitation id and
                            // keep the session.
                            case ApplicationStartupResultEnum.EmailConfirmationFailed:
                                applicationStartupService.ResetEmailConfirmationId();
                                await authenticationService.SignOutAsync().ConfigureAwait(true);
                                title = Translations.DataAccessErrorTitle;
                                message = Translations.DataAccessErrorMessage;
                                break;
                            case ApplicationStartupResultEnum.InvitationAcceptErrorWrongEmail:
                            case ApplicationStartupResultEnum.InvitationAcceptErrorUnkownClient:
                                applicationStartupService.ResetOnboardingInvitationId();
                                title = Translations.InvitationAcceptErrorWrongEmailTitle;
                                message = Translations.InvitationAcceptErrorWrongEmailMessage;
                                break;
                            case ApplicationStartupResultEnum.InvitationAcceptError:
                                applicationStartupService.ResetOnboardingInvitationId();
                                await authenticationService.SignOutAsync().ConfigureAwait(true);
                                title = Translations.InvitationAcceptErrorTitle;
                                message = Translations.InvitationAcceptErrorMessage;
                                break;
                            case ApplicationStartupResultEnum.OnboardSystemError:
                                applicationStartupService.ResetOnboardingSystemId();
                                await authenticationService.SignOutAsync().ConfigureAwait(true);
                                title = Translations.DataAccessErrorTitle;
                                message = Translations.DataAccessErrorMessage;
                                break;
                            case ApplicationStartupResultEnum.UserSystemInfoObtainingError:
                                await authenticationService.SignOutAsync().ConfigureAwait(true);
                                title = Translations.UserSystemInfoObtainingErrorTitle;
                                message = Translations.UserSystemInfoObtainingError;
                                break;
                        }

                        // user is updated by platform or has no permissions 
                        // to proceed -> do not display an error message
                        if (result.Result != ApplicationStartupResultEnum.BackendVersionMismatch &&
                            result.Result != ApplicationStartupResultEnum.ForbiddenError &&
                            result.Result != ApplicationStartupResultEnum.PinCodeMissing)
                        {
                            logger.LogInformation("HandleStartupAsync Result: " + result.Result.ToString());
                            await userInteractionService.DisplayErrorAsync(title, message).ConfigureAwait(true);
                        }
                        break;
                }

                // The integrity check runs for every startup result that did not throw, failed
                // ones included. When it reports false, the intended target and its parameters are
                // stored on the integrity service before its warning page is opened, and the
                // normal navigation below is skipped.
                if (!await integrityEvaluationService.GetIntegrityFromBackendAsync().ConfigureAwait(true))
                {
                    integrityEvaluationService.NextPageUrl = result.NavigationUrl;
                    integrityEvaluationService.NextPageNavigationParameters = result.NavigationParameters;
                    await NavigationService.NavigateAsync(integrityEvaluationService.GetIntegrityWarningPagePath()).ConfigureAwait(true);
                    return;
                }

                // handle integrity OK or integrity could not be evaluated
                await NavigationService.NavigateAsync(result.NavigationUrl, result.NavigationParameters).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await HandleExceptionAndLogOutAsync(ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Offline, it only navigates to the no-connection page, without signing out. Online, it
        /// signs out and walks the inner-exception chain until it finds a CertPinningException or
        /// reaches the innermost exception. It shows the certificate-pinning error if one was found
        /// and the data-access error otherwise, then navigates to signInFailedPage. Example: an
        /// exception wrapping a CertPinningException two levels deep yields the pinning dialog,
        /// with the outer exception passed along.
        /// </summary>
        private async Task HandleExceptionAndLogOutAsync(Exception ex)
        {
            if (!runtimePlatform.IsConnectedToInternet())
            {
                await NavigationService.NavigateAsync("NoCloudConnectionPage").ConfigureAwait(true);
            }
            else
            {
                await authenticationService.SignOutAsync().ConfigureAwait(true);

                // was caused by certificate pinning
                var exception = ex;
                while (exception.InnerException != null && !(exception is CertPinningException))
                {
                    exception = exception.InnerException;
                }

                if (exception is CertPinningException)
                {
                    await userInteractionService.DisplayErrorAsync(
                        Translations.CertPinningErrorTitle,
                        Translations.CertPinningErrorMessage,
                        ex).ConfigureAwait(true);
                }
                else
                {
                    await userInteractionService.DisplayErrorAsync(
                        Translations.DataAccessErrorTitle,
                        Translations.DataAccessErrorMessage,
                        ex).ConfigureAwait(true);
                }

                await OnLoginCanceledOrFailedAsync().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Target page is signInFailedPage: "ChooseModePage" unless a navigation parameter replaced
        /// it.
        /// </summary>
        private async Task OnLoginCanceledOrFailedAsync()
        {
            await NavigationService.NavigateAsync(signInFailedPage).ConfigureAwait(true);
        }

        private async Task NavigateToWelcomePageAsync()
        {
            await NavigationService.NavigateAsync("/BionyxWelcomePage").ConfigureAwait(true);
        }

        /// <summary>
        /// An MSAL exception with error code "authentication_canceled", which MSAL reports when the
        /// user cancels the interactive prompt, gets no error dialog; every other exception shows
        /// the data-access error. Offline, only the no-connection page is shown.
        /// </summary>
        private async Task HandleLoginExceptionAsync(Exception ex)
        {
            if (!runtimePlatform.IsConnectedToInternet())
            {
                await NavigationService.NavigateAsync("NoCloudConnectionPage").ConfigureAwait(true);
            }
            else
            {
                if (!(ex is MsalException msalException && "authentication_canceled".Equals(msalException.ErrorCode, StringComparison.Ordinal)))
                {
                    await userInteractionService.DisplayErrorAsync(
                        Translations.DataAccessErrorTitle,
                        Translations.DataAccessErrorMessage,
                        ex).ConfigureAwait(true);
                }

                DeactivateBusyDelayed();
                await OnLoginCanceledOrFailedAsync().ConfigureAwait(true);
            }
        }
    }
}
