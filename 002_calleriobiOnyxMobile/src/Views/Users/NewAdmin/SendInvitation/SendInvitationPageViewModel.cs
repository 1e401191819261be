/*
 * Drives the wizard step where an administrator enters an email address and sends an invitation to
 * it. When the page is reached, it asks the invitation client whether template sync is active. If
 * sync is inactive it leaves for the dashboard; otherwise it records the support flag and the back
 * path from the navigation parameters. Stepping forward first rejects addresses that belong to a
 * registered user or already have an invitation. It then builds the invitation from the wizard's
 * admin step result, stores the returned password in preferences, and navigates to the finished
 * step before opening the share flow. The alreadyInvited flag ties together the address setter,
 * the duplicate check and the forward guard.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Invitation;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.FormsServices.Invitation;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.Wizard;
using callerio.biOnyx.Mobile.Views.UserWelcome;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Users.NewAdmin.SendInvitation
{
    public class SendInvitationPageViewModel : WizardStepPageViewModel
    {
        private readonly IServiceClientProvider<IInvitationServiceClient> invitationClientProvider;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly INewAdminWizard adminWizard;
        private readonly IUserInteractionService userInteractionService;
        private readonly IInvitationService invitationService;
        private readonly IPreferenceStorageService preferenceStorageService;
        private readonly ILogger<SendInvitationPageViewModel> logger;
        private readonly IAppStateService appState;

        /// <summary>
        /// Resolved from the provider on every access rather than held in a field, so each call
        /// goes through the client the provider returns at that moment.
        /// </summary>
        private IInvitationServiceClient InvitationServiceClient => invitationClientProvider.ServiceClient;
        private IUserServiceClient UserServiceClient => userClientProvider.ServiceClient;

        private string backNavigationPath;

        /// <summary>
        /// Set to false in the constructor and set to true only by TemplateSyncMethodAsync;
        /// CanGoForward refuses to advance while it is false.
        /// </summary>
        public bool FirmwareCheckPassed { get; set; }
        public ICommand ExitCommand { get; set; }

        /// <summary>
        /// Evaluated once when the type is initialized and shared by every instance.
        /// </summary>
        public static string RuntimePlatform { get; } = Xamarin.Forms.Device.RuntimePlatform;

        private string invitationAddress;
        public string InvitationAddress
        {
            get => invitationAddress;
            set
            {
                // Another address has not been checked yet, whatever the last one was.
                if (SetProperty(ref invitationAddress, value))
                {
                    alreadyInvited = false;
                }

                // Raised on every assignment, even when the value is unchanged, so the forward
                // button re-evaluates both the email validity and the cleared flag.
                StepForwardCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Read from the navigation parameters in OnNavigatedTo; when true, GenerateInvitation uses
        /// the wizard's chosen permissions and skips the partner defaults.
        /// </summary>
        private bool isSupport = false;
        /// <summary>
        /// Set by CheckEmailInSystemAsync when the address matches a user or an invitation, and
        /// cleared by the InvitationAddress setter when the address changes; while it is set,
        /// CanGoForward returns false.
        /// </summary>
        private bool alreadyInvited = false;

        /// <summary>
        /// Declared async void, so exceptions cannot reach the caller; the catch logs them and the
        /// finally always clears IsBusy.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try 
            {
                IsBusy = true;

                // When template sync is inactive the user is sent to the dashboard and the
                // parameters below are never read, so isSupport and backNavigationPath keep their
                // previous values.
                if (!await TemplateSyncMethodAsync().ConfigureAwait(true))
                {
                    await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
                    return;
                }

                // Prism's GetValue yields the type default when the key is absent, so a missing
                // isSupport counts as false.
                isSupport = parameters.GetValue<bool>("isSupport");

                backNavigationPath = RetrieveBackNavigationPathFromParameters(parameters);
            }
            catch (Exception ex) 
            {
                logger.LogError(ex, "cannot navigate to with given data");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns false only when the service reports sync as inactive, after showing the
        /// update-required dialog. A thrown exception is logged and falls through, so the step is
        /// still marked passed and true is returned.
        /// </summary>
        private async Task<bool> TemplateSyncMethodAsync()
        {
            try
            {
                var isActive = await InvitationServiceClient.InsureTemplateSyncActiveAsync().ConfigureAwait(true);
                if (!isActive)
                {
                    await userInteractionService.DisplayDialogAsync(Translations.DeviceUpdateRequired,
                                                                    Translations.UpdateToBeAbleToMakeChanges,
                                                                    Translations.Ok).ConfigureAwait(true);
                    return false;
                }
            }
            catch (Exception ex) 
            {
                logger.LogError(ex, "cannot insure TemplateSync is active");
            }

            // Assignment expression that sets FirmwareCheckPassed and returns true in one step.
            return FirmwareCheckPassed = true;
        }

        public SendInvitationPageViewModel(IServiceClientProvider<IInvitationServiceClient> invitationClientProvider,
                                           IServiceClientProvider<IUserServiceClient> userClientProvider,
                                           INewAdminWizard adminWizard,
                                           IAppStateService appStateService,
                                           IUserInteractionService userInteractionService,
                                           IBaseServices baseServices,
                                           IInvitationService invitationService,
                                           IPreferenceStorageService preferenceStorageService,
                                           ILogger<SendInvitationPageViewModel> logger) : base(baseServices)
        {
            this.invitationClientProvider = invitationClientProvider ?? throw new ArgumentNullException(nameof(invitationClientProvider));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.adminWizard = adminWizard ?? throw new ArgumentNullException(nameof(adminWizard));
            this.invitationService = invitationService ?? throw new ArgumentNullException(nameof(invitationService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.appState = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.preferenceStorageService = preferenceStorageService ?? throw new ArgumentNullException(nameof(preferenceStorageService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            ExitCommand = this.CreateCommand(ExitAsync);

            FirmwareCheckPassed = false;
        }

        private async Task ExitAsync()
        {
            // An empty path is treated like a missing one; both fall back to the absolute route to
            // UserWelcomePage, which Prism resolves from the root.
            if (!string.IsNullOrEmpty(backNavigationPath))
            {
                await NavigationService.NavigateAsync(backNavigationPath).ConfigureAwait(true);
            }
            else
            {
                await NavigationService.NavigateAsync($"/{nameof(UserWelcomePage)}").ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Leaves IsBusy set to true; GoForwardAsync clears it in its finally block after this call
        /// returns.
        /// </summary>
        public async Task SendEmailAsync(string password, string invitationAddress)
        {
            IsBusy = true;

            await invitationService.ShareInvitationAsync(password, invitationAddress, false).ConfigureAwait(true);
        }

        private InviteUserDTO GenerateInvitation()
        {
            // Only a non-support flow for the CallerioPartner role replaces the chosen permissions
            // with a new list of the partner defaults; every other combination sends the wizard's
            // Permissions as they are.
            var permissionList = isSupport switch
            {
                false => adminWizard.AdminStepResult.UserRole == UserRole.CallerioPartner ? DefaultPermissionConstants.DefaultCallerioPartnerPermissions.ToList() : adminWizard.AdminStepResult.Permissions,
                true => adminWizard.AdminStepResult.Permissions
            };

            var user = new InviteUserDTO
            {
                InvitationId = Guid.NewGuid(),
                InvitedEmail = InvitationAddress,
                InvitedUserRole = adminWizard.AdminStepResult.UserRole,
                Permissions = permissionList,
                InvitedSystemId = appState.CurrentSystemId.Value,
                StartTimestampUtc = adminWizard.AdminStepResult.PermissionsValidFrom?.ToUniversalTime(),
                EndTimestampUtc = adminWizard.AdminStepResult.PermissionsValidTo?.ToUniversalTime(),
                GroupId = adminWizard.AdminStepResult.GroupId,
                TwoLetterIsoLangCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
            };

            return user;
        }

        internal override bool CanGoForward(object payload)
        {
            // A detected duplicate blocks the step even when the address is otherwise valid; a
            // null address short-circuits before the validator sees it.
            if (alreadyInvited)
            {
                return false;
            }

            return FirmwareCheckPassed
                && InvitationAddress != null
                && EmailAddressValidator.IsValid(InvitationAddress);
        }

        internal override async Task GoForwardAsync(object payload)
        {
            IsBusy = true;
            var success = false;
            ActivateBusyDelayed(1000);
            try
            {
                // Despite the name, the result is true when the address is free to invite and
                // false when a duplicate was found and reported, in which case the step stays
                // where it is.
                var emailExists = await CheckEmailInSystemAsync().ConfigureAwait(true);

                if (!emailExists)
                {
                    return;
                }

                // When this branch is skipped, the password is read back from the preference
                // stored by an earlier send for the same system and address.
                if (!alreadyInvited)
                {
                    // Marked successful before the invitation is sent; the exception handlers
                    // below reset it, so the logged outcome reflects failures thrown from here on.
                    success = true;
                    var newUser = GenerateInvitation();

                    var password = await invitationService.HandleNewInvitationAsync(appState.CurrentSystemId.Value, newUser).ConfigureAwait(true);
                    // An empty or null password means the administrator limit was reached; the
                    // user is sent to the user overview tab instead of the finished step.
                    if (string.IsNullOrEmpty(password))
                    {
                        await userInteractionService.DisplayDialogAsync(Translations.MaxAdministratorsReachedTitle,
                                                                        Translations.MaxAdministratorsReachedText,
                                                                        Translations.Ok).ConfigureAwait(true);
                        await NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=UserOverviewPage").ConfigureAwait(true);
                        return;
                    }

                    // Keyed by system and address so the same password can be read back below and
                    // reused for sharing.
                    preferenceStorageService.SetPreference(GetInvitationPreferenceKey(invitationAddress), password);
                }

                // Defaults to null when nothing was stored under the key.
                var savedPassword = preferenceStorageService.GetPreference<string>(GetInvitationPreferenceKey(invitationAddress), null);
                UserServiceClient.InvalidateOverviewCache();

                // The wizard builds the navigation target from the saved password and the address.
                await NavigationService.NavigateAsync(adminWizard.FinishedSendInvitation(savedPassword, InvitationAddress)).ConfigureAwait(true);

                // share external password afterwards, as otherwise share popup is immediately closed
                await SendEmailAsync(savedPassword, invitationAddress).ConfigureAwait(true);

                DeactivateBusyDelayed();
            }
            catch (ForbiddenException)
            {
                // Forbidden responses get a dedicated prohibited dialog instead of the generic
                // connection-error handling below.
                DeactivateBusyDelayed();
                success = false;
                await userInteractionService.DisplayErrorAsync(Translations.ProhibitedTitle, Translations.ProhibitedModifyUserMessage).ConfigureAwait(true);
                return;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Cannot Invite new user!");
                DeactivateBusyDelayed();
                success = false;
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
                return;
            }
            finally
            {
                IsBusy = false;
                // The Success entry comes from bool.ToString, so it reads "True" or "False"; it is
                // logged on every exit, including the early returns.
                logger.LogInformation(TrackableEvent.SendAdminInvitation.ToString(), new Dictionary<string, string>
                {
                    { "Step", nameof(TrackableEvent.SendAdminInvitation) },
                    { "Success", success.ToString() },
                });
            }
        }

        /// <summary>
        /// Returns false after showing the same "exists" dialog and setting alreadyInvited when the
        /// address matches either a registered user or an existing invitation in the current
        /// system. Any exception is logged and yields true, which lets the invitation proceed.
        /// </summary>
        private async Task<bool> CheckEmailInSystemAsync()
        {
            try
            {
                var userWithInvitations = await UserServiceClient.GetUserOverviewForCurrentSystemAsync().ConfigureAwait(true);
                foreach (var userOverview in userWithInvitations)
                {
                    // Entries flagged IsInvited are skipped in this loop and covered by
                    // CheckInvitationForEmailExistsAsync below; each remaining user costs one
                    // details request.
                    if (!userOverview.IsInvited)
                    {
                        var userDetails = await UserServiceClient.GetDetailsForUserAsync(userOverview.UserId.Value).ConfigureAwait(true);
                        if (userDetails.User.Email == InvitationAddress)
                        {
                            await userInteractionService.DisplayDialogAsync(Translations.EmailDoesNotExistInSystem,
                                                                            Translations.ExistEmailMessage,
                                                                            Translations.Ok).ConfigureAwait(true);
                            alreadyInvited = true;
                            return false;
                        }
                    }
                }

                var emailExists = await InvitationServiceClient.CheckInvitationForEmailExistsAsync(InvitationAddress, appState.CurrentSystemId.Value).ConfigureAwait(true);
                if (emailExists)
                {
                    await userInteractionService.DisplayDialogAsync(Translations.EmailDoesNotExistInSystem,
                                                                    Translations.ExistEmailMessage,
                                                                    Translations.Ok).ConfigureAwait(true);
                    alreadyInvited = true;
                    return false;
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "cannot check invited email address");
            }
            return true;
        }

        private string GetInvitationPreferenceKey(string invitationAddress)
        {
            if (appState.CurrentSystemId != null)
            {
                return appState.CurrentSystemId.Value.ToString() + invitationAddress;
            }
            else
            {
                return invitationAddress;
            }
        }

        /// <summary>
        /// Returns null when the parameters hold no BackNavigationPath string, which ExitAsync
        /// treats as having no back path.
        /// </summary>
        private string RetrieveBackNavigationPathFromParameters(INavigationParameters parameters)
        {
            if (parameters.TryGetValue("BackNavigationPath", out string data))
            {
                return data;
            }
            else
            {
                return null;
            }
        }
    }
}
