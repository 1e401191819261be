/*
 * Defines the view model for a Google Drive backup page with no members of its own, so all of its
 * state and behavior come from BaseNativeBackupPageViewModel.
 */
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Views.Restore.Base;
using Prism.Services;

namespace callerio.biOnyx.Mobile.Views.Restore
{
    public class GoogleDriveBackupPageViewModel : BaseNativeBackupPageViewModel
    {
        /// <summary>
        /// Passes all six received services to the base constructor unchanged and in the same
        /// order, with an empty body.
        /// </summary>
        public GoogleDriveBackupPageViewModel(IBaseServices baseServices, IBackupService backupService, IPreferenceStorageService preferenceStorageService, IServiceClientProvider<IUserServiceClient> userClientProvider, IPageDialogService pageDialogService, IBackupKeyHandlingService backupKeyHandlingService) : base(baseServices, backupService, preferenceStorageService, userClientProvider, pageDialogService, backupKeyHandlingService)
        {
        }
    }
}
