/*
 * Backs the page where an admin user's details are edited: InitializeAsync loads the signed-in
 * user and builds an EditAdminViewModel from the "UserDetails" navigation parameter. The page then
 * tracks edits through that model's PropertyChanged event. The commands either navigate to the
 * email, permission or delete pages, passing the same UserDetails along, or save the name and
 * additional info and return to UserDetailPage. The subscription to PropertyChanged is made in
 * OnNavigatedTo and removed in OnNavigatedFrom, so it is held only while the page is shown. Server
 * calls share one handling pattern: a ForbiddenException leads to UserLoggedOutPage, and any other
 * failure is shown as a connection error.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.User;
using FFImageLoading;
using FFImageLoading.Cache;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Users.EditAdmin
{
    public class EditAdminPageViewModel : PageViewModel, IInitializeAsync
    {
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IAuthenticationService authenticationService;
        private readonly ILogger<EditAdminPageViewModel> logger;
        private readonly IDeviceRulesServiceClient deviceRulesServiceClient;
        /// <summary>
        /// Signed-in user, loaded in InitializeAsync and used only to decide whether the edited
        /// user is the signed-in user.
        /// </summary>
        private UserDTO currentUser;
        private readonly MemoryStream profileImageStream;
        private EditAdminViewModel editAdmin;
        private readonly bool isImageReset;
        private readonly IRuntimePlatform runtimePlatform;

        /// <summary>
        /// Read from the provider on each access rather than cached in a field.
        /// </summary>
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        /// <summary>
        /// If both the edited user and currentUser are unknown, null equals null, so this is true.
        /// </summary>
        public bool IsOwnUserDetail => EditAdmin?.User?.UserId == currentUser?.UserId;
        public bool IsSysAdmin => EditAdmin?.UserDetails?.UserRole == UserRole.SystemAdmin;
        public bool IsSysAdminAndOwner => (EditAdmin?.UserDetails?.UserRole == UserRole.SystemAdmin) && (EditAdmin?.User?.UserId == currentUser?.UserId);

        /// <summary>
        /// True only for a role other than NotAvailable, User and SystemAdmin, on another user's
        /// details; a missing role counts as neither NotAvailable nor User.
        /// </summary>
        public bool ShowPermissions => EditAdmin?.UserDetails?.UserRole != UserRole.NotAvailable && EditAdmin?.UserDetails?.UserRole != UserRole.User
            && !IsSysAdmin && !IsOwnUserDetail;


        public EditAdminViewModel EditAdmin
        {
            get => editAdmin;
            // The flags above are all derived from EditAdmin, so bindings to them are refreshed
            // whenever it is replaced.
            set
            {
                SetProperty(ref editAdmin, value);
                RaisePropertyChanged(nameof(IsSysAdmin));
                RaisePropertyChanged(nameof(IsSysAdminAndOwner));
                RaisePropertyChanged(nameof(IsOwnUserDetail));
                RaisePropertyChanged(nameof(ShowPermissions));
            }
        }

        public ICommand EditEmailCommand { get; }
        public ICommand EditPasswordCommand { get; }
        public ICommand EditPermissionsCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand NavigateDeleteAccountCommand { get; }

        public EditAdminPageViewModel(IServiceClientProvider<IUserServiceClient> userClientProvider,
            IUserInteractionService userInteractionService,
            IAuthenticationService authenticationService,
            IRuntimePlatform runtimePlatform,
            IBaseServices baseServices,
            IDeviceRulesServiceClient deviceRulesClient,
            ILogger<EditAdminPageViewModel> logger) : base(baseServices)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
            this.deviceRulesServiceClient = deviceRulesClient ?? throw new ArgumentNullException(nameof(deviceRulesClient));

            EditEmailCommand = this.CreateCommand(EditEmailAsync);
            EditPasswordCommand = this.CreateCommand(EditPasswordAsync);
            EditPermissionsCommand = this.CreateCommand(EditPermissionsAsync);
            // Save is the only command with a CanExecute, re-queried from
            // EditAdmin_PropertyChanged.
            SaveCommand = this.CreateCommand(SaveAndNavigateBackAsync, CanSave);
            BackCommand = this.CreateCommand(OnNavigatingBackAsync);
            NavigateDeleteAccountCommand = this.CreateCommand(OnNavigateDeleteAccountAsync);
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                // The current user is fetched before the model is built, so IsOwnUserDetail has
                // both sides once EditAdmin is set.
                currentUser = await UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);
                var userDetails = (UserDetailsDTO)parameters["UserDetails"];
                this.EditAdmin = new EditAdminViewModel(userDetails, string.Empty);
                // The constructor's setters mark the model as changed, so it is reset here;
                // otherwise Save would be enabled and a back tap would prompt before anything is
                // edited.
                this.EditAdmin.AcceptChanges();
            }
            catch (ForbiddenException)
            {
                // The busy state is cleared before navigating away or showing the error.
                DeactivateBusyDelayed(0);
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);

            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed(0);
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // EditAdmin stays null if InitializeAsync failed, so nothing is wired then.
            if (EditAdmin != null)
            {
                // When returning from a page that passes back "UserDetails", the new value
                // replaces the old one and, if it differs, marks the model changed.
                if (parameters.TryGetValue<UserDetailsDTO>("UserDetails", out var newUserDetails))
                {
                    EditAdmin.UserDetails = newUserDetails;
                }

                // Paired with the removal in OnNavigatedFrom so repeated visits do not add
                // duplicate handlers.
                this.EditAdmin.PropertyChanged += this.EditAdmin_PropertyChanged;
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            if (EditAdmin != null)
            {
                this.EditAdmin.PropertyChanged -= this.EditAdmin_PropertyChanged;
            }
        }

        /// <summary>
        /// Any property change on the model can change IsValid, so Save's enabled state is
        /// re-checked each time.
        /// </summary>
        private void EditAdmin_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ((ICommandAdapter)SaveCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// IsValid needs both a valid name and a pending change, so an unchanged model cannot be
        /// saved.
        /// </summary>
        private bool CanSave() => EditAdmin?.IsValid ?? false;

        private async Task EditPasswordAsync()
        {
            ActivateBusyDelayed(1000);

            try
            {
                // Checked before starting the reset so an offline device gets a data-access
                // message instead of a login error.
                if (!runtimePlatform.IsConnectedToInternet())
                {
                    DeactivateBusyDelayed(0);
                    await this.userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle,
                        Translations.DataAccessErrorMessage).ConfigureAwait(true);
                    return;
                }

                logger.LogInformation(TrackableEvent.ONX_Admin_ResetPasswordButtonTapped.ToString(), "EditAdminPage", "Page");
                await this.authenticationService.ResetPasswordAsync().ConfigureAwait(true);
                DeactivateBusyDelayed(0);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed(0);
                // Any reset failure is shown with the login error texts, with the exception passed
                // along.
                await this.userInteractionService.DisplayErrorAsync(Translations.LoginErrorTitle, Translations.LoginErrorMessage, ex).ConfigureAwait(true);
            }
        }

        private async Task EditPermissionsAsync()
        {
            ActivateBusyDelayed(1000);

            try
            {
                logger.LogInformation(TrackableEvent.ONX_Admin_EditPermissionsButtonTapped.ToString(), "EditAdminPage", "Page");
                // On success the busy state is cleared only after navigation completes.
                await this.NavigateWithUserDetailsAsync("EditPermissionsPage").ConfigureAwait(true);
                DeactivateBusyDelayed(0);
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed(0);
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);

            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed(0);
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        private async Task EditEmailAsync()
        {
            ActivateBusyDelayed(1000);

            try
            {
                logger.LogInformation(TrackableEvent.ONX_Auth_EditEmailButtonTapped.ToString(), "EditAdminPage", "Page");
                await this.NavigateWithUserDetailsAsync("EditEmailPage").ConfigureAwait(true);
                DeactivateBusyDelayed(0);
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed(0);
                await NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                DeactivateBusyDelayed(0);
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        private async Task OnNavigatingBackAsync()
        {
            // Only edits to one's own details prompt; leaving another user's page with changes
            // navigates back without asking.
            if (IsOwnUserDetail && EditAdmin.IsChanged)
            {
                if (EditAdmin.IsValid)
                {
                    // With valid edits the dialog offers Save or Cancel: Save saves and leaves,
                    // Cancel falls through and leaves without saving.
                    if (await userInteractionService
                        .DisplayDialogAsync(Translations.CancelEditQuestionTitle,
                            Translations.CancelEditQuestionMessage,
                            Translations.Save,
                            Translations.Cancel)
                        .ConfigureAwait(true))
                    {
                        // SaveAndNavigateBackAsync navigates itself, so this returns to avoid a
                        // second navigation.
                        await SaveAndNavigateBackAsync().ConfigureAwait(true);
                        return;
                    }
                }
                else if (!await userInteractionService
                    .DisplayDialogAsync(Translations.CancelEditQuestionTitle,
                        Translations.CancelEditQuestionMessage,
                        Translations.Yes,
                        Translations.No)
                    .ConfigureAwait(true))
                {
                    // With invalid edits, Yes leaves and discards them, No keeps the user on the
                    // page.
                    return;
                }
            }

            await NavigateBackAsync().ConfigureAwait(true);
        }

        private async Task OnNavigateDeleteAccountAsync()
        {
            // The delete confirmation page gets the same UserDetails the edit pages receive.
            var navigationParameters = new NavigationParameters
            {
                { "UserDetails", this.EditAdmin.UserDetails }
            };
            await NavigationService.NavigateAsync("DeleteAdminConfirmationPage", navigationParameters).ConfigureAwait(true);
        }

        private async Task SaveAndNavigateBackAsync()
        {
            ActivateBusyDelayed(1000);

            try
            {
                // Navigation back happens only after the save succeeds; on failure the page stays
                // open with the edits intact.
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
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        private async Task SaveAsync()
        {
            logger.LogInformation(TrackableEvent.ONX_Admin_SaveButtonTapped.ToString(), "EditAdminPage", "Page");
            var userId = EditAdmin.User.UserId;

            if (profileImageStream != null)
            {
                // Uploaded as JPEG for the edited user, not the signed-in one.
                await UserClient.SaveProfileImageForUserAsync(userId, profileImageStream, "image/jpeg").ConfigureAwait(true);
                // Every image cache is cleared so the changed profile picture is loaded again
                // instead of served from cache.
                await ImageService.Instance.InvalidateCacheAsync(CacheType.All).ConfigureAwait(true);
            }

            if (isImageReset)
            {
                await ImageService.Instance.InvalidateCacheAsync(CacheType.All).ConfigureAwait(true);
            }

            // Only Name and AdditionalInfo are sent; email and permissions are changed on their
            // own pages.
            var updateUserDTO = new CreateOrUpdateUserDTO
            {
                Name = EditAdmin.Name,
                AdditionalInfo = EditAdmin.AdditionalInfo,
            };
            // The device rules shared document is updated only after the admin update returns, so
            // a failed update skips it. A failure is thrown on to the caller, which shows it and
            // stays on the page.
            await UserClient.UpdateAdminUserAsync(userId, updateUserDTO).ConfigureAwait(true);
            await this.deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().ConfigureAwait(true);
            logger.LogInformation(TrackableEvent.ONX_Admin_SaveButtonSucceeded.ToString(), "EditAdminPage", "Page");
        }

        /// <summary>
        /// IsChanged is never reset after a save, so UserDetailsChanged reports true after any
        /// edit, whether it was saved or discarded.
        /// </summary>
        private async Task NavigateBackAsync()
        {
            var navigationParameters = new NavigationParameters
            {
                { "SelectedUserId", EditAdmin.User.UserId },
                { "UserDetailsChanged", EditAdmin.IsChanged }
            };

            await NavigationService.NavigateAsync("UserDetailPage", navigationParameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Used by both the email and permission commands so each target receives the current
        /// UserDetails.
        /// </summary>
        private async Task NavigateWithUserDetailsAsync(string target)
        {
            var navigationParameters = new NavigationParameters
            {
                { "UserDetails", EditAdmin.UserDetails }
            };

            await NavigationService.NavigateAsync(target, navigationParameters).ConfigureAwait(true);
        }
    }
}
