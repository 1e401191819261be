// Stands in for AsyncAwaitBestPractices' SafeFireAndForgetExtensions (starting a task without
// awaiting it, with its exception handed to a callback instead of being lost or rethrown).
using System;
using System.Threading.Tasks;

namespace AsyncAwaitBestPractices
{
    public static class SafeFireAndForgetExtensions
    {
        /// <summary>
        /// Lets the task run on without awaiting it; an exception it ends with goes to onException
        /// (if given) and goes no further.
        /// </summary>
        public static async void SafeFireAndForget(this Task task, Action<Exception> onException = null, bool continueOnCapturedContext = false)
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception ex)
            {
                onException?.Invoke(ex);
            }
        }
    }
}
