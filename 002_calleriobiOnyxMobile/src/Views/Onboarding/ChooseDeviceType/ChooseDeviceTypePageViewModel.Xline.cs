using System.Threading.Tasks;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ChooseDeviceType
{
    public partial class ChooseDeviceTypePageViewModel
    {
        /// <summary>
        /// An X-line device is found only near it, so the wizard first shows the move-near step; that
        /// page passes these parameters on to the device search, which then expects an X-line device.
        /// </summary>
        private async Task OnXlineAsync()
        {
            var navigationParameters = new NavigationParameters
            {
                { "MoveNearXLine", true },
            };
            await NavigationService.NavigateAsync(this.onboardingWizard.MoveNearXLineInfo(navigationParameters))
                .ConfigureAwait(true);
        }
    }
}
