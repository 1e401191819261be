/*
 * A view model that declares no members of its own, so all its behavior comes from
 * BaseNativeBackupPageViewModel, to which it hands its services.
 */
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Views.Restore.Base;
using Prism.Services;

namespace callerio.biOnyx.Mobile.Views.Restore
{
	public class ICloudBackupPageViewModel : BaseNativeBackupPageViewModel
	{
		/// <summary>
		/// Passes all six services to the base constructor unchanged and in the same order; the
		/// body is empty, so any setup happens only in the base class.
		/// </summary>
		public ICloudBackupPageViewModel(
			IBaseServices baseServices, 
			IBackupService backupService, 
			Core.PlatformServices.IPreferenceStorageService preferenceStorageService, 
			IServiceClientProvider<IUserServiceClient> userClientProvider, 
			IPageDialogService pageDialogService,
			IBackupKeyHandlingService backupKeyHandlingService
		) : base(baseServices, backupService, preferenceStorageService, userClientProvider, pageDialogService,backupKeyHandlingService)
		{
		}

	}
}
