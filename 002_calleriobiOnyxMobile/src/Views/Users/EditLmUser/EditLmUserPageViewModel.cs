/*
 * Prism view model for a page that edits an existing user's name and additional info.
 * InitializeAsync loads the current user and wraps the "UserDetails" navigation parameter in an
 * EditAdminViewModel. OnNavigatedTo and OnNavigatedFrom add and remove a PropertyChanged handler,
 * so SaveCommand's enabled state follows that model's IsValid. Saving updates the user through the
 * user service, then refreshes the device rules shared document, then goes back. Going back hands
 * the previous page the user id and whether anything changed. A ForbiddenException leads to the
 * logged-out page, and other failures show a data access error dialog.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Users.EditAdmin;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Users.EditLmUser
{
    public class EditLmUserPageViewModel : PageViewModel, IInitializeAsync
    {
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<EditLmUserPageViewModel> logger;
        private readonly IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesServiceProvider;
        /// <summary>
        /// Set in InitializeAsync and used only by IsOwnUserDetail; it stays null if loading fails.
        /// </summary>
        private UserDTO? currentUser;
        private EditAdminViewModel? editAdmin;

        private IDeviceRulesServiceClient DeviceRulesClient => deviceRulesServiceProvider.ServiceClient;
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        /// <summary>
        /// Lifted nullable comparison: when neither side has a user loaded, both are null and the
        /// result is true.
        /// </summary>
        public bool IsOwnUserDetail => EditAdmin?.User?.UserId == currentUser?.UserId;
        public bool IsSysAdmin => EditAdmin?.UserDetails?.UserRole == UserRole.SystemAdmin;
        public EditAdminViewModel? EditAdmin
        {
            get => editAdmin;
            set
            {
                // Both computed properties read EditAdmin, so bindings to them must be told it
                // changed as well.
                SetProperty(ref editAdmin, value);
                RaisePropertyChanged(nameof(IsSysAdmin));
                RaisePropertyChanged(nameof(IsOwnUserDetail));
            }
        }
        
        public ICommand SaveCommand { get; }
        public ICommand BackCommand { get; }

        public EditLmUserPageViewModel(IServiceClientProvider<IUserServiceClient> userClientProvider, IUserInteractionService userInteractionService, IBaseServices baseServices, IServiceClientProvider<IDeviceRulesServiceClient> deviceRulesServiceProvider, ILogger<EditLmUserPageViewModel> logger) : base(baseServices)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.deviceRulesServiceProvider = deviceRulesServiceProvider ?? throw new ArgumentNullException(nameof(deviceRulesServiceProvider));

            // SaveCommand enablement is taken from CanSave, while BackCommand has no predicate and
            // is always enabled.
            SaveCommand = this.CreateCommand(SaveAndNavigateBackAsync, CanSave);
            BackCommand = this.CreateCommand(OnNavigatingBackAsync, null);
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the property changes
                // below are raised there.
                currentUser = await UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);
                var userDetails = parameters.GetValue<UserDetailsDTO>("UserDetails");
                EditAdmin = new EditAdminViewModel(userDetails, string.Empty);
                // Marks the freshly built model as unchanged, so IsChanged becomes true only after
                // the user edits something.
                EditAdmin.AcceptChanges();
            }
            catch (ForbiddenException)
            {
                // Clears the busy state at once, because the normal flow that would clear it is
                // skipped.
                DeactivateBusyDelayed(0);
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed(0);
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, ex).ConfigureAwait(true);
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (EditAdmin is not null)
            {
                // When the page is shown again with new details, for example on returning from
                // another page, they replace the current ones.
                if (parameters.TryGetValue<UserDetailsDTO>("UserDetails", out var userDetails))
                {
                    EditAdmin.UserDetails = userDetails;
                }

                // Paired with the removal in OnNavigatedFrom, so each visit has exactly one
                // subscription and handlers do not pile up.
                EditAdmin.PropertyChanged += EditAdmin_PropertyChanged;
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            if (EditAdmin is not null)
            {
                EditAdmin.PropertyChanged -= EditAdmin_PropertyChanged;
            }
        }

        /// <summary>
        /// Any property change on the edit model may alter IsValid, so the command is asked to
        /// re-query CanSave.
        /// </summary>
        private void EditAdmin_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ((ICommandAdapter)SaveCommand).RaiseCanExecuteChanged();
        }

        private bool CanSave()
        {
            // Before initialization there is no model, so saving stays disabled.
            return EditAdmin?.IsValid ?? false;
        }

        private async Task OnNavigatingBackAsync()
        {
            // Keeps the later EditAdmin dereferences in this method and in NavigateBackAsync from
            // running on null.
            if (EditAdmin is null)
            {
                // Initialization did not finish, so there is nothing to save or hand back.
                await NavigationService.GoBackAsync().ConfigureAwait(true);
                return;
            }

            // Only edits to one's own details prompt; edits to other users are left unsaved and
            // the page goes back straight away.
            if (IsOwnUserDetail && EditAdmin.IsChanged)
            {
                // Choosing Cancel in this dialog falls through to a plain back navigation, which
                // drops the changes.
                if (EditAdmin.IsValid)
                {
                    // Ask whether changes should be saved
                    if (await userInteractionService.DisplayDialogAsync(Translations.CancelEditQuestionTitle, Translations.CancelEditQuestionMessage, Translations.Save, Translations.Cancel).ConfigureAwait(true))
                    {
                        await SaveAndNavigateBackAsync().ConfigureAwait(true);
                        return;
                    }
                }
                else
                {
                    // Ask whether editing should be cancelled even though data is not valid yet
                    if (!await userInteractionService.DisplayDialogAsync(Translations.CancelEditQuestionTitle, Translations.CancelEditQuestionMessage, Translations.Yes, Translations.No).ConfigureAwait(true))
                    {
                        // Answering No keeps the user on the page to go on editing.
                        return;
                    }
                }
            }

            await NavigateBackAsync().ConfigureAwait(true);
        }

        private async Task SaveAndNavigateBackAsync()
        {
            // The busy indicator is scheduled with a 1000 delay, so quick saves may finish before
            // it appears.
            ActivateBusyDelayed(1000);

            try
            {
                // If this throws, the back navigation is skipped and the page stays open after the
                // error handling.
                await SaveAsync().ConfigureAwait(true);
                DeactivateBusyDelayed(0);
                await NavigateBackAsync().ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed(0);
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed(0);
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, ex).ConfigureAwait(true);
            }
        }

        private async Task SaveAsync()
        {
            logger.LogInformation(TrackableEvent.EditPageBegin.ToString(), "EditAdminPage", "Page");

            // EditAdmin is not null-checked here; the callers are SaveCommand, which CanSave
            // disables without a model, and the back path after its null check.
            var userId = EditAdmin.User.UserId;
            // Only Name and AdditionalInfo are sent; other fields of the details are not part of
            // this update.
            var userSettings = new CreateOrUpdateUserDTO
            {
                Name = EditAdmin.Name,
                AdditionalInfo = EditAdmin.AdditionalInfo
            };

            await UserClient.UpdateAdminUserAsync(userId, userSettings).ConfigureAwait(true);

            // Runs only after the user update succeeded; if it fails, the user update has already
            // been applied and the error dialog still shows.
            await DeviceRulesClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);
            
            logger.LogInformation(TrackableEvent.EditPageComplete.ToString(), "EditAdminPage", "Page");
        }

        private async Task NavigateBackAsync()
        {
            // IsChanged is read after any save, so the previous page learns whether the details
            // were edited on this page.
            var parameters = new NavigationParameters
            {
                { "SelectedUserId", EditAdmin.User.UserId },
                { "UserDetailsChanged", EditAdmin.IsChanged },
            };
            await NavigationService.GoBackAsync(parameters).ConfigureAwait(true);
        }
    }
}
