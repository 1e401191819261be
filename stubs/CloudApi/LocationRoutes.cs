// Stands in for the cloud API's location route ("System/{systemId}/Location"): a system's one
// location, as LocationServiceClientBionyxMode reads and writes it.
using System;
using callerio.biOnyx.Shared.Models.DTO.Location;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudApi
{
    public static class LocationRoutes
    {
        public static void Map(RouteGroupBuilder api)
        {
            api.MapGet("System/{systemId:guid}/Location", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    return error ?? Json.Reply(system.Location);
                }
            });

            api.MapPost("System/{systemId:guid}/Location", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var location = await Json.ReadAsync<LocationDTO>(context.Request).ConfigureAwait(false);
                if (location == null || string.IsNullOrWhiteSpace(location.Name))
                {
                    return Results.BadRequest();
                }

                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    system.Location ??= new LocationDTO { Id = store.NextLocationId(), SystemId = systemId };
                    system.Location.Name = location.Name;
                    return Json.Reply(system.Location.Id);
                }
            });
        }
    }
}
