/*
 * Confirms deletion of a system administrator and their system by making the admin retype their
 * email address. The user details arrive in OnNavigatedTo under the "UserDetails" parameter, and
 * the same key passes them on when going back or cancelling. Each change to Email recomputes
 * CanDelete. The delete command checks that value again, factory-resets every device of the
 * current system, sends one combined deletion request to the user service, and then opens the done
 * page.
 */
namespace callerio.biOnyx.Mobile.Views.Users.DeleteAdminEmailCheck
{
    using System;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using callerio.biOnyx.Mobile.Common.Commands;
    using callerio.biOnyx.Mobile.Common.PageViewModels;
    using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
    using callerio.biOnyx.Mobile.Core.Localization;
    using callerio.biOnyx.Mobile.Core.Services.Common;
    using callerio.biOnyx.Mobile.Core.Services.Device;
    using callerio.biOnyx.Mobile.Core.Services.User;
    using callerio.biOnyx.Mobile.Core.UserInteraction;
    using callerio.biOnyx.Mobile.Helper;
    using callerio.biOnyx.Shared.Models.DTO.Device;
    using callerio.biOnyx.Shared.Models.DTO.User;
    using Prism.Navigation;
    using Xamarin.Forms;

    public class DeleteAdminEmailCheckPageViewModel : PageViewModel
    {
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        /// <summary>
        /// Null until OnNavigatedTo fills it. CanDelete and the deletion code read its User without
        /// a null check, so this page must be reached with a "UserDetails" parameter.
        /// </summary>
        private UserDetailsDTO userDetails;
        private string email;

        public DeleteAdminEmailCheckPageViewModel(IBaseServices baseServices,
            IServiceClientProvider<IUserServiceClient> userClientProvider, IUserInteractionService userInteractionService,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider)
            : base(baseServices)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));

            this.DeleteAccountCommand = this.CreateCommand(this.OnDeleteAccountAsync);
            this.BackCommand = this.CreateCommand(this.OnGoBackAsync);
            this.CancelCommand = this.CreateCommand(this.CancelAsync);
        }

        protected override Color StatusBarColor => (Color)ResourceLocalizer.GetResourceByName("StatusBarLightColor");

        public ICommand DeleteAccountCommand { get; }

        public ICommand BackCommand { get; }

        public ICommand CancelCommand { get; }

        private IUserServiceClient UserClient => this.userClientProvider.ServiceClient;

        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;

        public string Email
        {
            get => this.email;
            set
            {
                this.SetProperty(ref this.email, value);
                // CanDelete is computed rather than stored, so its change notification is raised
                // here. That way bindings re-read it whenever the typed email changes.
                this.RaisePropertyChanged(nameof(this.CanDelete));
            }
        }

        public bool CanDelete => !string.IsNullOrEmpty(this.Email) &&
                                 this.userDetails.User.Email.Equals(this.Email, StringComparison.Ordinal);

        private async Task OnGoBackAsync()
        {
            var navigationParameters = new NavigationParameters { { "UserDetails", this.userDetails } };
            await this.NavigationService.GoBackAsync(navigationParameters).ConfigureAwait(true);
        }

        private async Task OnDeleteAccountAsync()
        {
            // Checked again at execution. On a mismatch, a dialog is shown and nothing is deleted.
            if (this.CanDelete)
            {
                await this.FullyDeleteSystemAdministratorAndSystemAsync().ConfigureAwait(true);
                // Reached only after the resets and the deletion request have all completed. An
                // exception in either step skips this navigation.
                await this.NavigationService.NavigateAsync("DeleteAdminDonePage").ConfigureAwait(true);
            }
            else
            {
                await this.userInteractionService.DisplayDialogAsync(
                    Translations.ErrorEmailNotMatchingTitle,
                    Translations.ErrorEmailNotMatchingText,
                    Translations.Ok).ConfigureAwait(true);
            }
        }

        private async Task FullyDeleteSystemAdministratorAndSystemAsync()
        {
            // Need to factory reset all devices first
            var devices = await this.DeviceClient.GetDeviceOverviewForCurrentSystemAsync(false).ConfigureAwait(true);
            // Devices are reset one after another, each call awaited. If one reset throws, the
            // remaining devices are not reset and the deletion request below is never sent.
            foreach (var device in devices)
            {
                await this.DeviceClient.DoFactoryResetAsync(device).ConfigureAwait(true);
            }

            // OwnSystemId.Value requires the admin to own a system; a null value throws
            // InvalidOperationException here. The language is the two-letter code of the current
            // UI culture, for example "de".
            var fullySystemAndSysAdminDeletionData = new DeleteSysAdminAndSystemDto(this.userDetails.User.UserId,
            this.userDetails.User.OwnSystemId.Value,
            this.Email,
            this.userDetails.User.DisplayName,
            CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

            await this.UserClient.FullyDeleteSystemAdministratorAndSystemAsync(fullySystemAndSysAdminDeletionData).ConfigureAwait(true);
        }

        private async Task CancelAsync()
        {
            var navigationParameters = new NavigationParameters { { "UserDetails", this.userDetails } };
            // Unlike back, this navigates forward to the edit page, handing over the same user
            // details.
            await this.NavigationService.NavigateAsync("EditAdminPage", navigationParameters).ConfigureAwait(true);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // If the key is absent, TryGetValue leaves userDetails at its default of null.
            parameters.TryGetValue("UserDetails", out this.userDetails);
        }
    }
}
