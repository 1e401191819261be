/*
 * Drives the page where a user types the recovery code an administrator sent them, finishing a key
 * recovery request or starting a new one. Prism calls Initialize with the chosen administrator and
 * the request id, and those values must be there before either command runs. Continue sends the
 * stored request id and the typed code to the key recovery service. Request again swaps in a fresh
 * request id. Both commands set IsBusy while they wait and then return to the dashboard, unless a
 * failure dialog answers true.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Restore;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Restore.FromAdmin
{
    public class EnterRecoveryCodePageViewModel : PageViewModel, IInitialize
    {
        private readonly IKeyRecoveryHandlingService systemKeyRecoveryService;
        private readonly IUserInteractionService userInteraction;
        /// <summary>
        /// Set in Initialize and replaced by OnRequestAgainAsync, so Continue always completes the
        /// latest request.
        /// </summary>
        private Guid requestId;
        private string text;
        private UserOverviewDTO selectedAdmin;
        private string restoreCode;
        private bool hasError;

        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        public UserOverviewDTO SelectedAdmin
        {
            get => selectedAdmin;
            set => SetProperty(ref selectedAdmin, value);
        }
        
        public string RestoreCode
        {
            get => restoreCode;
            set => SetProperty(ref restoreCode, value);
        }
        
        public bool HasError
        {
            get => hasError;
            set => SetProperty(ref hasError, value);
        }
        
        public EnterRecoveryCodePageViewModel(
            IBaseServices baseServices,
            IUserInteractionService userInteraction,
            IKeyRecoveryHandlingService systemKeyRecoveryService)
            : base(baseServices)
        {
            this.systemKeyRecoveryService = systemKeyRecoveryService ?? throw new ArgumentNullException(nameof(systemKeyRecoveryService));
            this.userInteraction = userInteraction ?? throw new ArgumentNullException(nameof(userInteraction));
        }
        
        public void Initialize(INavigationParameters parameters)
        {
            // TryGetValue can succeed with a null value, which is why the name lookup below falls
            // back to an empty string.
            if (parameters.TryGetValue("SelectedAdmin", out UserOverviewDTO admin))
            {
                SelectedAdmin = admin;
                Text = string.Format(Translations.EnterRestoreCodeText, admin?.Name ?? string.Empty);
            }
            else
            {
                // Both parameters are required. A missing key goes to ExceptionHelper rather than
                // leaving SelectedAdmin or requestId unset.
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "SelectedAdmin");
            }

            if (parameters.TryGetValue("RequestGuid", out Guid requestGuid))
            {
                requestId = requestGuid;
            }
            else
            {
                ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), "RequestGuid");
            }
        }

        public override async void OnBackButtonPressed()
        {
            // The leading slash makes this an absolute Prism navigation, which resets the
            // navigation stack instead of popping back to the previous page.
            await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
        }
        
        /// <summary>
        /// Each read of the property calls CreateCommand again rather than returning a cached
        /// instance.
        /// </summary>
        public ICommand ContinueCommand =>
            CreateCommand(OnContinueAsync);

        private async Task OnContinueAsync()
        {
            IsBusy = true;

            try
            {
                // ConfigureAwait(true) resumes on the captured context, so bound properties such
                // as IsBusy are changed there.
                await systemKeyRecoveryService.HandleCompleteRequestAsync(requestId, RestoreCode).ConfigureAwait(true);
            }
            catch (Exception)
            {
                // When the dialog returns true, the method returns and the page stays open for
                // another try. Otherwise control falls through, and the page goes to the dashboard
                // even though completion failed.
                if (await userInteraction.DisplayDialogAsync(
                        Translations.CompleteKeyRecoverFailedTitle,
                        Translations.CompleteKeyRecoverFailedText,
                        Translations.Retry,
                        Translations.Ok).ConfigureAwait(true))
                {
                    return;
                }
            }
            finally
            {
                // Runs before either the early return or the navigation below, so the busy state
                // is cleared on every path.
                IsBusy = false;
            }
            
            await NavigationService.NavigateAsync("/DashboardMainPage")
                .ConfigureAwait(true);
        }
        
        public ICommand RequestAgainCommand =>
            CreateCommand(OnRequestAgainAsync);

        private async Task OnRequestAgainAsync()
        {
            IsBusy = true;

            try
            {
                // The service receives the administrator from Initialize, and the returned id
                // overwrites the old one only if the call succeeds.
                this.requestId = await systemKeyRecoveryService.HandleNewRequestAsync(SelectedAdmin).ConfigureAwait(true);
            }
            catch (Exception)
            {
                if (await userInteraction.DisplayDialogAsync(
                        Translations.DataAccessErrorTitle,
                        Translations.DataAccessErrorMessage,
                        Translations.Retry,
                        Translations.Ok).ConfigureAwait(true))
                {
                    return;
                }
            }
            finally
            {
                IsBusy = false;
            }
            
            // Reached after success, or after a failure whose dialog returned false.
            await NavigationService.NavigateAsync("/DashboardMainPage")
                .ConfigureAwait(true);
        }
    }
}
