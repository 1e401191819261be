using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Microsoft.Extensions.Logging;
using Prism.Navigation;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Onboarding.EnterWifiPassword
{
    /// <summary>
    /// ViewModel for the EnterWifiPasswordPage.
    /// </summary>
    /// <seealso cref="PageViewModel" />
    public class EnterWifiPasswordPageViewModel : PageViewModel
    {
        private readonly IOnboardingWizard onboardingWizard;
        private string wifiPassword;
        private bool isPasswordHidden = true;

        private string deviceId;
        private bool isOnboardingContinuing;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnterWifiPasswordPageViewModel" /> class.
        /// </summary>
        /// <param name="onboardingWizard">The onboarding wizard.</param>
        /// <param name="baseServices">The base services.</param>
        /// <param name="logger">The logger.</param>
        public EnterWifiPasswordPageViewModel(
            IOnboardingWizard onboardingWizard,
            IBaseServices baseServices,
            ILogger<EnterWifiPasswordPageViewModel> logger)
            : base(baseServices)
        {
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));

            // ObservesProperty re-evaluates CanConnect whenever WifiPassword changes, so the
            // command enables as soon as the field is non-empty.
            this.ConnectCommand = this.CreateCommand(this.OnConnectAsync, this.CanConnect)
                                      .ObservesProperty(() => this.WifiPassword);

            this.BackCommand = this.CreateCommand(this.NavigateBackAsync);
            this.TogglePasswordVisibilityCommand = this.CreateCommand(this.TogglePasswordVisibility);
        }

        /// <summary>
        /// Gets the enter wifi password sub header.
        /// </summary>
        public string EnterWifiPasswordSubHeader => string.Format(
            CultureInfo.InvariantCulture,
            Translations.OnboardingEnterWifiPasswordSubHeader,
            this.WifiSsId);

        /// <summary>
        /// Gets the wifi ss identifier.
        /// </summary>
        public string WifiSsId => this.onboardingWizard.Connectivity.WifiSettings.Ssid;

        /// <summary>
        /// Gets or sets the wifi password.
        /// </summary>
        public string WifiPassword
        {
            get => this.wifiPassword;
            set => this.SetProperty(ref this.wifiPassword, value);
        }

        /// <summary>
        /// Gets the connect command.
        /// </summary>
        public ICommand ConnectCommand { get; }

        /// <summary>
        /// Gets the back command.
        /// </summary>
        public ICommand BackCommand { get; }

        /// <summary>
        /// Gets the toggle password visibility command.
        /// </summary>
        public ICommand TogglePasswordVisibilityCommand { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this password is hidden.
        /// </summary>
        public bool IsPasswordHidden
        {
            get => this.isPasswordHidden;
            set
            {
                if (this.SetProperty(ref this.isPasswordHidden, value))
                {
                    // The icon is derived from IsPasswordHidden, so its change must be announced
                    // here or the bound image would stay stale.
                    this.RaisePropertyChanged(nameof(this.PasswordVisibilityImage));
                }
            }
        }

        /// <summary>
        /// Gets the password visibility icon.
        /// </summary>
        public ImageSource PasswordVisibilityImage
        {
            get
            {
                if (this.IsPasswordHidden)
                {
                    // Hidden state shows the "off" icon and visible state the "on" icon; a missing
                    // resource key yields null rather than an exception.
                    if (Application.Current.Resources.TryGetValue("VisibilityOffImage", out var image))
                    {
                        // The cast throws if the resource under this key is not an ImageSource.
                        return (ImageSource)image;
                    }
                }
                else
                {
                    if (Application.Current.Resources.TryGetValue("VisibilityOnImage", out var image))
                    {
                        return (ImageSource)image;
                    }
                }

                return null;
            }
        }

        public int CursorPosition { get; set; }

        /// <inheritdoc/>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Reset on every arrival so that returning to this page after a completed or failed
            // connect lets the command run again.
            this.isOnboardingContinuing = false;

            // The identifier is only overwritten when present, so a navigation without it keeps
            // any identifier from an earlier visit.
            if (parameters.TryGetValue("DeviceId", out string id))
            {
                this.deviceId = id;
            }
        }

        /// <summary>
        /// As an asyncronous operation, call on connect.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        private async Task OnConnectAsync()
        {
            // Re-entry guard: a second tap while navigation is in flight returns here, so the
            // wizard step is finished and navigation started only once.
            if (this.isOnboardingContinuing)
            {
                return;
            }

            this.isOnboardingContinuing = true;

            try
            {
                // The wizard records the password before any navigation, so it is stored even if
                // the navigation below throws.
                var wizardResult = this.onboardingWizard.Connectivity.FinishEnterPassword(this.WifiPassword);

                // With a device identifier the wizard's URL is used with an explicit parameter set
                // so the identifier reaches the next page; otherwise the wizard result is
                // navigated to as it is.
                if (this.deviceId != null)
                {
                    var parameters = new NavigationParameters
                    {
                        { "DeviceId", this.deviceId },
                    };

                    await this.NavigationService.NavigateAsync(
                        wizardResult.NavigationUrl,
                        parameters).ConfigureAwait(true);

                    return;
                }

                await this.NavigationService.NavigateAsync(wizardResult).ConfigureAwait(true);
            }
            catch (Exception)
            {
                // Only a failure clears the guard; after a successful navigation it stays set
                // until the page is navigated to again. The exception itself is swallowed, so the
                // user stays on this page.
                this.isOnboardingContinuing = false;
            }
        }

        /// <summary>
        /// Determines whether this instance can connect.
        /// </summary>
        /// <returns>
        /// <c>true</c> is it can connect; otherwise <c>false</c>.
        /// </returns>
        private bool CanConnect()
        {
            // Null and empty both disable connecting; a password of only spaces is still accepted.
            return !string.IsNullOrEmpty(this.WifiPassword);
        }

        /// <summary>
        /// As an asyncronous operation, navigate back.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        private async Task NavigateBackAsync()
        {
            if (this.deviceId != null)
            {
                var parameters = new NavigationParameters
                {
                    { "DeviceId", this.deviceId },
                };

                // Back always goes to the network list, carrying the device identifier only when
                // one was received.
                await this.NavigationService.NavigateAsync("AvailableNetworksPage", parameters)
                          .ConfigureAwait(true);
            }
            else
            {
                await this.NavigationService.NavigateAsync("AvailableNetworksPage", null)
                          .ConfigureAwait(true);
            }
        }

        public void TogglePasswordVisibility()
        {
            this.IsPasswordHidden = !this.IsPasswordHidden;

            // After toggling, the cursor is moved to the end of the text, e.g. a 9-character
            // password puts it at 9; with no text there is nothing to move.
            if (!String.IsNullOrEmpty(this.WifiPassword))
            {
                this.CursorPosition = this.WifiPassword.Length;

                // CursorPosition has a plain auto-property setter, so the change is raised by hand
                // here.
                RaisePropertyChanged(nameof(this.CursorPosition));
            }
        }
    }
}
