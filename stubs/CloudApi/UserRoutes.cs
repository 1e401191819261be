// Stands in for the cloud API's user routes ("User/…" and "System/{systemId}/User/…"), as
// UserServiceClientBionyxMode calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Models.DTO.Group;
using callerio.biOnyx.Shared.Models.DTO.Location;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudApi
{
    public static class UserRoutes
    {
        public static void Map(RouteGroupBuilder api)
        {
            api.MapGet("User", (HttpContext context, CloudStore store) =>
            {
                lock (store.Gate)
                {
                    UserAccount me = Access.Me(context, store);
                    return me == null ? Results.NotFound() : Json.Reply(Dto.User(store, me));
                }
            });

            api.MapGet("OutdatedApi", (HttpContext context, CloudStore store) =>
            {
                lock (store.Gate)
                {
                    return Json.Reply(new OutdatedApiDTO
                    {
                        User = Dto.User(store, Access.Me(context, store)),
                        MinVersionAndroid = store.MinVersionAndroid,
                        MinVersionIos = store.MinVersionIos,
                    });
                }
            });

            api.MapGet("User/UserAndSystems", (HttpContext context, CloudStore store) =>
            {
                lock (store.Gate)
                {
                    UserAccount me = Access.Me(context, store);
                    if (me == null)
                    {
                        return Results.NotFound();
                    }

                    return Json.Reply(new UserAndSystemsDTO { User = Dto.User(store, me), UserSystems = Dto.UserSystems(store, me) });
                }
            });

            api.MapGet("User/systems", (HttpContext context, CloudStore store) =>
            {
                lock (store.Gate)
                {
                    UserAccount me = Access.Me(context, store);
                    return me == null ? Results.NotFound() : Json.Reply(Dto.UserSystems(store, me));
                }
            });

            api.MapPost("User/onboard", async (HttpContext context, CloudStore store) =>
            {
                var onboard = await Json.ReadAsync<OnboardUserDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    return Json.Reply(Dto.User(store, Onboard(context, store, onboard)));
                }
            });

            api.MapPut("User/confirmation/resend/{language}", (HttpContext context, CloudStore store, string language) =>
            {
                lock (store.Gate)
                {
                    UserAccount me = Access.Me(context, store);
                    if (me == null)
                    {
                        return Results.NotFound();
                    }

                    // No mail leaves this machine; a pending change stays pending until confirmed.
                    me.PreferredLanguage = language;
                    return Results.Ok();
                }
            });

            api.MapGet("User/system-owner/{systemId:guid}", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    return error ?? Json.Reply(Dto.User(store, store.Users[system.OwnerUserId]));
                }
            });

            api.MapPost("User/email-change", async (HttpContext context, CloudStore store) =>
            {
                var change = await Json.ReadAsync<ChangeEmailDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    UserAccount me = Access.Me(context, store);
                    if (me == null)
                    {
                        return Results.NotFound();
                    }

                    if (string.IsNullOrWhiteSpace(change?.NewEmail) || store.UserByEmail(change.NewEmail) != null)
                    {
                        return Results.BadRequest();
                    }

                    var confirmationId = Guid.NewGuid();
                    store.EmailChanges[confirmationId] = (me.UserId, change.NewEmail);
                    me.PendingConfirmation = EmailConfirmationTypeEnum.Change;
                    return Json.Reply(confirmationId);
                }
            });

            api.MapGet("User/exists/{email}", (HttpContext context, CloudStore store, string email) =>
            {
                lock (store.Gate)
                {
                    return Json.Reply(store.UserByEmail(Uri.UnescapeDataString(email))?.ObjectId != null);
                }
            });

            api.MapPut("User/{userId:guid}/systems/{systemId:guid}", async (HttpContext context, CloudStore store, Guid userId, Guid systemId) =>
            {
                var permissions = await Json.ReadAsync<UserSystemPermissionDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (!store.Users.ContainsKey(userId) || permissions == null)
                    {
                        return Results.NotFound();
                    }

                    if (!system.Members.TryGetValue(userId, out Membership member))
                    {
                        member = system.Members[userId] = new Membership { UserId = userId };
                    }

                    member.Role = permissions.UserRole;
                    member.StartTimestampUtc = permissions.StartTimestampUtc;
                    member.EndTimestampUtc = permissions.EndTimestampUtc;
                    member.Permissions = Dto.Permissions(permissions.UserRole, permissions.Permissions);
                    return Results.Ok();
                }
            });

            api.MapDelete("User/{userId:guid}/system/{systemId:guid}", (HttpContext context, CloudStore store, Guid userId, Guid systemId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out UserAccount me, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    // Members may leave; only administrators remove others. The owner stays.
                    if ((userId != me.UserId && !Dto.IsAdministrator(system.Members[me.UserId].Role)) || userId == system.OwnerUserId)
                    {
                        return Results.StatusCode(StatusCodes.Status403Forbidden);
                    }

                    if (!system.Members.Remove(userId))
                    {
                        return Results.NotFound();
                    }

                    system.KeyBackups.Remove(userId);
                    system.Notifications.Remove(userId);
                    return Results.Ok();
                }
            });

            RouteGroupBuilder inSystem = api.MapGroup("System/{systemId:guid}/User");

            inSystem.MapGet("overview", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    return error ?? Json.Reply(Dto.UserOverview(store, system));
                }
            });

            inSystem.MapGet("OverviewAndBackup", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out UserAccount me, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    system.KeyBackups.TryGetValue(me.UserId, out UserKeyBackupDTO backup);
                    return Json.Reply(new UserOverviewAndBackupDTO
                    {
                        UserOverview = Dto.UserOverview(store, system),
                        KeyBackup = backup,
                        Location = system.Location,
                        IsOnboarded = system.IsOnboarded,
                    });
                }
            });

            inSystem.MapPut("confirmation/{confirmationId:guid}", (HttpContext context, CloudStore store, Guid confirmationId) =>
            {
                lock (store.Gate)
                {
                    UserAccount me = Access.Me(context, store);
                    if (me == null || !store.EmailChanges.TryGetValue(confirmationId, out var change) || change.UserId != me.UserId)
                    {
                        return Results.NotFound();
                    }

                    store.EmailChanges.Remove(confirmationId);
                    me.Email = change.NewEmail;
                    me.PendingConfirmation = EmailConfirmationTypeEnum.None;
                    return Results.Ok();
                }
            });

            inSystem.MapGet("email/{email}", (HttpContext context, CloudStore store, Guid systemId, string email) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    UserAccount user = store.UserByEmail(Uri.UnescapeDataString(email));
                    return user != null && system.Members.ContainsKey(user.UserId) ? Json.Reply(user.UserId) : Results.NotFound();
                }
            });

            inSystem.MapDelete("delete-sysadmin-system", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var request = await Json.ReadAsync<DeleteSysAdminAndSystemDto>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out UserAccount me, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (request == null || request.SystemId != systemId || request.SysAdminUid != me.UserId || system.OwnerUserId != me.UserId)
                    {
                        return Results.BadRequest();
                    }

                    store.Systems.Remove(systemId);
                    store.Invitations.RemoveAll(i => i.SystemId == systemId);
                    store.Users.Remove(me.UserId);
                    foreach (CloudSystem other in store.Systems.Values)
                    {
                        other.Members.Remove(me.UserId);
                    }

                    foreach (UserAccount orphan in store.Users.Values.Where(u => u.ObjectId == null && !store.Systems.Values.Any(s => s.Members.ContainsKey(u.UserId))).ToList())
                    {
                        store.Users.Remove(orphan.UserId);
                    }

                    return Results.Ok();
                }
            });

            inSystem.MapPost("{userId:guid}", async (HttpContext context, CloudStore store, Guid systemId, Guid userId) =>
            {
                var update = await Json.ReadAsync<CreateOrUpdateUserDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out UserAccount me, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (userId != me.UserId && !Dto.IsAdministrator(system.Members[me.UserId].Role))
                    {
                        return Results.StatusCode(StatusCodes.Status403Forbidden);
                    }

                    if (!store.Users.TryGetValue(userId, out UserAccount user) || !system.Members.ContainsKey(userId) || update == null)
                    {
                        return Results.NotFound();
                    }

                    Apply(user, system.Members[userId], update);
                    return Json.Reply(userId);
                }
            });

            inSystem.MapPost("{userId:guid}/nonadmin", async (HttpContext context, CloudStore store, Guid systemId, Guid userId) =>
            {
                var update = await Json.ReadAsync<CreateOrUpdateUserDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (update == null)
                    {
                        return Results.BadRequest();
                    }

                    if (!store.Users.TryGetValue(userId, out UserAccount user))
                    {
                        user = new UserAccount { UserId = userId == Guid.Empty ? Guid.NewGuid() : userId, ObjectId = update.UserObjectId };
                        store.Users[user.UserId] = user;
                    }

                    if (!system.Members.TryGetValue(user.UserId, out Membership member))
                    {
                        member = system.Members[user.UserId] = new Membership { UserId = user.UserId, Role = UserRole.None };
                    }

                    Apply(user, member, update);
                    return Json.Reply(user.UserId);
                }
            });

            inSystem.MapPost("{userId:guid}/profileimage", async (HttpContext context, CloudStore store, Guid systemId, Guid userId) =>
            {
                var form = await context.Request.ReadFormAsync().ConfigureAwait(false);
                IFormFile file = form.Files.GetFile("file");
                if (file == null)
                {
                    return Results.BadRequest();
                }

                using var content = new MemoryStream();
                await file.CopyToAsync(content).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (!system.Members.ContainsKey(userId))
                    {
                        return Results.NotFound();
                    }

                    store.ProfileImages[userId] = (content.ToArray(), file.ContentType);
                    return Results.Ok();
                }
            });

            inSystem.MapGet("{userId:guid}/resetprofileimage", (HttpContext context, CloudStore store, Guid systemId, Guid userId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    store.ProfileImages.Remove(userId);
                    return Results.Ok();
                }
            });

            inSystem.MapGet("{userId:guid}/details", (HttpContext context, CloudStore store, Guid systemId, Guid userId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (!system.Members.TryGetValue(userId, out Membership member))
                    {
                        return Results.NotFound();
                    }

                    return Json.Reply(new UserDetailsDTO
                    {
                        User = Dto.User(store, store.Users[userId], system),
                        UserRole = member.Role,
                        AccessProperties = AccessPropertyRoutes.Overview(system, userId),
                        AccessPoints = system.AccessProperties.Values
                            .Where(p => p.UserId == userId)
                            .SelectMany(p => p.Assignments.Select(a => a.AccessPointId))
                            .Distinct()
                            .Where(system.AccessPoints.ContainsKey)
                            .Select(id => AccessPointRoutes.Overview(system, system.AccessPoints[id]))
                            .ToList(),
                        IsTimeScheduleAssigned = system.TimeScheduleUserIds.Contains(userId),
                    });
                }
            });

            inSystem.MapGet("{userId:guid}/functions", (HttpContext context, CloudStore store, Guid systemId, Guid userId) =>
                FunctionsOfUser(context, store, systemId, userId, (s, f) => FunctionRoutes.Overview(s, f)));

            inSystem.MapGet("{userId:guid}/functions/accessproperties", (HttpContext context, CloudStore store, Guid systemId, Guid userId) =>
                FunctionsOfUser(context, store, systemId, userId, FunctionRoutes.WithAccessPoints));

            inSystem.MapGet("{userId:guid}/logs", (HttpContext context, CloudStore store, Guid systemId, Guid userId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    return error ?? Json.Reply(system.Logs.Where(l => l.UserInfo?.Id == userId).OrderByDescending(l => l.EventTime).ToList());
                }
            });

            inSystem.MapPut("{userId:guid}/enable", (HttpContext context, CloudStore store, Guid systemId, Guid userId) => SetDisabled(context, store, systemId, userId, false));
            inSystem.MapPut("{userId:guid}/disable", (HttpContext context, CloudStore store, Guid systemId, Guid userId) => SetDisabled(context, store, systemId, userId, true));

            inSystem.MapGet("{userId:guid}/notifications", (HttpContext context, CloudStore store, Guid systemId, Guid userId) =>
            {
                lock (store.Gate)
                {
                    IResult error = OwnNotifications(context, store, systemId, ref userId, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    system.Notifications.TryGetValue(userId, out List<NotificationOverviewDTO> notifications);
                    return Json.Reply((notifications ?? new List<NotificationOverviewDTO>()).OrderByDescending(n => n.Timestamp).ToList());
                }
            });

            inSystem.MapDelete("{userId:guid}/notifications/{notificationId}", (HttpContext context, CloudStore store, Guid systemId, Guid userId, string notificationId) =>
            {
                lock (store.Gate)
                {
                    IResult error = OwnNotifications(context, store, systemId, ref userId, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    int removed = system.Notifications.TryGetValue(userId, out List<NotificationOverviewDTO> notifications) ? notifications.RemoveAll(n => n.Id == notificationId) : 0;
                    return removed > 0 ? Results.Ok() : Results.NotFound();
                }
            });

            inSystem.MapDelete("{userId:guid}/notifications", (HttpContext context, CloudStore store, Guid systemId, Guid userId) =>
            {
                lock (store.Gate)
                {
                    IResult error = OwnNotifications(context, store, systemId, ref userId, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    system.Notifications.Remove(userId);
                    return Results.Ok();
                }
            });

            inSystem.MapPost("{userId:guid}/backup", async (HttpContext context, CloudStore store, Guid systemId, Guid userId) =>
            {
                var backup = await Json.ReadAsync<UserKeyBackupDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out UserAccount me, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (userId != me.UserId)
                    {
                        return Results.StatusCode(StatusCodes.Status403Forbidden);
                    }

                    if (backup == null || backup.SystemId != systemId || string.IsNullOrEmpty(backup.SystemKeyBlob) || string.IsNullOrEmpty(backup.KeyIdentifier))
                    {
                        return Json.Reply(false);
                    }

                    system.KeyBackups[userId] = backup;
                    return Json.Reply(true);
                }
            });

            inSystem.MapGet("{userId:guid}/backup", (HttpContext context, CloudStore store, Guid systemId, Guid userId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out UserAccount me, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (userId != me.UserId)
                    {
                        return Results.StatusCode(StatusCodes.Status403Forbidden);
                    }

                    system.KeyBackups.TryGetValue(userId, out UserKeyBackupDTO backup);
                    return Json.Reply(backup);
                }
            });
        }

        /// <summary>
        /// The caller's user record, created on first onboarding with the own system and its
        /// location (named as given, else unnamed until the app names it) that the caller administers.
        /// </summary>
        private static UserAccount Onboard(HttpContext context, CloudStore store, OnboardUserDTO onboard)
        {
            UserAccount me = Access.Me(context, store);
            if (me != null)
            {
                return me;
            }

            string email = Caller.EmailOf(context);
            me = store.UserByEmail(email);
            if (me == null || me.ObjectId != null)
            {
                me = new UserAccount { UserId = Guid.NewGuid() };
                store.Users[me.UserId] = me;
            }

            me.ObjectId = Caller.ObjectIdOf(context);
            me.Email = email;
            me.DisplayName = Caller.NameOf(context) ?? email;
            me.PreferredLanguage = onboard?.TwoLetterIsoLangCode;

            var system = new CloudSystem { SystemId = Guid.NewGuid(), OwnerUserId = me.UserId, Created = DateTime.UtcNow, Started = DateTime.UtcNow, FirmwareRelease = store.FirmwareRelease };
            system.Location = new LocationDTO { Id = store.NextLocationId(), SystemId = system.SystemId, Name = onboard?.LocationName ?? string.Empty };

            // Every system starts with its default group.
            var group = new GroupOverviewDTO { Id = store.NextGroupId(), Name = "Default" };
            system.Groups[group.Id] = group;

            UserRole role = onboard != null && onboard.UserRole != UserRole.None ? onboard.UserRole : UserRole.SystemAdministrator;
            system.Members[me.UserId] = new Membership { UserId = me.UserId, Role = role, Permissions = Dto.IsAdministrator(role) ? Dto.AllPermissions() : new List<UserPermissionDTO>() };
            store.Systems[system.SystemId] = system;
            me.OwnSystemId = system.SystemId;
            return me;
        }

        private static void Apply(UserAccount user, Membership member, CreateOrUpdateUserDTO update)
        {
            if (update.Name != null)
            {
                user.DisplayName = update.Name;
            }

            member.GroupId = update.GroupId ?? member.GroupId;
            user.ObjectId ??= update.UserObjectId;
            user.AdditionalInfo = update.AdditionalInfo ?? user.AdditionalInfo;
            user.TelemetryConsent = update.TelemetryConsent ?? user.TelemetryConsent;
            user.PushNotificationSettings = update.PushNotificationSettings ?? user.PushNotificationSettings;
            user.IsAlexaSkillEnabled = update.IsAlexaSkillEnabled ?? user.IsAlexaSkillEnabled;
            user.IsAccessLogEnabled = update.IsAccessLogEnabled ?? user.IsAccessLogEnabled;
            user.PreferredLanguage = update.PreferredLanguage ?? user.PreferredLanguage;
            user.SentToMarketing = update.SentToMarketing ?? user.SentToMarketing;
        }

        /// <summary>
        /// The functions a member may run from the app: all of the system's for its
        /// administrators, none for others (their access runs through their fingers).
        /// </summary>
        private static IResult FunctionsOfUser<T>(HttpContext context, CloudStore store, Guid systemId, Guid userId, Func<CloudSystem, FunctionRecord, T> shape)
        {
            lock (store.Gate)
            {
                IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                if (error != null)
                {
                    return error;
                }

                if (!system.Members.TryGetValue(userId, out Membership member))
                {
                    return Results.NotFound();
                }

                return Json.Reply(system.Functions.Values
                    .Where(f => Dto.IsAdministrator(member.Role) && !member.IsDisabled)
                    .OrderBy(f => f.Name)
                    .Select(f => shape(system, f))
                    .ToList());
            }
        }

        private static IResult SetDisabled(HttpContext context, CloudStore store, Guid systemId, Guid userId, bool disabled)
        {
            lock (store.Gate)
            {
                IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                if (error != null)
                {
                    return error;
                }

                if (!system.Members.TryGetValue(userId, out Membership member) || userId == system.OwnerUserId)
                {
                    return Results.NotFound();
                }

                member.IsDisabled = disabled;
                return Results.Ok();
            }
        }

        /// <summary>
        /// Notifications are the caller's own; the app names the caller by user id or by object id.
        /// </summary>
        private static IResult OwnNotifications(HttpContext context, CloudStore store, Guid systemId, ref Guid userId, out CloudSystem system)
        {
            IResult error = Access.Member(context, store, systemId, out UserAccount me, out system);
            if (error == null && userId != me.UserId && userId != me.ObjectId)
            {
                system = null;
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            }

            userId = me.UserId;
            return error;
        }

        /// <summary>
        /// Leaves a notification for a user in the notification center of the given system, with
        /// its text in English ("message_en"), the server's language.
        /// </summary>
        public static void Notify(CloudSystem system, Guid userId, NotificationCategoryEnum category, string message, IDictionary<string, string> properties)
        {
            if (!system.Notifications.TryGetValue(userId, out List<NotificationOverviewDTO> notifications))
            {
                notifications = system.Notifications[userId] = new List<NotificationOverviewDTO>();
            }

            var all = new Dictionary<string, string>(properties) { ["message_en"] = message, ["systemId"] = system.SystemId.ToString() };
            notifications.Add(new NotificationOverviewDTO { Id = Guid.NewGuid().ToString(), Category = category, Timestamp = DateTime.UtcNow, Properties = all });
        }
    }
}
