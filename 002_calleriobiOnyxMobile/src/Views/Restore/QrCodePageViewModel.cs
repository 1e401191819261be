/*
 * Shows a backup key for the restore flow as a QR code value. On initialization it fetches the
 * cloud key backup, loads the key list, asks the backup key service for the matching key, and
 * publishes it through a bindable property.
 */
using System;
using System.Collections.Generic;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Restore
{
    public class QrCodePageViewModel : PageViewModel, Prism.Navigation.IInitialize
    {
        private readonly IBackupKeyHandlingService backupKeyHandlingService;

        public QrCodePageViewModel(IBaseServices baseServices, IAppStateService appStateService, IBackupKeyHandlingService backupKeyHandlingService) : base(baseServices)
        {
            // A missing service fails at construction rather than on first navigation.
            this.backupKeyHandlingService = backupKeyHandlingService ?? throw new ArgumentException(null, nameof(backupKeyHandlingService));
        }
        private string qrCodeValue;
        public string QrCodeValue
        {
            get => qrCodeValue;
            set => SetProperty(ref qrCodeValue, value);
        }

        /// <summary>
        /// Runs as async void, so the page can appear before QrCodeValue is set; the binding
        /// updates once the lookup finishes.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {
            var keyBackupDTO =
                await backupKeyHandlingService.FetchKeyBackupFromCloudAsync((UserDTO)null).ConfigureAwait(true);
            // With no cloud backup, QrCodeValue stays null and no key list is requested.
            if (keyBackupDTO != null)
            {
                List<string> key = await backupKeyHandlingService.GetBackupKeyAsync((UserDTO)null).ConfigureAwait(true);
                QrCodeValue = backupKeyHandlingService.GetMatchingBackupKey(key, keyBackupDTO);
                RaisePropertyChanged(nameof(QrCodeValue));
            }
        }
    }
}
