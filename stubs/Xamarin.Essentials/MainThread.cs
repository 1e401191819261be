// Stands in for Xamarin.Essentials' MainThread: the main thread is the one behind Xamarin.Forms'
// dispatcher (Device.BeginInvokeOnMainThread), which the program's start sets up. Work asked for
// on the main thread runs at once when the caller is on it.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (!Device.IsInvokeRequired)
            {
                action();
                return;
            }

            Device.BeginInvokeOnMainThread(action);
        }

        /// <summary>
        /// Runs the action on the main thread; completes when it has run.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Action action)
            => InvokeOnMainThreadAsync(() =>
            {
                action();
                return Task.CompletedTask;
            });

        /// <summary>
        /// Runs the function on the main thread; completes when its task has completed.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Func<Task> function)
        {
            if (function == null)
            {
                throw new ArgumentNullException(nameof(function));
            }

            if (!Device.IsInvokeRequired)
            {
                return function();
            }

            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await function().ConfigureAwait(true);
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
