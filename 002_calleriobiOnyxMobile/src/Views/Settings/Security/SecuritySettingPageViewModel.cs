/*
 * Keeps a biometric-login switch for a settings page in sync with preference storage. Initialize
 * loads the stored value into the bindable IsBiometricEnabled property, and leaving the page
 * writes the current value back. When that write turns the switch on after it was stored as off, a
 * secure-login dialog is shown.
 */
using System;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Settings.Security
{
    public class SecuritySettingPageViewModel : PageViewModel, IInitialize
    {
        private readonly IPreferenceStorageService preferenceStorageService;
        private readonly IUserInteractionService userInteractionService;
        private bool isBiometricEnabled;

        public SecuritySettingPageViewModel(
            IBaseServices baseServices, IUserInteractionService userInteractionService,
            IPreferenceStorageService preferenceStorageService) : base(baseServices)
        {
            this.preferenceStorageService = preferenceStorageService ?? throw new ArgumentNullException(nameof(preferenceStorageService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
        }

        public bool IsBiometricEnabled
        {
            get => isBiometricEnabled;
            set => SetProperty(ref isBiometricEnabled, value);
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Uses the default of true when nothing is stored yet. The key is the property name,
            // which OnNavigatedFrom also uses.
            IsBiometricEnabled = preferenceStorageService.GetPreference(nameof(IsBiometricEnabled), true);

        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Read before the write below so the old value can still be compared. After the write,
            // both values would always match.
            var isBiometricEnabledPref = preferenceStorageService.GetPreference(nameof(IsBiometricEnabled), true);
            preferenceStorageService.SetPreference(nameof(IsBiometricEnabled), IsBiometricEnabled);
            // Shows the dialog only for an off-to-on change. Stored false and now true shows it.
            // Stored true and still true, or any change to false, does not.
            if (IsBiometricEnabled && isBiometricEnabledPref != IsBiometricEnabled)
                userInteractionService.DisplayDialogAsync(Translations.SecureLogin, Translations.SecureLoginMessage, Translations.Ok);

        }
    }
}
