/*
 * Shows dialogs that return a string; the second overload pairs each button label with a Func of
 * Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.PlatformServices
{
    public interface IAdvancedDialogService
    {
        Task<string> DisplayDialogAsync(string title, string message, string cancelButton, string destroyButton, params string[] otherButtons);

        Task<string> DisplayDialogAsync(string title, string message,
            params KeyValuePair<string, Func<Task>>[] buttons);
    }
}
