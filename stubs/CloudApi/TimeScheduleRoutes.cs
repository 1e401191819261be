// Stands in for the cloud API's time schedule routes ("System/{systemId}/TimeSchedule/…"), as
// TimeScheduleServiceClientBionyxMode calls them: one schedule per system, made of time windows
// and the users it applies to. Time windows are checked with the shared models' validators.
using System;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Models.DTO.TimeSchedule;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudApi
{
    public static class TimeScheduleRoutes
    {
        public static void Map(RouteGroupBuilder api)
        {
            RouteGroupBuilder schedule = api.MapGroup("System/{systemId:guid}/TimeSchedule");

            schedule.MapGet("overview", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => new TimeScheduleOverviewDTO
                {
                    NumberOfTimeWindows = s.TimeWindows.Count,
                    NumberOfAssignedUsers = s.TimeScheduleUserIds.Count(s.Members.ContainsKey),
                }));

            schedule.MapGet("TimeWindow", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.TimeWindows.Values.OrderBy(w => w.Start).ThenBy(w => w.Id).ToList()));

            schedule.MapPost("TimeWindow", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var create = await Json.ReadAsync<CreateTimeWindowDTO>(context.Request).ConfigureAwait(false);
                return Write(context, store, systemId, s =>
                {
                    if (create == null || !new CreateTimeWindowDTOValidator().Validate(create).IsValid)
                    {
                        return Json.Reply(CreateTimeWindowResult.Error);
                    }

                    if (s.TimeWindows.Count >= store.Limits.MaxTimeWindowCount)
                    {
                        return Json.Reply(CreateTimeWindowResult.MaximumTimeWindowCountReached);
                    }

                    int id = store.NextTimeWindowId();
                    s.TimeWindows[id] = new TimeWindowDTO { Id = id, Weekdays = create.Weekdays, Start = create.Start, End = create.End };
                    return Json.Reply(CreateTimeWindowResult.Success);
                });
            });

            schedule.MapPatch("TimeWindow/{timeWindowId:int}", async (HttpContext context, CloudStore store, Guid systemId, int timeWindowId) =>
            {
                var update = await Json.ReadAsync<UpdateTimeWindowDTO>(context.Request).ConfigureAwait(false);
                return Write(context, store, systemId, s =>
                {
                    if (!s.TimeWindows.TryGetValue(timeWindowId, out TimeWindowDTO window))
                    {
                        return Results.NotFound();
                    }

                    if (update == null || !new UpdateTimeWindowDTOValidator().Validate(update).IsValid)
                    {
                        return Results.BadRequest();
                    }

                    window.Weekdays = update.Weekdays;
                    window.Start = update.Start;
                    window.End = update.End;
                    return Results.Ok();
                });
            });

            schedule.MapDelete("TimeWindow/{timeWindowId:int}", (HttpContext context, CloudStore store, Guid systemId, int timeWindowId) =>
                Write(context, store, systemId, s => s.TimeWindows.Remove(timeWindowId) ? Results.Ok() : Results.NotFound()));

            schedule.MapGet("assign", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.Members.Values
                    .Select(m =>
                    {
                        store.Users.TryGetValue(m.UserId, out UserAccount user);
                        return new TimeScheduleUserAssignmentDTO
                        {
                            UserId = m.UserId,
                            Name = user?.DisplayName,
                            UserRole = m.Role,
                            IsTimeScheduleAssigned = s.TimeScheduleUserIds.Contains(m.UserId),
                            IsEnabled = !m.IsDisabled,
                        };
                    })
                    .OrderBy(a => a.Name, StringComparer.CurrentCultureIgnoreCase)
                    .ToList()));

            schedule.MapPost("assign", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var assign = await Json.ReadAsync<AssignTimeScheduleDTO>(context.Request).ConfigureAwait(false);
                return Write(context, store, systemId, s =>
                {
                    var userIds = (assign?.AssignedUserIds ?? Enumerable.Empty<Guid>()).ToList();
                    if (userIds.Any(id => !s.Members.ContainsKey(id)))
                    {
                        return Results.NotFound();
                    }

                    s.TimeScheduleUserIds.Clear();
                    s.TimeScheduleUserIds.UnionWith(userIds);
                    return Results.Ok();
                });
            });
        }

        private static IResult Read<T>(HttpContext context, CloudStore store, Guid systemId, Func<CloudSystem, T> read)
        {
            lock (store.Gate)
            {
                IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                return error ?? Json.Reply(read(system));
            }
        }

        private static IResult Write(HttpContext context, CloudStore store, Guid systemId, Func<CloudSystem, IResult> write)
        {
            lock (store.Gate)
            {
                IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                return error ?? write(system);
            }
        }
    }
}
