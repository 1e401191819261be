using System;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Notification
{
    /// <summary>
    /// Wraps a SignalR hub connection so callers subscribe by method name.
    /// </summary>
    public interface IHubConnectionWrapper
    {
        /// <summary>
        /// Start up connection
        /// </summary>
        Task StartAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// When a function changes its state the subscribers will be called with the functions new state.
        /// </summary>
        /// <typeparam name="T">Type of the parameters</typeparam>
        /// <param name="methodName">Name of the method to subscribe to.</param>
        /// <param name="callback">the action to call.</param>
        /// <returns>An unregister action.</returns>
        IDisposable RegisterCallback<T>(string methodName, Action<T> callback);

        /// <summary>
        /// Remove all callbacks of methodName.
        /// </summary>
        /// <param name="methodName">Name of method to remove all callbacks</param>
        void UnRegisterCallback(string methodName);


        /// <summary>
        /// Close connection to SignalR service
        /// </summary>
        Task DisposeAsync(CancellationToken cancellationToken = default);
    }
}
