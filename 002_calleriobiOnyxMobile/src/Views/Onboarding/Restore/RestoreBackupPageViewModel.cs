/*
 * Restores access on arriving at this page: it takes a base64 certificate scanned as a QR code,
 * stores it as the backup key, creates a system key for the current system, then routes the user.
 * When the page is reached by going back, it goes back again instead. An empty scan result, a
 * failed or unsaved system key, or an exception inside the try block leads to BackupFailedPage.
 * Otherwise the system's onboarding state picks either the dashboard or the onboarding wizard's
 * first step. App state must already hold the current system id, because its value is read without
 * a null check.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Mobile.Models;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Prism.Common;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Restore
{
    public class RestoreBackupPageViewModel : PageViewModel
    {
        private readonly IAppStateService appState;
        private readonly ISystemKeyHandlingService systemKeyHandlingService;
        private readonly IBackupKeyHandlingService backupKeyHandlingService;
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        /// <summary>
        /// Reads the client from the provider on each access rather than keeping one, so the
        /// provider decides which instance is current.
        /// </summary>
        private ISystemServiceClient SystemClient => systemClientProvider.ServiceClient;

        /// <summary>
        /// Every dependency is required, and a null throws ArgumentNullException.
        /// </summary>
        public RestoreBackupPageViewModel(IBaseServices baseServices,
            ISystemKeyHandlingService systemKeyHandlingService, IBackupKeyHandlingService backupKeyHandlingService,
            IOnboardingWizard onboardingWizard,
            IServiceClientProvider<ISystemServiceClient> systemClientProvider,
            IAppStateService appStateService) : base(baseServices)
        {
            this.systemClientProvider =
                systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.systemKeyHandlingService = systemKeyHandlingService ?? throw new ArgumentNullException(nameof(systemKeyHandlingService));
            this.backupKeyHandlingService = backupKeyHandlingService ?? throw new ArgumentNullException(nameof(backupKeyHandlingService));
            this.appState = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
        }

        /// <summary>
        /// Being async void, callers cannot await this method, and the navigation it triggers
        /// finishes after it returns.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            //handle go back
            if (parameters.IsNavigationModeBack())
            {
                // Passes back-navigation straight through, so this page is skipped when the user
                // returns from a later page.
                await NavigationService.GoBackAsync().ConfigureAwait(true);
                return;
            }
            
            parameters.TryGetValue("QrcodeResult", out string base64Certificate);

            if (string.IsNullOrEmpty(base64Certificate))
            {
                //navigate to failed page
                await NavigationService.NavigateAsync("BackupFailedPage").ConfigureAwait(true);
                return;
            }

            // Runs before the try block, so only failures from system key creation onward are
            // routed to the failure page by the catch.
            await backupKeyHandlingService.SetBackupKeyAsync(base64Certificate).ConfigureAwait(true);
            try
            {
                //create a new system key for identification //only if there is not one already
                var status =
                    await systemKeyHandlingService.CreateAndSaveSystemKeyAsync(appState.CurrentSystemId!.Value)
                        .ConfigureAwait(true);

                // Any other status, for example a key that already exists, counts as success and
                // continues to the onboarding check.
                if (status is SysKeyCreatedStatus.Failed or SysKeyCreatedStatus.SaveFailed)
                {
                    //navigate to failed page
                    await NavigationService.NavigateAsync("BackupFailedPage").ConfigureAwait(true);
                }
                else
                {
                    //Check if the system is already set-up
                    var isSetUp = await SystemClient.IsOnboardedAsync(appState.CurrentSystemId!.Value).ConfigureAwait(true);

                    if (isSetUp)
                    {
                        // The leading slash makes this an absolute Prism navigation, which resets
                        // the navigation stack so the user cannot go back into the restore flow.
                        await NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
                    }
                    else
                    {
                        var navigationUrl = onboardingWizard.StartOnboarding().NavigationUrl;
                        await NavigationService.NavigateAsync(navigationUrl).ConfigureAwait(true);
                    }
                }
            }
            catch (Exception)
            {
                //navigate to failed page
                await NavigationService.NavigateAsync("BackupFailedPage").ConfigureAwait(true);
            }
        }
    }
}
