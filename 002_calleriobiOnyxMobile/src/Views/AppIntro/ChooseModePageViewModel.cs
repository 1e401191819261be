/*
 * Routes the user from a mode choice to one of three destinations, each through a single Prism
 * navigation call. The constructor wraps each private async handler in a command, and the handlers
 * share no state.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Views.Device.Search;
using callerio.biOnyx.Mobile.Views.UserWelcome;
using Prism.AppModel;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace callerio.biOnyx.Mobile.Views.AppIntro
{
    public class ChooseModePageViewModel : PageViewModel
    {
        public ICommand BionyxPlusCommand { get; set; }

        public ICommand BionyxLocalCommand { get; set; }
        #region ICommands

        public ICommand BackCommand { get; }

        #endregion

        public ChooseModePageViewModel(IBaseServices baseServices)
            : base(baseServices)
        {
            BionyxPlusCommand = this.CreateCommand(OnBionyxPlusCommandAsync);
            BionyxLocalCommand = this.CreateCommand(OnBionyxLocalCommandAsync);

            BackCommand = this.CreateCommand(GoBackAsync);

        }

        private async Task OnBionyxPlusCommandAsync()
        {
            var parameters = new NavigationParameters
            {
                { "StartComfortMode", true },
                { "DoSusi", true },
                { "SignInFailedPage", nameof(ChooseModePage) }
            };

            // The leading slash makes this an absolute navigation that resets the page stack; this
            // page's own name is passed as SignInFailedPage.
            await NavigationService.NavigateAsync($"/{nameof(UserWelcomePage)}", parameters).ConfigureAwait(true);
        }

        private async Task OnBionyxLocalCommandAsync()
        {
            var parameters = new NavigationParameters
            {
                { "ReconnectToDifferentDevice", true }
            };
            // Without a leading slash, the search page is pushed onto the current stack, so this
            // page stays beneath it.
            await NavigationService.NavigateAsync(nameof(SearchDeviceForReconnectPage), parameters).ConfigureAwait(true);
        }

        private async Task GoBackAsync()
        {
            // Back uses an absolute URI, so it resets the stack to the welcome page instead of
            // popping.
            await NavigationService.NavigateAsync($"/{nameof(BionyxWelcomePage)}", null).ConfigureAwait(true);
        }
    }
}
