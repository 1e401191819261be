/*
 * View model for the page shown after a support request is accepted; it reuses the base
 * notification handling and adds one command that leaves for the dashboard.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.FormsServices.Support;
using callerio.biOnyx.Mobile.Views.Settings.Support.Base;
using Prism.Services;

namespace callerio.biOnyx.Mobile.Views.Settings.Support
{
    public class SuccessSupportPageViewModel : BaseSupportPageViewModel
    {
        public SuccessSupportPageViewModel(
            IBaseServices baseServices,
            ISupportActionService supportActionService,
            IPageDialogService pageDialogService)
            : base(baseServices, supportActionService, pageDialogService)
        {
        }

        /// <summary>
        /// A new command is built on each read; it makes an absolute dashboard navigation with no
        /// further support calls.
        /// </summary>
        public ICommand DoneCommand => LoadingCommand(OnDoneAsync);

        private async Task OnDoneAsync()
        {
            await NavigationService.NavigateAsync("/DashboardMainPage")
                .ConfigureAwait(true);
        }
    }
}
