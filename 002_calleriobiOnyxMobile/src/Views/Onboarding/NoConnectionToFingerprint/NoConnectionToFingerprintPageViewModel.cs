/*
 * Backs an onboarding page whose single command sends the wizard on to the device search page for
 * onboarding.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;

namespace callerio.biOnyx.Mobile.Views.Onboarding.NoConnectionToFingerprint
{
    public class NoConnectionToFingerprintPageViewModel : PageViewModel
    {

        public ICommand SearchCommand { get; set; }

        public NoConnectionToFingerprintPageViewModel(IBaseServices baseServices) : base(baseServices)
        {
            // The command is built once in the constructor, so it already exists when the view
            // binds to it.
            SearchCommand = this.CreateCommand(SearchAsync);
        }

        private async Task SearchAsync()
        {
            // The wizard result names the target page through nameof and passes no parameter.
            await NavigationService.NavigateAsync(new WizardNavigationResult(nameof(Device.Search.SearchDeviceForOnboardingPage), null)).ConfigureAwait(true);
        }
    }
}
