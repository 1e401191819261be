/*
 * Page view model with one command that, when run, asks the navigation service to move to the page
 * named "UpgradeToComfortModePage".
 */
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ComfortModeRequired
{
    public class ComfortModeRequiredPageViewModel : PageViewModel
    {
        public ICommand ChangeToComfortModeCommand { get; set; }

        public ComfortModeRequiredPageViewModel(IBaseServices baseServices) : base(baseServices)
        {
            // Set in the constructor so the command already exists when the view first reads the
            // property.
            ChangeToComfortModeCommand = this.CreateCommand(ChangeToComfortModeAsync);
        }

        private async Task ChangeToComfortModeAsync()
        {
            // ConfigureAwait(true) resumes on the captured synchronization context, so any code
            // added after this await runs there.
            await NavigationService.NavigateAsync(new WizardNavigationResult("UpgradeToComfortModePage"))
                .ConfigureAwait(true);
        }

    }
}
