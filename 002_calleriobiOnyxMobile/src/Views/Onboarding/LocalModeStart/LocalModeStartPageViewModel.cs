/*
 * Drives the local-mode start screen of onboarding through three bindable commands, each wrapping
 * a private async method that calls the inherited NavigationService. One goes back, one pushes the
 * device info page, and one moves to the user welcome page. No state is kept between calls.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.LocalModeStart
{
    public class LocalModeStartPageViewModel : PageViewModel
    {
        public ICommand GoBackCommand { get; }
        public ICommand ContinueCommand { get; }
        public ICommand SignUpCommand { get; }

        public LocalModeStartPageViewModel(
            IBaseServices baseServices,
            ILogger<LocalModeStartPageViewModel> logger
            )
            : base(baseServices)
        {
            // navigation commands
            GoBackCommand = this.CreateCommand(OnGoBackAsync);
            ContinueCommand = this.CreateCommand(ContinueAsync);
            SignUpCommand = this.CreateCommand(NavigateUserWelcomePageAsync);
        }

        /// <summary>
        /// Navigates back.
        /// </summary>
        private async Task OnGoBackAsync()
        {
            await NavigationService.GoBackAsync(null).ConfigureAwait(true);
        }

        private async Task ContinueAsync()
        {
            // A relative page name pushes onto the current stack, so going back from the device
            // info page returns here.
            await NavigationService.NavigateAsync("LocalModeDeviceInfoPage", null).ConfigureAwait(true);
        }
        private async Task NavigateUserWelcomePageAsync()
        {
            // In Prism the leading slash makes this an absolute navigation, which replaces the
            // navigation stack rather than pushing onto it.
            await NavigationService.NavigateAsync("/UserWelcomePage", null).ConfigureAwait(true);
        }
    }
}
