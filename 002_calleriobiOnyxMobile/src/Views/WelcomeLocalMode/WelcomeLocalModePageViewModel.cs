/*
 * Backs the local-mode welcome page with two commands, both created once in the constructor, that
 * route the user through the inherited Prism navigation service: forward to the local-mode start
 * page, or back to the user welcome page.
 */
using System;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.WelcomeLocalMode
{
    public class WelcomeLocalModePageViewModel : PageViewModel
    {
        public ICommand AddDeviceCommand { get; private set; }
        public ICommand BackCommand { get; private set; }

        public WelcomeLocalModePageViewModel(IBaseServices baseServices, ILogger<WelcomeLocalModePageViewModel> logger)
            : base(baseServices)
        {
            AddDeviceCommand = this.CreateCommand(OnAddDeviceAsync);
            BackCommand = this.CreateCommand(async () =>
            {
                // The leading slash makes this an absolute Prism navigation, replacing the
                // navigation stack instead of pushing onto it.
                await NavigationService.NavigateAsync("/UserWelcomePage").ConfigureAwait(true);
            });
        }

        private async System.Threading.Tasks.Task OnAddDeviceAsync()
        {
            // A relative page name pushes the start page onto the current stack, so going back
            // returns here.
            await NavigationService.NavigateAsync("LocalModeStartPage").ConfigureAwait(true);
        }
    }
}
