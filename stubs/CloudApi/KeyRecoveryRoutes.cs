// Stands in for the cloud API's key recovery routes ("System/{systemId}/keyRecovery/…"), as
// KeyRecoveryServiceBionyxMode calls them: an administrator who lost the system key (the request's
// SystemAdminUserId, as the app sends it) asks another administrator (its AdminUserId) for it; that
// administrator answers with the key encrypted under a password he hands on, and the asker collects
// it, as often as it takes to type the password right, then deletes the request.
using System;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.SystemKeyRecovery;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudApi
{
    public static class KeyRecoveryRoutes
    {
        public static void Map(RouteGroupBuilder api)
        {
            RouteGroupBuilder recovery = api.MapGroup("System/{systemId:guid}/keyRecovery");

            recovery.MapPost("requestAdmin", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var request = await Json.ReadAsync<KeyRecoveryRequestDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, request?.SystemId ?? systemId, out UserAccount me, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (request == null || request.SystemAdminUserId != me.UserId || !system.Members.ContainsKey(request.AdminUserId))
                    {
                        return Results.BadRequest();
                    }

                    var recoveryRequest = new KeyRecoveryDTO(system.SystemId, me.UserId, request.AdminUserId, Guid.NewGuid(), KeyRecoveryStatusEnum.Requested);
                    store.KeyRecoveries.Add((recoveryRequest, new List<InvitationSystemKeyDTO>()));
                    UserRoutes.Notify(system, request.AdminUserId, NotificationCategoryEnum.KeyRecoveryRequest,
                        $"{me.DisplayName ?? me.Email} asks you for the system key.",
                        new Dictionary<string, string> { ["requestId"] = recoveryRequest.RequestId.ToString() });
                    return Json.Reply(recoveryRequest.RequestId);
                }
            });

            recovery.MapGet("pending4Requester", (HttpContext context, CloudStore store, Guid systemId) =>
                Pending(context, store, systemId, (r, me) => r.SystemAdminUserId == me && (r.Status == KeyRecoveryStatusEnum.Requested || r.Status == KeyRecoveryStatusEnum.Responded)));

            recovery.MapGet("pending4Responder", (HttpContext context, CloudStore store, Guid systemId) =>
                Pending(context, store, systemId, (r, me) => r.AdminUserId == me && r.Status == KeyRecoveryStatusEnum.Requested));

            recovery.MapGet("{requestId:guid}", (HttpContext context, CloudStore store, Guid systemId, Guid requestId) =>
            {
                lock (store.Gate)
                {
                    UserAccount me = Access.Me(context, store);
                    var found = store.KeyRecoveries.FirstOrDefault(r => r.Request.RequestId == requestId);
                    if (me == null || found.Request == null)
                    {
                        return Results.NotFound();
                    }

                    return found.Request.AdminUserId == me.UserId || found.Request.SystemAdminUserId == me.UserId
                        ? Json.Reply(found.Request)
                        : Results.StatusCode(StatusCodes.Status403Forbidden);
                }
            });

            recovery.MapPut("{requestId:guid}/response", async (HttpContext context, CloudStore store, Guid requestId) =>
            {
                var response = await Json.ReadAsync<KeyRecoveryResponseDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    UserAccount me = Access.Me(context, store);
                    var found = store.KeyRecoveries.FirstOrDefault(r => r.Request.RequestId == requestId);
                    if (me == null || found.Request == null || found.Request.AdminUserId != me.UserId || found.Request.Status != KeyRecoveryStatusEnum.Requested
                        || response?.EncryptedSysKeys == null || response.EncryptedSysKeys.Count == 0)
                    {
                        return Json.Reply(false);
                    }

                    found.Keys.Clear();
                    found.Keys.AddRange(response.EncryptedSysKeys);
                    found.Request.Status = KeyRecoveryStatusEnum.Responded;
                    return Json.Reply(true);
                }
            });

            recovery.MapPut("{requestId:guid}/complete", async (HttpContext context, CloudStore store, Guid requestId) =>
            {
                var complete = await Json.ReadAsync<KeyRecoveryCompleteDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    UserAccount me = Access.Me(context, store);
                    var found = store.KeyRecoveries.FirstOrDefault(r => r.Request.RequestId == requestId);
                    if (me == null || found.Request == null)
                    {
                        return Results.NotFound();
                    }

                    var result = new KeyRecoveryResultDTO { SystemId = found.Request.SystemId };
                    if (found.Request.SystemAdminUserId != me.UserId)
                    {
                        result.Status = KeyRecoveryResultStatus.WrongUser;
                    }
                    else if (complete != null && complete.SystemId != Guid.Empty && complete.SystemId != found.Request.SystemId)
                    {
                        result.Status = KeyRecoveryResultStatus.WrongSystem;
                    }
                    else if (found.Request.Status == KeyRecoveryStatusEnum.Cancelled)
                    {
                        result.Status = KeyRecoveryResultStatus.Cancelled;
                    }
                    else if (found.Request.Status == KeyRecoveryStatusEnum.Completed)
                    {
                        result.Status = KeyRecoveryResultStatus.AlreadyAccepted;
                    }
                    else if (found.Request.Status != KeyRecoveryStatusEnum.Responded)
                    {
                        result.Status = KeyRecoveryResultStatus.Failed;
                    }
                    else
                    {
                        result.Status = KeyRecoveryResultStatus.None;
                        // The keys open only with the password; the request stays answered until the
                        // asker, having opened them, deletes it.
                        result.EncryptedSysKeys = found.Keys.ToList();
                    }

                    return Json.Reply(result);
                }
            });

            recovery.MapDelete("{requestId:guid}", (HttpContext context, CloudStore store, Guid requestId) =>
            {
                lock (store.Gate)
                {
                    UserAccount me = Access.Me(context, store);
                    var found = store.KeyRecoveries.FirstOrDefault(r => r.Request.RequestId == requestId);
                    if (me == null || found.Request == null || found.Request.SystemAdminUserId != me.UserId)
                    {
                        return Json.Reply(false);
                    }

                    found.Request.Status = KeyRecoveryStatusEnum.Completed;
                    found.Keys.Clear();
                    return Json.Reply(true);
                }
            });

            recovery.MapPut("{requestId:guid}/cancel", (HttpContext context, CloudStore store, Guid requestId) =>
            {
                lock (store.Gate)
                {
                    UserAccount me = Access.Me(context, store);
                    var found = store.KeyRecoveries.FirstOrDefault(r => r.Request.RequestId == requestId);
                    if (me == null || found.Request == null)
                    {
                        return Results.NotFound();
                    }

                    if (found.Request.AdminUserId != me.UserId && found.Request.SystemAdminUserId != me.UserId)
                    {
                        return Results.StatusCode(StatusCodes.Status403Forbidden);
                    }

                    found.Request.Status = KeyRecoveryStatusEnum.Cancelled;
                    found.Keys.Clear();
                    return Results.Ok();
                }
            });
        }

        private static IResult Pending(HttpContext context, CloudStore store, Guid systemId, Func<KeyRecoveryDTO, Guid, bool> match)
        {
            lock (store.Gate)
            {
                IResult error = Access.Member(context, store, systemId, out UserAccount me, out _);
                return error ?? Json.Reply(store.KeyRecoveries
                    .Select(r => r.Request)
                    .Where(r => r.SystemId == systemId && match(r, me.UserId))
                    .ToList());
            }
        }
    }
}
