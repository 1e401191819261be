// Stands in for the cloud API's mobile-client routes ("System/{systemId}/MobileClient/…"): the
// members' phones with their public keys, and the integrity check. Play Integrity verdicts need
// Google's service, which is not reachable here, so a token answering a nonce this server issued
// is judged UNEVALUATED (which the app lets pass), and any other nonce is rejected.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using callerio.biOnyx.Shared.Models.DTO.MobileClient;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudApi
{
    public static class MobileClientRoutes
    {
        /// <summary>
        /// How long an issued nonce may be answered.
        /// </summary>
        private static readonly TimeSpan NonceLifetime = TimeSpan.FromMinutes(10);

        public static void Map(RouteGroupBuilder api)
        {
            RouteGroupBuilder clients = api.MapGroup("System/{systemId:guid}/MobileClient");
            MapReads(clients);
            MapReads(api.MapGroup("System/{systemId:guid}/keyRecovery"));

            clients.MapPost("create", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var client = await Json.ReadAsync<CreateMobileClientDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out UserAccount me, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (client == null || string.IsNullOrEmpty(client.DeviceId) || string.IsNullOrEmpty(client.PublicKey))
                    {
                        return Json.Reply(false);
                    }

                    MobileClientRecord record = Record(system, client.DeviceId, me.UserId);
                    record.Client = client;
                    return Json.Reply(true);
                }
            });

            clients.MapPost("interpretToken/{deviceId}", async (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
            {
                var token = await Json.ReadAsync<EncryptedIntegrityTokenDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out UserAccount me, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    MobileClientRecord record = Record(system, deviceId, me.UserId);
                    bool answersNonce = token != null && record.LastNonce != null && token.Nonce == record.LastNonce.Nonce
                        && DateTime.UtcNow - record.LastNonce.Created < NonceLifetime && !string.IsNullOrEmpty(token.IntegrityToken);
                    record.LastNonce = null;
                    record.IntegrityState = answersNonce
                        ? IntegrityResultDTO.CreateDecodedIntegrityResult(token.Nonce, IntegrityResults.AppIntegrity.Unevaluated, new List<string> { IntegrityResults.DeviceIntegrity.Unevaluated })
                        : new IntegrityResultDTO(IntegrityResults.AppIntegrity.UnRecognized, null, DateTime.UtcNow);
                    return Json.Reply(record.IntegrityState);
                }
            });

            clients.MapPut("integrityState/{deviceId}", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out UserAccount me, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    // The user chose to go on despite an unknown state: it is ignored for a day. The
                    // reply counts the records changed.
                    Record(system, deviceId, me.UserId).IntegrityState = IntegrityResultDTO.CreateIgnoringIntegrityResult();
                    return Json.Reply(1);
                }
            });
        }

        /// <summary>
        /// The reads that the key recovery routes repeat under their own name.
        /// </summary>
        private static void MapReads(RouteGroupBuilder clients)
        {
            clients.MapGet("get/{userId:guid}", (HttpContext context, CloudStore store, Guid systemId, Guid userId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    return error ?? Json.Reply(system.MobileClients.Values.Where(c => c.UserId == userId && c.Client != null).Select(c => c.Client).ToList());
                }
            });

            clients.MapGet("nounce/{deviceId}", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out UserAccount me, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    var nonce = new CreateNonceForMobileClientDTO(deviceId, Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)), DateTime.UtcNow);
                    Record(system, deviceId, me.UserId).LastNonce = nonce;
                    return Json.Reply(nonce);
                }
            });

            clients.MapGet("integrityState/{deviceId}", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    system.MobileClients.TryGetValue(deviceId, out MobileClientRecord record);
                    return Json.Reply(record?.IntegrityState ?? IntegrityResultDTO.CreateUnevaluatedIntegrityResult());
                }
            });
        }

        private static MobileClientRecord Record(CloudSystem system, string deviceId, Guid userId)
        {
            if (!system.MobileClients.TryGetValue(deviceId, out MobileClientRecord record))
            {
                record = system.MobileClients[deviceId] = new MobileClientRecord { UserId = userId };
            }

            record.UserId = userId;
            return record;
        }
    }
}
