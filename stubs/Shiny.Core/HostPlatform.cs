// Stands in for Shiny's platform implementation (AndroidPlatform on the phone): this machine,
// whose main thread is the one behind Xamarin.Forms' dispatcher.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Shiny
{
    /// <inheritdoc />
    public class HostPlatform : IPlatform
    {
        /// <inheritdoc />
        public Task InvokeOnMainThreadAsync(Func<Task> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (!Device.IsInvokeRequired)
            {
                return action();
            }

            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await action().ConfigureAwait(true);
                    completion.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    completion.TrySetException(ex);
                }
            });
            return completion.Task;
        }
    }
}
