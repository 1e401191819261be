/*
 * Page logic for entering, scanning or picking an invitation code from a gallery image, and then
 * accepting it. Every code, whether typed, passed in as a parameter or read from an image, goes
 * through SanityCheckAsync. That method keeps the code and switches the shared onboarding mode
 * only when the invitation service accepts it as a plus-mode code. OnNavigatedTo may first run the
 * backup-key and foreign-system-limit checks, and then auto-accepts a code passed in.
 * OnAcceptAsync chooses between direct acceptance for logged-in users and a sign-in route for
 * others. InvitationId, set in Initialize, decides whether one invitation or every pending one is
 * tried.
 */
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Integrity;
using callerio.biOnyx.Mobile.FormsServices.Invitation;
using callerio.biOnyx.Mobile.FormsServices.QrCodeImage;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Mobile.FormsServices.Startup;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Invitation.EnterInvitation
{
    /// <summary>
    /// Initialize stores the invitation id from navigation parameters, and the back, scan and
    /// accept paths all forward or use it.
    /// </summary>
    public class EnterInvitationCodePageViewModel : PageViewModel, IInitialize
    {
        private readonly IInvitationService invitationService;

        private readonly IUserInteractionService userInteractionService;
        private readonly ApplicationStartupService applicationStartupService;
        private readonly INoBackupKeyManager noBackupKeyManager;
        private readonly IIntegrityEvaluationService integrityEvaluationService;
        private readonly IQrCodeImageReader qrCodeImageReader;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        private readonly IAppStateService appStateService;
        private readonly IAuthenticationService authenticationService;
        /// <summary>
        /// Stays null unless a Guid arrived under "confirmInvitationGuid". A null id makes
        /// acceptance try each pending invitation instead of one specific invitation.
        /// </summary>
        private Guid? InvitationId;

        private ISystemServiceClient SystemClient => systemClientProvider.ServiceClient!;

        private string invitationCode;

        public string InvitationCode
        {
            get { return invitationCode; }
            set { SetProperty(ref invitationCode, value); }
        }

        private bool hasError;

        public bool HasError
        {
            get { return hasError; }
            set 
            { 
                SetProperty(ref hasError, value);
                // QrCodeMargin has no backing field and is computed from HasError, so a bound
                // margin only refreshes through this extra notification.
                RaisePropertyChanged("QrCodeMargin");
            }
        }

        public Thickness QrCodeMargin
        {
            // With an error the margin gets 15 units of bottom space; without an error the bottom
            // is 0.
            get => HasError ? new Thickness(0, 0, 10, 15) : new Thickness(0, 0, 10, 0);
        }


        public EnterInvitationCodePageViewModel(ApplicationStartupService applicationStartupService,
                                                IUserInteractionService userInteractionService,
                                                IBaseServices baseServices,
                                                IInvitationService invitationService,
                                                INoBackupKeyManager noBackupKeyManager,
                                                IIntegrityEvaluationService integrityEvaluationService,
                                                IQrCodeImageReader qrCodeImageReader,
                                                IServiceClientProvider<ISystemServiceClient> systemClientProvider,
                                                IAppStateService appStateService,
                                                IAuthenticationService authenticationService) : base(baseServices)
        {
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.invitationService = invitationService ?? throw new ArgumentNullException(nameof(invitationService));
            this.applicationStartupService = applicationStartupService ?? throw new ArgumentNullException(nameof(applicationStartupService));
            this.noBackupKeyManager = noBackupKeyManager ?? throw new ArgumentNullException(nameof(noBackupKeyManager));
            this.integrityEvaluationService = integrityEvaluationService ?? throw new ArgumentNullException(nameof(integrityEvaluationService));
            this.qrCodeImageReader = qrCodeImageReader ?? throw new ArgumentNullException(nameof(qrCodeImageReader));
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));

            // Starting from an empty string keeps the IsNullOrEmpty checks and the binding working
            // before any input.
            invitationCode = string.Empty;
        }

        public void Initialize(INavigationParameters parameters)
        {
            // The typed TryGetValue leaves InvitationId unchanged when the parameter is missing or
            // is not a Guid.
            if (parameters.TryGetValue("confirmInvitationGuid", out Guid guid))
            {
                InvitationId = guid;
            }
        }

        /// <summary>
        /// async void, so exceptions here are not observed by the caller. IsBusy is not cleared on
        /// the back path; OnBackAsync navigates away instead.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            IsBusy = true;

            // The backup-key and foreign-system checks run only for a logged-in user already in
            // this onboarding mode; everyone else goes straight to the code parameter.
            if (appStateService.OnboardingMode == SetOnboardingMode.OnboardingMode.UserPlusStartedNoBackupKey &&
                authenticationService.IsUserLoggedIn())
            {
                // A false result sends the user back through OnBackAsync, which also resets the
                // stored invitation.
                if (!await noBackupKeyManager.ShowResetBackupHintDialogWhenNoBackupKeyAsync().ConfigureAwait(true))
                {
                    await OnBackAsync().ConfigureAwait(true);
                    return;
                }

                // When the limit is reached, the dialog has already been shown, so the method
                // stops before any passed-in code is accepted.
                if (await HandleCheckForTooManyForeignSystemsAsync().ConfigureAwait(true))
                {
                    IsBusy = false;
                    return;
                }
            }

            // This local invitationCode shadows the field; the value lands in the InvitationCode
            // property only if SanityCheckAsync accepts it.
            if (parameters.TryGetValue("invitationCode", out string invitationCode))
            {
                await SanityCheckAsync(invitationCode).ConfigureAwait(true);
                // SanityCheckAsync empties InvitationCode for an invalid code, so a non-empty
                // value here means the code passed validation.
                if (!string.IsNullOrEmpty(InvitationCode))
                {
                    // SanityCheckAsync has just set the onboarding mode to
                    // UserPlusStartedNoBackupKey, so the branch OnAcceptAsync takes now depends
                    // only on login state.
                    await OnAcceptAsync().ConfigureAwait(true);
                }
            }

            IsBusy = false;
        }


        #region BackCommand

        public ICommand BackCommand => LoadingCommand(OnBackAsync);

        private async Task OnBackAsync()
        {
            // Calling ToString on an empty Guid? gives an empty string, so the back target
            // receives "" when no id is known; the ! only silences the compiler.
            var parameters = new NavigationParameters()
            {
                { "confirmInvitationGuid", InvitationId.ToString()! },
                { "AutomaticLogin", true }
            };

            // Always reset the invitation if somebody clicks back on the page
            applicationStartupService.ResetUserInvitation();

            await NavigationService.GoBackAsync(parameters).ConfigureAwait(true);
        }

        #endregion BackCommand

        #region QrCodeCommand

        public ICommand QrCodeCommand => CreateCommand(OnQrCodeAsync);

        private async Task OnQrCodeAsync()
        {
            // Unlike the back path, this passes the id as a boxed Guid?, which is null when no id
            // is set, not as a string.
            var parameters = new NavigationParameters()
            {
                { "confirmInvitationGuid", InvitationId! }
            };

            await NavigationService.NavigateAsync("EnterInvitationScanPage", parameters).ConfigureAwait(true);
        }

        #endregion QrCodeCommand

        #region AcceptCommand

        public ICommand AcceptCommand => LoadingCommand(OnAcceptAsync);

        private async Task OnAcceptAsync()
        {
            // Logged-in plus-mode users accept directly; all others go to the else branch, which
            // validates the code and may route them to sign-in.
            if (appStateService.OnboardingMode == SetOnboardingMode.OnboardingMode.UserPlusStartedNoBackupKey &&
                authenticationService.IsUserLoggedIn())
            {
                IsBusy = true;

                // The lambda returns the page path the user should end up on; an empty string
                // marks a failed acceptance.
                await noBackupKeyManager.EnsureBackupCodeIsThereAsync(NavigationService, async () =>
                {
                    var success = false;
                    Guid? systemId = null;
                    // This is the result when acceptance succeeds without a system id, which is
                    // the case for the pending-invitations path.
                    string? targetPage = "/UserWelcomePage";

                    if (InvitationId != null)
                    {
                        try
                        {
                            systemId = await invitationService.HandleAcceptInvitationAsync(InvitationId.Value, InvitationCode!).ConfigureAwait(true);
                            success = true;
                        }
                        catch (InvitationException ex)
                        {
                            success = false;
                            // An error dialog appears only when the service supplies both a title
                            // and a message; otherwise the failure shows only through HasError.
                            var (title, message) = invitationService.GetErrorMessage(ex);
                            if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(message))
                            {
                                await userInteractionService.DisplayErrorAsync(title, message).ConfigureAwait(true);
                            }
                        }
                        catch (Exception)
                        {
                            // Any other exception also counts as failure, with no dialog.
                            success = false;
                        }
                    }
                    else
                    {
                        // Without an id, the typed code is tried against each pending invitation
                        // in turn.
                        success = await HandleAllPendingInvitationsAsync().ConfigureAwait(true);
                    }

                    if (success)
                    {
                        // Only the single-invitation path yields a systemId, so a success through
                        // pending invitations keeps "/UserWelcomePage".
                        if (InvitationId != null && systemId != null)
                        {
                            targetPage = await applicationStartupService.HandleChosenSystemAsync(systemId.Value).ConfigureAwait(true);
                            invitationService.PostSystemChooseAction();
                        }
                    }
                    else
                    {
                        HasError = true;
                        targetPage = string.Empty;
                    }

                    // When the overall integrity state is false, the intended target is stored and
                    // the warning page is returned in its place. The ?? fallback replaces only
                    // null, such as a null result from HandleChosenSystemAsync, so an empty
                    // failure target stays empty.
                    if (!integrityEvaluationService.GetCurrentOverAllState())
                    {
                        integrityEvaluationService.NextPageUrl = targetPage ?? "EnterInvitationCodePage";
                        var parameters = new NavigationParameters()
                        {
                            { "confirmInvitationGuid", InvitationId.ToString()! }
                        };
                        integrityEvaluationService.NextPageNavigationParameters = parameters;
                        targetPage = integrityEvaluationService.GetIntegrityWarningPagePath();
                    }

                    return targetPage;
                }).ConfigureAwait(true);
            }
            else
            {
                // Besides validating, SanityCheckAsync sets the onboarding mode for a valid code,
                // so the mode test below passes whenever the code is valid, and login state
                // decides the outcome.
                await SanityCheckAsync(InvitationCode).ConfigureAwait(true);

                if (!string.IsNullOrEmpty(InvitationCode) &&
                    appStateService.OnboardingMode == SetOnboardingMode.OnboardingMode.UserPlusStartedNoBackupKey &&
                    !authenticationService.IsUserLoggedIn())
                {
                    var parameters = new NavigationParameters()
                    {
                        {"StartComfortMode", true},
                        {"DoSusi", true },
                        {"SignInFailedPage", "EnterInvitationScanPage" }
                    };

                    // The code is kept in the startup service so it is still available after the
                    // welcome page and sign-in. "SignInFailedPage" names the page to use if
                    // sign-in fails.
                    applicationStartupService.PendingComfortmodeInvitationCode = InvitationCode;
                    await NavigationService.NavigateAsync("/UserWelcomePage", parameters).ConfigureAwait(true);
                }
            }

            // In the logged-in branch this runs only after the acceptance callback has completed.
            IsBusy = false;
        }


        #endregion AcceptCommand

        #region QrCodeFromGalleryCommand

        public ICommand QrCodeFromGalleryCommand => LoadingCommand(OnCodeFromGalleryCommandAsync);

        private async Task OnCodeFromGalleryCommandAsync()
        {
            IsBusy = true;

            var imagePath = await qrCodeImageReader.PickImageAsync().ConfigureAwait(true);

            // A null or empty path, for example from a cancelled pick, does nothing.
            if (!string.IsNullOrEmpty(imagePath))
            {
                var qrCode = qrCodeImageReader.ReadQrCodeFromFile(imagePath);
                // A valid gallery code only fills the field; unlike a code passed on navigation,
                // it is not accepted automatically.
                await SanityCheckAsync(qrCode).ConfigureAwait(true);
            }

            IsBusy = false;
        }

        #endregion

        /// <summary>
        /// Returns true at the first invitation accepted without an exception, and swallows
        /// failures to try the next one. For example, with three pending invitations where the
        /// first throws and the second succeeds, the result is true and the third is never tried.
        /// An empty list, or one where every attempt throws, returns false.
        /// </summary>
        private async Task<bool> HandleAllPendingInvitationsAsync()
        {
            var invitations = await invitationService.GetAllPendingInvitationsAsync().ConfigureAwait(true);

            foreach (var pendingInvitation in invitations)
            {
                try
                {
                    await invitationService.HandleAcceptInvitationAsync(pendingInvitation.Id, InvitationCode!).ConfigureAwait(true);
                    return true; // if no exception we assume it works
                }
                catch (Exception)
                {
                    
                }
            }

            return false;
        }

        private async Task<bool> HandleCheckForTooManyForeignSystemsAsync()
        {
            var foreignSystems = await invitationService.GetForeignSystemsAsync().ConfigureAwait(true);
            var foreignSystemLimits = await SystemClient.GetLimitsForCurrentSystemAsync().ConfigureAwait(true);
            var maxForeignSystemsCount = foreignSystemLimits == null ? 0 : foreignSystemLimits.MaxForeignSystemsCount;
            // The +1 counts the system this acceptance would add. With a limit of 3, three
            // existing systems give 4 > 3, so the limit is reached, while two give 3 > 3, which is
            // false. Null limits mean a maximum of 0, so 0 + 1 > 0 always reports the limit as
            // reached.
            bool maximumReached = (foreignSystems.Count() + 1) > maxForeignSystemsCount;
            
            if (maximumReached)
            {
                await userInteractionService.DisplayDialogAsync(Translations.MaximumNumberOfInvitationsReachedTitle, Translations.MaximumNumberOfInvitationsReachedMessage, Translations.Ok).ConfigureAwait(true);
            }

            return maximumReached;
        }

        private async Task SanityCheckAsync(string invitationCode)
        {
            // Only plus-mode codes are kept. Any other code clears the field and shows the same
            // invalid-QR error, whether it was typed, passed in or read from an image.
            if (invitationService.IsPlusModeInvitationCode(invitationCode))
            {
                InvitationCode = invitationCode;

                appStateService.OnboardingMode = SetOnboardingMode.OnboardingMode.UserPlusStartedNoBackupKey;
            }
            else
            {
                InvitationCode = string.Empty;
                await userInteractionService.DisplayErrorAsync(Translations.InvalidQrCodeTitle, Translations.InvalidQrCodeMessage).ConfigureAwait(true);
            }
        }
    }
}
