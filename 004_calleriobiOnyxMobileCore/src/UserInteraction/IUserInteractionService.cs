using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.UserInteraction
{
    /// <summary>
    /// Shows errors and dialogs to the user.
    /// </summary>
    public interface IUserInteractionService
    {
        /// <summary>
        /// Shows an error with an OK button.
        /// </summary>
        Task DisplayErrorAsync(string title, string message);

        /// <summary>
        /// Shows an error with an OK button and logs the exception.
        /// </summary>
        Task DisplayErrorAsync(string title, string message, Exception exception);

        /// <summary>
        /// Shows the data access error and drops a Bluetooth connection that the app needs.
        /// </summary>
        Task DisplayAndHandleConnectionErrorAsync(Exception exception = null);

        /// <summary>
        /// Returns true when the user accepts.
        /// </summary>
        Task<bool> DisplayDialogAsync(string title, string message, string acceptButton, string cancelButton);

        Task DisplayDialogAsync(string title, string message, string cancelButton);

        /// <summary>
        /// Shows the buttons in swapped places; returns true when the user accepts.
        /// </summary>
        Task<bool> DisplayDialogAsyncSwitchedAsync(string title, string message, string cancelButton, string acceptButton);

        /// <summary>
        /// Returns the text of the button the user chose.
        /// </summary>
        Task<string> DisplayDialogAsync(string title, string message, string cancelButton, string destroyButton, params string[] otherButtons);

        /// <summary>
        /// Runs the action of the button the user chose and returns its text.
        /// </summary>
        Task<string> DisplayDialogAsync(string title, string message, params KeyValuePair<string, Func<Task>>[] buttons);

        /// <summary>
        /// Tells a device that can't be reached from a missing internet connection.
        /// </summary>
        Task ShowConnectionErrorDialogAsync(Exception ex);
    }
}
