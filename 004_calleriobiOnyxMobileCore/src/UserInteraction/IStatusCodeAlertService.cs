using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.UserInteraction
{
    /// <summary>
    /// Runs an action that yields an HTTP status code and tells the user when it failed.
    /// </summary>
    public interface IStatusCodeAlertService
    {
        /// <summary>
        /// Returns false when the action's status code is outside 200 to 299.
        /// </summary>
        Task<bool> TryExecuteAndShowAlertOnErrorAsync(Func<Task<int?>> action);
    }
}
