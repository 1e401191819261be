// Stands in for the cloud API's device rule routes ("System/{systemId}/DeviceRules…"), as
// DeviceRulesServiceClientBionyxMode reads them: the rules the devices get, one per access
// property and function it may run, the access properties that may run none, and a device's Alexa
// credential.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudApi
{
    public static class DeviceRulesRoutes
    {
        public static void Map(RouteGroupBuilder api)
        {
            api.MapGet("System/{systemId:guid}/DeviceRules", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    return error ?? Json.Reply(system.AccessProperties.Values
                        .Where(p => system.Members.TryGetValue(p.UserId, out Membership m) && !m.IsDisabled)
                        .SelectMany(p => p.Assignments
                            .Select(a => a.FunctionId)
                            .Distinct()
                            .Where(system.Functions.ContainsKey)
                            .Select(functionId => Rule(store, p, system.Functions[functionId])))
                        .ToList());
                }
            });

            api.MapGet("System/{systemId:guid}/DeviceRules/unassigned", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    return error ?? Json.Reply(system.AccessProperties.Values
                        .Where(p => !p.Assignments.Any(a => system.Functions.ContainsKey(a.FunctionId)))
                        .Select(p => Rule(store, p, null))
                        .ToList());
                }
            });

            api.MapGet("System/{systemId:guid}/DeviceRules/{deviceId}/alexa", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    return system.Devices.TryGetValue(deviceId, out DeviceRecord device) ? Json.Reply(AlexaRule(system, device)) : Results.NotFound();
                }
            });
        }

        /// <summary>
        /// The credential a device reports its locks to Alexa with: one per system and device,
        /// while Alexa is enabled for the device (null otherwise, so the rules get no Alexa output).
        /// </summary>
        private static AlexaDeviceRuleDTO AlexaRule(CloudSystem system, DeviceRecord device)
        {
            if (!device.IsAlexaEnabled)
            {
                return null;
            }

            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(system.SystemId + "/" + device.Id));
            return new AlexaDeviceRuleDTO(Convert.ToHexString(hash, 0, 12).ToLowerInvariant());
        }

        private static DeviceRuleDTO Rule(CloudStore store, AccessPropertyRecord property, FunctionRecord function)
        {
            store.Users.TryGetValue(property.UserId, out UserAccount user);
            return new DeviceRuleDTO
            {
                AccessPropertyId = property.Id,
                FingerIdentifier = property.Finger,
                UserId = property.UserId,
                UserName = user?.DisplayName,
                FunctionId = function?.Id ?? 0,
                RelayNumber = function?.RelayId ?? 0,
                RelayOperation = function?.Operation ?? default,
            };
        }
    }
}
