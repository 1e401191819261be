/*
 * Lets the user type a backup code and, when the next command runs, passes it to the restore
 * backup page as the "QrcodeResult" navigation parameter.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Validation;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.Restore
{
    public class ManualBackupRestorePageViewModel : PageViewModel
    {
        public ManualBackupRestorePageViewModel(IBaseServices baseServices) : base(baseServices)
        {
            NextCommand = this.CreateCommand( OnNextAsync);
        }

       
        private string backupCode;
        public string BackupCode
        {
            get => backupCode;
            set => SetProperty(ref backupCode, value);
        }

        public ICommand NextCommand { get; }

        private async  Task OnNextAsync()
        {
            // The code is sent exactly as typed, and is null if the field was never set.
            var navigationParameters = new NavigationParameters { { "QrcodeResult", BackupCode } };
            // ConfigureAwait(true) makes the rest of the method run on the captured UI context.
            await NavigationService.NavigateAsync("RestoreBackupPage", navigationParameters).ConfigureAwait(true);
        }
        
    }
}
