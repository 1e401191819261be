// Stands in for the cloud API's push registration routes ("Notification/installations…"), as
// PushNotificationService calls them. The registrations are kept; no push service is reachable
// from here, so nothing is sent to them.
using System;
using callerio.biOnyx.Shared.Models.DTO.PushNotification;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudApi
{
    public static class PushRoutes
    {
        public static void Map(RouteGroupBuilder api)
        {
            api.MapPut("Notification/installations", async (HttpContext context, CloudStore store) =>
            {
                var installation = await Json.ReadAsync<DeviceInstallationDTO>(context.Request).ConfigureAwait(false);
                if (string.IsNullOrEmpty(installation?.InstallationId))
                {
                    return Results.BadRequest();
                }

                lock (store.Gate)
                {
                    // A phone is registered for the user signed in on it.
                    installation.UserObjectId = Caller.ObjectIdOf(context).Value;
                    store.Installations[installation.InstallationId] = installation;
                    return Results.Ok();
                }
            });

            api.MapDelete("Notification/installations/{installationId}", (HttpContext context, CloudStore store, string installationId) =>
            {
                lock (store.Gate)
                {
                    if (!store.Installations.TryGetValue(installationId, out DeviceInstallationDTO installation))
                    {
                        return Results.NotFound();
                    }

                    if (installation.UserObjectId != Caller.ObjectIdOf(context).Value)
                    {
                        return Results.StatusCode(StatusCodes.Status403Forbidden);
                    }

                    store.Installations.Remove(installationId);
                    return Results.Ok();
                }
            });
        }
    }
}
