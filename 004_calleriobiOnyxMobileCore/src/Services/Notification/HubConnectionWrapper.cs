/*
 * Wraps a SignalR HubConnection behind an interface so that callers can register message handlers,
 * start the connection and shut it down. Handlers go through On and Remove on the same connection.
 * DisposeAsync stops the connection before disposing it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.SignalR.Client;

namespace callerio.biOnyx.Mobile.Core.Services.Notification
{
    public class HubConnectionWrapper : IHubConnectionWrapper
    {
        private readonly HubConnection hubConnection;

        public HubConnectionWrapper(HubConnection hubConnection)
        {
            this.hubConnection = hubConnection ?? throw new ArgumentNullException(nameof(hubConnection));
        }

        public IDisposable RegisterCallback<T>(string methodName, Action<T> callback)
        {
            // The returned IDisposable removes only this handler when it is disposed, and leaves
            // other handlers for the same method name in place.
            return hubConnection.On(methodName, callback);
        }

        public void UnRegisterCallback(string methodName)
        {
            // Removes every handler registered for the method name, not just one.
            hubConnection.Remove(methodName);
        }

        // Disconnects the SignalR-Service
        public async Task DisposeAsync(CancellationToken cancellationToken)
        {
            // StopAsync is the step that accepts the cancellation token. DisposeAsync takes none,
            // so it runs afterwards on the stopped connection.
            await hubConnection.StopAsync(cancellationToken).ConfigureAwait(true);
            await hubConnection.DisposeAsync().ConfigureAwait(true);
        }

        // Connects to the SignalR-Service
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            await hubConnection.StartAsync(cancellationToken).ConfigureAwait(true);
        }
    }
}
