// Stands in for the cloud API's access property routes ("System/{systemId}/AccessProperty/…" and
// "System/{systemId}/AccessPropertyAssignment"), as AccessPropertyServiceClientBionyxMode and
// AccessPropertyAssignmentServiceClientBionyxMode call them: reading, assigning and deleting the
// members' access properties. They come into being by enrollment on a device through the cloud
// (EnrollmentRoutes.cs); the template stays on the device (a deleted one is removed from the system's
// online fingerprint readers over their link), so no fingerprint template data is held, and
// "System/{systemId}/AccessPropertySharing/Transcode" (AccessPropertySharingServiceClientBionyxMode)
// finds none to hand on to a joined system.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.AccessPropertyAssignments;
using callerio.biOnyx.Shared.Models.DTO.AccessPropertySharing;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace CloudApi
{
    public static class AccessPropertyRoutes
    {
        public static void Map(RouteGroupBuilder api)
        {
            RouteGroupBuilder properties = api.MapGroup("System/{systemId:guid}/AccessProperty");

            properties.MapGet("overview/{userId:guid}", (HttpContext context, CloudStore store, Guid systemId, Guid userId) =>
                Read(context, store, systemId, s => Overview(s, userId)));

            properties.MapGet("{userId:guid}/fingers", (HttpContext context, CloudStore store, Guid systemId, Guid userId) =>
                Read(context, store, systemId, s => Fingers(s, userId)));

            properties.MapGet("allfingers", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => Dto.UserOverview(store, s)
                    .Where(u => u.UserId.HasValue && s.Members.ContainsKey(u.UserId.Value))
                    .Select(u => new FingerUserDTO { User = u, Fingers = Fingers(s, u.UserId.Value) })
                    .ToList()));

            properties.MapGet("{accessPropertyId:guid}", (HttpContext context, CloudStore store, Guid systemId, Guid accessPropertyId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    return system.AccessProperties.TryGetValue(accessPropertyId, out AccessPropertyRecord property) ? Json.Reply(Details(store, property)) : Results.NotFound();
                }
            });

            properties.MapPost("batch", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var ids = await Json.ReadAsync<HashSet<Guid>>(context.Request).ConfigureAwait(false) ?? new HashSet<Guid>();
                return Read(context, store, systemId, s => ids.Where(s.AccessProperties.ContainsKey).Select(id => Details(store, s.AccessProperties[id])).ToList());
            });

            properties.MapGet("{accessPropertyId:guid}/functions", (HttpContext context, CloudStore store, Guid systemId, Guid accessPropertyId) =>
                Read(context, store, systemId, s =>
                {
                    if (!s.AccessProperties.TryGetValue(accessPropertyId, out AccessPropertyRecord property))
                    {
                        return new List<FunctionOverviewAccessPointDTO>();
                    }

                    return property.Assignments
                        .GroupBy(a => a.FunctionId)
                        .Where(g => s.Functions.ContainsKey(g.Key))
                        .Select(g =>
                        {
                            FunctionOverviewAccessPointDTO function = FunctionRoutes.WithAccessPoints(s, s.Functions[g.Key]);
                            function.AccessPoints = function.AccessPoints.Where(a => g.Any(x => x.AccessPointId == a.Id)).ToList();
                            return function;
                        })
                        .ToList();
                }));

            properties.MapPost("{accessPropertyId:guid}/assign", async (HttpContext context, CloudStore store, Guid systemId, Guid accessPropertyId) =>
            {
                var assignment = await Json.ReadAsync<FunctionApAccessPropertyAssignmentDto>(context.Request).ConfigureAwait(false);
                return Change(context, store, systemId, s =>
                {
                    if (assignment == null || !s.AccessProperties.TryGetValue(accessPropertyId, out AccessPropertyRecord property) || !s.AccessPoints.ContainsKey(assignment.AccessPointId))
                    {
                        return Results.NotFound();
                    }

                    property.Assignments.RemoveWhere(a => a.AccessPointId == assignment.AccessPointId);
                    foreach (int functionId in assignment.FunctionIds.Where(s.Functions.ContainsKey))
                    {
                        property.Assignments.Add((functionId, assignment.AccessPointId));
                    }

                    return Results.Ok();
                });
            });

            properties.MapPost("assignProperties", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var assignment = await Json.ReadAsync<FunctionAccessPropertiesAssignmentDTO>(context.Request).ConfigureAwait(false);
                return Change(context, store, systemId, s =>
                {
                    if (assignment == null || !s.Functions.ContainsKey(assignment.FunctionId) || !s.AccessPoints.ContainsKey(assignment.AccessPointId))
                    {
                        return Results.NotFound();
                    }

                    var pair = (assignment.FunctionId, assignment.AccessPointId);
                    foreach (AccessPropertyRecord property in s.AccessProperties.Values)
                    {
                        if (assignment.AccessPropertyIds.Contains(property.Id))
                        {
                            property.Assignments.Add(pair);
                        }
                        else
                        {
                            property.Assignments.Remove(pair);
                        }
                    }

                    return Results.Ok();
                });
            });

            properties.MapDelete("{accessPropertyId:guid}", async (HttpContext context, CloudStore store, DeviceLinks links, Guid systemId, Guid accessPropertyId) =>
            {
                List<string> readers;
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out UserAccount me, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (!system.AccessProperties.TryGetValue(accessPropertyId, out AccessPropertyRecord property))
                    {
                        return Results.NotFound();
                    }

                    // Members remove their own; administrators anyone's.
                    if (property.UserId != me.UserId && !Dto.IsAdministrator(system.Members[me.UserId].Role))
                    {
                        return Results.StatusCode(StatusCodes.Status403Forbidden);
                    }

                    system.AccessProperties.Remove(accessPropertyId);
                    readers = system.Devices.Values.Where(d => d.DeviceType.IsFingerprint() && d.OnlineStatus == DeviceOnlineStatus.Online).Select(d => d.Id).ToList();
                }

                // The finger leaves the system's fingerprint readers too, by the device's own delete command.
                await Task.WhenAll(readers.Select(id => links.CallAsync(id, "deleteAP", new JObject { ["apids"] = new JArray(accessPropertyId.ToString()) }))).ConfigureAwait(false);
                return Results.Ok();
            });

            // The caller's templates, read to share them between the caller's own system and
            // this one: none is held (above), so none is listed.
            api.MapGet("System/{systemId:guid}/AccessPropertySharing/Transcode", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s =>
                {
                    UserAccount me = Access.Me(context, store);
                    bool ownOnboarded = me.OwnSystemId.HasValue && store.Systems.TryGetValue(me.OwnSystemId.Value, out CloudSystem own) && own.IsOnboarded;
                    return new ApSharingUpdateRequestDto
                    {
                        Result = ownOnboarded ? ApSharingResult.NoTemplatesFound : ApSharingResult.OwnerSystemNotOnboarded,
                        OwningSystem = me.OwnSystemId ?? Guid.Empty,
                        CurrentSystem = systemId,
                    };
                }));

            api.MapPost("System/{systemId:guid}/AccessPropertyAssignment", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var filter = await Json.ReadAsync<AccessPropertyAssignmentFilterDto>(context.Request).ConfigureAwait(false) ?? new AccessPropertyAssignmentFilterDto();
                return Read(context, store, systemId, s => s.AccessProperties.Values
                    .Where(p => filter.AccessPropertyIds == null || filter.AccessPropertyIds.Contains(p.Id))
                    .SelectMany(p => p.Assignments.Select(a => new AccessPropertyAssignmentDto { AccessPropertyId = p.Id, AccessPoint = a.AccessPointId, FunctionId = a.FunctionId }))
                    .Where(a => (filter.AccessPointIds == null || filter.AccessPointIds.Contains(a.AccessPoint)) && (filter.FunctionIds == null || filter.FunctionIds.Contains(a.FunctionId)))
                    .ToList());
            });
        }

        /// <summary>
        /// A member's access properties counted by type.
        /// </summary>
        public static List<AccessPropertyOverviewDTO> Overview(CloudSystem system, Guid userId)
        {
            return system.AccessProperties.Values
                .Where(p => p.UserId == userId)
                .GroupBy(p => p.Type)
                .Select(g => new AccessPropertyOverviewDTO { Type = g.Key, EnrollmentCount = g.Count() })
                .ToList();
        }

        private static List<FingerDTO> Fingers(CloudSystem system, Guid userId)
        {
            return system.AccessProperties.Values
                .Where(p => p.UserId == userId && p.Type == AccessPropertyTypeEnum.Finger && p.Finger.HasValue)
                .Select(p => new FingerDTO { AccessPropertyId = p.Id, FingerId = p.Finger.Value, IsEnrolled = true })
                .ToList();
        }

        private static AccessPropertyDetailsDTO Details(CloudStore store, AccessPropertyRecord property)
        {
            store.Users.TryGetValue(property.UserId, out UserAccount user);
            return new AccessPropertyDetailsDTO
            {
                AccessPropertyId = property.Id,
                Type = property.Type,
                UserId = property.UserId,
                UserName = user?.DisplayName,
                FingerIdentifier = property.Finger,
            };
        }

        private static IResult Read<T>(HttpContext context, CloudStore store, Guid systemId, Func<CloudSystem, T> read)
        {
            lock (store.Gate)
            {
                IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                return error ?? Json.Reply(read(system));
            }
        }

        private static IResult Change(HttpContext context, CloudStore store, Guid systemId, Func<CloudSystem, IResult> change)
        {
            lock (store.Gate)
            {
                IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                return error ?? change(system);
            }
        }
    }
}
