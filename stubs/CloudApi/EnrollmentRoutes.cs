// Stands in for the cloud API's enrollment routes ("System/{systemId}/Enrollment/…", as
// EnrollmentServiceClientBionyxMode calls them; identificationDeviceIds is in SupportRoutes.cs) and its SignalR hub of enrollment notifications
// (FingerEnrollmentMonitorBionyxMode). The app starts the enrollment on the device itself (an
// encrypted command through the device's direct messages); the device reports its progress over its
// link ("devices/{deviceId}/enrollment", the notification it would send the app). The server passes
// each step on to the app's hub connection, answers the finished template with the device's confirm
// (or a cancelled enrollment with its quit) and keeps the access property once the device stored it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Shared;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Enrollment;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json.Linq;

namespace CloudApi
{
    /// <summary>
    /// Keeps enrollments under way in memory by access property id and relays device progress to
    /// the hub group named by that id. Init lets members enroll their own finger and administrators
    /// anyone's, reusing the user's access property id for that finger if one exists, and returns
    /// the hub address with a new token the hub uses to join that group. A cancelled enrollment's
    /// notification, unless failed, is answered with quitAPEnroll and a Done one with
    /// confAPEnrollResult; otherwise Success or Failure removes the entry, Success also storing the
    /// finger access property if the user is still a member.
    /// </summary>
    public static class EnrollmentRoutes
    {
        public const string HubPath = "/hubs/enrollment";

        public static void Map(WebApplication app, RouteGroupBuilder api)
        {
            RouteGroupBuilder enrollment = api.MapGroup("System/{systemId:guid}/Enrollment");

            enrollment.MapPost("init", async (HttpContext context, CloudStore store, Enrollments pending, Guid systemId) =>
            {
                var request = await Json.ReadAsync<InitEnrollmentRequestDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    // Members enroll their own fingers; administrators anyone's.
                    IResult error = request != null && request.UserId == Access.Me(context, store)?.UserId
                        ? Access.Member(context, store, systemId, out _, out CloudSystem system)
                        : Access.Administrator(context, store, systemId, out _, out system);
                    if (error != null || request == null || !system.Members.ContainsKey(request.UserId))
                    {
                        return error ?? Results.BadRequest();
                    }

                    // A finger enrolled again keeps its access property.
                    Guid id = system.AccessProperties.Values.FirstOrDefault(p => p.UserId == request.UserId && p.Finger == request.FingerId)?.Id ?? Guid.NewGuid();
                    var running = new Running { SystemId = systemId, UserId = request.UserId, Finger = request.FingerId, Token = Guid.NewGuid().ToString("N") };
                    pending[id] = running;
                    string hub = $"{context.Request.Scheme}://{context.Request.Host}{HubPath}";
                    return Json.Reply(new InitEnrollmentResponseDTO(id, new NotificationConnectionInfoDTO(hub, running.Token)));
                }
            });

            enrollment.MapPost("postStartEnrollment", async (HttpContext context, CloudStore store, Enrollments pending, Guid systemId) =>
                await ChangeAsync<PostStartEnrollmentRequestDTO>(context, store, pending, systemId, r => r.AccessPropertyId, (r, running) => running.DeviceIds = r.SuccessfulEnrollmentDeviceIds).ConfigureAwait(false));

            enrollment.MapPost("cancel", async (HttpContext context, CloudStore store, Enrollments pending, Guid systemId) =>
                await ChangeAsync<CancelEnrollmentRequestDTO>(context, store, pending, systemId, r => r.AccessPropertyId, (r, running) => running.Cancelled = true).ConfigureAwait(false));

            app.MapHub<EnrollmentHub>(HubPath);

            // The device's enrollment notification; the answer is the command the server has for it, if any.
            app.MapPost("devices/{deviceId}/enrollment", async (HttpContext context, CloudStore store, Enrollments pending, IHubContext<EnrollmentHub> hub, string deviceId) =>
            {
                var notification = await Json.ReadAsync<JObject>(context.Request).ConfigureAwait(false);
                var progress = notification?["params"]?.ToObject<NotifyEnrollmentParams>();
                IClientProxy clients = hub.Clients.Group(progress?.AccessPropertyId.ToString() ?? string.Empty);
                string command = null;
                lock (store.Gate)
                {
                    if (progress == null || !pending.TryGetValue(progress.AccessPropertyId, out Running running))
                    {
                        return Results.NotFound();
                    }

                    var call = new JObject { ["apid"] = progress.AccessPropertyId, ["sessid"] = progress.SessionId ?? -1 };
                    if (running.Cancelled && progress.EnrollmentState != NotifyEnrollmentState.Failure)
                    {
                        command = new JObject { ["id"] = 1, ["method"] = "quitAPEnroll", ["params"] = call }.ToString();
                    }
                    else if (progress.EnrollmentState == NotifyEnrollmentState.Done)
                    {
                        command = new JObject { ["id"] = 1, ["method"] = "confAPEnrollResult", ["params"] = call }.ToString();
                    }
                    else if (progress.EnrollmentState == NotifyEnrollmentState.Success || progress.EnrollmentState == NotifyEnrollmentState.Failure)
                    {
                        pending.Remove(progress.AccessPropertyId);
                        if (progress.EnrollmentState == NotifyEnrollmentState.Success && store.Systems.TryGetValue(running.SystemId, out CloudSystem system) && system.Members.ContainsKey(running.UserId))
                        {
                            system.AccessProperties[progress.AccessPropertyId] = new AccessPropertyRecord { Id = progress.AccessPropertyId, UserId = running.UserId, Type = AccessPropertyTypeEnum.Finger, Finger = running.Finger };
                        }
                    }
                }

                await clients.SendAsync(SharedConstants.SignalRMethodNames.EnrollmentNotification, new EnrollmentNotificationDTO
                {
                    AccessPropertyId = progress.AccessPropertyId,
                    State = progress.EnrollmentState,
                    TryCount = progress.TryCount,
                    TemplateCount = progress.TemplateCount,
                    ExtractionResult = progress.ExtractionResult,
                    AcceptanceResult = progress.AcceptanceResult,
                    ConstructionResult = progress.ConstructionResult,
                    Pattern = progress.Pattern,
                    SessionId = progress.SessionId,
                    Area = progress.Area,
                }).ConfigureAwait(false);
                if (progress.EnrollmentState == NotifyEnrollmentState.Success)
                {
                    await clients.SendAsync(SharedConstants.SignalRMethodNames.EnrollmentCompleted, new EnrollmentResponseDTO(progress.AccessPropertyId, true)).ConfigureAwait(false);
                }
                else if (progress.EnrollmentState == NotifyEnrollmentState.Failure)
                {
                    await clients.SendAsync(SharedConstants.SignalRMethodNames.EnrollmentFailed, new EnrollmentFailedDTO(EnrollmentFailureReason.DeviceFailure)).ConfigureAwait(false);
                }

                return command == null ? Results.Ok() : Results.Content(command, "application/json");
            });
        }

        private static async Task<IResult> ChangeAsync<T>(HttpContext context, CloudStore store, Enrollments pending, Guid systemId, Func<T, Guid> id, Action<T, Running> change)
        {
            var request = await Json.ReadAsync<T>(context.Request).ConfigureAwait(false);
            lock (store.Gate)
            {
                Running running = null;
                IResult error = request != null && pending.TryGetValue(id(request), out running) && running.UserId == Access.Me(context, store)?.UserId
                    ? Access.Member(context, store, systemId, out _, out _)
                    : Access.Administrator(context, store, systemId, out _, out _);
                if (error != null || running == null || running.SystemId != systemId)
                {
                    return error ?? Results.NotFound();
                }

                change(request, running);
                return Results.Ok();
            }
        }

        /// <summary>
        /// An enrollment the app initialized and the devices have not finished.
        /// </summary>
        public sealed class Running
        {
            public Guid SystemId { get; set; }

            public Guid UserId { get; set; }

            public FingerIdentifier Finger { get; set; }

            public string Token { get; set; }

            public List<string> DeviceIds { get; set; }

            public bool Cancelled { get; set; }
        }

        /// <summary>
        /// The enrollments under way, by access property; read and changed under the store's lock.
        /// </summary>
        public sealed class Enrollments : Dictionary<Guid, Running>
        {
        }

        /// <summary>
        /// The app's connection follows the enrollment whose token it brings.
        /// </summary>
        public sealed class EnrollmentHub : Hub
        {
            private readonly CloudStore store;
            private readonly Enrollments pending;

            public EnrollmentHub(CloudStore store, Enrollments pending)
            {
                this.store = store;
                this.pending = pending;
            }

            public override async Task OnConnectedAsync()
            {
                HttpContext http = Context.GetHttpContext();
                string token = http?.Request.Query["access_token"].FirstOrDefault() ?? http?.Request.Headers.Authorization.FirstOrDefault()?.Replace("Bearer ", string.Empty);
                Guid? id;
                lock (store.Gate)
                {
                    id = pending.Where(p => p.Value.Token == token).Select(p => (Guid?)p.Key).FirstOrDefault();
                }

                if (id == null)
                {
                    Context.Abort();
                    return;
                }

                await Groups.AddToGroupAsync(Context.ConnectionId, id.ToString()).ConfigureAwait(false);
            }
        }
    }
}
