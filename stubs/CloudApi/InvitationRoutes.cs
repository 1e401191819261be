// Stands in for the cloud API's invitation routes ("Invitation/…" and
// "System/{systemId}/Invitation/…"), as InvitationServiceClientBionyxMode calls them. No mail
// leaves this machine: the invited person sees the invitation among their pending ones once
// signed in with the invited address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.Support;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudApi
{
    public static class InvitationRoutes
    {
        public static void Map(RouteGroupBuilder api)
        {
            api.MapGet("Invitation/allPending", (HttpContext context, CloudStore store) =>
            {
                lock (store.Gate)
                {
                    UserAccount me = Access.Me(context, store);
                    if (me == null)
                    {
                        return Results.NotFound();
                    }

                    return Json.Reply(store.Invitations
                        .Where(i => i.Status == InvitationStatusEnum.Created && string.Equals(i.InvitedEmail, me.Email, StringComparison.OrdinalIgnoreCase))
                        .OrderBy(i => i.Timestamp)
                        .ToList());
                }
            });

            api.MapPost("Invitation/invite", async (HttpContext context, CloudStore store) =>
            {
                var invite = await Json.ReadAsync<InviteUserDTO>(context.Request).ConfigureAwait(false);
                return Invite(context, store, invite?.InvitedSystemId ?? Guid.Empty, invite);
            });

            RouteGroupBuilder inSystem = api.MapGroup("System/{systemId:guid}/Invitation");

            inSystem.MapPost("inviteSec", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var invite = await Json.ReadAsync<InviteUserDTO>(context.Request).ConfigureAwait(false);
                return Invite(context, store, systemId, invite);
            });

            inSystem.MapGet("exists", (HttpContext context, CloudStore store, Guid systemId, string email) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out _);
                    return error ?? Json.Reply(store.Invitations.Any(i => i.SystemId == systemId && i.Status == InvitationStatusEnum.Created
                        && string.Equals(i.InvitedEmail, email, StringComparison.OrdinalIgnoreCase)));
                }
            });

            inSystem.MapGet("{invitationId:guid}", (HttpContext context, CloudStore store, Guid invitationId) =>
            {
                lock (store.Gate)
                {
                    UserAccount me = Access.Me(context, store);
                    InvitationDTO invitation = store.Invitations.FirstOrDefault(i => i.Id == invitationId);
                    if (me == null || invitation == null)
                    {
                        return Results.NotFound();
                    }

                    bool mayRead = string.Equals(invitation.InvitedEmail, me.Email, StringComparison.OrdinalIgnoreCase)
                        || (store.Systems.TryGetValue(invitation.SystemId, out CloudSystem system) && system.Members.ContainsKey(me.UserId));
                    return mayRead ? Json.Reply(invitation) : Results.StatusCode(StatusCodes.Status403Forbidden);
                }
            });

            inSystem.MapDelete("{invitationId:guid}", (HttpContext context, CloudStore store, Guid invitationId) =>
            {
                lock (store.Gate)
                {
                    InvitationDTO invitation = store.Invitations.FirstOrDefault(i => i.Id == invitationId);
                    if (invitation == null)
                    {
                        return Results.NotFound();
                    }

                    // The inviting system's administrator cancels it; the invited user declines it.
                    UserAccount me = Access.Me(context, store);
                    bool invited = me != null && string.Equals(invitation.InvitedEmail, me.Email, StringComparison.OrdinalIgnoreCase);
                    IResult error = invited ? null : Access.Administrator(context, store, invitation.SystemId, out _, out _);
                    if (error != null)
                    {
                        return error;
                    }

                    invitation.Status = InvitationStatusEnum.Cancelled;
                    return Results.Ok();
                }
            });

            inSystem.MapPut("{invitationId:guid}/verify", async (HttpContext context, CloudStore store, Guid invitationId) =>
            {
                string clientId = await Json.ReadAsync<string>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    return Answer(context, store, invitationId, clientId, accept: false);
                }
            });

            inSystem.MapPut("{invitationId:guid}/acceptWithId/{language}", async (HttpContext context, CloudStore store, Guid invitationId) =>
            {
                string clientId = await Json.ReadAsync<string>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    return Answer(context, store, invitationId, clientId, accept: true);
                }
            });
        }

        private static IResult Invite(HttpContext context, CloudStore store, Guid systemId, InviteUserDTO invite)
        {
            if (invite == null || string.IsNullOrWhiteSpace(invite.InvitedEmail))
            {
                return Results.BadRequest();
            }

            lock (store.Gate)
            {
                IResult error = Access.Administrator(context, store, systemId, out UserAccount me, out CloudSystem system);
                if (error != null)
                {
                    return error;
                }

                UserAccount invited = store.UserByEmail(invite.InvitedEmail);
                if (invited != null && system.Members.ContainsKey(invited.UserId))
                {
                    return Results.Conflict();
                }

                var invitation = new InvitationDTO
                {
                    Id = invite.InvitationId ?? Guid.NewGuid(),
                    Timestamp = DateTime.UtcNow,
                    InvitingUserId = me.UserId,
                    InvitingEmail = me.Email,
                    InvitedEmail = invite.InvitedEmail.Trim(),
                    InvitedUserId = invited?.UserId,
                    SystemId = systemId,
                    Status = InvitationStatusEnum.Created,
                    InvitedUserRole = invite.InvitedUserRole,
                    InvitedGroupId = invite.GroupId ?? 0,
                    Permissions = invite.Permissions ?? new List<UserPermissionDTO>(),
                    StartTimestampUtc = invite.StartTimestampUtc,
                    EndTimestampUtc = invite.EndTimestampUtc,
                    EncryptedSysKeys = invite.EncryptedSysKeys ?? new List<InvitationSystemKeyDTO>(),
                    SystemName = system.Location?.Name,
                };
                store.Invitations.RemoveAll(i => i.Id == invitation.Id);
                store.Invitations.Add(invitation);
                if (invited?.OwnSystemId is Guid ownSystemId && store.Systems.TryGetValue(ownSystemId, out CloudSystem invitedOwnSystem))
                {
                    // Support is invited to look into the system: its notification asks to confirm
                    // that access (with the app logs it may collect).
                    bool support = invite.InvitedUserRole == UserRole.Support;
                    var properties = support
                        ? SupportRoutes.FileActionRequest(invitedOwnSystem, invited.UserId,
                            new SupActionRequestDto(SupportActionType.CollectAppLogs, systemId, DateTime.UtcNow, invitation.EndTimestampUtc ?? DateTime.UtcNow.AddDays(7)),
                            new SupportUserInfoDto { MemberId = me.UserId.ToString(), RequestUtcDt = DateTime.UtcNow, TransactionId = Guid.NewGuid() })
                        : new Dictionary<string, string>();
                    properties["invitationId"] = invitation.Id.ToString();

                    UserRoutes.Notify(invitedOwnSystem, invited.UserId, support ? NotificationCategoryEnum.Support : NotificationCategoryEnum.Invitation,
                        $"{me.DisplayName ?? me.Email} invited you to {(string.IsNullOrEmpty(system.Location?.Name) ? "their system" : system.Location.Name)}{(support ? " as support" : string.Empty)}.",
                        properties);
                }
                return Json.Reply(invitation.Id);
            }
        }

        /// <summary>
        /// Checks the invitation for the caller and the client (phone) it was encrypted for;
        /// accepting makes the caller a member with the invited role and permissions.
        /// </summary>
        private static IResult Answer(HttpContext context, CloudStore store, Guid invitationId, string clientId, bool accept)
        {
            UserAccount me = Access.Me(context, store);
            InvitationDTO invitation = store.Invitations.FirstOrDefault(i => i.Id == invitationId);
            if (me == null || invitation == null || !store.Systems.TryGetValue(invitation.SystemId, out CloudSystem system))
            {
                return Results.NotFound();
            }

            var result = new AcceptInvitationResultDTO { SystemId = invitation.SystemId, AcceptanceStatus = AcceptInvitationStatus.None };
            var keys = invitation.EncryptedSysKeys.Where(k => string.IsNullOrEmpty(k.DeviceId) || k.DeviceId == clientId).ToList();
            if (invitation.Status == InvitationStatusEnum.Cancelled)
            {
                result.AcceptanceStatus = AcceptInvitationStatus.Cancelled;
            }
            else if (invitation.Status != InvitationStatusEnum.Created)
            {
                result.AcceptanceStatus = AcceptInvitationStatus.AlreadyAccepted;
            }
            else if (!string.Equals(invitation.InvitedEmail, me.Email, StringComparison.OrdinalIgnoreCase))
            {
                result.AcceptanceStatus = AcceptInvitationStatus.WrongEmail;
            }
            else if (store.Systems.Values.Count(s => s.OwnerUserId != me.UserId && s.Members.ContainsKey(me.UserId)) >= store.Limits.MaxForeignSystemsCount)
            {
                result.AcceptanceStatus = AcceptInvitationStatus.TooManyForeignSystems;
            }
            else if (invitation.EncryptedSysKeys.Count > 0 && keys.Count == 0)
            {
                result.AcceptanceStatus = AcceptInvitationStatus.WrongClient;
            }
            else
            {
                result.EncryptedSysKeys = keys;
                if (accept)
                {
                    system.Members[me.UserId] = new Membership
                    {
                        UserId = me.UserId,
                        Role = invitation.InvitedUserRole,
                        Permissions = Dto.Permissions(invitation.InvitedUserRole, invitation.Permissions),
                        StartTimestampUtc = invitation.StartTimestampUtc,
                        EndTimestampUtc = invitation.EndTimestampUtc,
                        GroupId = invitation.InvitedGroupId == 0 ? null : invitation.InvitedGroupId,
                    };
                    invitation.InvitedUserId = me.UserId;
                    invitation.Status = InvitationStatusEnum.Accepted;
                }
            }

            return Json.Reply(result);
        }
    }
}
