using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;

namespace callerio.biOnyx.Mobile.Common.Wizard
{
    /// <summary>
    /// View model of one wizard step page: the forward button runs <see cref="GoForwardAsync"/>
    /// when <see cref="CanGoForward"/> allows it, the back button and the hardware back key run
    /// <see cref="GoBackwardsAsync"/>.
    /// </summary>
    public class WizardStepPageViewModel : PageViewModel
    {
        public WizardStepPageViewModel(IBaseServices baseServices)
            : base(baseServices)
        {
            this.StepForwardCommand = this.CreateCommand<object>(this.GoForwardAsync, this.CanGoForward);
            this.StepBackwardsCommand = this.CreateCommand<object>(this.GoBackwardsAsync);
        }

        public ICommandAdapter StepForwardCommand { get; }

        public ICommandAdapter StepBackwardsCommand { get; }

        /// <summary>
        /// Steps override this to validate their input and navigate to the next step.
        /// </summary>
        internal virtual Task GoForwardAsync(object payload)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Goes back to the previous step unless a step overrides it.
        /// </summary>
        internal virtual async Task GoBackwardsAsync(object payload)
        {
            await this.NavigationService.GoBackAsync().ConfigureAwait(true);
        }

        internal virtual bool CanGoForward(object payload)
        {
            return true;
        }

        public override void OnBackButtonPressed()
        {
            this.StepBackwardsCommand.Execute(null);
        }
    }
}
