using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.AsyncEventHandler
{
    /// <remarks>
    /// Copied from
    ///
    /// <a href="https://devblogs.microsoft.com/premier-developer/the-danger-of-taskcompletionsourcet-class/">the danger of taskcompletionsourcet class</a>
    ///
    /// <code>
    /// public event AsyncEventHandler<EventArgs> myHandlers;
    /// public async Task RiseEvent()
    ///    {
    ///     await myHandlers?.InvokeAllAsync(this, EventArgs.Empty);
    ///    }
    /// </code>
    /// </remarks>
    public static class EventHandlerExtensions
    {
        /// <summary>
        /// Splits a multicast delegate into its single handlers so that each returned task can be
        /// awaited.
        /// </summary>
        private static IEnumerable<AsyncEventHandler<TEventArgs>> GetHandlers<TEventArgs>(
            this AsyncEventHandler<TEventArgs> handler)
            where TEventArgs : EventArgs =>
            handler.GetInvocationList().Cast<AsyncEventHandler<TEventArgs>>();

        /// <summary>
        /// Invokes all handlers and awaits them to complete.
        /// </summary>
        /// <typeparam name="TEventArgs">Event arg type.</typeparam>
        /// <param name="handler">Event handler to invoke.</param>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        /// <returns>A <see cref="Task"/> that represents running all handlers.</returns>
        public static Task InvokeAllAsync<TEventArgs>(
            this AsyncEventHandler<TEventArgs> handler,
            object sender,
            TEventArgs e)
            where TEventArgs : EventArgs =>
            Task.WhenAll(
                from handleAsync in handler.GetHandlers()
                select handleAsync(sender, e));
    }
}
