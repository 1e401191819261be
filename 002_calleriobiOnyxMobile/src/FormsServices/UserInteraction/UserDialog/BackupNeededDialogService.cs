/*
 * Shows the "backup needed" dialog and runs the action the user picks from it. DisplayAsync stores
 * the device id, InitAsync loads the current user to decide whether deleting the device is
 * offered, and BackupNeededLogicAsync builds the buttons whose actions call OnDeleteDeviceAsync or
 * OnScanQrCodeAsync. State sits in the public properties DeviceId, CurrentUser and
 * IsDeleteDeviceAllowed, so each DisplayAsync call overwrites what the previous one set. Deleting
 * asks for confirmation, resolves the device serial and its variant, force-deletes the device and
 * then navigates to the device overview tab.
 */
using System;
using System.Collections.Generic;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Core.UserInteraction.UserDialog;
using callerio.biOnyx.Mobile.FormsServices.DeviceDelete;
using Prism.Navigation;
using System.Threading.Tasks;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Device;

namespace callerio.biOnyx.Mobile.FormsServices.UserInteraction.UserDialog
{
    public class BackupNeededDialogService : IBackupNeededDialogService
    {
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IAppStateService appStateService;
        private readonly IDeviceDeleteService deviceDeleteService;
        private readonly INavigationService navigationService;

        public IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;

        public IUserServiceClient UserClient => this.userClientProvider.ServiceClient;

        public string DeviceId { get; set; }

        public UserDTO CurrentUser { get; set; }

        public bool IsDeleteDeviceAllowed { get; set; }

        public BackupNeededDialogService(IBaseServices baseServices, IServiceClientProvider<IDeviceServiceClient> deviceClientProvider, IUserInteractionService userInteractionService, IServiceClientProvider<IUserServiceClient> userClientProvider, IAppStateService appStateService, INavigationService navigationService, IDeviceDeleteService deviceDeleteService)
        {
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            this.deviceDeleteService = deviceDeleteService ?? throw new ArgumentNullException(nameof(deviceDeleteService));
        }

        /// <summary>
        /// Deletion is allowed only when the user's own system is the current system and a
        /// non-blank device id was given. Any failure, including a null user throwing on
        /// OwnSystemId, is shown as a connection error; the properties then keep their earlier
        /// values and DisplayAsync still goes on to show the dialog.
        /// </summary>
        private async Task InitAsync()
        {
            try
            {
                UserDTO user = await this.UserClient.GetCurrentUserAsync(false).ConfigureAwait(true);

                this.CurrentUser = user;
                this.IsDeleteDeviceAllowed =
                    user.OwnSystemId.Equals(this.appStateService.CurrentSystemId) &&
                    !string.IsNullOrWhiteSpace(this.DeviceId);
            }
            catch (Exception ex)
            {
                await this.userInteractionService.DisplayAndHandleConnectionErrorAsync(ex).ConfigureAwait(true);
            }
        }

        #region Dialog handling

        /// <summary>
        /// msgErr follows the step reached, so the error shown in the catch names the action that
        /// failed: the reset-and-delete text before the serial is resolved, the plain delete text
        /// after.
        /// </summary>
        private async Task OnDeleteDeviceAsync()
        {
              var readyToDelete = await this.userInteractionService.DisplayDialogAsync(
                Translations.DeleteAndResetDeviceConfirmationTitle,
                Translations.DeleteAndResetDeviceConfirmationText,
                Translations.DeleteAndResetDevice,
                Translations.Cancel).ConfigureAwait(true);

            // Declining the confirmation leaves the device untouched and shows nothing more.
            if (!readyToDelete) return;

            string msgErr = Translations.DeleteAndResetDeviceFailed;
            try
            {
                DeviceInformationDTO deviceInfo = await this.DeviceClient.GetDeviceInformationAsync(this.DeviceId, true).ConfigureAwait(true);
                // When no serial can be resolved from the device information, an error naming the
                // device id is shown and the method returns without deleting or navigating.
                if (!deviceInfo.ResolveDeviceIdForResetDeleteDevice(
                    this.DeviceId,
                    out var deviceSerial, 
                    out var deviceSerialVariant))
                {
                    msgErr = Translations.DeleteDeviceFailed;
                    string details = Translations.NameDeviceEntryLabel + ": '" + this.DeviceId + "'";
                    await this.userInteractionService.DisplayErrorAsync(msgErr, details).ConfigureAwait(true);
                    return;
                }

                // A missing variant is passed on as a null serial number.
                string serialDeviceVariant = deviceSerialVariant?.Serialnumber;
                if (readyToDelete)
                {
                    msgErr = Translations.DeleteDeviceFailed;
                    await this.deviceDeleteService.ForceDeleteDeviceAsync(deviceSerial.Serialnumber, serialDeviceVariant).ConfigureAwait(true);

                    await this.userInteractionService.DisplayDialogAsync(
                        Translations.DeleteDeviceSuccess,
                        Translations.DeleteDeviceSuccessInfo,
                        Translations.Ok).ConfigureAwait(true);
                }

                // The leading slash makes this an absolute Prism navigation, which replaces the
                // navigation stack with the dashboard and opens its device overview tab.
                await this.navigationService.NavigateAsync("/DashboardMainPage?selectedTab=DeviceOverviewPage").ConfigureAwait(true);

            }
            catch (Exception exception)
            {
                // Errors from the information lookup, the delete or the navigation all land here
                // and are shown with the message set for the last step reached.
                await this.userInteractionService.DisplayErrorAsync(msgErr, Translations.DataAccessErrorMessage, exception).ConfigureAwait(true);
            }
        }

        private async Task OnScanQrCodeAsync()
        {
            await this.navigationService.NavigateAsync("ScanQrCodePage").ConfigureAwait(true);
        }

        /// <summary>
        /// From the device view with deletion allowed the buttons are Delete, Scan QR code and
        /// Cancel; from the device view without it, Scan and Cancel with the backup-needed text;
        /// elsewhere, Scan and Cancel with the text saying a backup code is needed to use the
        /// function. Cancel carries a null action.
        /// </summary>
        private async Task BackupNeededLogicAsync(bool fromDeviceView)
        {
            var okActions = new List<KeyValuePair<string, Func<Task>>>();

            if (fromDeviceView)
            {
                if (this.IsDeleteDeviceAllowed)
                {
                    okActions.Add(new KeyValuePair<string, Func<Task>>(Translations.DeleteDevice, this.OnDeleteDeviceAsync));
                    okActions.Add(new KeyValuePair<string, Func<Task>>(Translations.ScanQrCode, this.OnScanQrCodeAsync));
                    okActions.Add(new KeyValuePair<string, Func<Task>>(Translations.Cancel, null));
                }
                else
                {
                    okActions.Add(new KeyValuePair<string, Func<Task>>(Translations.ScanQrCode, this.OnScanQrCodeAsync));
                    okActions.Add(new KeyValuePair<string, Func<Task>>(Translations.Cancel, null));
                }

                await this.userInteractionService.DisplayDialogAsync(
                    Translations.BackupNeeded,
                    Translations.BackupNeededMessage,
                    okActions.ToArray()).ConfigureAwait(true);
            }
            else
            {
                okActions.Add(new KeyValuePair<string, Func<Task>>(Translations.ScanQrCode, this.OnScanQrCodeAsync));
                okActions.Add(new KeyValuePair<string, Func<Task>>(Translations.Cancel, null));

                await this.userInteractionService.DisplayDialogAsync(
                    Translations.BackupNeeded,
                    Translations.BackupCodeNeededToUseFunction,
                    okActions.ToArray()).ConfigureAwait(true);
            }
        }
        #endregion

        /// <summary>
        /// DeviceId must be set before InitAsync, because IsDeleteDeviceAllowed is computed from it
        /// there.
        /// </summary>
        public async Task DisplayAsync(string deviceId=null ,bool isDevicePage = false)
        {
            this.DeviceId = deviceId;
            await this.InitAsync().ConfigureAwait(true);
            await this.BackupNeededLogicAsync(isDevicePage).ConfigureAwait(true);
        }
    }
}
