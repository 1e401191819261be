/*
 * Gives a page a single command, ManualRestoreCommand, that goes back one navigation step through
 * NavigationService when invoked.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;

namespace callerio.biOnyx.Mobile.Views.Restore
{
    public class BackupFailedPageViewModel : PageViewModel
    {
        public ICommand ManualRestoreCommand { get; }

        public BackupFailedPageViewModel(IBaseServices baseServices) : base(baseServices)
        {
            ManualRestoreCommand = this
                .CreateCommand(this.OnManualRestoreAsync, null);
        }


        private async Task OnManualRestoreAsync()
        {
            // ConfigureAwait(true) resumes on the captured synchronization context, such as the UI
            // thread, once navigation completes.
            await NavigationService.GoBackAsync(null).ConfigureAwait(true);
        }
    }
}
