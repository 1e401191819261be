// Stands in for Shiny's IPlatform (the platform the app runs on: here its main thread).
using System;
using System.Threading.Tasks;

namespace Shiny
{
    public interface IPlatform
    {
        /// <summary>
        /// Runs the action on the main (UI) thread and completes when the action has completed.
        /// </summary>
        Task InvokeOnMainThreadAsync(Func<Task> action);
    }
}
