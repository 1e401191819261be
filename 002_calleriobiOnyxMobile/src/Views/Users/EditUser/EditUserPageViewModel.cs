/*
 * Edits the current user's own entry on the page that shows a selected user's details.
 * InitializeAsync reads the caller's role for the current system and loads the details passed in
 * by navigation into an EditUserViewModel. The save and back commands both end in
 * NavigateBackAsync, which tells the previous page which user was edited and whether anything
 * changed. Save sends the name and additional info, then refreshes the device rules document, and
 * only navigates back if both calls succeed. A forbidden response on either path sends the app to
 * the logged-out page.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.User;
using FFImageLoading;
using FFImageLoading.Cache;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Users.EditUser
{
    public class EditUserPageViewModel : PageViewModel, IInitializeAsync
    {
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IAppStateService appState;
        private readonly ILogger<EditUserPageViewModel> logger;
        private readonly IDeviceRulesServiceClient deviceRulesServiceClient;
        private readonly MemoryStream profilImageStream;
        private EditUserViewModel editUser;
        private bool isAdmin;
        private readonly bool isImageReset;

        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        public bool IsAdmin
        {
            get => isAdmin;
            set => SetProperty(ref isAdmin, value);
        }

        public EditUserViewModel EditUser
        {
            get => editUser;
            set => SetProperty(ref editUser, value);
        }

        public ICommand SaveCommand { get; }

        public ICommand BackCommand { get; }

        public EditUserPageViewModel(
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            IAppStateService appStateService,
            IDeviceRulesServiceClient deviceRulesClient,
            ILogger<EditUserPageViewModel> logger)
            : base(baseServices)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            appState = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            deviceRulesServiceClient = deviceRulesClient ?? throw new ArgumentNullException(nameof(deviceRulesClient));

            // A blank instance keeps EditUser non-null before InitializeAsync runs, so the command
            // predicate and NavigateBackAsync can read it.
            EditUser = new EditUserViewModel();

            // Observing EditUser.IsValid makes Prism re-query the predicate whenever IsValid is
            // raised, so Save is enabled only while the name passes validation and an edit is
            // pending.
            SaveCommand = this.CreateCommand(SaveAndNavigateBackAsync, () => EditUser.IsValid)
                .ObservesProperty(() => EditUser.IsValid);
            BackCommand = this.CreateCommand(OnNavigatingBackAsync);
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            try
            {
                UserDTO user = await UserClient.GetCurrentUserAsync(refresh: false)
                    .ConfigureAwait(true);

                // The role is chosen per system: only the entry whose SystemId equals the app's
                // current system counts. A user with roles on other systems alone gets the error
                // below.
                SystemRoleDTO currentSystemRole = user.SystemRoles
                    .FirstOrDefault(r => r.SystemId == appState.CurrentSystemId);

                if (currentSystemRole == null)
                {
                    var exception = new InvalidOperationException("User is not justified on current system.");
                    await userInteractionService.DisplayErrorAsync(Translations.Error, Translations.UserNotPermitted, exception)
                        .ConfigureAwait(true);
                    // Returning here leaves the blank EditUser in place, so no details are shown.
                    return;
                }

                var userRole = currentSystemRole.UserRole;
                // Admin and SuperAdmin both count as admin, which makes the back command ask for
                // confirmation before leaving.
                var isAdmin = (userRole == UserRole.Admin || userRole == UserRole.SuperAdmin);

                if (isAdmin)
                {
                    IsAdmin = true;
                }

                // A missing value, or one that is not a UserDetailsDTO, makes this line or the
                // next throw; the general catch below reports it.
                var details = (UserDetailsDTO) parameters["UserDetails"];
                // The endpoint string is passed on as an ImageSource through Xamarin.Forms'
                // implicit string conversion.
                string profileImagePath = UserClient.ConstructProfilePictureEndpoint(details.User.UserId);

                EditUser = new EditUserViewModel(details, profileImagePath);
                // The constructor's setters mark the model as changed, so this reset is needed.
                // Without it IsValid would be true at once and Save would be enabled before any
                // edit.
                EditUser.AcceptChanges();
                DeactivateBusyDelayed();
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed();
                await NavigationService.NavigateAsync("UserLoggedOutPage")
                    .ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                DeactivateBusyDelayed();
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(exception)
                    .ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Non-admins leave at once. For admins, a valid pending edit offers Save or Cancel: Save
        /// saves and leaves, and Cancel still leaves without saving. Otherwise Yes leaves and No
        /// stays. Because IsValid includes IsChanged, an admin with no edits also gets the Yes/No
        /// prompt.
        /// </summary>
        private async Task OnNavigatingBackAsync()
        {
            if (IsAdmin)
            {
                if (EditUser.IsValid)
                {
                    var hasApproved = await userInteractionService.DisplayDialogAsync(
                        Translations.CancelEditQuestionTitle,
                        Translations.CancelEditQuestionMessage,
                        Translations.Save,
                        Translations.Cancel)
                        .ConfigureAwait(true);

                    if (hasApproved)
                    {
                        await SaveAndNavigateBackAsync()
                            .ConfigureAwait(true);
                        return;
                    }
                }
                else
                {
                    var hasApproved = await userInteractionService.DisplayDialogAsync(
                        Translations.CancelEditQuestionTitle,
                        Translations.CancelEditQuestionMessage,
                        Translations.Yes,
                        Translations.No)
                        .ConfigureAwait(true);

                    if (!hasApproved)
                    {
                        return;
                    }
                }
            }

            await NavigateBackAsync()
                .ConfigureAwait(true);
        }

        /// <summary>
        /// The busy indicator is turned off on every path before navigating or showing an error.
        /// Any failure keeps the page open.
        /// </summary>
        private async Task SaveAndNavigateBackAsync()
        {
            ActivateBusyDelayed(1000);

            try
            {
                await SaveAsync()
                    .ConfigureAwait(true);

                DeactivateBusyDelayed();

                await NavigateBackAsync()
                    .ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                DeactivateBusyDelayed();
                await NavigationService.NavigateAsync("UserLoggedOutPage")
                    .ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                DeactivateBusyDelayed();
                await userInteractionService.DisplayAndHandleConnectionErrorAsync(exception)
                    .ConfigureAwait(true);
            }
        }

        private async Task SaveAsync()
        {
            // Two log entries mark the save: this one when it starts and the update event at the
            // end, which is written only if both service calls succeed.
            logger.LogInformation(TrackableEvent.UIEvent.ToString(), "EditUserPage", "Page");

            var userId = EditUser.User.UserId;

            if (profilImageStream != null)
            {
                await UserClient.SaveProfileImageForUserAsync(userId, profilImageStream, "image/jpeg")
                    .ConfigureAwait(true);

                await ImageService.Instance.InvalidateCacheAsync(CacheType.All)
                    .ConfigureAwait(true);
            }

            if (isImageReset)
            {
                await ImageService.Instance.InvalidateCacheAsync(CacheType.All)
                    .ConfigureAwait(true);
            }

            // Only the name and additional info are sent; other user fields are not part of this
            // request.
            var userData = new CreateOrUpdateUserDTO
            {
                Name = EditUser.Name,
                AdditionalInfo = EditUser.AdditionalInfo
            };

            // Failures of the user update or the rules update are thrown on to the caller, which
            // shows them and stays on the page instead of navigating back.
            await UserClient.CreateOrUpdateNonAdminUserAsync(userId, userData)
                .ConfigureAwait(true);

            // The rules document is refreshed only after the user update succeeded, because an
            // exception there skips this call.
            await deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync()
                .ConfigureAwait(true);

            logger.LogInformation(TrackableEvent.UpdateEvent.ToString(), "EditUserPage", "Page");
        }

        private async Task NavigateBackAsync()
        {
            // After a save IsChanged is still true, so the previous page is told to reload. When
            // leaving without saving, the flag reports whether unsaved edits existed.
            var navigationParameter = new NavigationParameters
            {
                { "SelectedUserId", EditUser.User.UserId },
                { "UserDetailsChanged", EditUser.IsChanged },
            };

            await NavigationService.GoBackAsync(navigationParameter)
                .ConfigureAwait(true);
        }
    }
}
