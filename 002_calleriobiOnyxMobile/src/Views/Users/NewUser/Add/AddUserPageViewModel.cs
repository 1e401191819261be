/*
 * Drives the add-user wizard step. Form state lives in a NewUserViewModel, and that form's
 * validation errors gate the forward and back commands. An optional profile picture is kept as raw
 * bytes. Stepping forward takes one of two paths, chosen by the form's role flag: a standard user
 * goes to the new-user wizard, and a user with the app-functions role goes to the admin wizard
 * with fixed app permissions. On either path, when the current system has exactly one group, that
 * group is chosen without asking, and a standard user is then created on the server at once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.ImageProvider;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Group;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.Wizard;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Services;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Users.NewUser.Add
{
    public class AddUserPageViewModel : WizardStepPageViewModel
    {
        /// <summary>
        /// Each service client is fetched from its provider on every access through the GroupClient
        /// and NewUserService properties.
        /// </summary>
        private readonly IServiceClientProvider<IGroupServiceClient> groupClientProvider;
        private readonly IImageProvider imageProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly INewUserWizard newUserWizard;
        private readonly IServiceClientProvider<Views.Users.NewUser.Services.INewUserService> newUserServiceProvider;
        private readonly IAppStateService appStateService;
        private readonly INewAdminWizard adminWizard;
        private readonly ILogger<AddUserPageViewModel> logger;

        /// <summary>
        /// Null until a picture is chosen, and passed as is into the user step result.
        /// </summary>
        private byte[] profileImageData;

        private NewUserViewModel newUser;
        private bool canAllowFunctionsViaApp;
        /// <summary>
        /// Set from navigation parameters in OnNavigatedTo; stays false when the parameters are
        /// null or lack the key, because TryGetValue writes the default on a miss.
        /// </summary>
        private bool allowDevicesPersons;
        private bool allowBluetoothOpening;

        private IGroupServiceClient GroupClient => this.groupClientProvider.ServiceClient;

        private Views.Users.NewUser.Services.INewUserService NewUserService => this.newUserServiceProvider.ServiceClient;

        public NewUserViewModel NewUser
        {
            get => this.newUser;
            set =>
                this.SetProperty(ref this.newUser, value);
        }

        public bool CanAllowFunctionsViaApp
        {
            get => this.canAllowFunctionsViaApp;
            set =>
                this.SetProperty(ref this.canAllowFunctionsViaApp, value);
        }

        public ICommand UploadPictureCommand { get; set; }

        public bool IsComfortMode { get; set; }

        /// <summary>
        /// Only expert mode enables the picture; this also serves as UploadPictureCommand's
        /// can-execute check.
        /// </summary>
        public bool ProfilePictureEnabled => this.appStateService.OnboardingMode == SetOnboardingMode.OnboardingMode.ExpertMode;

        public AddUserPageViewModel(
            IServiceClientProvider < IGroupServiceClient > groupClientProvider,
            IImageProvider imageProvider,
            IUserInteractionService userInteractionService,
            INewUserWizard newUserWizard,
            IServiceClientProvider < Services.INewUserService > newUserServiceProvider,
            IAppStateService appStateService,
            IBaseServices baseServices,
            INewAdminWizard adminWizard,
            ILogger<AddUserPageViewModel> logger)
            : base(baseServices)
        {
            this.groupClientProvider = groupClientProvider ?? throw new ArgumentNullException(nameof(groupClientProvider));
            this.imageProvider = imageProvider ?? throw new ArgumentNullException(nameof(imageProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.newUserWizard = newUserWizard ?? throw new ArgumentNullException(nameof(newUserWizard));
            this.newUserServiceProvider = newUserServiceProvider ?? throw new ArgumentNullException(nameof(newUserServiceProvider));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.adminWizard = adminWizard ?? throw new ArgumentNullException(nameof(adminWizard));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // True for every onboarding mode other than comfort mode.
            this.canAllowFunctionsViaApp = this.appStateService.OnboardingMode != SetOnboardingMode.OnboardingMode.ComfortMode;
            this.NewUser = new NewUserViewModel();
            // Subscribing here lets validation changes reach the step commands even before the
            // first navigation.
            this.NewUser.ErrorsChanged += this.OnNewUserErrorsChanged;
            this.UploadPictureCommand = this.CreateCommand(this.OnUploadPictureAsync, () => this.ProfilePictureEnabled);
            this.IsComfortMode = this.appStateService.OnboardingMode != SetOnboardingMode.OnboardingMode.ComfortMode;
        }

        private async Task OnUploadPictureAsync()
        {
            try
            {
                this.logger.LogInformation(TrackableEvent.ButtonClicked.ToString(), "AddUserPage", "Page");
                var imageStream = await this.imageProvider.GetCroppedImageStreamAsync(CropSize.Square, 400).ConfigureAwait(true);

                // A null stream means nothing was picked; any earlier picture and its bytes stay
                // as they were.
                if (imageStream == null)
                {
                    this.logger.LogInformation(TrackableEvent.UploadImageNoImageSelected.ToString(), "AddUserPage", "Page");
                    return;
                }

                // Each read of the ImageSource gets a new stream over the kept bytes.
                var memStream = new System.IO.MemoryStream();
                // Copying into memory keeps the bytes usable after the provider's stream is gone.
                await imageStream.CopyToAsync(memStream).ConfigureAwait(true);
                memStream.Position = 0;
                this.profileImageData = memStream.ToArray();
                this.NewUser.ProfilePicture = ImageSource.FromStream(() => new System.IO.MemoryStream(this.profileImageData));
            }
            catch (Exception ex)
            {
                // Any failure in picking or copying ends here with an error dialog; if it happens
                // before the bytes are stored, the previous picture stays.
                await this.userInteractionService.DisplayErrorAsync(
                    Translations.PictureSelectionErrorTitle,
                    Translations.PictureSelectionErrorMessage,
                    ex).ConfigureAwait(true);
            }
        }

        private void OnNewUserErrorsChanged(object sender, System.ComponentModel.DataErrorsChangedEventArgs e)
        {
            // Re-evaluating both commands makes the buttons follow HasErrors as soon as validation
            // changes.
            this.StepForwardCommand.RaiseCanExecuteChanged();
            this.StepBackwardsCommand.RaiseCanExecuteChanged();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Unsubscribing when leaving the page stops the form from driving this page's commands
            // while it is not shown.
            this.NewUser.ErrorsChanged -= this.OnNewUserErrorsChanged;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Removing first keeps exactly one subscription whether or not the constructor's or an
            // earlier one is still attached; a second += would run the handler twice per change.
            this.NewUser.ErrorsChanged -= this.OnNewUserErrorsChanged;
            this.NewUser.ErrorsChanged += this.OnNewUserErrorsChanged;

            if (parameters != null)
            {
                parameters.TryGetValue<bool>("AllowDevicesPersons", out this.allowDevicesPersons);
                parameters.TryGetValue<bool>("AllowBluetoothOpening", out this.allowBluetoothOpening);
            }
        }

        /// <summary>
        /// Forward is allowed only while the form has no errors, which NewUserViewModel sets from
        /// the name and role.
        /// </summary>
        internal override bool CanGoForward(object payload) => !this.NewUser.HasErrors;

        internal override async Task GoForwardAsync(object payload)
        {
            try
            {
                await this.SetUserDataAndNavigateNextPageAsync().ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                // A forbidden response sends the user to UserLoggedOutPage instead of the generic
                // connection error handling below.
                await this.NavigationService.NavigateAsync("UserLoggedOutPage", null).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await this.userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        private async Task SetUserDataAndNavigateNextPageAsync()
        {
            if (this.NewUser.IsUserWithAppFunctionsRole)
            {
                await this.SetUserWithRoleDataAndNavigateNextPageAsync().ConfigureAwait(true);
            }
            else
            {
                await this.SetStandardUserDataAndNavigateNextPageAsync().ConfigureAwait(true);
            }
        }

        private async Task SetStandardUserDataAndNavigateNextPageAsync()
        {
            // The result of CompleteUserStep is the navigation target unless the single-group
            // branch replaces it.
            var result = new Views.Users.NewUser.Wizard.UserStepResult(this.NewUser.FullName, this.NewUser.AdditionalInformation, this.profileImageData);
            var wizardResult = this.newUserWizard.CompleteUserStep(result);

            var groupOverview = await this.GroupClient.GetGroupOverviewForCurrentSystemAsync().ConfigureAwait(true);
            // Example: with exactly one group [A], A becomes the group and the user is created
            // here. With zero, two or more groups, navigation follows the user-step result
            // instead.
            if (groupOverview.Count() == 1)
            {
                this.newUserWizard.CompleteAddGroupStep(groupOverview.First().Id);
                var userCreated = true;
                Guid? newUserId = null;
                try
                {
                    this.IsBusy = true;
                    // The rights flags from navigation parameters decide the role the wizard maps
                    // to.
                    var userRole = this.newUserWizard.UserRightsToUserRole(this.allowBluetoothOpening, this.allowDevicesPersons);
                    newUserId = await this.NewUserService.CreateNewUserAsync(this.newUserWizard.UserStepResult, userRole, this.newUserWizard.GroupId).ConfigureAwait(true);
                    // An empty Guid from the service leads to the maximum-users dialog and a jump
                    // to the user overview tab, leaving the wizard; the finally block still clears
                    // IsBusy.
                    if (newUserId == Guid.Empty)
                    {
                        await this.userInteractionService.DisplayDialogAsync(
                            Translations.MaxUsersReachedTitle,
                            Translations.MaxUsersReachedText,
                            Translations.Ok).ConfigureAwait(true);
                        await this.NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=UserOverviewPage", null).ConfigureAwait(true);
                        return;
                    }
                }
                catch
                {
                    userCreated = false;
                }
                finally
                {
                    this.IsBusy = false;
                }

                // Replaces the navigation target with the outcome of the creation attempt, passing
                // the current device connection along.
                wizardResult = this.newUserWizard.CreatedNewUser(userCreated, newUserId, this.allowBluetoothOpening, this.allowDevicesPersons, this.appStateService.CurrentDeviceConnection);
            }

            await this.NavigationService.NavigateAsync(wizardResult).ConfigureAwait(true);
        }

        private async Task SetUserWithRoleDataAndNavigateNextPageAsync()
        {
            // Users with the app-functions role always get these two app permissions, access and
            // functions.
            var permissions = new System.Collections.Generic.List<UserPermissionDTO>
            {
                new UserPermissionDTO(PermissionGroupEnum.App, PermissionTypeEnum.Access),
                new UserPermissionDTO(PermissionGroupEnum.App, PermissionTypeEnum.Functions)
            };
            var result = new Views.Users.NewAdmin.Wizard.AdminStepResult(UserRole.App, permissions, null, null);
            var wizardResult = this.adminWizard.FinishedAddAdmin(result);

            var groupOverview = await this.GroupClient.GetGroupOverviewForCurrentSystemAsync().ConfigureAwait(true);
            var parameters = new Prism.Navigation.NavigationParameters();
            // These parameters, including the back path to the user overview tab, are used only on
            // the single-group path through FinishedAddGroup.
            parameters.Add("BackNavigationPath", "/DashboardMainPage?selectedTab=UserOverviewPage");

            if (groupOverview.Count() == 1)
            {
                wizardResult = this.adminWizard.FinishedAddGroup(groupOverview.First().Id, parameters);
            }

            await this.NavigationService.NavigateAsync(wizardResult).ConfigureAwait(true);
        }
    }
}
