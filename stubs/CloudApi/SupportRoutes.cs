// Stands in for the cloud API's support and enrollment look-up routes: app logs sent to support
// ("System/{systemId}/Support/AppLogs"), support action requests that the support service files
// for a system ("System/{systemId}/Support/ActionRequest", not called by the app) and the owner's
// answer to them ("System/{systemId}/Support/AllowSupportActionRequest/{transactionId}/{allow}"),
// and the fingerprint readers of an access point ("System/{systemId}/Enrollment/identificationDeviceIds").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.Support;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;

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
                    Console.WriteLine($"App logs for support request {request.TransactionId} of system {systemId}: {request.AppLogs.Length} bytes, first line: {Encoding.UTF8.GetString(request.AppLogs).Split('\n')[0]}");
                    return Json.Reply(request.TransactionId);
                }
            });

            // The support service (its bearer token names the support member) asks the system's
            // owner for a support action; the owner's notification carries the request.
            api.MapPost("System/{systemId:guid}/Support/ActionRequest", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var request = await Json.ReadAsync<SupActionRequestDto>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    if (!store.Systems.TryGetValue(systemId, out CloudSystem system))
                    {
                        return Results.NotFound();
                    }

                    if (request == null)
                    {
                        return Results.BadRequest();
                    }

                    request.SystemId = systemId;
                    request.UtcStart = request.UtcStart == default ? DateTime.UtcNow : request.UtcStart;
                    request.UtcEnd = request.UtcEnd == default ? request.UtcStart.AddDays(7) : request.UtcEnd;

                    request.FpDevices ??= new List<string>();
                    if (!request.IsValid())
                    {
                        return Results.BadRequest();
                    }

                    var support = new SupportUserInfoDto { MemberId = Caller.ObjectIdOf(context).Value.ToString(), RequestUtcDt = DateTime.UtcNow, TransactionId = Guid.NewGuid() };
                    UserRoutes.Notify(system, system.OwnerUserId, NotificationCategoryEnum.Support,
                        $"Support asks you to allow {request.ActionType} until {request.UtcEnd:yyyy-MM-dd HH:mm} UTC.",
                        FileActionRequest(system, system.OwnerUserId, request, support));
                    return Json.Reply(support.TransactionId);
                }
            });

            // The support service reads the answer to its request.
            api.MapGet("System/{systemId:guid}/Support/ActionRequest/{transactionId:guid}", (HttpContext context, CloudStore store, Guid systemId, Guid transactionId) =>
            {
                lock (store.Gate)
                {
                    return store.Systems.TryGetValue(systemId, out CloudSystem system) && system.SupportActions.TryGetValue(transactionId, out SupportActionRecord record)
                        ? Json.Reply(record)
                        : Results.NotFound();
                }
            });

            // The owner accepts or declines a support action request (from its notification).
            api.MapGet("System/{systemId:guid}/Support/AllowSupportActionRequest/{transactionId:guid}/{allow:bool}", (HttpContext context, CloudStore store, Guid systemId, Guid transactionId, bool allow) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out UserAccount me, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (!system.SupportActions.TryGetValue(transactionId, out SupportActionRecord record) || record.AskedUserId != me.UserId)
                    {
                        return Results.NotFound();
                    }

                    if (record.State != SupportRequestState.InitialPendingWaitSysAdmin)
                    {
                        return Json.Reply(false);
                    }

                    record.State = allow ? SupportRequestState.ReadyToRead : SupportRequestState.RefusedBySysAdmin;
                    record.Answer = allow ? "accepted" : "declined";
                    record.AnsweredUtc = DateTime.UtcNow;
                    Console.WriteLine($"Support request {transactionId} ({record.Request.ActionType}) of system {systemId}: {record.Answer} by {me.Email}");
                    return Json.Reply(true);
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

        /// <summary>
        /// Files a support action request in the system, to wait for the answer of the user asked;
        /// gives the properties of that user's notification (category Support): the action as its
        /// "dataType" and the request with its transaction as "extraData", as the app decodes it
        /// (Base64 of the UTF-8 JSON of the request and its sender).
        /// </summary>
        public static Dictionary<string, string> FileActionRequest(CloudSystem system, Guid askedUserId, SupActionRequestDto request, SupportUserInfoDto support)
        {
            system.SupportActions[support.TransactionId] = new SupportActionRecord
            {
                Request = request,
                User = support,
                AskedUserId = askedUserId,
                State = SupportRequestState.InitialPendingWaitSysAdmin,
                Answer = "pending",
            };
            return new Dictionary<string, string>
            {
                ["dataType"] = request.ActionType.ToString(),
                ["extraData"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new SupportActionCmtNotificationRequestDto(request, support)))),
            };
        }
    }

    /// <summary>
    /// A support action request and the answer of the user it asks.
    /// </summary>
    public class SupportActionRecord
    {
        public SupActionRequestDto Request { get; set; }

        public SupportUserInfoDto User { get; set; }

        public Guid AskedUserId { get; set; }

        public SupportRequestState State { get; set; }

        /// <summary>
        /// "pending", "accepted" or "declined".
        /// </summary>
        public string Answer { get; set; }

        public DateTime? AnsweredUtc { get; set; }
    }
}
