/*
 * View model for a page that lets the user scan a QR code, continue or exit. On initialization it
 * fetches the device overview for the current system. If that list is empty, it sets a flag and
 * relabels the continue button to Cancel. Continue then reads the flag to choose between going to
 * the dashboard's device tab and opening the device restore page.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Prism.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.Restore
{
    public class NoBackupCodePageViewModel : PageViewModel, IInitializeAsync
    {
        #region Fields
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;

        /// <summary>
        /// Set only by InitializeAsync when the device list is empty. While it stays false,
        /// Continue opens DeviceRestorePage.
        /// </summary>
        private bool noDevices;
        #endregion

        #region Properties
        IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        public string ContinueButtonText
        {
            get => continueButtonText;
            set => SetProperty(ref continueButtonText, value);
        }
        /// <summary>
        /// Starts as Continue and changes to Cancel when no devices are found, so the label matches
        /// where Continue will lead.
        /// </summary>
        string continueButtonText = Translations.Continue;
        #endregion

        #region CTor
        public NoBackupCodePageViewModel(IServiceClientProvider<IDeviceServiceClient> deviceClientProvider, IBaseServices baseServices) : base(baseServices)
        {
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
        }
        #endregion

        #region Navigation
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // ConfigureAwait(true) resumes on the captured context, so setting ContinueButtonText
            // raises its change notification there. A non-empty list leaves both the flag and the
            // label unchanged.
            if (!(await DeviceClient.GetDeviceOverviewForCurrentSystemAsync(false).ConfigureAwait(true)).Any())
            {
                noDevices = true;
                ContinueButtonText = Translations.Cancel;
            }
        }
        #endregion

        #region Scan Qr-Code
        public ICommand ScanBackupCodeCommand => this.CreateCommand(OnScanBackupCodeAsync);
        async Task OnScanBackupCodeAsync()
        {
            await NavigationService.NavigateAsync("ScanQrCodePage").ConfigureAwait(true);
        }
        #endregion

        #region Continue
        public ICommand ContinueCommand => this.CreateCommand(OnContinueAsync);
        async Task OnContinueAsync()
        {
            // The choice rests entirely on the flag captured during initialization, not on a fresh
            // device query.
            if (noDevices)
            {
                // go to dashboard, when there are no devices in the system
                await NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=DeviceOverviewPage").ConfigureAwait(true);
            }
            else
            {
                // Without a leading slash the page is pushed onto the current navigation stack, so
                // the user can go back here.
                await NavigationService.NavigateAsync("DeviceRestorePage").ConfigureAwait(true);
            }
        }
        #endregion

        #region Exit
        public ICommand ExitCommand => this.CreateCommand(OnExitAsync);
        async Task OnExitAsync()
        {
            // The leading slash makes this an absolute route that replaces the navigation stack
            // with the dashboard.
            await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
        }
        #endregion
    }
}
