// Stands in for the cloud API's access point routes ("System/{systemId}/AccessPoint/…"), as
// AccessPointServiceClientBionyxMode calls them. An access point groups identification devices
// (fingerprint readers assigned to it) and the functions they may run.
using System;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.IoT.Messages.Status;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudApi
{
    public static class AccessPointRoutes
    {
        public static void Map(RouteGroupBuilder api)
        {
            RouteGroupBuilder points = api.MapGroup("System/{systemId:guid}/AccessPoint");

            points.MapGet("overview", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.AccessPoints.Values.OrderBy(a => a.Name).Select(a => Overview(s, a)).ToList()));

            points.MapPost("", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var creation = await Json.ReadAsync<AccessPointCreationDTO>(context.Request).ConfigureAwait(false);
                return Create(context, store, systemId, creation, null, null);
            });

            points.MapPost("configure", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var creation = await Json.ReadAsync<AccessPointCreationAndConfigurationDTO>(context.Request).ConfigureAwait(false);
                return Create(context, store, systemId, creation, creation?.IdentificationDeviceIds, creation?.FunctionIds);
            });

            points.MapGet("exists/{name}", (HttpContext context, CloudStore store, Guid systemId, string name) =>
                Read(context, store, systemId, s => NameUsed(s, Uri.UnescapeDataString(name))));

            points.MapGet("validate", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                string name = context.Request.Query["name"];
                return Read(context, store, systemId, s =>
                    NameUsed(s, name) ? AccessPointValidationResultEnum.NameExists
                    : !s.Devices.Values.Any(d => d.DeviceType.IsFingerprint() && d.AccessPointId == null) ? AccessPointValidationResultEnum.NoUnassignedIdentificationDevices
                    : s.Functions.Count == 0 ? AccessPointValidationResultEnum.NoFunctions
                    : AccessPointValidationResultEnum.Valid);
            });

            points.MapGet("devices", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                DeviceCategoryEnum category = Enum.TryParse(context.Request.Query["deviceType"], out DeviceCategoryEnum c) ? c : DeviceCategoryEnum.Unknown;
                return Read(context, store, systemId, s => s.Devices.Values
                    .Where(d => IsOfCategory(d, category))
                    .OrderBy(d => d.Name)
                    .Select(d => DeviceRoutes.Overview(s, d))
                    .ToList());
            });

            points.MapGet("accesspoints/{functionId:int}", (HttpContext context, CloudStore store, Guid systemId, int functionId) =>
                Read(context, store, systemId, s => s.Functions.TryGetValue(functionId, out FunctionRecord f)
                    ? f.AccessPointIds.Where(s.AccessPoints.ContainsKey).Select(id => Overview(s, s.AccessPoints[id])).OrderBy(a => a.Name).ToList()
                    : new List<AccessPointOverviewDTO>()));

            points.MapGet("{accessPointId:int}", (HttpContext context, CloudStore store, Guid systemId, int accessPointId) =>
                ReadPoint(context, store, systemId, accessPointId, (s, a) => new AccessPointDetailDTO
                {
                    AccessPoint = Overview(s, a),
                    Functions = FunctionsOf(s, a.Id).Select(f => FunctionRoutes.Overview(s, f)).ToList(),
                }));

            points.MapGet("{accessPointId:int}/functions", (HttpContext context, CloudStore store, Guid systemId, int accessPointId) =>
                ReadPoint(context, store, systemId, accessPointId, (s, a) => FunctionsOf(s, a.Id).Select(f => FunctionRoutes.Overview(s, f)).ToList()));

            points.MapGet("{accessPointId:int}/logs", (HttpContext context, CloudStore store, Guid systemId, int accessPointId) =>
                ReadPoint(context, store, systemId, accessPointId, (s, a) => s.Logs.Where(l => l.AccessPointId == a.Id).OrderByDescending(l => l.EventTime).ToList()));

            points.MapGet("{accessPointId:int}/devices", (HttpContext context, CloudStore store, Guid systemId, int accessPointId) =>
                ReadPoint(context, store, systemId, accessPointId, (s, a) => new AccessPointDeviceDetailsDTO
                {
                    AccessPointId = a.Id,
                    IdentificationDevices = s.Devices.Values.Where(d => d.AccessPointId == a.Id && d.DeviceType.IsFingerprint()).Select(d => DeviceOfPoint(s, d)).ToList(),
                    ActorDevices = FunctionsOf(s, a.Id).Select(f => f.DeviceId).Distinct(StringComparer.OrdinalIgnoreCase)
                        .Where(s.Devices.ContainsKey).Select(id => DeviceOfPoint(s, s.Devices[id])).ToList(),
                }));

            points.MapPost("{accessPointId:int}", async (HttpContext context, CloudStore store, Guid systemId, int accessPointId) =>
            {
                var update = await Json.ReadAsync<UpdateAccessPointDTO>(context.Request).ConfigureAwait(false);
                return ChangePoint(context, store, systemId, accessPointId, (s, a) =>
                {
                    if (update == null || string.IsNullOrWhiteSpace(update.Name) || (NameUsed(s, update.Name) && !string.Equals(a.Name, update.Name, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        return Results.BadRequest();
                    }

                    a.Name = update.Name;
                    a.Type = update.Type;
                    return Results.Ok();
                });
            });

            points.MapDelete("{accessPointId:int}", (HttpContext context, CloudStore store, Guid systemId, int accessPointId) =>
                ChangePoint(context, store, systemId, accessPointId, (s, a) =>
                {
                    Remove(s, a.Id);
                    return Results.Ok();
                }));

            points.MapPost("{accessPointId:int}/devices", async (HttpContext context, CloudStore store, Guid systemId, int accessPointId) =>
            {
                var assignment = await Json.ReadAsync<AccessPointUpdateDevicesDTO>(context.Request).ConfigureAwait(false);
                return ChangePoint(context, store, systemId, accessPointId, (s, a) =>
                {
                    var deviceIds = new HashSet<string>(assignment?.DeviceIds ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);
                    if (deviceIds.Any(id => !s.Devices.ContainsKey(id)))
                    {
                        return Results.NotFound();
                    }

                    if (IsActorCategory(assignment.DeviceCategoryForAssignment))
                    {
                        foreach (FunctionRecord function in s.Functions.Values)
                        {
                            if (deviceIds.Contains(function.DeviceId))
                            {
                                function.AccessPointIds.Add(a.Id);
                            }
                            else
                            {
                                function.AccessPointIds.Remove(a.Id);
                            }
                        }
                    }
                    else
                    {
                        foreach (DeviceRecord device in s.Devices.Values)
                        {
                            if (deviceIds.Contains(device.Id))
                            {
                                device.AccessPointId = a.Id;
                            }
                            else if (device.AccessPointId == a.Id)
                            {
                                device.AccessPointId = null;
                            }
                        }
                    }

                    return Results.Ok();
                });
            });
        }

        public static AccessPointOverviewDTO Overview(CloudSystem system, AccessPointRecord accessPoint)
        {
            return new AccessPointOverviewDTO
            {
                Id = accessPoint.Id,
                Name = accessPoint.Name,
                LocationId = accessPoint.LocationId,
                Status = Status(system, accessPoint),
                AccessPointType = accessPoint.Type,
            };
        }

        /// <summary>
        /// Online when all the devices of the access point are (its fingerprint readers and the
        /// devices of its functions), partially when some are.
        /// </summary>
        private static AccessPointStatus Status(CloudSystem system, AccessPointRecord accessPoint)
        {
            var online = system.Devices.Values
                .Where(d => d.AccessPointId == accessPoint.Id || FunctionsOf(system, accessPoint.Id).Any(f => string.Equals(f.DeviceId, d.Id, StringComparison.OrdinalIgnoreCase)))
                .Select(d => d.OnlineStatus == DeviceOnlineStatus.Online)
                .ToList();
            return online.Count > 0 && online.All(o => o) ? AccessPointStatus.Online
                : online.Any(o => o) ? AccessPointStatus.PartiallyOnline
                : AccessPointStatus.Offline;
        }

        /// <summary>
        /// Deletes an access point: its devices and functions are left without it.
        /// </summary>
        public static void Remove(CloudSystem system, int accessPointId)
        {
            system.AccessPoints.Remove(accessPointId);
            foreach (DeviceRecord device in system.Devices.Values.Where(d => d.AccessPointId == accessPointId))
            {
                device.AccessPointId = null;
            }

            foreach (FunctionRecord function in system.Functions.Values)
            {
                function.AccessPointIds.Remove(accessPointId);
            }
        }

        private static IResult Create(HttpContext context, CloudStore store, Guid systemId, AccessPointCreationDTO creation, IEnumerable<string> identificationDeviceIds, IEnumerable<int> functionIds)
        {
            lock (store.Gate)
            {
                IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                if (error != null)
                {
                    return error;
                }

                if (creation == null || string.IsNullOrWhiteSpace(creation.Name) || NameUsed(system, creation.Name))
                {
                    return Results.BadRequest();
                }

                var accessPoint = new AccessPointRecord { Id = store.NextAccessPointId(), Name = creation.Name, Type = creation.AccessPointType, LocationId = system.Location?.Id ?? 0 };
                system.AccessPoints[accessPoint.Id] = accessPoint;
                foreach (string deviceId in identificationDeviceIds ?? Enumerable.Empty<string>())
                {
                    if (system.Devices.TryGetValue(deviceId, out DeviceRecord device))
                    {
                        device.AccessPointId = accessPoint.Id;
                    }
                }

                foreach (int functionId in functionIds ?? Enumerable.Empty<int>())
                {
                    if (system.Functions.TryGetValue(functionId, out FunctionRecord function))
                    {
                        function.AccessPointIds.Add(accessPoint.Id);
                    }
                }

                return Json.Reply(Overview(system, accessPoint));
            }
        }

        private static bool NameUsed(CloudSystem system, string name)
        {
            return system.AccessPoints.Values.Any(a => string.Equals(a.Name, name, StringComparison.CurrentCultureIgnoreCase));
        }

        private static IEnumerable<FunctionRecord> FunctionsOf(CloudSystem system, int accessPointId)
        {
            return system.Functions.Values.Where(f => f.AccessPointIds.Contains(accessPointId)).OrderBy(f => f.Name);
        }

        private static DeviceAccessPointOverviewDTO DeviceOfPoint(CloudSystem system, DeviceRecord device)
        {
            return new DeviceAccessPointOverviewDTO
            {
                DeviceId = device.Id,
                Name = device.Name,
                DeviceType = device.DeviceType,
                FunctionCount = system.Functions.Values.Count(f => string.Equals(f.DeviceId, device.Id, StringComparison.OrdinalIgnoreCase)),
                OnlineStatus = device.OnlineStatus,
                SystemStatus = DeviceRoutes.SystemStatus(system, device),
            };
        }

        private static bool IsActorCategory(DeviceCategoryEnum category) => category == DeviceCategoryEnum.Controller || category == DeviceCategoryEnum.Actor;

        private static bool IsOfCategory(DeviceRecord device, DeviceCategoryEnum category)
        {
            switch (category)
            {
                case DeviceCategoryEnum.Controller:
                    return device.NumOfRelays > 0 || device.DeviceType.IsController();
                case DeviceCategoryEnum.CombinationDevice:
                    return device.DeviceType.IsCombiDevice();
                case DeviceCategoryEnum.Fingerprint:
                    return device.DeviceType.IsFingerprint();
                default:
                    return true;
            }
        }

        private static IResult Read<T>(HttpContext context, CloudStore store, Guid systemId, Func<CloudSystem, T> read)
        {
            lock (store.Gate)
            {
                IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                return error ?? Json.Reply(read(system));
            }
        }

        private static IResult ReadPoint<T>(HttpContext context, CloudStore store, Guid systemId, int accessPointId, Func<CloudSystem, AccessPointRecord, T> read)
        {
            lock (store.Gate)
            {
                IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                if (error != null)
                {
                    return error;
                }

                return system.AccessPoints.TryGetValue(accessPointId, out AccessPointRecord accessPoint) ? Json.Reply(read(system, accessPoint)) : Results.NotFound();
            }
        }

        private static IResult ChangePoint(HttpContext context, CloudStore store, Guid systemId, int accessPointId, Func<CloudSystem, AccessPointRecord, IResult> change)
        {
            lock (store.Gate)
            {
                IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                if (error != null)
                {
                    return error;
                }

                return system.AccessPoints.TryGetValue(accessPointId, out AccessPointRecord accessPoint) ? change(system, accessPoint) : Results.NotFound();
            }
        }
    }
}
