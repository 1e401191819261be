/*
 * Lets the user restore a backup from a QR code, either scanned live by camera or decoded from an
 * image picked from the gallery, and offers a route to the manual restore page. Both QR paths put
 * the decoded text under the same navigation parameter and open the restore backup page. A
 * finished scan turns IsScanning off, and every arrival on the page turns it back on. The gallery
 * path holds IsBusy while it works and accepts only codes of 20 to 30 characters, showing an error
 * otherwise.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.QrCodeImage;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ZXing;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Restore
{
    public class ScanQrCodePageViewModel : PageViewModel
    {
        private readonly IUserInteractionService userInteractionService;
        private readonly IQrCodeImageReader qrCodeImageReader;
        private Result result;

        public ScanQrCodePageViewModel(
            IBaseServices baseServices,
            IUserInteractionService userInteractionService,
            IQrCodeImageReader qrCodeImageReader)
            : base(baseServices)
        {
            this.qrCodeImageReader = qrCodeImageReader ?? throw new System.ArgumentNullException(nameof(qrCodeImageReader));
            this.userInteractionService = userInteractionService;
            ScanFinishedCommand = this.CreateCommand<Result>(OnScanFinished);
            ManualRestoreCommand = this.CreateCommand(OnManualRestoreAsync);
        }

        public ICommand ScanFinishedCommand { get; }
        public ICommand ManualRestoreCommand { get; }
        /// <summary>
        /// Expression-bodied, so each read of this property builds a new command through
        /// LoadingCommand.
        /// </summary>
        public ICommand QrCodeFromGalleryCommand => LoadingCommand(OnCodeFromGalleryCommandAsync);

        private async Task OnManualRestoreAsync()
        {
            await NavigationService.NavigateAsync(nameof(ManualBackupRestorePage)).ConfigureAwait(true);
        }

        public Result Result { get => result; set => SetProperty(ref result, value); }

        public bool IsScanning { get => isScanning; set => SetProperty(ref isScanning, value); }

        /// <summary>
        /// Starts true so scanning is active from construction, before any navigation has happened.
        /// </summary>
        private bool isScanning = true;
        /// <summary>
        /// Bounds are inclusive: a 25-character code passes, while 31 or 19 characters are
        /// rejected.
        /// </summary>
        private const int MaxBackupCodeLength = 30;
        private const int MinBackupCodeLength = 20;

        /// <summary>
        /// Scanning is turned off before leaving, and the scanned text is passed on without the
        /// length check the gallery path applies.
        /// </summary>
        private async void OnScanFinished(Result result)
        {
            IsScanning = false;

            var navigationParameters = new NavigationParameters
            {
                { NavigationConstants.Onboarding.Backup.Parameters.QrcodeResult, result.Text }
            };
            await NavigationService.NavigateAsync(nameof(RestoreBackupPage), navigationParameters).ConfigureAwait(true);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Turns scanning back on each time the page is shown, since a finished scan leaves it
            // off.
            IsScanning = true;
        }

        private async Task OnCodeFromGalleryCommandAsync()
        {
            IsBusy = true;
            string? file = await qrCodeImageReader.PickImageAsync().ConfigureAwait(true);

            // A null or empty path skips decoding and only clears IsBusy below.
            if (!string.IsNullOrEmpty(file))
            {
                string? code = qrCodeImageReader.ReadQrCodeFromFile(file!);
                if (string.IsNullOrEmpty(code) || code!.Length > MaxBackupCodeLength || code.Length < MinBackupCodeLength)
                {
                    await userInteractionService.DisplayErrorAsync(
                        Translations.InvalidQrCodeTitle,
                        Translations.InvalidQrCodeMessage).ConfigureAwait(true);

                    // Cleared here because the early return skips the final reset.
                    IsBusy = false;
                    return;
                }

                var parameters = new NavigationParameters
                {
                    { NavigationConstants.Onboarding.Backup.Parameters.QrcodeResult, code }
                };
                await NavigationService.NavigateAsync(nameof(RestoreBackupPage), parameters).ConfigureAwait(true);
            }

            IsBusy = false;
        }
    }
}
