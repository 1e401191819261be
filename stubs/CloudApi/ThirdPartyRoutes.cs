// Stands in for the side of the cloud API that third parties call (not the app): a third party
// registers its client with a system and adds, changes and removes the function webhooks it runs
// there, acting for a system administrator who granted it access (its requests carry that
// administrator's bearer token). Its webhooks are then the system's third-party webhooks, which
// the app lists by the client's name; changes and removals of a webhook the app already holds are
// requests a member confirms in the app.
using System;
using System.Linq;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudApi
{
    public static class ThirdPartyRoutes
    {
        public static void Map(RouteGroupBuilder api)
        {
            RouteGroupBuilder clients = api.MapGroup("System/{systemId:guid}/thirdParty/client");

            // Registers (or renames) a client; without a client id it gets a new one.
            clients.MapPost("", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var client = await Json.ReadAsync<ThirdPartyClientDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (string.IsNullOrWhiteSpace(client?.ClientName))
                    {
                        return Results.BadRequest();
                    }

                    if (client.ClientId == Guid.Empty)
                    {
                        client.ClientId = Guid.NewGuid();
                    }

                    system.ThirdPartyClients.RemoveAll(c => c.ClientId == client.ClientId);
                    system.ThirdPartyClients.Add(client);
                    return Json.Reply(client);
                }
            });

            clients.MapPost("{clientId:guid}/function-webhooks", async (HttpContext context, CloudStore store, Guid systemId, Guid clientId) =>
            {
                var webhook = await Json.ReadAsync<InternalFunctionWebhookDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Client(context, store, systemId, clientId, out UserAccount me, out CloudSystem system, out ThirdPartyClientDTO client);
                    if (error != null || webhook == null)
                    {
                        return error ?? Results.BadRequest();
                    }

                    webhook.ThirdPartyClientId = clientId;
                    webhook.IntegrationName = client.ClientName;
                    return WebhookRoutes.Add(system, webhook, me.UserId);
                }
            });

            // Asks for an update of one of the client's webhooks.
            clients.MapPut("{clientId:guid}/function-webhooks/{webhookId:guid}", async (HttpContext context, CloudStore store, Guid systemId, Guid clientId, Guid webhookId) =>
            {
                var update = await Json.ReadAsync<InternalFunctionWebhookDTO>(context.Request).ConfigureAwait(false);
                return Request(context, store, systemId, clientId, webhookId, (system, webhook) =>
                {
                    if (update == null)
                    {
                        return Results.BadRequest();
                    }

                    update.FunctionWebhookId = webhookId;
                    update.ThirdPartyClientId = clientId;
                    update.IntegrationName = webhook.IntegrationName;
                    if (!WebhookRoutes.Validator.Validate(update).IsValid)
                    {
                        return Results.BadRequest();
                    }

                    system.RequestedWebhookUpdates[webhookId] = update;
                    webhook.ModificationState = "UpdateRequested";
                    return Results.Ok();
                });
            });

            // Asks for the removal of one of the client's webhooks.
            clients.MapDelete("{clientId:guid}/function-webhooks/{webhookId:guid}", (HttpContext context, CloudStore store, Guid systemId, Guid clientId, Guid webhookId) =>
                Request(context, store, systemId, clientId, webhookId, (system, webhook) =>
                {
                    system.RequestedWebhookUpdates.Remove(webhookId);
                    webhook.ModificationState = "DeleteRequested";
                    return Results.Ok();
                }));
        }

        /// <summary>
        /// The system and the registered client, if the caller administers the system.
        /// </summary>
        private static IResult Client(HttpContext context, CloudStore store, Guid systemId, Guid clientId, out UserAccount me, out CloudSystem system, out ThirdPartyClientDTO client)
        {
            client = null;
            IResult error = Access.Administrator(context, store, systemId, out me, out system);
            if (error != null)
            {
                return error;
            }

            client = system.ThirdPartyClients.FirstOrDefault(c => c.ClientId == clientId);
            return client == null ? Results.NotFound() : null;
        }

        private static IResult Request(HttpContext context, CloudStore store, Guid systemId, Guid clientId, Guid webhookId, Func<CloudSystem, InternalFunctionWebhookDTO, IResult> request)
        {
            lock (store.Gate)
            {
                IResult error = Client(context, store, systemId, clientId, out _, out CloudSystem system, out _);
                if (error != null)
                {
                    return error;
                }

                return system.FunctionWebhooks.TryGetValue(webhookId, out var entry) && entry.Webhook.ThirdPartyClientId == clientId
                    ? request(system, entry.Webhook)
                    : Results.NotFound();
            }
        }
    }
}
