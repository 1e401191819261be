/*
 * Drives a page telling the user the device is not supported: on arrival it loads the user's
 * outdated-API record, picks the Android or iOS minimum version and formats it into InfoText. It
 * then checks whether a cloud key backup exists and whether a locally held key matches it, setting
 * HasBackupCode. Both properties are plain auto-properties, so each update is followed by a manual
 * change notification. LogoutCommand signs out and returns to the welcome page, and failures in
 * either flow are shown as error dialogs rather than rethrown.
 */
using System;
using Prism.Navigation;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.User;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Views.Onboarding.InvalidOsVersion
{
    public class InvalidOsVersionPageViewModel : PageViewModel
    {
        private readonly IAuthenticationService authenticationService;
        private readonly IUserInteractionService userInteractionService;
        private readonly IRuntimePlatform runtimePlatform;
        private readonly IUserServiceClient userServiceClient;
        private readonly IBackupKeyHandlingService backupKeyHandlingService;

        /// <summary>
        /// Bindings learn of new values only through the explicit RaisePropertyChanged call made
        /// after the text is formatted.
        /// </summary>
        public string InfoText { get; set; }
        /// <summary>
        /// True only when a cloud backup exists and one of the fetched keys matches it.
        /// </summary>
        public bool HasBackupCode { get; set; }


        public InvalidOsVersionPageViewModel(IBaseServices baseServices,
            IAuthenticationService authenticationService,
            IUserInteractionService userInteractionService,
            IRuntimePlatform runtimePlatform,
            IUserServiceClient userServiceClient,
            IBackupKeyHandlingService backupKeyHandlingService)
            : base(baseServices)
        {
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
            this.userServiceClient = userServiceClient ?? throw new ArgumentNullException(nameof(userServiceClient));
            this.backupKeyHandlingService = backupKeyHandlingService ?? throw new ArgumentException(null, nameof(backupKeyHandlingService));
        }

        /// <summary>
        /// async void, so an exception from the user or backup calls is not observed by the caller;
        /// it is shown as a data access error instead.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                var outDatedApiDTO = await userServiceClient.GetCurrentUserForOutdatedApiAsync().ConfigureAwait(true);

                // Android is the default, so any platform string other than exactly "iOS"
                // (ordinal, case-sensitive) keeps the Android minimum; for example, "ios" would
                // still use MinVersionAndroid.
                Version minVersion = outDatedApiDTO.MinVersionAndroid;

                if (runtimePlatform.Platform.Equals("iOS", StringComparison.Ordinal))
                {
                    minVersion = outDatedApiDTO.MinVersionIos;
                }

                // The Version is the only format argument and is rendered through its ToString, so
                // a minimum of 14.2 appears as "14.2" in the translated text.
                InfoText = string.Format(Translations.DeviceNotSupportedInfo, minVersion);
                RaisePropertyChanged(nameof(InfoText));

                // ConfigureAwait(true) keeps the rest of this method on the UI thread, where the
                // HasBackupCode update and its change notification are raised.
                var userKeyBackupDTO = await backupKeyHandlingService.FetchKeyBackupFromCloudAsync(null).ConfigureAwait(true);
                if (userKeyBackupDTO != null)
                {
                    // Keys are fetched only after a cloud backup has been found, so a user without
                    // a backup skips this call.
                    var keys = await backupKeyHandlingService.GetBackupKeyAsync(null).ConfigureAwait(true);

                    var matchingKey = backupKeyHandlingService.GetMatchingBackupKey(keys, userKeyBackupDTO);

                    // A null or empty match counts as no usable backup code.
                    if (!string.IsNullOrEmpty(matchingKey))
                    {
                        HasBackupCode = true;
                    }
                    else
                    {
                        HasBackupCode = false;
                    }
                }
                // Raised even when no cloud backup was returned, and in that case HasBackupCode
                // keeps whatever value it already had.
                RaisePropertyChanged(nameof(HasBackupCode));
            }
            catch (Exception ex)
            {
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, ex).ConfigureAwait(true);
            }
        }

        public System.Windows.Input.ICommand LogoutCommand
        {
            // LoadingCommand is called on every read of the property, wrapping OnLogoutAsync each
            // time.
            get { return LoadingCommand(OnLogoutAsync); }
        }
        private async Task OnLogoutAsync() {
            try
            {
                // Navigation is reached only if sign-out completes without throwing.
                await authenticationService.SignOutAsync().ConfigureAwait(true);

                // The leading slash makes this an absolute Prism navigation, which replaces the
                // navigation stack, so the user cannot go back to this page.
                await NavigationService.NavigateAsync("/UserWelcomePage", null).ConfigureAwait(true);
            }

            catch (Exception ex)
            {
                // A failure in either sign-out or navigation lands here, and the user stays on
                // this page.
                await userInteractionService.DisplayErrorAsync(
                    Translations.LogOutErrorTitle,
                    Translations.LogOutErrorMessage,
                    ex)
                    .ConfigureAwait(true);
            }
        }

    }
}
