// Stands in for the cloud API's system routes ("System/{systemId}/…"), as
// SystemServiceClientBionyxMode and GroupServiceClientBionyxMode call them.
using System;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudApi
{
    public static class SystemRoutes
    {
        public static void Map(RouteGroupBuilder api)
        {
            RouteGroupBuilder system = api.MapGroup("System/{systemId:guid}");

            system.MapGet("onboarded", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.IsOnboarded));

            system.MapGet("hasDevices", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                // Optional filters, sent empty when unset: "accessPointId" and "deviceType" (by name).
                int? accessPointId = int.TryParse(context.Request.Query["accessPointId"], out int a) ? a : null;
                DeviceTypeEnum? deviceType = Enum.TryParse(context.Request.Query["deviceType"], out DeviceTypeEnum t) ? t : null;
                return Read(context, store, systemId, s => s.Devices.Values.Any(d =>
                    (accessPointId == null || d.AccessPointId == accessPointId) && (deviceType == null || d.DeviceType == deviceType)));
            });

            system.MapGet("limits", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => store.Limits));

            system.MapGet("hasFunctions", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.Functions.Count > 0));

            system.MapPost("minFirmware", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                int? version = await Json.ReadAsync<int?>(context.Request).ConfigureAwait(false);
                return Write(context, store, systemId, s => s.MinimumFirmwareVersion = version);
            });

            system.MapGet("logs", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.Logs.OrderByDescending(l => l.EventTime).ToList()));

            system.MapGet("logs/{olderThan:long}", (HttpContext context, CloudStore store, Guid systemId, long olderThan) =>
            {
                DateTime before = DateTime.FromFileTimeUtc(olderThan);
                return Read(context, store, systemId, s => s.Logs.Where(l => l.EventTime < before).OrderByDescending(l => l.EventTime).ToList());
            });

            system.MapPost("logs", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var log = await Json.ReadAsync<CreateEnryptedLogDTO>(context.Request).ConfigureAwait(false);
                if (log == null || string.IsNullOrEmpty(log.EncryptedLog))
                {
                    return Results.BadRequest();
                }

                return Write(context, store, systemId, s => s.Logs.Add(new LogOverviewDTO
                {
                    EventTime = DateTime.UtcNow,
                    DeviceId = log.DeviceId,
                    IsEncrypted = true,
                    EncryptedBlob = log.EncryptedLog,
                    DocumentId = Guid.NewGuid().ToString(),
                }));
            });

            system.MapDelete("logs", (HttpContext context, CloudStore store, Guid systemId) =>
                Write(context, store, systemId, s => s.Logs.Clear(), administrator: true));

            system.MapPost("systemkey/reset", (HttpContext context, CloudStore store, Guid systemId) =>
                Write(context, store, systemId, s =>
                {
                    // A new system key makes the old hashes and every member's backup useless.
                    s.SystemKeyHashes.Clear();
                    s.KeyBackups.Clear();
                }, administrator: true));

            system.MapPost("systemkeyhashes/addorupdate", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var hashes = await Json.ReadAsync<SystemKeyHashesDto>(context.Request).ConfigureAwait(false);
                if (hashes == null || hashes.SystemId != systemId || !hashes.IsValid())
                {
                    return Results.BadRequest();
                }

                return Write(context, store, systemId, s =>
                {
                    s.SystemKeyHashes.Clear();
                    s.SystemKeyHashes.UnionWith(hashes.Hashes);
                });
            });

            system.MapGet("thirdPartyEnabled", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.ThirdPartyKey != null));

            system.MapGet("thirdParty", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.ThirdPartyKey));

            system.MapPost("thirdParty", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var key = await Json.ReadAsync<ThirdPartyKeyDto>(context.Request).ConfigureAwait(false);
                return key == null ? Results.BadRequest() : Write(context, store, systemId, s => s.ThirdPartyKey = key, administrator: true);
            });

            system.MapDelete("thirdParty", (HttpContext context, CloudStore store, Guid systemId) =>
                Write(context, store, systemId, s => s.ThirdPartyKey = null, administrator: true));

            system.MapGet("thirdParty/client", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.ThirdPartyClients.ToList()));

            system.MapGet("notificationApiEnabled", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => new NotificationApiStatusDto { IsEnabled = s.NotificationApiKey != null, DataPrivacyStatementConfirmationDate = s.NotificationApiPrivacyConfirmed }));

            system.MapPost("notificationApi", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var enable = await Json.ReadAsync<EnableNotificationApiDto>(context.Request).ConfigureAwait(false);
                if (enable?.KeyPairDto == null)
                {
                    return Results.BadRequest();
                }

                // The data privacy statement is confirmed once; later enables need no new
                // confirmation.
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem s);
                    if (error != null)
                    {
                        return error;
                    }

                    if (enable.UserConfirmedDataPrivacyStatement)
                    {
                        s.NotificationApiPrivacyConfirmed ??= DateTime.UtcNow;
                    }

                    if (!s.NotificationApiPrivacyConfirmed.HasValue)
                    {
                        return Results.BadRequest();
                    }

                    s.NotificationApiKey = enable.KeyPairDto;
                    return Results.Ok();
                }
            });

            system.MapDelete("notificationApi", (HttpContext context, CloudStore store, Guid systemId) =>
                Write(context, store, systemId, s => s.NotificationApiKey = null, administrator: true));

            system.MapGet("Group/overview", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.Groups.Values.OrderBy(g => g.Name).ToList()));
        }

        private static IResult Read<T>(HttpContext context, CloudStore store, Guid systemId, Func<CloudSystem, T> read)
        {
            lock (store.Gate)
            {
                IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                return error ?? Json.Reply(read(system));
            }
        }

        private static IResult Write(HttpContext context, CloudStore store, Guid systemId, Action<CloudSystem> write, bool administrator = false)
        {
            lock (store.Gate)
            {
                IResult error = administrator
                    ? Access.Administrator(context, store, systemId, out _, out CloudSystem system)
                    : Access.Member(context, store, systemId, out _, out system);
                if (error != null)
                {
                    return error;
                }

                write(system);
                return Results.Ok();
            }
        }
    }
}
