// Part of the Shiny.BluetoothLE stand-in: runs work items one after another off the caller's
// thread, as a radio delivers its packets in order. Whoever awaits an item goes on on another
// thread, so the queue never waits for the code that waits for it.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Shiny.BluetoothLE.Radio
{
    internal sealed class SerialQueue
    {
        private readonly object gate = new object();
        private Task tail = Task.CompletedTask;

        public Task Enqueue(Action action)
            => Enqueue<bool>(() =>
            {
                action();
                return true;
            });

        public Task<T> Enqueue<T>(Func<T> function)
        {
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (gate)
            {
                tail = tail.ContinueWith(
                    _ =>
                    {
                        try
                        {
                            completion.SetResult(function());
                        }
                        catch (Exception ex)
                        {
                            completion.SetException(ex);
                        }
                    },
                    CancellationToken.None,
                    TaskContinuationOptions.None,
                    TaskScheduler.Default);
            }

            return completion.Task;
        }
    }
}
