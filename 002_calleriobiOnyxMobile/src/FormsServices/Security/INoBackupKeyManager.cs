using System;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.FormsServices.Navigation;

namespace callerio.biOnyx.Mobile.FormsServices.Security
{
    /// <summary>
    /// Guards the actions that need the system's backup code.
    /// </summary>
    public interface INoBackupKeyManager
    {
        Task<bool> ShowResetBackupHintDialogWhenNoBackupKeyAsync();

        Task EnsureBackupCodeIsThereAsync(INavigationServiceExt navigationService, Func<Task<string>> action);

        Task<bool> HandleBackupCodeNeededToProceedAsync();
    }
}
