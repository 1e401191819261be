// Stands in for the cloud API's function routes ("System/{systemId}/Function/…"), as
// FunctionServiceClientBionyxMode calls them. Running a function needs its device online at the
// cloud, which no device is here, so an execution reports false.
using System;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudApi
{
    /// <summary>
    /// Serves a system's functions from the store, each request checked and done under store.Gate:
    /// reads and execute need a member, the other changes an administrator. New functions take
    /// their ids from store.NextFunctionId, and access point ids that the system lacks are dropped
    /// whenever ids are added or replaced. A function's online status is that of its device, or
    /// offline when the device is not in the system. Execute contacts no device; it only appends a
    /// command entry to the system's DeviceCommands.
    /// </summary>
    public static class FunctionRoutes
    {
        public static void Map(RouteGroupBuilder api)
        {
            RouteGroupBuilder functions = api.MapGroup("System/{systemId:guid}/Function");

            functions.MapGet("overview", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.Functions.Values.OrderBy(f => f.Name).Select(f => Overview(s, f)).ToList()));

            functions.MapGet("overview/{deviceId}", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
                Read(context, store, systemId, s => s.Functions.Values.Where(f => string.Equals(f.DeviceId, deviceId, StringComparison.OrdinalIgnoreCase)).OrderBy(f => f.Name).Select(f => Overview(s, f)).ToList()));

            functions.MapGet("accesspoints", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.Functions.Values.OrderBy(f => f.Name).Select(f => WithAccessPoints(s, f)).ToList()));

            functions.MapGet("names", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.Functions.Values.Select(f => f.Name).OrderBy(n => n).ToList()));

            functions.MapGet("exists", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                string name = context.Request.Query["name"];
                return Read(context, store, systemId, s => new FunctionNameExistsResponseDTO { Exists = s.Functions.Values.Any(f => string.Equals(f.Name, name, StringComparison.CurrentCultureIgnoreCase)) });
            });

            functions.MapGet("{functionId:int}/details", (HttpContext context, CloudStore store, Guid systemId, int functionId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    return system.Functions.TryGetValue(functionId, out FunctionRecord function) ? Json.Reply(Details(function)) : Results.NotFound();
                }
            });

            functions.MapGet("details/{deviceId}/relay/{relayNumber:int}", (HttpContext context, CloudStore store, Guid systemId, string deviceId, int relayNumber) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    FunctionRecord function = system.Functions.Values.FirstOrDefault(f => string.Equals(f.DeviceId, deviceId, StringComparison.OrdinalIgnoreCase) && f.RelayId == relayNumber);
                    return function != null ? Json.Reply(Details(function)) : Results.NotFound();
                }
            });

            functions.MapGet("{deviceId}/allowedToTriggerFunction", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out UserAccount me, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    // A device whose parts are not assigned to an access point has no one to allow; a
                    // member on the time schedule is allowed only within one of its time windows.
                    return system.Devices.TryGetValue(deviceId, out DeviceRecord device)
                        ? Json.Reply((bool?)(DeviceRoutes.Combination(system, device).Any(d => d.AccessPointId.HasValue)
                            && (!system.TimeScheduleUserIds.Contains(me.UserId) || system.TimeWindows.Count == 0 || system.TimeWindows.Values.Any(w => w.InTimeWindow(DateTime.Now)))))
                        : Results.NotFound();
                }
            });

            functions.MapPost("", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var creations = await Json.ReadAsync<List<FunctionCreationDTO>>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (creations == null || creations.Any(c => string.IsNullOrWhiteSpace(c.Name) || !system.Devices.ContainsKey(c.DeviceId ?? string.Empty)))
                    {
                        return Results.BadRequest();
                    }

                    var created = new List<FunctionOverviewDTO>();
                    foreach (FunctionCreationDTO creation in creations)
                    {
                        var function = new FunctionRecord
                        {
                            Id = store.NextFunctionId(),
                            Name = creation.Name,
                            Type = creation.FunctionType,
                            DeviceId = creation.DeviceId,
                            RelayId = creation.RelayId,
                            Operation = creation.RelayOperation,
                            Duration = creation.RelayDuration,
                        };
                        function.AccessPointIds.UnionWith(creation.AccessPointIds.Where(system.AccessPoints.ContainsKey));
                        system.Functions[function.Id] = function;
                        created.Add(Overview(system, function));
                    }

                    return Json.Reply(created);
                }
            });

            functions.MapPost("{functionId:int}/execute", (HttpContext context, CloudStore store, Guid systemId, int functionId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (!system.Functions.TryGetValue(functionId, out FunctionRecord function))
                    {
                        return Results.NotFound();
                    }

                    // Accepted for the device; it is not reached from here, so the command is kept.
                    system.DeviceCommands.Add((function.DeviceId, $"execute function {function.Id} (relay {function.RelayId})", DateTime.UtcNow));
                    return Json.Reply(true);
                }
            });

            functions.MapPost("update", async (HttpContext context, CloudStore store, Guid systemId) =>
                Update(context, store, systemId, await Json.ReadAsync<FunctionOverviewAccessPointDTO>(context.Request).ConfigureAwait(false)));

            functions.MapPost("{deviceId}/update", async (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
                Update(context, store, systemId, await Json.ReadAsync<FunctionOverviewAccessPointDTO>(context.Request).ConfigureAwait(false)));

            functions.MapPost("{deviceId}/addAccessPoints", async (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
            {
                var accessPointIds = await Json.ReadAsync<List<int>>(context.Request).ConfigureAwait(false);
                return ForDeviceFunctions(context, store, systemId, deviceId, (s, f) => f.AccessPointIds.UnionWith((accessPointIds ?? new List<int>()).Where(s.AccessPoints.ContainsKey)));
            });

            functions.MapPost("{deviceId}/removeAccesspoints", async (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
            {
                var accessPointIds = await Json.ReadAsync<List<int>>(context.Request).ConfigureAwait(false);
                return ForDeviceFunctions(context, store, systemId, deviceId, (s, f) => f.AccessPointIds.ExceptWith(accessPointIds ?? new List<int>()));
            });
        }

        public static FunctionOverviewDTO Overview(CloudSystem system, FunctionRecord function)
        {
            return new FunctionOverviewDTO
            {
                Id = function.Id,
                Name = function.Name,
                Type = function.Type,
                DeviceId = function.DeviceId,
                RelayId = function.RelayId,
                Operation = function.Operation,
                Duration = function.Duration,
                OnlineStatus = OnlineStatus(system, function),
            };
        }

        /// <summary>
        /// A function is online while the device whose relay it switches is.
        /// </summary>
        private static DeviceOnlineStatus OnlineStatus(CloudSystem system, FunctionRecord function)
        {
            return system.Devices.TryGetValue(function.DeviceId ?? string.Empty, out DeviceRecord device) ? device.OnlineStatus : DeviceOnlineStatus.Offline;
        }

        public static FunctionOverviewAccessPointDTO WithAccessPoints(CloudSystem system, FunctionRecord function)
        {
            return new FunctionOverviewAccessPointDTO
            {
                Id = function.Id,
                Name = function.Name,
                Type = function.Type,
                DeviceId = function.DeviceId,
                RelayId = function.RelayId,
                Operation = function.Operation,
                Duration = function.Duration,
                OnlineStatus = OnlineStatus(system, function),
                AccessPoints = function.AccessPointIds.Where(system.AccessPoints.ContainsKey).Select(id => AccessPointRoutes.Overview(system, system.AccessPoints[id])).ToList(),
            };
        }

        private static FunctionDetailsShortDTO Details(FunctionRecord function)
        {
            return new FunctionDetailsShortDTO
            {
                Id = function.Id,
                Name = function.Name,
                Type = function.Type,
                DeviceId = function.DeviceId,
                RelayNumber = function.RelayId,
                RelayOperation = function.Operation,
            };
        }

        private static IResult Update(HttpContext context, CloudStore store, Guid systemId, FunctionOverviewAccessPointDTO update)
        {
            lock (store.Gate)
            {
                IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                if (error != null)
                {
                    return error;
                }

                if (update == null || !system.Functions.TryGetValue(update.Id, out FunctionRecord function))
                {
                    return Results.NotFound();
                }

                function.Name = string.IsNullOrWhiteSpace(update.Name) ? function.Name : update.Name;
                function.Type = update.Type;
                function.RelayId = update.RelayId;
                function.Operation = update.Operation;
                function.Duration = update.Duration;
                if (update.AccessPoints != null)
                {
                    function.AccessPointIds.Clear();
                    function.AccessPointIds.UnionWith(update.AccessPoints.Select(a => a.Id).Where(system.AccessPoints.ContainsKey));
                }

                return Results.Ok();
            }
        }

        private static IResult ForDeviceFunctions(HttpContext context, CloudStore store, Guid systemId, string deviceId, Action<CloudSystem, FunctionRecord> change)
        {
            lock (store.Gate)
            {
                IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                if (error != null)
                {
                    return error;
                }

                if (!system.Devices.ContainsKey(deviceId))
                {
                    return Results.NotFound();
                }

                foreach (FunctionRecord function in system.Functions.Values.Where(f => string.Equals(f.DeviceId, deviceId, StringComparison.OrdinalIgnoreCase)))
                {
                    change(system, function);
                }

                return Results.Ok();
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
    }
}
