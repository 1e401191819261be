/*
 * Builds SignalR hub connections for the bionyx mode from server-supplied connection info and
 * returns them wrapped in an HubConnectionWrapper. The connection is returned unstarted, so the
 * caller must call StartAsync on the wrapper before any callbacks fire.
 */
using System;
using System.Threading.Tasks;

using callerio.biOnyx.Shared.Models.DTO.Enrollment;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Core.Services.Notification
{
    public class NotificationServiceClientBionyxMode : INotificationServiceClient
    {
        private readonly ILogger<NotificationServiceClientBionyxMode> logger;

        public NotificationServiceClientBionyxMode(ILogger<NotificationServiceClientBionyxMode> logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public string RestController => "Notification";

        /// <inheritdoc />
        public IHubConnectionWrapper CreateHubConnection(NotificationConnectionInfoDTO connectionInfo)
        {
            logger.LogDebug("CreateHubConnection: Connecting to hub ...");
            // Messages are serialized with Newtonsoft JSON, and dropped connections reconnect
            // automatically. The token provider returns the token captured from connectionInfo, so
            // the first connect and every reconnect send that same token.
            return new HubConnectionWrapper(new HubConnectionBuilder()
                .AddNewtonsoftJsonProtocol()
                .WithAutomaticReconnect()
                .WithUrl(connectionInfo.Url, options => { options.AccessTokenProvider = () => Task.FromResult(connectionInfo.AccessToken); })
                .Build());
        }
    }
}
