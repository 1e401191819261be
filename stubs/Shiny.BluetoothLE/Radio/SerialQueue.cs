// Part of the Shiny.BluetoothLE stand-in: runs work items one after another off the caller's
// thread, as a radio delivers its packets in order.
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
        {
            lock (gate)
            {
                tail = tail.ContinueWith(_ => action(), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
                return tail;
            }
        }

        public Task<T> Enqueue<T>(Func<T> function)
        {
            lock (gate)
            {
                Task<T> next = tail.ContinueWith(_ => function(), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
                tail = next;
                return next;
            }
        }
    }
}
