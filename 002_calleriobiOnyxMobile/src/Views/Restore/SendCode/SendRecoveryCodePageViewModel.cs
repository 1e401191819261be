/*
 * Drives a page where the user answers a key-recovery request whose GUID arrives in the navigation
 * parameters. On arrival it loads that request and asks the no-backup key manager whether to
 * continue, going back if not. Responding looks up the admin's details, has the handling service
 * produce a recovery code, navigates to a success page carrying the code and name, then opens a
 * share sheet. Declining cancels the request and returns to the dashboard. The request id and
 * loaded request are set in OnNavigatedTo and read by both commands.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.KeyRecovery;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Restore;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Restore.SendCode
{
    public class SendRecoveryCodePageViewModel : PageViewModel
    {
        private readonly IKeyRecoveryService keyRecoveryService;
        private readonly INoBackupKeyManager noBackupKeyManager;
        private readonly IUserInteractionService userInteractionService;
        private readonly IKeyRecoveryHandlingService systemKeyRecoveryService;
        private readonly IServiceClientProvider<IUserServiceClient> userServiceClientProvider;
        /// <summary>
        /// Stays Guid.Empty when no id was passed, and that value is then used for the lookup and
        /// for cancelling.
        /// </summary>
        private Guid requestId = Guid.Empty;
        /// <summary>
        /// Null until the lookup in OnNavigatedTo completes; supplies SystemId and
        /// SystemAdminUserId to the response.
        /// </summary>
        private KeyRecoveryDTO keyRecoveryRequest;

        /// <summary>
        /// Read from the provider on each access rather than stored.
        /// </summary>
        private IUserServiceClient UserClient => userServiceClientProvider.ServiceClient;

        /// <summary>
        /// Calls CreateCommand on every read; OnResponseAsync sets and clears the busy state
        /// itself.
        /// </summary>
        public ICommand ResponseCommand => this.CreateCommand(OnResponseAsync);

        public ICommand DeclineCommand => LoadingCommand(OnDeclineAsync);



        public SendRecoveryCodePageViewModel(IBaseServices baseServices, IUserInteractionService userInteractionService, INoBackupKeyManager noBackupKeyManager,
            IKeyRecoveryService keyRecoveryService, IKeyRecoveryHandlingService systemKeyRecoveryService, IServiceClientProvider<IUserServiceClient> userServiceClientProvider) : base(baseServices)
        {
            this.noBackupKeyManager = noBackupKeyManager ?? throw new ArgumentNullException(nameof(noBackupKeyManager));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.keyRecoveryService = keyRecoveryService ?? throw new ArgumentNullException(nameof(keyRecoveryService));
            this.systemKeyRecoveryService = systemKeyRecoveryService ?? throw new ArgumentNullException(nameof(systemKeyRecoveryService));
            this.userServiceClientProvider = userServiceClientProvider ?? throw new ArgumentNullException(nameof(userServiceClientProvider));
        }

        /// <summary>
        /// Async void because it overrides a void navigation callback, so errors are handled inside
        /// the try.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                IsBusy = true;
                // A missing "RequestGuid" entry falls back to Guid.Empty instead of throwing.
                requestId = parameters.TryGetValue("RequestGuid", out Guid paramGuid) ? paramGuid : Guid.Empty;
                keyRecoveryRequest = await keyRecoveryService.GetRecoveryRequestByIdAsync(requestId).ConfigureAwait(true);
                // Runs after the request is loaded; a false result leaves the page without showing
                // the request.
                bool resetBackupKeyHintAllowed = await noBackupKeyManager.ShowResetBackupHintDialogWhenNoBackupKeyAsync().ConfigureAwait(true);

                if (!resetBackupKeyHintAllowed)
                {
                    await NavigationService.GoBackAsync().ConfigureAwait(true);
                    return;
                }
            }
            catch (ForbiddenException)
            {
                // A ForbiddenException from either call sends the user to the logged-out page
                // instead of showing an error.
                IsBusy = false;
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
                return;
            }
            catch (Exception e)
            {
                IsBusy = false;
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
                return;
            }
            finally
            {
                // Clears the busy flag on every path, including success and the early GoBack; the
                // catch blocks also clear it before their awaited navigation or dialog.
                IsBusy = false;
            }
        }

        public override async void OnBackButtonPressed()
        {
            // The leading slash makes Prism reset the navigation stack to the dashboard instead of
            // popping one page.
            await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
        }

        private async Task OnDeclineAsync()
        {
            // Awaited before navigating, so if cancelling throws, the user stays on this page.
            await systemKeyRecoveryService.CancelRequestAsync(requestId).ConfigureAwait(true);

            OnBackButtonPressed();
        }

        private async Task OnResponseAsync()
        {
            IsBusy = true;
            // Every exit path below calls DeactivateBusyDelayed(0).
            ActivateBusyDelayed(1000);

            try
            {
                // Fetched before the code is generated, so a failed lookup stops the flow before
                // any code exists.
                UserDetailsDTO userDetails = await UserClient.GetDetailsForUserAsync(keyRecoveryRequest.SystemAdminUserId).ConfigureAwait(true);
                var passwordGenerated = await systemKeyRecoveryService.HandleResponseToRecoveryRequestAsync(requestId, keyRecoveryRequest.SystemId, keyRecoveryRequest.SystemAdminUserId).ConfigureAwait(true);

                // The success page is shown before the share sheet opens; both get the same code
                // and display name.
                await NavigationService.NavigateAsync(FinishedSendRecovery(passwordGenerated, userDetails.User.DisplayName)).ConfigureAwait(true);
                await systemKeyRecoveryService.ShareSheetAsync(passwordGenerated, userDetails.User.DisplayName).ConfigureAwait(true);

                DeactivateBusyDelayed(0);
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed(0);
                // Unlike OnNavigatedTo, a ForbiddenException here shows an error and keeps the
                // user on the page.
                await userInteractionService.DisplayErrorAsync(Translations.ProhibitedTitle, Translations.ProhibitedModifyUserMessage).ConfigureAwait(true);
                return;
            }
            catch (Exception e)
            {
                DeactivateBusyDelayed(0);
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(e).ConfigureAwait(true);
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reads no instance state; packs the code and name under the "RequestCode" and
        /// "RequesterName" keys for the success page.
        /// </summary>
        public WizardNavigationResult FinishedSendRecovery(string recoveryCode, string displayName)
        {
            var page = "SendRecoveryCodeSuccessPage";
            var parameters = new NavigationParameters
            {
                { "RequestCode", recoveryCode },
                { "RequesterName", displayName },
            };

            return new WizardNavigationResult(page, parameters);
        }
    }
}
