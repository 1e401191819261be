// Stands in for the cloud API's hook routes ("systems/{systemId}/function-webhooks/…" and
// "systems/{systemId}/notificationApi/…"), as FunctionWebhookServiceClientBionyxMode and
// NotificationHookServiceClientBionyxMode call them. The app sends hook definitions in plain text
// and reads them back encrypted for the system's third-party key (or, for notification hooks, the
// notification API key), with the shared models' blob encryption.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;

namespace CloudApi
{
    public static class WebhookRoutes
    {
        public static void Map(RouteGroupBuilder api)
        {
            RouteGroupBuilder webhooks = api.MapGroup("systems/{systemId:guid}/function-webhooks");

            webhooks.MapPost("", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var webhook = await Json.ReadAsync<InternalFunctionWebhookDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out UserAccount me, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    return Add(system, webhook, me.UserId);
                }
            });

            webhooks.MapGet("", (HttpContext context, CloudStore store, Guid systemId) =>
                ReadWebhooks(context, store, systemId, (s, w, me) => true, (s, w) => Summary(w)));

            webhooks.MapGet("full", (HttpContext context, CloudStore store, Guid systemId) =>
                ReadWebhooks(context, store, systemId, (s, w, me) => true, Encrypted));

            webhooks.MapGet("full/{deviceId}", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
                ReadWebhooks(context, store, systemId, (s, w, me) => string.Equals(w.Webhook.ActorDeviceId, deviceId, StringComparison.OrdinalIgnoreCase), Encrypted));

            webhooks.MapGet("user", (HttpContext context, CloudStore store, Guid systemId) =>
                ReadWebhooks(context, store, systemId, (s, w, me) => Dto.IsAdministrator(s.Members[me].Role) || w.CreatorUserId == me, Encrypted));

            webhooks.MapGet("{webhookId:guid}", (HttpContext context, CloudStore store, Guid systemId, Guid webhookId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    return system.FunctionWebhooks.TryGetValue(webhookId, out var webhook) ? Json.Reply(Encrypted(system, webhook)) : Results.NotFound();
                }
            });

            // Saving a webhook, or confirming the update its third party asked for, replaces it;
            // a pending update request is settled by it.
            webhooks.MapPut("{webhookId:guid}", async (HttpContext context, CloudStore store, Guid systemId, Guid webhookId) =>
            {
                var update = await Json.ReadAsync<InternalFunctionWebhookDTO>(context.Request).ConfigureAwait(false);
                return ChangeWebhook(context, store, systemId, webhookId, (s, w) =>
                {
                    if (update == null)
                    {
                        return Results.BadRequest();
                    }

                    update.FunctionWebhookId = webhookId;
                    update.ThirdPartyClientId = w.Webhook.ThirdPartyClientId;
                    update.IntegrationName = w.Webhook.IntegrationName;
                    if (!Validator.Validate(update).IsValid)
                    {
                        return Results.BadRequest();
                    }

                    s.FunctionWebhooks[webhookId] = (update, w.CreatorUserId);
                    s.RequestedWebhookUpdates.Remove(webhookId);
                    return Results.Ok();
                });
            });

            // The update a third party asked for, encrypted as the webhook itself is read.
            webhooks.MapGet("{webhookId:guid}/update", (HttpContext context, CloudStore store, Guid systemId, Guid webhookId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    return system.RequestedWebhookUpdates.TryGetValue(webhookId, out InternalFunctionWebhookDTO update)
                        ? Json.Reply(Encrypted(system, (update, Guid.Empty)))
                        : Results.NotFound();
                }
            });

            webhooks.MapDelete("{webhookId:guid}", (HttpContext context, CloudStore store, Guid systemId, Guid webhookId) =>
                ChangeWebhook(context, store, systemId, webhookId, (s, w) =>
                {
                    s.FunctionWebhooks.Remove(webhookId);
                    return Results.Ok();
                }));

            RouteGroupBuilder hooks = api.MapGroup("systems/{systemId:guid}/notificationApi");

            hooks.MapPost("", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var hook = await Json.ReadAsync<NotificationHookDto>(context.Request).ConfigureAwait(false);
                return ChangeHooks(context, store, systemId, s =>
                {
                    if (hook?.Definition == null || HookKey(s) == null)
                    {
                        return Results.BadRequest();
                    }

                    hook.NotificationHookId = Guid.NewGuid();
                    s.NotificationHooks[hook.NotificationHookId.Value] = hook;
                    return Json.Reply(HookSummary(hook));
                });
            });

            hooks.MapPut("{hookId:guid}/update", async (HttpContext context, CloudStore store, Guid systemId, Guid hookId) =>
            {
                var hook = await Json.ReadAsync<NotificationHookDto>(context.Request).ConfigureAwait(false);
                return ChangeHooks(context, store, systemId, s =>
                {
                    if (!s.NotificationHooks.ContainsKey(hookId))
                    {
                        return Results.NotFound();
                    }

                    if (hook?.Definition == null)
                    {
                        return Results.BadRequest();
                    }

                    hook.NotificationHookId = hookId;
                    s.NotificationHooks[hookId] = hook;
                    return Results.Ok();
                });
            });

            hooks.MapDelete("{hookId:guid}", (HttpContext context, CloudStore store, Guid systemId, Guid hookId) =>
                ChangeHooks(context, store, systemId, s => s.NotificationHooks.Remove(hookId) ? Results.Ok() : Results.NotFound()));

            hooks.MapGet("full", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    return error ?? Json.Reply(system.NotificationHooks.Values.Select(h => EncryptedHook(system, h)).ToList());
                }
            });

            hooks.MapGet("{hookId:guid}", (HttpContext context, CloudStore store, Guid systemId, Guid hookId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    return system.NotificationHooks.TryGetValue(hookId, out NotificationHookDto hook) ? Json.Reply(EncryptedHook(system, hook)) : Results.NotFound();
                }
            });
        }

        /// <summary>
        /// Checks a webhook as the server does: the shared models' validator of internal function
        /// webhooks (name patterns, actor device id, URL, headers, body, authentication).
        /// </summary>
        public static readonly InternalFunctionWebhookDTOValidator Validator = new InternalFunctionWebhookDTOValidator();

        /// <summary>
        /// Stores a new webhook of the system under a new id; 400 when it is invalid or the
        /// system's third-party integration is off (no key to encrypt it for).
        /// </summary>
        public static IResult Add(CloudSystem system, InternalFunctionWebhookDTO webhook, Guid creatorUserId)
        {
            if (webhook == null || system.ThirdPartyKey == null || !Validator.Validate(webhook).IsValid)
            {
                return Results.BadRequest();
            }

            webhook.FunctionWebhookId = Guid.NewGuid();
            system.FunctionWebhooks[webhook.FunctionWebhookId.Value] = (webhook, creatorUserId);
            return Json.Reply(Summary((webhook, creatorUserId)));
        }

        /// <summary>
        /// The definition as JSON, encrypted for the key's public half and Base64-encoded.
        /// </summary>
        private static string Encrypt(object definition, ThirdPartyKeyDto key)
        {
            var encrypter = new AesBlobEncrypter(new SimpleRsaKeyProvider(key.PublicKey), EncryptionDataProvider.CreateForThirdPartyKey());
            return Convert.ToBase64String(encrypter.EncryptBlob(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(definition))));
        }

        private static ThirdPartyKeyDto HookKey(CloudSystem system) => system.NotificationApiKey ?? system.ThirdPartyKey;

        private static InternalFunctionWebhookSummaryDTO Summary((InternalFunctionWebhookDTO Webhook, Guid CreatorUserId) entry)
        {
            InternalFunctionWebhookDTO w = entry.Webhook;
            return new InternalFunctionWebhookSummaryDTO
            {
                FunctionWebhookId = w.FunctionWebhookId,
                IntegrationName = w.IntegrationName,
                LocationName = w.LocationName,
                FunctionName = w.FunctionName,
                ExpiresAt = w.ExpiresAt,
                ModificationState = w.ModificationState,
                FunctionId = w.FunctionId,
                ActorDeviceId = w.ActorDeviceId,
                AccessPropertyIds = w.AccessPropertyIds,
                Symbol = w.Symbol,
                IsInTimeWindow = w.IsInTimeWindow,
                ThirdPartyClientId = w.ThirdPartyClientId,
            };
        }

        public static EncryptedFunctionWebhookDTO Encrypted(CloudSystem system, (InternalFunctionWebhookDTO Webhook, Guid CreatorUserId) entry)
        {
            InternalFunctionWebhookDTO w = entry.Webhook;
            return new EncryptedFunctionWebhookDTO
            {
                FunctionWebhookId = w.FunctionWebhookId,
                IntegrationName = w.IntegrationName,
                LocationName = w.LocationName,
                FunctionName = w.FunctionName,
                ExpiresAt = w.ExpiresAt,
                ModificationState = w.ModificationState,
                FunctionId = w.FunctionId,
                ActorDeviceId = w.ActorDeviceId,
                AccessPropertyIds = w.AccessPropertyIds,
                Symbol = w.Symbol,
                IsInTimeWindow = w.IsInTimeWindow,
                ThirdPartyClientId = w.ThirdPartyClientId,
                EncryptedDefinition = system.ThirdPartyKey == null ? null : Encrypt(w.Definition, system.ThirdPartyKey),
            };
        }

        private static NotificationHookSummaryDto HookSummary(NotificationHookDto hook)
        {
            return new NotificationHookSummaryDto
            {
                NotificationHookId = hook.NotificationHookId,
                IntegrationName = hook.IntegrationName,
                Name = hook.Name,
                ExpiresAt = hook.ExpiresAt,
                ModificationState = hook.ModificationState,
                ThirdPartyClientId = hook.ThirdPartyClientId,
            };
        }

        private static EncryptedNotificationHookDto EncryptedHook(CloudSystem system, NotificationHookDto hook)
        {
            ThirdPartyKeyDto key = HookKey(system);
            return new EncryptedNotificationHookDto
            {
                NotificationHookId = hook.NotificationHookId,
                IntegrationName = hook.IntegrationName,
                Name = hook.Name,
                ExpiresAt = hook.ExpiresAt,
                ModificationState = hook.ModificationState,
                ThirdPartyClientId = hook.ThirdPartyClientId,
                EncryptedDefinition = key == null ? null : Encrypt(hook.Definition, key),
            };
        }

        private static IResult ReadWebhooks<T>(HttpContext context, CloudStore store, Guid systemId, Func<CloudSystem, (InternalFunctionWebhookDTO Webhook, Guid CreatorUserId), Guid, bool> match, Func<CloudSystem, (InternalFunctionWebhookDTO Webhook, Guid CreatorUserId), T> shape)
        {
            lock (store.Gate)
            {
                IResult error = Access.Member(context, store, systemId, out UserAccount me, out CloudSystem system);
                return error ?? Json.Reply(system.FunctionWebhooks.Values.Where(w => match(system, w, me.UserId)).Select(w => shape(system, w)).ToList());
            }
        }

        private static IResult ChangeWebhook(HttpContext context, CloudStore store, Guid systemId, Guid webhookId, Func<CloudSystem, (InternalFunctionWebhookDTO Webhook, Guid CreatorUserId), IResult> change)
        {
            lock (store.Gate)
            {
                IResult error = Access.Member(context, store, systemId, out UserAccount me, out CloudSystem system);
                if (error != null)
                {
                    return error;
                }

                if (!system.FunctionWebhooks.TryGetValue(webhookId, out var webhook))
                {
                    return Results.NotFound();
                }

                // The maker of a webhook and the system's administrators may change it.
                if (webhook.CreatorUserId != me.UserId && !Dto.IsAdministrator(system.Members[me.UserId].Role))
                {
                    return Results.StatusCode(StatusCodes.Status403Forbidden);
                }

                return change(system, webhook);
            }
        }

        private static IResult ChangeHooks(HttpContext context, CloudStore store, Guid systemId, Func<CloudSystem, IResult> change)
        {
            lock (store.Gate)
            {
                IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                return error ?? change(system);
            }
        }
    }
}
