/*
 * Backs a page with one command, DoneCommand, which sends the user to the dashboard with the
 * device overview tab selected.
 */
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;

namespace callerio.biOnyx.Mobile.Views.Device.Update
{
    public class BackgroundUpdatePageViewModel : PageViewModel
    {
        public ICommand DoneCommand { get; }

        public BackgroundUpdatePageViewModel(IBaseServices baseServices) : base(baseServices)
        {
            DoneCommand = this.CreateCommand(DoneAsync);
        }

        private async System.Threading.Tasks.Task DoneAsync()
        {
            // The query string chooses the dashboard tab. ConfigureAwait(true) makes the method
            // resume on the captured context, usually the UI thread.
            await NavigationService.NavigateAsync("/DashboardMainPage?selectedTab=DeviceOverviewPage").ConfigureAwait(true);
        }
    }
}
