/*
 * View model for the wizard step that adds a person: the user picks a role (standard user,
 * administrator or partner), fills in `NewUser`, and can attach a cropped profile picture, a
 * permission set and a validity period. The selected role and the scope flag drive the visibility
 * flags, the validity defaults and `CanGoForward`. Each edit of a date, time, permission or
 * `NewUser` error re-evaluates the forward command. `GoForwardAsync` picks one of three paths: a
 * standard user goes through the new-user wizard, an app-functions user gets fixed credential
 * permissions, and other roles go through the admin wizard. On each path, a system with exactly
 * one group skips the group step. `OnNavigatedTo` reads `CanAddAministrator` and `CanAddUser` and
 * selects the default role, and `GoBackwardsAsync` sends those two flags back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Controls.Permissions;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.ImageProvider;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Group;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Users.NewAdmin.Wizard;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Add;
using callerio.biOnyx.Mobile.Views.Users.NewUser.NewAdmin.AddAdmin;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Services;
using callerio.biOnyx.Mobile.Views.Users.NewUser.Wizard;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Users.NewPerson.Add
{
    public class AddNewPersonPageViewModel : WizardStepPageViewModel
    {
        /// <summary>
        /// The service clients are read through these providers on every use, by the `GroupClient`
        /// and `NewUserService` properties.
        /// </summary>
        private readonly IServiceClientProvider<IGroupServiceClient> groupClientProvider;
        private readonly INewAdminWizard adminWizard;
        private readonly IUserInteractionService userInteractionService;
        private readonly ILogger<AddNewPersonPageViewModel> logger;
        private readonly IImageProvider imageProvider;
        private readonly INewUserWizard newUserWizard;
        private readonly IServiceClientProvider<INewUserService> newUserServiceProvider;
        private readonly IAppStateService appState;

        /// <summary>
        /// Always paired with the `IsSelected` flag of the matching `RoleTypes` entry, which
        /// `SetSelectedRoleType` keeps in step.
        /// </summary>
        private RoleTypeViewModel selectedRoleType;
        /// <summary>
        /// The dates and times are kept apart here and combined into full timestamps only in
        /// `SetAdminDataAndNavigateNextPageAsync`.
        /// </summary>
        private DateTime? permissionsValidFrom;
        private DateTime? permissionsValidTo;
        private TimeSpan? timeValidFrom;
        private TimeSpan? timeValidTo;
        /// <summary>
        /// Both flags start true and are overwritten only when the navigation parameters carry a
        /// parseable value.
        /// </summary>
        private bool canAddAdministrator = true;
        private bool canAddUser = true;
        private bool isScopeActive;
        /// <summary>
        /// Taken from the incoming navigation parameters and passed on only along the admin path.
        /// </summary>
        private string filterCollectionUserEmails;
        /// <summary>
        /// Null until a picture is chosen. It is handed to `UserStepResult` as it is, so a user may
        /// be created without a picture.
        /// </summary>
        private byte[] profileImageData;

        private IGroupServiceClient GroupClient => this.groupClientProvider.ServiceClient;
        private INewUserService NewUserService => this.newUserServiceProvider.ServiceClient;

        public List<RoleTypeViewModel> RoleTypes { get; private set; }

        /// <summary>
        /// Built once by `InitializePermissions`. Each group's key is the shared
        /// `PermissionTypeGroupViewModel` that its permissions were created with.
        /// </summary>
        public List<IGrouping<PermissionTypeGroupViewModel, PermissionTypeViewModel>> Permissions { get; private set; }

        public RoleTypeViewModel SelectedRoleType
        {
            get => this.selectedRoleType;
            set => this.SetSelectedRoleType(value);
        }

        public DateTime? PermissionsValidFrom
        {
            get => this.permissionsValidFrom;
            // Every date and time setter re-evaluates the forward command, because `CanGoForward`
            // checks the range while the scope is active.
            set
            {
                this.SetProperty(ref this.permissionsValidFrom, value);
                this.StepForwardCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Recomputed on each read, so it follows the current day rather than the day the view
        /// model was built.
        /// </summary>
        public DateTime? PermissionsValidFromMinValue => DateTime.Today;

        public DateTime? PermissionsValidTo
        {
            get => this.permissionsValidTo;
            set
            {
                this.SetProperty(ref this.permissionsValidTo, value);
                this.StepForwardCommand.RaiseCanExecuteChanged();
            }
        }

        public DateTime? PermissionsValidToMinValue => DateTime.Today;

        public TimeSpan? TimeValidFrom
        {
            get => this.timeValidFrom;
            set
            {
                this.SetProperty(ref this.timeValidFrom, value);
                this.StepForwardCommand.RaiseCanExecuteChanged();
            }
        }

        public TimeSpan? TimeValidTo
        {
            get => this.timeValidTo;
            set
            {
                this.SetProperty(ref this.timeValidTo, value);
                this.StepForwardCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// These computed flags are not notified on their own. `SetSelectedRoleType` and
        /// `SetScopeActive` raise `PropertyChanged` for them after the role or the scope changes.
        /// </summary>
        public bool IsPermissionsVisible => this.SelectedRoleType.UserRole != UserRole.CallerioPartner;

        public bool IsScopeForAdministrator => this.SelectedRoleType.UserRole == UserRole.Administrator;

        public bool IsScopeForUser => this.SelectedRoleType.UserRole == UserRole.User;

        public bool IsActiveFromToVisible => this.SelectedRoleType.UserRole == UserRole.CallerioPartner ||
                                             this.SelectedRoleType.UserRole == UserRole.Administrator;

        public bool IsScopeForCallerioPartner => this.SelectedRoleType.UserRole == UserRole.CallerioPartner;

        public bool IsScopeActive
        {
            get => this.isScopeActive;
            set => this.SetScopeActive(value);
        }

        public ICommand UploadPictureCommand { get; set; }

        /// <summary>
        /// Rows per platform times the number of permission groups. For example, 3 groups give 480
        /// on Android, 450 on iOS and 0 elsewhere.
        /// </summary>
        public int PermissionsCollectionViewHeight => this.CalculatePermissionsCollectionViewHeight();

        public bool CanAddAdministrator
        {
            get => this.canAddAdministrator;
            set => this.SetProperty(ref this.canAddAdministrator, value);
        }

        public bool CanAddUser
        {
            get => this.canAddUser;
            set => this.SetProperty(ref this.canAddUser, value);
        }

        /// <summary>
        /// True only when the app state's onboarding mode is `OnBoarding`. This gates the
        /// can-execute of `UploadPictureCommand`.
        /// </summary>
        public bool ProfilePictureEnabled => this.appState.OnboardingMode == callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode.OnboardingMode.OnBoarding;

        private NewUserViewModel newUser;
        public NewUserViewModel NewUser
        {
            get => this.newUser;
            set => this.SetProperty(ref this.newUser, value);
        }

        #region Commands

        public ICommand SelectUserRoleCommand { get; }

        #endregion

        /// <summary>
        /// Every dependency except `baseServices` is null-checked here. The role types are set up
        /// before `NewUser` is created, and the forward-command checks can read both.
        /// </summary>
        public AddNewPersonPageViewModel(IServiceClientProvider<IGroupServiceClient> groupClientProvider,
            INewAdminWizard adminWizard,
            IImageProvider imageProvider,
            INewUserWizard newUserWizard,
            IServiceClientProvider<INewUserService> newUserServiceProvider,
            IAppStateService appStateService,
            IBaseServices baseServices,
            IUserInteractionService userInteractionService,
            ILogger<AddNewPersonPageViewModel> logger)
            : base(baseServices)
        {
            this.imageProvider = imageProvider ?? throw new ArgumentNullException(nameof(imageProvider));
            this.groupClientProvider = groupClientProvider ?? throw new ArgumentNullException(nameof(groupClientProvider));
            this.adminWizard = adminWizard ?? throw new ArgumentNullException(nameof(adminWizard));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.newUserServiceProvider = newUserServiceProvider ?? throw new ArgumentNullException(nameof(newUserServiceProvider));
            this.appState = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.newUserWizard = newUserWizard ?? throw new ArgumentNullException(nameof(newUserWizard));

            this.InitializeRoleTypes();

            this.InitializePermissions();

            // The payload is cast directly, so a payload that is not a `RoleTypeViewModel` throws
            // `InvalidCastException`.
            this.SelectUserRoleCommand = this.CreateCommand<object>(payLoad => this.SelectUserRoleAsync((RoleTypeViewModel)payLoad));

            this.NewUser = new NewUserViewModel();
            // `OnNavigatedTo` and `OnNavigatedFrom` also manage this subscription, removing it
            // before adding so that one handler stays attached.
            this.NewUser.ErrorsChanged += this.OnNewUserErrorsChanged;

            this.UploadPictureCommand = this.CreateCommand(this.OnUploadPictureAsync, () => ProfilePictureEnabled);
        }

        /// <summary>
        /// Asks the image provider for a square crop at size 400. A null stream means the pick was
        /// cancelled, and the current picture then stays. The bytes are kept so they can go into
        /// `UserStepResult`. The image source opens a fresh `MemoryStream` over those bytes each
        /// time, so the picture can be loaded more than once. Any exception shows the
        /// picture-selection error dialog and leaves `profileImageData` as it was, unless the
        /// failure comes after it was assigned.
        /// </summary>
        private async Task OnUploadPictureAsync()
        {
            try
            {
                logger.LogInformation(TrackableEvent.BrowseImagePage.ToString(), "AddUserPage", "Page");

                using var croppedImageStream = await imageProvider
                    .GetCroppedImageStreamAsync(CropSize.Square, 400)
                    .ConfigureAwait(true);

                if (croppedImageStream is null)
                {
                    logger.LogInformation(TrackableEvent.PictureSelectionCanceled.ToString(), "AddUserPage", "Page");
                    return;
                }

                var memStream = new System.IO.MemoryStream();
                await croppedImageStream.CopyToAsync(memStream).ConfigureAwait(true);

                memStream.Position = 0;

                profileImageData = memStream.ToArray();
                NewUser.ProfilePicture = ImageSource.FromStream(() => new System.IO.MemoryStream(profileImageData));
            }
            catch (Exception ex)
            {
                await this.userInteractionService
                    .DisplayErrorAsync(Translations.PictureSelectionErrorTitle, Translations.PictureSelectionErrorMessage, ex)
                    .ConfigureAwait(true);
            }
        }

        /// <summary>
        /// For a standard user, `CanGoForward` depends only on `NewUser.HasErrors`, so each change
        /// in the validation errors has to refresh the commands.
        /// </summary>
        private void OnNewUserErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            this.StepForwardCommand.RaiseCanExecuteChanged();
            this.StepBackwardsCommand.RaiseCanExecuteChanged();
        }

        private async Task SetUserDataAndNavigateNextPageAsync()
        {
            // Users with the app-functions role go through the admin wizard with preset
            // permissions. All others go through the new-user wizard.
            if (this.NewUser.IsUserWithAppFunctionsRole)
            {
                await this.SetUserWithRoleDataAndNavigateNextPageAsync().ConfigureAwait(true);
            }
            else
            {
                await this.SetStandardUserDataAndNavigateNextPageAsync().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// The result of `CompleteUserStep` is the default target, which is presumably the
        /// group-selection step. When the system has exactly one group, the user is created right
        /// away with that group and `UserRole.Unknown`. The wizard's `CreatedNewUser` result then
        /// replaces the target. Any failure of the group query goes up to the catch blocks in
        /// `GoForwardAsync`.
        /// </summary>
        private async Task SetStandardUserDataAndNavigateNextPageAsync()
        {
            var newUserStepResult = new UserStepResult(
                this.NewUser.FullName,
                this.NewUser.AdditionalInformation,
                profileImageData);

            var wizardNavigationResult = this.newUserWizard.CompleteUserStep(newUserStepResult);

            var groupOverviewDTOs = await this.GroupClient
                .GetGroupOverviewForCurrentSystemAsync()
                .ConfigureAwait(true);

            if (groupOverviewDTOs.Count() == 1)
            {
                this.newUserWizard.CompleteAddGroupStep(groupOverviewDTOs.First().Id);

                var userCreated = true;
                Guid? newUserId = null;

                try
                {
                    var createdNewUserId = await this.NewUserService.CreateNewUserAsync(
                        this.newUserWizard.UserStepResult,
                        UserRole.Unknown,
                        this.newUserWizard.GroupId).ConfigureAwait(true);

                    newUserId = createdNewUserId;
                }
                catch
                {
                    userCreated = false;
                }

                wizardNavigationResult = this.newUserWizard.CreatedNewUser(userCreated,
                    newUserId
                    );
            }

            await this.NavigationService.NavigateAsync(wizardNavigationResult).ConfigureAwait(true);
        }

        /// <summary>
        /// Always grants credential Read and PhoneCall to the User role, with no validity period.
        /// `newParameters` travels only when a single group lets `FinishedAddGroup` replace the
        /// `FinishedAddAdmin` result. With zero or several groups, the navigation carries no extra
        /// parameters.
        /// </summary>
        private async Task SetUserWithRoleDataAndNavigateNextPageAsync()
        {
            var userPermissionDTOs = new List<UserPermissionDTO>()
            {
                new UserPermissionDTO(PermissionGroupEnum.Credentials, PermissionTypeEnum.Read),
                new UserPermissionDTO(PermissionGroupEnum.Credentials, PermissionTypeEnum.PhoneCall)
            };

            var adminStepResult = new AdminStepResult(UserRole.User, userPermissionDTOs);

            var wizardNavigationResult = this.adminWizard.FinishedAddAdmin(adminStepResult);
            var groupOverviewDTOs = await this.GroupClient
                .GetGroupOverviewForCurrentSystemAsync()
                .ConfigureAwait(true);

            var newParameters = new NavigationParameters
                {
                    { "BackNavigationPath", "/DashboardMainPage?selectedTab=UserOverviewPage" },
                };

            if (groupOverviewDTOs.Count() == 1)
            {
                wizardNavigationResult = this.adminWizard.FinishedAddGroup(groupOverviewDTOs.First().Id, newParameters);
            }

            await this.NavigationService.NavigateAsync(wizardNavigationResult).ConfigureAwait(true);
        }

        /// <summary>
        /// The filter is stored before the base call. A flag whose parameter is missing or
        /// unparseable keeps its current value. A role that cannot be added is dimmed to 0.5
        /// opacity. The default role is chosen in priority order: User, then Administrator, then
        /// partner. When neither User nor Administrator is allowed, the partner entry is shown at
        /// full opacity and selected.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            this.filterCollectionUserEmails = parameters.GetValue<string>("FilterCollectionUserEmails");

            base.OnNavigatedTo(parameters);

            // Removing before adding means that neither the constructor's subscription nor
            // repeated visits leave the handler attached more than once.
            this.NewUser.ErrorsChanged -= this.OnNewUserErrorsChanged;
            this.NewUser.ErrorsChanged += this.OnNewUserErrorsChanged;

            var strValue = string.Empty;
            // This key must match the one written by `GoBackwardsAsync` character for character.
            // `bool.ToString` gives "True" or "False", which `bool.TryParse` accepts.
            if (parameters.TryGetValue("CanAddAministrator", out strValue))
            {
                if (bool.TryParse(strValue, out var result))
                {
                    CanAddAdministrator = result;

                    if (!CanAddAdministrator)
                    {
                        var adminRoleType = RoleTypes.Find(rt => rt.UserRole == UserRole.Administrator);
                        if (adminRoleType != null)
                        {
                            adminRoleType.OpacityValue = 0.5;
                        }
                    }
                }
            }

            strValue = string.Empty;
            if (parameters.TryGetValue("CanAddUser", out strValue))
            {
                if (bool.TryParse(strValue, out var result))
                {
                    CanAddUser = result;

                    if (!CanAddUser)
                    {
                        var userRoleType = RoleTypes.Find(rt => rt.UserRole == UserRole.User);
                        if (userRoleType != null)
                        {
                            userRoleType.OpacityValue = 0.5;
                        }
                    }
                }
            }

            // Example: with `CanAddUser` false and `CanAddAdministrator` true, Administrator is
            // selected. If `Find` returns null, `SelectUserRoleAsync` throws when it reads
            // `UserRole`.
            if (CanAddUser)
            {
                await this.SelectUserRoleAsync(RoleTypes.Find(rt => rt.UserRole == UserRole.User)).ConfigureAwait(true);
            }
            else if (CanAddAdministrator)
            {
                await this.SelectUserRoleAsync(RoleTypes.Find(rt => rt.UserRole == UserRole.Administrator)).ConfigureAwait(true);
            }
            else
            {
                var callerioPartnerRoleType = RoleTypes.Find(rt => rt.UserRole == UserRole.CallerioPartner);
                if (callerioPartnerRoleType != null)
                {
                    callerioPartnerRoleType.OpacityValue = 1.0;

                    await this.SelectUserRoleAsync(callerioPartnerRoleType).ConfigureAwait(true);
                }
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Stops error changes from re-evaluating the commands while another page is shown.
            this.NewUser.ErrorsChanged -= this.OnNewUserErrorsChanged;
        }

        /// <summary>
        /// Returns both flags so that the previous page can hand them back when this step is opened
        /// again.
        /// </summary>
        internal override async Task GoBackwardsAsync(object payload)
        {
            var parameter = new NavigationParameters
                {
                    { "CanAddAministrator", this.CanAddAdministrator.ToString() },
                    { "CanAddUser", this.CanAddUser.ToString() }
                };

            await this.NavigationService.GoBackAsync(parameter).ConfigureAwait(true);
        }

        /// <summary>
        /// The change is measured before `SetProperty` overwrites the field. Only a real change
        /// resets the validity period and refreshes the dependent flags, so setting the same value
        /// keeps the dates the user entered.
        /// </summary>
        private void SetScopeActive(bool enabled)
        {
            var valueChanged = enabled != this.isScopeActive;

            this.SetProperty(ref this.isScopeActive, enabled);

            if (valueChanged)
            {
                this.UpdateValidityTimePeriodOnRoleChange();

                this.RaisePropertyChanged(nameof(IsActiveFromToVisible));
                this.RaisePropertyChanged(nameof(IsScopeActive));
                this.RaisePropertyChanged(nameof(IsScopeForAdministrator));
                this.RaisePropertyChanged(nameof(IsScopeForUser));
                this.RaisePropertyChanged(nameof(IsScopeForCallerioPartner));
            }
        }

        /// <summary>
        /// An administrator is refused with a dialog when `CanAddAdministrator` is false. A
        /// standard user is ignored silently when `CanAddUser` is false. Any other role is always
        /// accepted.
        /// </summary>
        private async Task SelectUserRoleAsync(RoleTypeViewModel roleType)
        {
            if (!CanAddAdministrator && roleType.UserRole == UserRole.Administrator)
            {
                await this.userInteractionService.DisplayDialogAsync(
                    Translations.MaxAdministratorsReachedTitle,
                    Translations.MaxAdministratorsReachedText,
                    Translations.Ok).ConfigureAwait(true);
            }
            else if (CanAddUser || roleType.UserRole != UserRole.User)
            {
                // The role is set before the scope, so the reset inside `SetSelectedRoleType`
                // still sees the old scope. Trace from partner to Administrator: the scope is
                // still true, so the period becomes today plus 7 days. Then the scope turns false,
                // and `SetScopeActive` resets the period again to nulls.
                this.SelectedRoleType = roleType;
                this.IsScopeActive = this.SelectedRoleType.UserRole == UserRole.CallerioPartner;
            }
        }

        /// <summary>
        /// Each default group gets one group view model, which is shared as the group field of all
        /// its permissions. Grouping by that field then yields one `IGrouping` per group, keyed by
        /// the group view model. Group changes go to `PermissionGroupPropertyChanged` and
        /// permission changes go to `PermissionPropertyChanged`.
        /// </summary>
        private void InitializePermissions()
        {
            var permissionGrouping = DefaultPermissionConstants.DefaultPermissionGrouping.SelectMany(permissionGroup =>
            {
                var group = new PermissionTypeGroupViewModel(permissionGroup.Key, PermissionGroupPropertyChanged, true);
                return permissionGroup.Value.Select(permission => new PermissionTypeViewModel(permission,
                    PermissionPropertyChanged, true, true, group)).ToList();
            }).GroupBy(permissions => permissions.PermissionGroup);

            // Until this assignment, `Permissions` is null, so any group change raised during
            // construction returns early in `PermissionGroupPropertyChanged`.
            this.Permissions = permissionGrouping.ToList();
        }

        private void InitializeRoleTypes()
        {
            // `RoleTypes[0]` requires at least one default role. Otherwise the indexer throws
            // `ArgumentOutOfRangeException`.
            this.RoleTypes = DefaultPermissionConstants.DefaultPermissionRoles.Select(userRole => new RoleTypeViewModel(userRole)).ToList();
            this.SelectedRoleType = this.RoleTypes[0];
            this.IsScopeActive = this.SelectedRoleType.UserRole == UserRole.CallerioPartner;
        }

        /// <summary>
        /// Clears `IsSelected` on the previous entry and sets it on the new one. The validity
        /// period is reset only when there was no previous role or the role value differs, so
        /// picking the same role again keeps the dates. A null value throws at `value.UserRole` or
        /// `value.IsSelected`. `SetProperty` must run before the reset, because the reset reads
        /// `SelectedRoleType`.
        /// </summary>
        private void SetSelectedRoleType(RoleTypeViewModel value)
        {
            var changed = false;
            if (this.selectedRoleType != null)
            {
                this.selectedRoleType.IsSelected = false;

                if (this.selectedRoleType.UserRole != value.UserRole)
                {
                    changed = true;
                }
            }
            else
            {
                changed = true;
            }

            value.IsSelected = true;
            this.SetProperty(ref this.selectedRoleType, value);
            if (changed)
            {
                this.UpdateValidityTimePeriodOnRoleChange();
            }

            this.RaisePropertyChanged(nameof(IsPermissionsVisible));
            this.RaisePropertyChanged(nameof(IsActiveFromToVisible));
            this.RaisePropertyChanged(nameof(IsScopeActive));
            this.RaisePropertyChanged(nameof(IsScopeForAdministrator));
            this.RaisePropertyChanged(nameof(IsScopeForUser));

            this.StepForwardCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// A standard user needs only a valid `NewUser`. For other roles, an active scope first
        /// requires the range to be in order. An administrator also needs at least one enabled
        /// group holding a permission that is both enabled and permitted. A partner passes once the
        /// range check passes. Example: an administrator whose only permitted permission sits in a
        /// disabled group cannot go forward.
        /// </summary>
        internal override bool CanGoForward(object payload)
        {
            if (this.SelectedRoleType.UserRole == UserRole.User) // standard user
            {
                return !this.NewUser.HasErrors;
            }

            if (IsScopeActive)
            {
                if (!this.IsFromToDateTimeInRange())
                {
                    return false;
                }
            }

            if (this.SelectedRoleType.UserRole != UserRole.CallerioPartner)
            {
                return Permissions.Exists(permission => permission.Key.IsEnabled && permission.Any(p => p.IsEnabled && p.Permitted));
            }

            return true;
        }

        /// <summary>
        /// Unlike `IsFromToDateTimeInRange`, this corrects the values that are out of order. A
        /// start date after the end date resets the start to today. On the same day, a start time
        /// not before the end time resets the times to now and now plus one hour. Through the
        /// lifted operators, `&gt;` is false when either date is null, while two null dates count
        /// as equal. Each property write re-evaluates the forward command.
        /// </summary>
        internal bool IsFromToDateTimeValid()
        {
            var isValidRange = true;

            if (PermissionsValidFrom > PermissionsValidTo)
            {
                PermissionsValidFrom = DateTime.Today;
                isValidRange = false;
            }
            else if (PermissionsValidFrom == PermissionsValidTo)
            {
                if (TimeValidFrom.Value >= TimeValidTo.Value)
                {
                    var diff = TimeSpan.FromHours(1);
                    TimeValidFrom = DateTime.Now.TimeOfDay;
                    TimeValidTo = DateTime.Now.TimeOfDay.Add(diff);

                    isValidRange = false;
                }
            }

            if (!isValidRange)
            {
                // The error dialog is not awaited because this method runs synchronously. It
                // returns false straight away.
                _ = this.userInteractionService.DisplayErrorAsync(Translations.PermissionValidFromToInvalidTitle, Translations.PermissionValidFromToInvalidMessage);
            }

            return isValidRange;
        }

        /// <summary>
        /// Checks without side effects, for `CanGoForward`. Example: the same day with 09:00 to
        /// 09:00 fails. The defaults set on a role change pass, because their end date is 1 or 7
        /// days after the start.
        /// </summary>
        private bool IsFromToDateTimeInRange()
        {
            if (PermissionsValidFrom > PermissionsValidTo)
            {
                return false;
            }

            if (PermissionsValidFrom == PermissionsValidTo)
            {
                return TimeValidFrom.Value < TimeValidTo.Value;
            }

            return true;
        }

        /// <summary>
        /// An administrator without a scope has the whole period cleared, so `AdminStepResult`
        /// receives null start and end. A `ForbiddenException` from the chosen path leads to the
        /// logged-out page. Any other exception goes to the connection-error handler.
        /// </summary>
        internal override async Task GoForwardAsync(object payload)
        {
            if (this.SelectedRoleType.UserRole == UserRole.Administrator && !this.IsScopeActive)
            {
                this.PermissionsValidFrom = null;
                this.PermissionsValidTo = null;
                this.TimeValidFrom = null;
                this.TimeValidTo = null;
            }

            // Unsubscribing stops permission edits from re-evaluating the forward command while
            // this step is being left. The subscriptions are made in InitializePermissions and are
            // restored once navigation has finished or failed.
            foreach (var p in this.Permissions.SelectMany(p => p))
            {
                p.PropertyChanged -= PermissionPropertyChanged;
            }

            try
            {
                if (SelectedRoleType.UserRole == UserRole.User)
                {
                    await this.SetUserDataAndNavigateNextPageAsync().ConfigureAwait(true);
                    return;
                }

                await this.SetAdminDataAndNavigateNextPageAsync().ConfigureAwait(true);
            }
            catch (ForbiddenException)
            {
                await this.NavigationService.NavigateAsync("UserLoggedOutPage").ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await this.userInteractionService
                    .DisplayAndHandleConnectionErrorAsync(ex)
                    .ConfigureAwait(true);
            }
            finally
            {
                // Removing before adding leaves exactly one handler on each permission, even if
                // one was somehow still attached.
                foreach (var p in this.Permissions.SelectMany(p => p))
                {
                    p.PropertyChanged -= PermissionPropertyChanged;
                    p.PropertyChanged += PermissionPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Propagates the group's `IsEnabled` to each of its permissions on any property change of
        /// the group. Disabling a group also clears `Permitted`, but enabling it does not restore
        /// `Permitted`. The null check only covers a null `Permissions`. `First` throws
        /// `InvalidOperationException` when no group matches.
        /// </summary>
        private void PermissionGroupPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var permissionGroup = sender as PermissionTypeGroupViewModel;
            if (permissionGroup != null)
            {
                var permissionGroups = this.Permissions?.First(currentPermissionGroup => currentPermissionGroup.Key.PermissionGroup == permissionGroup.PermissionGroup);
                if (permissionGroups == null)
                {
                    return;
                }

                foreach (var permission in permissionGroups)
                {
                    permission.IsEnabled = permissionGroup.IsEnabled;
                    if (!permissionGroup.IsEnabled)
                    {
                        permission.Permitted = permissionGroup.IsEnabled;
                    }
                }
            }
        }

        /// <summary>
        /// Any property change of any permission re-evaluates the forward command, because
        /// `CanGoForward` reads `IsEnabled` and `Permitted`.
        /// </summary>
        private void PermissionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.StepForwardCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Recomputed on each read of `PermissionsCollectionViewHeight`, but that property is never
        /// notified, because the group count is fixed after construction.
        /// </summary>
        private int CalculatePermissionsCollectionViewHeight()
        {
            var result = 0;

            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.Android:
                    result = this.Permissions.Count * 160;
                    break;
                case Xamarin.Forms.Device.iOS:
                    result = this.Permissions.Count * 150;
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// When the scope is active and the range is invalid, this returns without navigating,
        /// after `IsFromToDateTimeValid` has corrected the values and shown the error. Each date is
        /// joined with its time at minute precision. The start gets 0 seconds and 0 ms, and the end
        /// gets 59 seconds and 999 ms, both as local time. Example: a from-time of 08:30 gives
        /// 08:30:00.000, and a to-time of 17:45 gives 17:45:59.999.
        /// </summary>
        private async Task SetAdminDataAndNavigateNextPageAsync()
        {
            if (IsScopeActive)
            {
                if (!this.IsFromToDateTimeValid())
                {
                    return;
                }
            }

            var startDateTime = this.PermissionsValidFrom;
            var endDateTime = this.PermissionsValidTo;

            // A date that has a value but no matching time throws `InvalidOperationException` on
            // `.Value`.
            if (this.PermissionsValidFrom.HasValue)
            {
                startDateTime = new DateTime(this.PermissionsValidFrom.Value.Year,
                                this.PermissionsValidFrom.Value.Month,
                                this.PermissionsValidFrom.Value.Day,
                                this.TimeValidFrom.Value.Hours,
                                this.TimeValidFrom.Value.Minutes,
                                0,
                                0,
                                DateTimeKind.Local);
            }

            if (this.PermissionsValidTo.HasValue)
            {
                endDateTime = new DateTime(this.PermissionsValidTo.Value.Year,
                                this.PermissionsValidTo.Value.Month,
                                this.PermissionsValidTo.Value.Day,
                                this.TimeValidTo.Value.Hours,
                                this.TimeValidTo.Value.Minutes,
                                59,
                                999,
                                DateTimeKind.Local);
            }

            // The permissions are always passed through `ToDTOs`, even for a partner, whose
            // permission section is hidden.
            var adminStepResult = new AdminStepResult(this.SelectedRoleType.UserRole, this.Permissions.ToDTOs(), startDateTime, endDateTime);

            var wizardNavigationResult = this.adminWizard.FinishedAddAdmin(adminStepResult);
            var groupOverviewDTOs = await this.GroupClient
                .GetGroupOverviewForCurrentSystemAsync()
                .ConfigureAwait(true);

            if (groupOverviewDTOs.Count() == 1)
            {
                wizardNavigationResult = this.adminWizard.FinishedAddGroup(groupOverviewDTOs.First().Id);
            }

            var newParameters = new NavigationParameters
            {
                { "FilterCollectionUserEmails", this.filterCollectionUserEmails },
                { "BackNavigationPath", "/DashboardMainPage?selectedTab=UserOverviewPage" },
            };

            // Navigates to the URL of the wizard result with its own parameters, so the email
            // filter and back path reach the next page.
            await this.NavigationService
                .NavigateAsync(wizardNavigationResult.NavigationUrl, newParameters)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// An administrator with an active scope gets today to 7 days later. An administrator
        /// without a scope gets all nulls. Every other role gets today to tomorrow. In both
        /// non-null cases, both times are set to the current time of day. Example: when called at
        /// 14:05, an administrator with a scope gets today 14:05 to 7 days later 14:05.
        /// </summary>
        private void UpdateValidityTimePeriodOnRoleChange()
        {
            if (this.SelectedRoleType.UserRole == UserRole.Administrator)
            {
                if (this.IsScopeActive)
                {
                    this.PermissionsValidFrom = DateTime.Today;
                    this.PermissionsValidTo = DateTime.Today.AddDays(7);
                    this.TimeValidFrom = DateTime.Now.TimeOfDay;
                    this.TimeValidTo = this.TimeValidFrom;
                }
                else
                {
                    this.PermissionsValidFrom = null;
                    this.PermissionsValidTo = null;
                    this.TimeValidFrom = null;
                    this.TimeValidTo = null;
                }
            }
            else
            {
                this.PermissionsValidFrom = DateTime.Today;
                this.PermissionsValidTo = DateTime.Today.AddDays(1);
                this.TimeValidFrom = DateTime.Now.TimeOfDay;
                this.TimeValidTo = this.TimeValidFrom;
            }
        }
    }
}
