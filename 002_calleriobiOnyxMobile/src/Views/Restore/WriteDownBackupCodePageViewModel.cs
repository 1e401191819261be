/*
 * View model for a page that shows a backup or recovery code for the user to record, then moves
 * on. Initialize reads the navigation parameters and checks the onboarding mode. In recovery-code
 * mode it creates a recovery token and serializes it into QrCodeValue. Otherwise it fetches the
 * cloud key backup and picks the matching local key as the value. FinishedCommand and
 * ShareCodeCommand share the hasCodeBeenShared flag, so in recovery-code mode the user cannot
 * leave until sharing has been started.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.FormsServices.Invitation;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Navigation;
using Shiny;

namespace callerio.biOnyx.Mobile.Views.Restore
{
    public class WriteDownBackupCodePageViewModel : PageViewModel, IInitialize
    {
        private readonly IBackupKeyHandlingService backupKeyHandlingService;
        private readonly IInvitationService invitationService;
        private readonly IAppStateService appStateService;

        private string infoText = Translations.WriteDownBackupCodeMessage;
        public string InfoText { get => infoText; set => SetProperty(ref infoText, value); }

        private string title = Translations.SaveBackupCode;
        public string Title { get => title; set => SetProperty(ref title, value); }

        /// <summary>
        /// Set only by OnShareCodeCommandAsync and read only by OnFinishedAsync. It is never reset,
        /// so one share unlocks finishing for this view model's lifetime.
        /// </summary>
        private bool hasCodeBeenShared = false;
        private bool showQrCodeContent;
        private string qrCodeValue;
        private string nextNavigationPath;

        public string QrCodeValue
        {
            get => qrCodeValue;
            set => SetProperty(ref qrCodeValue, value);
        }

        public bool ShowQrCodeContent
        {
            get => showQrCodeContent;
            set => SetProperty(ref showQrCodeContent, value);
        }

        public WriteDownBackupCodePageViewModel(
            IBaseServices baseServices,
            IBackupKeyHandlingService backupKeyHandlingService,
            IInvitationService invitationService,
            IAppStateService appStateService) : base(baseServices)
        {
            this.backupKeyHandlingService = backupKeyHandlingService ?? throw new ArgumentException(null, nameof(backupKeyHandlingService));
            this.appStateService = appStateService ?? throw new ArgumentException(null, nameof(appStateService));
            this.invitationService = invitationService ?? throw new ArgumentNullException(nameof(invitationService));
        }

        /// <summary>
        /// Prism calls this on navigation, but async void means the caller does not wait for it.
        /// IsBusy stays true across the awaits below so the page can show loading.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {
            IsBusy = true;

            // When the key is absent, the field gets TryGetValue's default, and OnFinishedAsync
            // then decides between this path and the dashboard.
            parameters.TryGetValue("NextNavigationPath", out nextNavigationPath);

            if (parameters.TryGetValue("OverrideInfoText", out string overrideInfoMessage))
            {
                InfoText = overrideInfoMessage;
            }

            if (appStateService.OnboardingMode == SetOnboardingMode.OnboardingMode.RecoveryCode)
            {
                InfoText = Translations.WriteDownQRCodeMessage;
                Title = Translations.SaveQRCode;

                Token token = await backupKeyHandlingService.CreateRecoveryTokenAsync(default).ConfigureAwait(true);

                // A token with an empty value leaves QrCodeValue unset, so there is nothing to
                // share or show.
                if (!string.IsNullOrEmpty(token.Value))
                {
                    QrCodeValue = token.Serialize();
                    ShowQrCodeContent = !string.IsNullOrEmpty(QrCodeValue) && appStateService.OnboardingMode != SetOnboardingMode.OnboardingMode.RecoveryCode;
                }
            }
            else
            {
                InfoText = Translations.WriteDownBackupCodeMessage;
                Title = Translations.SaveBackupCode;

                // The cloud backup is fetched first, and the local keys are only read when a
                // backup exists, since matching needs both.
                UserKeyBackupDTO backup = await backupKeyHandlingService.FetchKeyBackupFromCloudAsync(null).ConfigureAwait(true);

                if (backup != null)
                {
                    List<string> keys = await backupKeyHandlingService.GetBackupKeyAsync(null).ConfigureAwait(true);

                    // GetMatchingBackupKey picks, from the local key list, the one belonging to
                    // the fetched backup, and that key becomes the displayed code.
                    QrCodeValue = backupKeyHandlingService.GetMatchingBackupKey(keys, backup);
                    RaisePropertyChanged(nameof(QrCodeValue));
                }

                // This runs whether or not a backup was found, so the content area can be visible
                // with no code set.
                ShowQrCodeContent = true;
                RaisePropertyChanged(nameof(ShowQrCodeContent));
            }

            IsBusy = false;
        }

        /// <summary>
        /// Expression-bodied, so each read of the property builds a new command around
        /// OnFinishedAsync.
        /// </summary>
        public ICommand FinishedCommand => LoadingCommand(OnFinishedAsync);

        private async Task OnFinishedAsync()
        {
            // In recovery-code mode, finishing before sharing only shows a warning dialog, and the
            // early return keeps the user on this page.
            if (appStateService.OnboardingMode == SetOnboardingMode.OnboardingMode.RecoveryCode && !hasCodeBeenShared)
            {
                await BaseServices.UserInteractionService.DisplayDialogAsync(Translations.CoupleQRCode, Translations.WriteDownQRCodeMessageWarning, Translations.Ok).ConfigureAwait(true);

                return;
            }

            if (nextNavigationPath.IsEmpty())
            {
                await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
            }
            else
            {
                await NavigationService.NavigateAsync(nextNavigationPath).ConfigureAwait(true);
            }
        }

        public ICommand ShareCodeCommand => this.CreateCommand(OnShareCodeCommandAsync);

        private async Task OnShareCodeCommandAsync()
        {
            // The flag is set before the share sheet opens, so finishing is unlocked even if the
            // user cancels the share.
            hasCodeBeenShared = true;
            // The current code is rendered as an image file with this fixed name and handed to the
            // system share sheet.
            await invitationService.ShareInvitationAsImageAndSharesheetAsync(QrCodeValue, "tempbackupqrcode.png").ConfigureAwait(true);
        }
    }
}
