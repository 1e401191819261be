/*
 * Drives a confirmation step before an admin account is deleted. The user details arrive as the
 * "UserDetails" navigation parameter in OnNavigatedTo and are kept in a field, so OnNavigatedTo
 * must run before the delete or cancel handlers forward them. Confirming moves forward to the
 * email check page with the same details. Cancelling returns to the previous page with them, while
 * back returns with no parameters.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Helper;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms;

namespace callerio.biOnyx.Mobile.Views.Users.DeleteAdminConfirmation
{
    public class DeleteAdminConfirmationPageViewModel : PageViewModel
    {
        public DeleteAdminConfirmationPageViewModel(IBaseServices baseServices) : base(baseServices)
        {
            // Each command wraps its async handler through the base class's CreateCommand.
            this.DeleteAccountCommand = this.CreateCommand(this.OnDeleteAccountAsync);
            this.BackCommand = this.CreateCommand(this.OnGoBackAsync);
            this.CancelCommand = this.CreateCommand(this.CancelAsync);
        }

        public ICommand DeleteAccountCommand { get; }

        public ICommand BackCommand { get; }

        public ICommand CancelCommand { get; }

        protected override Color StatusBarColor => (Color)ResourceLocalizer.GetResourceByName("StatusBarLightColor");

        private UserDetailsDTO userDetails;

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The boolean result is ignored, so whatever the out value holds is passed on as is by
            // both forwarding handlers.
            parameters.TryGetValue("UserDetails", out userDetails);
        }

        private async Task OnDeleteAccountAsync()
        {
            INavigationParameters navigationParameters = new NavigationParameters
            {
                {
                    "UserDetails", this.userDetails
                },
            };

            // ConfigureAwait(true) resumes on the captured UI context after navigation finishes.
            await this.NavigationService.NavigateAsync("DeleteAdminEmailCheckPage", navigationParameters).ConfigureAwait(true);
        }

        private async Task OnGoBackAsync()
        {
            // Passing null sends no parameters back, unlike CancelAsync.
            await this.NavigationService.GoBackAsync(null).ConfigureAwait(true);
        }

        private async Task CancelAsync()
        {
            INavigationParameters navigationParameters = new NavigationParameters
            {
                {
                    "UserDetails", this.userDetails
                },
            };

            // The previous page receives the same details through the back navigation parameters.
            await this.NavigationService.GoBackAsync(navigationParameters).ConfigureAwait(true);
        }
    }
}
