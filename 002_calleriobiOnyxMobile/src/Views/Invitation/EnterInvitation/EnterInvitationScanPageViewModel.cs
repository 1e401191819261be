/*
 * Collects a QR code's text from the scanner result (ScanFinishedCommand) or from a picked gallery
 * image, then sends it through HandleTokenAsync, which navigates on according to the current mode.
 * The IsScanning flag acts as a gate: it is cleared as soon as a code is taken, so further scanner
 * results are dropped. It is set again when the page is shown, when a picked image yields nothing,
 * or after an invalid code's error dialog closes. OnNavigatedTo stores the device connection and
 * invitation id from the navigation parameters, and HandleTokenAsync later uses them to choose the
 * destination.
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
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Invitation;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using callerio.biOnyx.Mobile.FormsServices.QrCodeImage;
using callerio.biOnyx.Mobile.FormsServices.Startup;
using Prism.Navigation;
using Shiny;
using Xamarin.Forms;
using ZXing;

namespace callerio.biOnyx.Mobile.Views.Invitation.EnterInvitation
{
    public class EnterInvitationScanPageViewModel : PageViewModel
    {
        private readonly IUserInteractionService userInteractionService;
        private readonly IQrCodeImageReader qrCodeImageReader;
        private readonly IInvitationService invitationService;
        private readonly ApplicationStartupService applicationStartup;
        private string titleText;
        private string descriptionText;
        /// <summary>
        /// Starts true so that a scan result is accepted even before OnNavigatedTo has run.
        /// </summary>
        private bool isScanning = true;
        private Result result;
        /// <summary>
        /// Stays null unless a confirmInvitationGuid parameter arrives; in bionyx mode it is
        /// forwarded unchanged to EnterInvitationCodePage.
        /// </summary>
        private Guid? invitationId;
        /// <summary>
        /// Filled from the SelectedDevice parameter; when it is set in local mode, the scanned text
        /// is treated as a connection token for that device.
        /// </summary>
        private IDeviceConnection? deviceConnection;

        public ICommand ScanFinishedCommand { get; }
        /// <summary>
        /// Expression-bodied, so each read of this property wraps OnCodeFromGalleryCommandAsync in
        /// a new LoadingCommand.
        /// </summary>
        public ICommand QrCodeFromGalleryCommand => LoadingCommand(OnCodeFromGalleryCommandAsync);
        public ICommand EnterInvitationCodeCommand { get; set; }

        public EnterInvitationScanPageViewModel(IBaseServices baseServices, IUserInteractionService userInteractionService, IInvitationService invitationService, ApplicationStartupService applicationStartup, IQrCodeImageReader qrCodeImageReader) : base(baseServices)
        {
            // Only this dependency is checked here; a missing image reader throws
            // ArgumentNullException at construction.
            this.qrCodeImageReader = qrCodeImageReader ?? throw new ArgumentNullException(nameof(qrCodeImageReader));

            this.userInteractionService = userInteractionService;
            ScanFinishedCommand = this.CreateCommand<Result>(OnScanFinishedAsync);
            EnterInvitationCodeCommand = this.CreateCommand(EnterInvitationCodeAsync);

            this.invitationService = invitationService;
            this.applicationStartup = applicationStartup;
            // Notifies bindings of IsLocalMode once, so views read its value after construction.
            this.RaisePropertyChanged(nameof(IsLocalMode));
        }

        private async Task OnScanFinishedAsync(Result result)
        {
            // Clearing the flag before awaiting means that results arriving while navigation is in
            // progress fail this check and are ignored.
            if (IsScanning)
            {
                IsScanning = false;
                await this.HandleTokenAsync(result.Text).ConfigureAwait(true);
            }
        }

        private async Task HandleTokenAsync(string qrCodeResult)
        {
            // The checks run in order: local mode with a device, then bionyx mode, and only
            // otherwise is the mode decoded from the code itself.
            if (IsLocalMode && (deviceConnection is not null))
            {
                NavigationParameters parameters = (new NavigationParameters { { "SelectedDevice", deviceConnection }, { "ConnectionToken", qrCodeResult } });
                await NavigationService.NavigateAsync("ConnectWithTokenPage", parameters).ConfigureAwait(true);
            }
            else if (IsBionyxMode)
            {
                await NavigationService.NavigateAsync("EnterInvitationCodePage", new NavigationParameters { { "confirmInvitationGuid", invitationId }, { "invitationCode", qrCodeResult } }).ConfigureAwait(true);
            }
            else
            {
                // The decoded mode is stored in shared app state, so it persists beyond this page
                // and selects the branch below.
                BaseServices.appStateService.OnboardingMode = invitationService.GetOnboardingModeFromInvitationCode(qrCodeResult);
                if (BaseServices.appStateService.OnboardingMode == SetOnboardingMode.OnboardingMode.BionyxMode)
                {
                    NavigationParameters navigationParameters = new NavigationParameters();
                    navigationParameters.Add("StartComfortMode", true);
                    navigationParameters.Add("DoSusi", true);
                    navigationParameters.Add("SignInFailedPage", "EnterInvitationScanPage");

                    // The code is kept on the startup service instead of being passed as a
                    // parameter; the leading slash in the path makes Prism reset the navigation
                    // stack to the welcome page.
                    applicationStartup.PendingComfortmodeInvitationCode = qrCodeResult;
                    await NavigationService.NavigateAsync("/UserWelcomePage", navigationParameters).ConfigureAwait(true);
                }
                else if (BaseServices.appStateService.OnboardingMode == SetOnboardingMode.OnboardingMode.Localmode)
                {
                    await this.HandleLocalmodeTokenAsync(qrCodeResult).ConfigureAwait(true);
                }
                else
                {
                    // The dialog is shown on the main thread, and scanning is re-enabled only
                    // after it has been dismissed, so the same bad code is not handled again while
                    // the error is visible.
                    await BaseServices.platform.InvokeOnMainThreadAsync(async () =>
                    {
                        await userInteractionService.DisplayErrorAsync(Translations.InvalidQrCodeTitle, Translations.InvalidQrCodeMessage).ConfigureAwait(true);
                        IsScanning = true;
                    }).ConfigureAwait(true);
                }
            }
        }

        private async Task HandleLocalmodeTokenAsync(string qrCodeResult)
        {
            // The token's Iss value becomes the single entry in the DeviceIds list that the device
            // search page receives.
            Token token = Token.DeserializeToken(qrCodeResult);
            string deviceId = token.GetIss();
            NavigationParameters parameters = (new NavigationParameters { { "DeviceIds", new List<string>() { deviceId } }, { "Token", token } });
            await this.NavigationService.NavigateAsync(new WizardNavigationResult("SearchDeviceForInvitationPage", parameters)).ConfigureAwait(true);
        }

        public string TitleText
        {
            get
            {
                return titleText;
            }

            set
            {
                this.SetProperty(ref titleText, value);
            }
        }

        public string DescriptionText
        {
            get
            {
                return descriptionText;
            }

            set
            {
                this.SetProperty(ref descriptionText, value);
            }
        }

        /// <summary>
        /// Bindable scan result; none of the handlers here assign it.
        /// </summary>
        public Result Result { get => result; set => SetProperty(ref result, value); }

        public bool IsScanning
        {
            get
            {
                return isScanning;
            }

            set
            {
                this.SetProperty(ref isScanning, value);
            }
        }

        /// <summary>
        /// The strings convert implicitly to file image sources: an exit icon in local mode and a
        /// back arrow otherwise.
        /// </summary>
        public ImageSource BackButtonSource
        {
            get
            {
                if (IsLocalMode)
                {
                    return "ic_searchbar_exit";
                }
                else
                {
                    return "back_arrow";
                }
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            bool isInvitation = false;
            // If parameters is null these calls are skipped, and deviceConnection keeps the value
            // it had from an earlier visit.
            _ = parameters?.TryGetValue("SelectedDevice", out deviceConnection);
            _ = parameters?.TryGetValue("Invitation", out isInvitation);

            // The Invitation flag takes priority over a selected device when the title is chosen;
            // only the generic case shows description text.
            if (isInvitation)
            {
                TitleText = Translations.ScanInvitationCode;
                DescriptionText = string.Empty;
            }
            else if (deviceConnection is not null)
            {
                TitleText = Translations.ScanCoupleQrCode;
                DescriptionText = string.Empty;
            }
            else
            {
                TitleText = Translations.ScanQrCode;
                DescriptionText = Translations.ScanQrCodeText;
            }

            Guid result = Guid.Empty;
            // Without this key, invitationId keeps any earlier value instead of being cleared.
            if (parameters?.TryGetValue("confirmInvitationGuid", out result) ?? false)
            {
                invitationId = result;
            }

            // Re-arms the gate on every arrival, for example when coming back after a code was
            // already handled.
            IsScanning = true;
        }

        private async Task OnCodeFromGalleryCommandAsync()
        {
            // Scanning is paused while the picker is open, so a scanner result cannot compete with
            // the picked image.
            IsScanning = false;
            IsBusy = true;
            string? fileName = await qrCodeImageReader.PickImageAsync().ConfigureAwait(true);
            if (!String.IsNullOrEmpty(fileName))
            {
                var token = qrCodeImageReader.ReadQrCodeFromFile(fileName);
                if (token != null)
                {
                    // On success IsScanning stays false; HandleTokenAsync re-enables it itself
                    // when the code is invalid.
                    await HandleTokenAsync(token).ConfigureAwait(true);
                    IsBusy = false;
                    return;
                }
            }

            // Reached when the picker is cancelled (empty name) or the image holds no readable
            // code, so scanning resumes.
            IsBusy = false;
            IsScanning = true;
        }

        public override void OnBackButtonPressed()
        {
            IsScanning = false;
            if (IsLocalMode)
            {
                // In local mode, going back opens ChangeDeviceConnectionPage instead of the
                // previous page; this call is not awaited.
                NavigationService.NavigateAsync("ChangeDeviceConnectionPage", null);
            }
            else
            {
                base.OnBackButtonPressed();
            }
        }

        private async Task EnterInvitationCodeAsync()
        {
            // The scanner is stopped before the manual entry page opens, and the page receives the
            // Invitation flag.
            IsScanning = false;
            await this.NavigationService.NavigateAsync("EnterInvitationCodePage", (new NavigationParameters { { "Invitation", true } })).ConfigureAwait(true);
        }
    }
}
