// Stands in for the cloud API's support and enrollment look-up routes: app logs sent to support
// ("System/{systemId}/Support/AppLogs") and the fingerprint readers of an access point
// ("System/{systemId}/Enrollment/identificationDeviceIds").
using System;
using System.Linq;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Support;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudApi
{
    public static class SupportRoutes
    {
        public static void Map(RouteGroupBuilder api)
        {
            api.MapPost("System/{systemId:guid}/Support/AppLogs", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var request = await Json.ReadAsync<SendAppLogsToSupportRequestDto>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (request?.AppLogs == null)
                    {
                        return Results.BadRequest();
                    }

                    system.SupportAppLogs[request.TransactionId] = request.AppLogs;
                    return Json.Reply(request.TransactionId);
                }
            });

            api.MapGet("System/{systemId:guid}/Enrollment/identificationDeviceIds", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                int? accessPointId = int.TryParse(context.Request.Query["accessPointId"], out int a) ? a : null;
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    return error ?? Json.Reply(system.Devices.Values.Where(d => d.AccessPointId.HasValue && d.AccessPointId == accessPointId && d.DeviceType.IsFingerprint()).Select(d => d.Id).ToList());
                }
            });
        }
    }
}
