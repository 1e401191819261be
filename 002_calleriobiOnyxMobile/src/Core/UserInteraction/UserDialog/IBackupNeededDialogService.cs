using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.UserInteraction.UserDialog
{
    /// <summary>
    /// Shows the dialog that asks for a backup of the system key before going on.
    /// </summary>
    public interface IBackupNeededDialogService
    {
        Task DisplayAsync(string deviceId = null, bool isDevicePage = false);
    }
}
