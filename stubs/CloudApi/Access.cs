// Part of the cloud API stand-in: who may reach which system. A caller with no user record gets
// 404 on user routes (the app then onboards the user); a system the caller is no member of
// gets 403, and one that does not exist 404.
using System;
using Microsoft.AspNetCore.Http;

namespace CloudApi
{
    public static class Access
    {
        public static UserAccount Me(HttpContext context, CloudStore store)
        {
            return store.UserByObjectId(Caller.ObjectIdOf(context).Value);
        }

        /// <summary>
        /// The system if the caller is a member of it; else the error reply.
        /// </summary>
        public static IResult Member(HttpContext context, CloudStore store, Guid systemId, out UserAccount me, out CloudSystem system)
        {
            me = Me(context, store);
            system = null;
            if (me == null)
            {
                return Results.NotFound();
            }

            if (!store.Systems.TryGetValue(systemId, out system))
            {
                return Results.NotFound();
            }

            if (!system.Members.ContainsKey(me.UserId))
            {
                system = null;
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            }

            return null;
        }

        /// <summary>
        /// As Member, but the caller must administer the system.
        /// </summary>
        public static IResult Administrator(HttpContext context, CloudStore store, Guid systemId, out UserAccount me, out CloudSystem system)
        {
            IResult error = Member(context, store, systemId, out me, out system);
            if (error != null)
            {
                return error;
            }

            if (!Dto.IsAdministrator(system.Members[me.UserId].Role))
            {
                system = null;
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            }

            return null;
        }
    }
}
