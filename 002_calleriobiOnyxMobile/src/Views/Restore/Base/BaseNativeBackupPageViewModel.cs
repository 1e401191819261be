/*
 * Backs a page that shows whether automatic backup is on and lets the user switch it. Initialize
 * reads the stored "BackupIsActivated" preference and asks the key-handling service whether a
 * valid backup key is on the device, then builds the last-backup text from that answer. The toggle
 * command splits by direction. Turning backup on fetches the current user, stores the preference,
 * asks the backup service to store the key for that user's id and shows a success alert. Turning
 * it off needs the user to confirm, then flips the flag and navigates to "DeactivateBackupPage"
 * without writing the preference here.
 */
namespace callerio.biOnyx.Mobile.Views.Restore.Base
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using callerio.biOnyx.Mobile.Common.Commands;
    using callerio.biOnyx.Mobile.Common.PageViewModels;
    using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
    using callerio.biOnyx.Mobile.Core.Localization;
    using callerio.biOnyx.Mobile.Core.PlatformServices;
    using callerio.biOnyx.Mobile.Core.Restore;
    using callerio.biOnyx.Mobile.Core.Services.Common;
    using callerio.biOnyx.Mobile.Core.Services.User;
    using callerio.biOnyx.Shared.Models.DTO.User;
    using Prism.Navigation;
    using Prism.Services;
    using Xamarin.Forms;

    public class BaseNativeBackupPageViewModel : PageViewModel, IInitialize
    {
        private readonly IPreferenceStorageService preferenceStorageService;
        private readonly IBackupService backupService;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IPageDialogService pageDialogService;
        private readonly IBackupKeyHandlingService backupKeyHandlingService;

        /// <summary>
        /// Backing field read directly by DeactivateOrActivateTextColor and
        /// DeactivateOrActivateText, so those two follow it without a field of their own.
        /// </summary>
        private bool isBackupActivated;
        private bool isBackupKeyOnDevice;
        private string lastBackupText;

        private IUserServiceClient UserClient => this.userClientProvider.ServiceClient;

        public ICommand ShowBackupQrCommand { get; }

        public ICommand DeactivateOrActivateCommand { get; }

        public BaseNativeBackupPageViewModel(
            IBaseServices baseServices,
            IBackupService backupService,
            IPreferenceStorageService preferenceStorageService,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IPageDialogService pageDialogService,
            IBackupKeyHandlingService backupKeyHandlingService)
            : base(baseServices)
        {
            this.backupKeyHandlingService = backupKeyHandlingService ?? throw new ArgumentNullException(nameof(backupKeyHandlingService));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.preferenceStorageService = preferenceStorageService ?? throw new ArgumentNullException(nameof(preferenceStorageService));
            this.backupService = backupService ?? throw new ArgumentNullException(nameof(backupService));
            this.pageDialogService = pageDialogService ?? throw new ArgumentNullException(nameof(pageDialogService));

            this.ShowBackupQrCommand = this.CreateCommand(this.OnShowBackupQrAsync);
            this.DeactivateOrActivateCommand = this.CreateCommand(this.OnDeactivateOrActivateAsync);
        }

        /// <summary>
        /// Raising notices for the two derived properties matters because they are computed from
        /// the field and would otherwise never refresh in the view. They come after SetProperty so
        /// listeners read the new value. They are raised on every set, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsBackupActivated
        {
            get => this.isBackupActivated;
            set
            {
                this.SetProperty(ref this.isBackupActivated, value);
                this.RaisePropertyChanged(nameof(this.DeactivateOrActivateTextColor));
                this.RaisePropertyChanged(nameof(this.DeactivateOrActivateText));
            }
        }

        public bool IsBackupKeyOnDevice
        {
            get => this.isBackupKeyOnDevice;
            set => this.SetProperty(ref this.isBackupKeyOnDevice, value);
        }

        public string LastBackupText { get => this.lastBackupText; set => this.SetProperty(ref this.lastBackupText, value); }

        public Color DeactivateOrActivateTextColor
        {
            get
            {
                if (this.isBackupActivated == true)
                {
                    // Looks up the colour resource by its key. If the key is missing,
                    // the cast of the null result throws.
                    Application.Current.Resources.TryGetValue("ErrorColor", out var errorColor);
                    return (Color)errorColor;
                }
                else
                {
                    Application.Current.Resources.TryGetValue("DeviceOnlineColor", out var successColor);
                    return (Color)successColor;
                }
            }
        }

        /// <summary>
        /// true gives the "Deactivate" label and false gives "Activate", matching the colour chosen
        /// above.
        /// </summary>
        public string DeactivateOrActivateText => this.isBackupActivated == true ? Translations.Deactivate : Translations.Activate;

        private async Task OnDeactivateOrActivateAsync()
        {
            // The command always moves to the opposite state: if backup is active, newBackupValue
            // is false and the confirmation branch runs.
            bool newBackupValue = !this.IsBackupActivated;

            if (newBackupValue == true)
            {
                // If this call throws, for example because fetching the user fails, the exception
                // leaves the method here, so neither the flag nor the alert below changes.
                await this.SetAutomaticBackupAsync(newBackupValue).ConfigureAwait(true);
            }

            if (newBackupValue == true)
            {
                this.IsBackupActivated = newBackupValue;
                await this.pageDialogService.DisplayAlertAsync(Translations.AutomaticBackup, Translations.AutomaticBackupSuccessfullyActivated, Translations.Ok).ConfigureAwait(true);
            }
            else
            {
                // Returning on cancel leaves IsBackupActivated untouched, so the button keeps its
                // current text and colour.
                if (!await this.BaseServices.UserInteractionService.DisplayDialogAsync(Translations.ResetBackupCode, Translations.NewBackupCodeIsCreated, Translations.Confirm, Translations.Cancel).ConfigureAwait(true))
                {
                    // cancel action
                    return;
                }

                this.IsBackupActivated = newBackupValue;
                await this.NavigationService.NavigateAsync("DeactivateBackupPage").ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Because this is async void, the caller does not wait for the key check;
        /// IsBackupKeyOnDevice and LastBackupText update only after the await completes, and an
        /// exception from it cannot be caught by the caller.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {
            // When the preference was never written, the default of true makes backup count as
            // activated.
            var isActivated = this.preferenceStorageService.GetPreference("BackupIsActivated", true);
            this.IsBackupActivated = isActivated;

            var isBackupKeyOnDevice = await this.backupKeyHandlingService.IsValidBackupKeyOnDeviceAsync().ConfigureAwait(true);
            this.IsBackupKeyOnDevice = isBackupKeyOnDevice;
            this.SetLastBackupText(this.IsBackupKeyOnDevice);
        }

        /// <summary>
        /// Fetches the user with refresh set to true before storing anything, so the preference is
        /// written only after a user id is available for the backup service.
        /// </summary>
        private async Task SetAutomaticBackupAsync(bool isActivated)
        {
            var userDto = await this.UserClient.GetCurrentUserAsync(true).ConfigureAwait(true);

            this.preferenceStorageService.SetPreference("BackupIsActivated", isActivated);

            this.backupService.NotifySystemToStoreBackupKeyWhenAllowed(userDto.UserId);

            // Uses the IsBackupKeyOnDevice value cached by Initialize, not a new device check, so
            // the text reflects the key state found when the page was initialized.
            this.SetLastBackupText(this.IsBackupKeyOnDevice);
        }

        /// <summary>
        /// With a key on the device, the text is the translated label, a space, and the stored
        /// "LastBackupTime" value, falling back to an empty string if none was stored. Without a
        /// key, only the no-key message is shown.
        /// </summary>
        private void SetLastBackupText(bool backupOnDevice)
        {
            if (backupOnDevice == true)
            {
                this.LastBackupText = Translations.LastBackup + " " + this.preferenceStorageService.GetPreference("LastBackupTime", string.Empty);
            }
            else
            {
                this.LastBackupText = Translations.NoBackupkeyAvailable;
            }
        }

        private async Task OnShowBackupQrAsync()
        {
            // Navigation to "QrCodePage" passes no parameters.
            await this.NavigationService.NavigateAsync("QrCodePage").ConfigureAwait(true);
        }
    }
}
