/*
 * Offers the user two ways forward, opening the platform's app store page or signing out, and
 * reports whether a backup code is available. On navigation it fetches the cloud key backup,
 * compares it with locally held backup keys and publishes the result through HasBackupCode. The
 * constructor builds both commands once, and each command runs one of the private async tasks.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Restore;

using Prism.Navigation;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.UserWelcome
{
    public class BackendVersionMismatchPageViewModel : PageViewModel
    {
        private readonly IRuntimePlatform runtimePlatform;
        private readonly IAuthenticationService authenticationService;
        private readonly IBackupKeyHandlingService backupKeyHandlingService;

        /// <summary>
        /// Starts false and only changes after OnNavigatedTo finishes its fetches, so bindings see
        /// the real value only after the notification raised at the end of that method.
        /// </summary>
        public bool HasBackupCode { get; set; } = false;

        public ICommand LogOutCommand { get; set; }
        public ICommand StoreCommand { get; set; }

        public BackendVersionMismatchPageViewModel(IRuntimePlatform runtimePlatform, IAuthenticationService authenticationService, IBaseServices baseServices, IBackupKeyHandlingService backupKeyHandlingService) : base(baseServices)
        {
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.backupKeyHandlingService = backupKeyHandlingService ?? throw new ArgumentException(null, nameof(backupKeyHandlingService));

            this.LogOutCommand = this.CreateCommand(this.OnLogOutAsync);
            this.StoreCommand = this.CreateCommand(this.OpenStoreAsync);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // ConfigureAwait(true) resumes on the captured context, so the property update and
            // notification below happen there.
            var keyBackupDTO = await this.backupKeyHandlingService.FetchKeyBackupFromCloudAsync(null).ConfigureAwait(true);
            // With no cloud backup, HasBackupCode keeps whatever value it already had instead of
            // being reset.
            if (keyBackupDTO != null)
            {
                var keyCodes = await this.backupKeyHandlingService.GetBackupKeyAsync(null).ConfigureAwait(true);
                var matchedCode = backupKeyHandlingService.GetMatchingBackupKey(keyCodes, keyBackupDTO);
                // A null or empty match counts as having no backup code.
                if (!string.IsNullOrEmpty(matchedCode))
                {
                    this.HasBackupCode = true;
                }
                else
                {
                    this.HasBackupCode = false;
                }
            }

            // The auto-property does not notify by itself, so the change is raised here, even when
            // no backup was fetched.
            this.RaisePropertyChanged(nameof(this.HasBackupCode));
        }

        private async Task OpenStoreAsync()
        {
            // Only Android and iOS get a store page; on every other platform the command does
            // nothing.
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.Android:
                    await this.runtimePlatform.OpenUriAsync("https://play.google.com/store/apps/details?id=net.callerio.bionyx").ConfigureAwait(true);
                    break;
                case Xamarin.Forms.Device.iOS:
                    await this.runtimePlatform.OpenUriAsync("https://apps.apple.com/de/app/callerio-bionyx/idAPP_STORE_ID").ConfigureAwait(true);
                    break;
                default:
                    break;
            }
        }

        private async Task OnLogOutAsync()
        {
            await this.authenticationService.SignOutAsync().ConfigureAwait(true);
            // The leading slash makes this an absolute Prism navigation, which resets the stack so
            // the user cannot go back to this page.
            await this.NavigationService.NavigateAsync("/UserWelcomePage").ConfigureAwait(true);
        }
    }
}
