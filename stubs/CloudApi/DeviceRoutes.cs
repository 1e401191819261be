// Stands in for the cloud API's device routes ("System/{systemId}/Device/…"), as
// DeviceServiceClientBionyxMode calls them. Direct messages are handed on to the device over its
// link (DeviceLinkRoutes.cs); a device is reported online while its link polls, with the firmware
// version and Wi-Fi network it reported there, and its update as the published firmware's release
// to the system and its start (FirmwareRolloutRoutes.cs) make it. The routes that would relay
// other commands to a device are not answered. The overview lists every device; the app pairs the
// parts of a combination itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.Alexa;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Relay;
using callerio.biOnyx.Shared.Models.IoT;
using callerio.biOnyx.Shared.Models.IoT.Messages;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace CloudApi
{
    public static class DeviceRoutes
    {
        /// <summary>
        /// The relay duration of a device's default function (the app's default, in ms).
        /// </summary>
        private const int DefaultRelayDuration = 3000;

        public static void Map(RouteGroupBuilder api)
        {
            RouteGroupBuilder devices = api.MapGroup("System/{systemId:guid}/Device");

            devices.MapGet("overview", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.Devices.Values.OrderBy(d => d.Name).Select(d => Overview(s, d)).ToList()));

            devices.MapGet("unadministrable", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.Devices.Values
                    .Where(d => s.MinimumFirmwareVersion.HasValue && d.FirmwareAppApiVersion < s.MinimumFirmwareVersion.Value)
                    .Select(d => d.Id)
                    .ToList()));

            devices.MapGet("unassigned-identification", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.Devices.Values
                    .Where(d => d.DeviceType.IsFingerprint() && d.AccessPointId == null)
                    .Select(d => new DeviceOverviewShortDTO { DeviceId = d.Id, Name = d.Name, DeviceType = d.DeviceType })
                    .ToList()));

            devices.MapGet("exists", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                string name = context.Request.Query["name"];
                return Read(context, store, systemId, s => s.Devices.Values.Any(d => string.Equals(d.Name, name, StringComparison.CurrentCultureIgnoreCase)));
            });

            devices.MapGet("updateSettings", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.DeviceUpdateSettings));

            devices.MapPost("updateSettings", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var settings = await Json.ReadAsync<DeviceUpdateSettingsDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (settings == null)
                    {
                        return Results.BadRequest();
                    }

                    system.DeviceUpdateSettings = settings;
                    return Results.Ok();
                }
            });

            devices.MapGet("synchronization", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => new SystemSynchronizationStateDTO(s.Devices.Keys.Select(id =>
                    s.Synchronization.TryGetValue(id, out DeviceSynchronizationStateDTO state) ? state : new DeviceSynchronizationStateDTO { DeviceId = id }))));

            devices.MapPost("synchronization", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var update = await Json.ReadAsync<CreateOrUpdateDeviceSynchronizationStateDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (update == null)
                    {
                        return Results.BadRequest();
                    }

                    foreach (string deviceId in update.DeviceIds)
                    {
                        if (!system.Synchronization.TryGetValue(deviceId, out DeviceSynchronizationStateDTO state))
                        {
                            state = system.Synchronization[deviceId] = new DeviceSynchronizationStateDTO { DeviceId = deviceId };
                        }

                        if (update.DeviceRuleSynchronizationState.HasValue)
                        {
                            state.DeviceRuleSynchronization = new SynchronizationDTO { SynchronizationState = update.DeviceRuleSynchronizationState.Value, LastChangeUtc = DateTime.UtcNow };
                        }

                        if (update.FingerTemplateSynchronizationState.HasValue)
                        {
                            state.FingerTemplateSynchronization = new SynchronizationDTO { SynchronizationState = update.FingerTemplateSynchronizationState.Value, LastChangeUtc = DateTime.UtcNow };
                        }
                    }

                    return Results.Ok();
                }
            });

            devices.MapGet("version-info", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var filter = context.Request.Query["deviceIdFilter"].ToArray();
                return Read(context, store, systemId, s => s.Devices.Values
                    .Where(d => filter.Length == 0 || filter.Contains(d.Id, StringComparer.OrdinalIgnoreCase))
                    .ToDictionary(d => d.Id, d => new DeviceVersionDTO { FirmwareAppApiVersion = d.FirmwareAppApiVersion }));
            });

            devices.MapGet("deviceProductionTypeInfo", (HttpContext context, CloudStore store, Guid systemId) =>
                Read(context, store, systemId, s => s.DeviceTypeInfos.Values.Where(i => s.Devices.ContainsKey(i.DeviceId)).ToList()));

            devices.MapPost("addOnboardingDeviceTypeInfo", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var info = await Json.ReadAsync<AddOnboardingDeviceTypeInfoDto>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (info == null || !info.IsValid() || info.PrimaryDevice.DeviceId == null)
                    {
                        return Json.Reply(false);
                    }

                    foreach (DeviceTypeInfoDto part in new[] { info.PrimaryDevice, info.SecondaryDevice }.Where(p => p?.DeviceId != null))
                    {
                        system.DeviceTypeInfos[part.DeviceId] = part;
                        if (system.Devices.TryGetValue(part.DeviceId, out DeviceRecord device))
                        {
                            // The firmware API version the device advertised to the app.
                            device.FirmwareAppApiVersion = info.ApiVersion;
                        }
                    }

                    return Json.Reply(true);
                }
            });

            devices.MapPatch("accesspoints", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var assignment = await Json.ReadAsync<AssignAccessPointToDevicesDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (assignment == null || !system.AccessPoints.ContainsKey(assignment.AccessPointId) || assignment.DeviceIds.Any(id => !system.Devices.ContainsKey(id)))
                    {
                        return Results.NotFound();
                    }

                    foreach (string deviceId in assignment.DeviceIds)
                    {
                        system.Devices[deviceId].AccessPointId = assignment.AccessPointId;
                    }

                    return Results.Ok();
                }
            });

            // The app marks the devices it is provisioning (the device's own and, as the third
            // value, its secondary part) before and after it joins them to the network.
            devices.MapPost("provisioningState", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var provisioning = await Json.ReadAsync<ProvisioningStateDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (string.IsNullOrEmpty(provisioning?.DeviceId) || InOtherSystem(store, systemId, provisioning.DeviceId))
                    {
                        return Json.Reply(false);
                    }

                    foreach (string id in new[] { provisioning.DeviceId, provisioning.ErrorMessage }.Where(id => !string.IsNullOrEmpty(id)))
                    {
                        if (provisioning.IsProvisioned)
                        {
                            system.Provisioning.Add(id);
                        }
                        else
                        {
                            system.Provisioning.Remove(id);
                        }
                    }

                    return Json.Reply(true);
                }
            });

            devices.MapGet("firmware-version", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var filter = context.Request.Query["deviceIdFilter"].ToArray();
                return Read(context, store, systemId, s => s.Devices.Values
                    .Where(d => d.FirmwareVersion != null && (filter.Length == 0 || filter.Contains(d.Id, StringComparer.OrdinalIgnoreCase)))
                    .ToDictionary(d => d.Id, d => d.FirmwareVersion));
            });

            devices.MapPost("createCombinationDeviceSecure", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var create = await Json.ReadAsync<CreateCombinationDeviceDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    return error ?? Json.Reply(Create(store, system, create));
                }
            });

            devices.MapPost("replaceCombinationDevice", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var replace = await Json.ReadAsync<ReplaceCombinationDeviceDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    return error ?? Json.Reply(Replace(store, system, replace));
                }
            });

            // After an update over Bluetooth the device runs the firmware it was given there; the
            // server keeps no update of its own for it, so there is nothing left to unset.
            devices.MapPost("unsetFwUpdatePropsForBleFwUpdate", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var unset = await Json.ReadAsync<UnsetFwUpdatePropertiesDto>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    bool known = unset != null && system.Devices.TryGetValue(unset.PrimaryDeviceId ?? string.Empty, out DeviceRecord primary)
                        && (string.IsNullOrEmpty(unset.SecondaryDeviceId) || Combination(system, primary).Any(d => string.Equals(d.Id, unset.SecondaryDeviceId, StringComparison.OrdinalIgnoreCase)));
                    return Json.Reply(new UnsetFwUpdatePropertiesAnswerDto { Success = known });
                }
            });

            devices.MapPost("", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var create = await Json.ReadAsync<CreateCombinationDeviceDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    return error ?? Json.Reply(Create(store, system, create) == CreateDeviceResult.Success);
                }
            });

            devices.MapPost("{deviceId}", async (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
            {
                var create = await Json.ReadAsync<CreateDeviceDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    // Only names and places a device the system has; devices are created by the
                    // routes above, so no other POST of this group ends here as a new device.
                    if (!system.Devices.TryGetValue(deviceId, out DeviceRecord device))
                    {
                        return Results.NotFound();
                    }

                    if (create == null)
                    {
                        return Results.BadRequest();
                    }

                    device.Name = create.Name ?? device.Name;
                    device.LocationId = create.LocationId;
                    return Results.Ok();
                }
            });

            devices.MapGet("{deviceId}", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
                ReadDevice(context, store, systemId, deviceId, (s, d) => new DeviceDetailsDTO
                {
                    Id = d.Id,
                    Name = d.Name,
                    SerialNumber = d.Id,
                    DeviceType = d.DeviceType,
                    DeviceVariant = d.DeviceVariant,
                    OnlineStatus = new DeviceOnlineStatusDTO { Status = d.OnlineStatus, LastHeartbeatReceivedUtc = d.Link.LastHeartbeat },
                    SystemStatus = SystemStatus(s, d),
                    ConnectionStatus = Connection(d),
                    FirmwareAppApiVersion = d.FirmwareAppApiVersion,
                    FirmwareVersion = d.FirmwareVersion,
                    IsAlexaEnabled = d.IsAlexaEnabled,
                    Timezone = d.Timezone,
                    ReplacementInfo = d.ReplacementInfo,
                    Signaling = Signaling(d),
                    ConnectedDevicesIds = Combination(s, d).Where(c => c.Id != d.Id).Select(c => c.Id).ToList(),
                }));

            devices.MapGet("{deviceId}/information", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
                ReadDevice(context, store, systemId, deviceId, (s, d) => new DeviceInformationDTO
                {
                    Name = d.Name,
                    Type = d.DeviceType,
                    FirmwareVersion = d.FirmwareVersion,
                    FirmwareAppApiVersion = d.FirmwareAppApiVersion,
                    WLanConnectionStatus = Connection(d).Type != ConnectionTypeEnum.Wifi ? DeviceConnectionStatus.NotConfigured
                        : d.OnlineStatus == DeviceOnlineStatus.Online ? DeviceConnectionStatus.Online : DeviceConnectionStatus.Offline,
                    EthConnectionStatus = DeviceConnectionStatus.NotConfigured,
                    AnonymDeviceId = d.Id,
                    ConnectedDevices = Combination(s, d).Where(c => c.Id != d.Id)
                        .Select(c => new DeviceOverviewShortDTO { DeviceId = c.Id, Name = c.Name, DeviceType = c.DeviceType, OnlineStatus = c.OnlineStatus, SystemStatus = SystemStatus(s, c) })
                        .ToList(),
                    SysKeyHashes = s.SystemKeyHashes.ToList(),
                }));

            // The network the device last reported over its link; while the link polls, the device
            // is on it and through it on to the cloud (after a Wi-Fi change, once it is back on the
            // network asked for).
            devices.MapGet("{deviceId}/connection", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
                ReadDevice(context, store, systemId, deviceId, (s, d) => new WifiConnectionInfoDTO
                {
                    Ssid = d.Link.Reported.Ssid,
                    Rssi = int.TryParse(d.Link.Reported.Rssi, out int rssi) ? rssi : 0,
                    ConnectionStrength = d.OnlineStatus == DeviceOnlineStatus.Online ? ConnectionStrengthHelper.GetConnectionStrengthFromRssiValue(d.Link.Reported.Rssi) : ConnectionStrength.None,
                    State = d.OnlineStatus == DeviceOnlineStatus.Online && d.Link.OnNetworkAsked ? WifiState.ConnectionToAzureSuccessfull : WifiState.NotConnected,
                    OnlineStatus = d.OnlineStatus,
                }));

            // A direct message is kept and handed to the device over its link; the device's answer
            // is passed back, or an unsuccessful one when it gave none in time (it is offline).
            devices.MapPost("{deviceId}/directMessageToDevice", async (HttpContext context, CloudStore store, DeviceLinks links, Guid systemId, string deviceId) =>
            {
                var message = await Json.ReadAsync<SendDirectMessageToDeviceDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (message == null || !system.Devices.ContainsKey(deviceId))
                    {
                        return Results.NotFound();
                    }

                    system.DeviceCommands.Add((deviceId, $"{message.Method} on channel {message.Payload?.Channel}", DateTime.UtcNow));
                }

                QueryMsgResponse answer = await links.SendAsync(deviceId, message).ConfigureAwait(false);
                return Json.Reply(new SendDirectMessageToDeviceResultDTO { DeviceId = deviceId, QueryMsgResponse = answer ?? new QueryMsgResponse { IsSuccessful = false } });
            });

            // The device's Wi-Fi scan and change, which the app asks of the cloud while the device is
            // online, go to the device over its link.
            devices.MapGet("{deviceId}/wifis", async (HttpContext context, CloudStore store, DeviceLinks links, Guid systemId, string deviceId) =>
            {
                IResult error = DeviceError(context, store, systemId, deviceId);
                if (error != null)
                {
                    return error;
                }

                JToken scan = await links.CallAsync(deviceId, "getAvailableWifis", null).ConfigureAwait(false);
                return scan?["networks"] is not JArray networks
                    ? Results.StatusCode(StatusCodes.Status504GatewayTimeout)
                    : Json.Reply(networks.Select(n => new AvailableWifiResultDTO
                    {
                        Ssid = (string)n["ssid"],
                        Security = NetworkSecurityHelper.GetSecurityFromString((string)n["security"]),
                        Rssi = int.TryParse((string)n["rssi"], out int rssi) ? rssi : 0,
                        ConnectionStrength = ConnectionStrengthHelper.GetConnectionStrengthFromRssiValue((string)n["rssi"]),
                    }).ToList());
            });

            devices.MapPost("wifiSettings", async (HttpContext context, CloudStore store, DeviceLinks links, Guid systemId) =>
            {
                var settings = await Json.ReadAsync<WifiSettingsDTO>(context.Request).ConfigureAwait(false);
                IResult error = DeviceError(context, store, systemId, settings?.DeviceId ?? string.Empty);
                if (error != null)
                {
                    return error;
                }

                store.Link(settings.DeviceId).WifiAsked(settings.Ssid);
                JToken set = await links.CallAsync(settings.DeviceId, "setWifiSettings", new JObject { ["ssid"] = settings.Ssid, ["password"] = settings.Password }).ConfigureAwait(false);
                return Json.Reply(set != null);
            });

            // The lock state would be reported to Alexa, which is not reached from here: no state is updated.
            devices.MapPatch("{deviceId}/notifyAlexa", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
                ReadDevice(context, store, systemId, deviceId, (s, d) => new UpdateAlexaSmartLockStateResponseDTO { DidUpdateSmartLockState = false }));

            devices.MapGet("{deviceId}/version", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
                ReadDevice(context, store, systemId, deviceId, (s, d) => new DeviceVersionDTO { FirmwareAppApiVersion = d.FirmwareAppApiVersion }));

            devices.MapGet("{deviceId}/deviceProductionTypeInfo", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
                ReadDevice(context, store, systemId, deviceId, (s, d) => s.DeviceTypeInfos.TryGetValue(d.Id, out DeviceTypeInfoDto info) ? info : null));

            devices.MapGet("{deviceId}/logs", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
                ReadDevice(context, store, systemId, deviceId, (s, d) => s.Logs.Where(l => string.Equals(l.DeviceId, d.Id, StringComparison.OrdinalIgnoreCase)).OrderByDescending(l => l.EventTime).ToList()));

            devices.MapGet("{deviceId}/logs/{olderThan:long}", (HttpContext context, CloudStore store, Guid systemId, string deviceId, long olderThan) =>
                ReadDevice(context, store, systemId, deviceId, (s, d) => s.Logs
                    .Where(l => string.Equals(l.DeviceId, d.Id, StringComparison.OrdinalIgnoreCase) && l.EventTime < DateTime.FromFileTimeUtc(olderThan))
                    .OrderByDescending(l => l.EventTime)
                    .ToList()));

            devices.MapGet("{deviceId}/accesspoint", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    return system.Devices.TryGetValue(deviceId, out DeviceRecord device) && device.AccessPointId is int id && system.AccessPoints.TryGetValue(id, out AccessPointRecord accessPoint)
                        ? Json.Reply(AccessPointRoutes.Overview(system, accessPoint))
                        : Results.NotFound();
                }
            });

            devices.MapGet("{deviceId}/accesspoints", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
                ReadDevice(context, store, systemId, deviceId, (s, d) => s.Functions.Values
                    .Where(f => string.Equals(f.DeviceId, d.Id, StringComparison.OrdinalIgnoreCase))
                    .SelectMany(f => f.AccessPointIds)
                    .Distinct()
                    .Where(s.AccessPoints.ContainsKey)
                    .Select(id => AccessPointRoutes.Overview(s, s.AccessPoints[id]))
                    .OrderBy(a => a.Name)
                    .ToList()));

            devices.MapGet("{deviceId}/relays", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
                ReadDevice(context, store, systemId, deviceId, (s, d) => Enumerable.Range(0, d.NumOfRelays)
                    .Select(n => new RelayOverviewDTO { Id = n, ActorDeviceId = d.Id, Number = n })
                    .ToList()));

            devices.MapPatch("{deviceId}", async (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
            {
                var update = await Json.ReadAsync<UpdateDeviceDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    return Json.Reply(Update(system, deviceId, update));
                }
            });

            devices.MapPatch("{deviceId}/accessPoint", async (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
            {
                var request = await Json.ReadAsync<UpdateDeviceAndAccessPointRequest>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    return error ?? Json.Reply(new UpdateDeviceAndAccessPointResponse { Result = UpdateWithAccessPoint(store, system, deviceId, request) });
                }
            });

            api.MapPatch("System/{systemId:guid}/Devices", async (HttpContext context, CloudStore store, Guid systemId) =>
            {
                var updates = await Json.ReadAsync<List<UpdateDeviceDTO>>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    var failed = (updates ?? new List<UpdateDeviceDTO>()).Select(u => Update(system, u.Id, u)).Where(r => !r.Success).ToList();
                    return failed.Count == 0 ? Results.Ok() : Results.BadRequest();
                }
            });

            devices.MapPost("{deviceId}/replacementInfo", async (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
            {
                var info = await Json.ReadAsync<UpdateReplacementInfoDTO>(context.Request).ConfigureAwait(false);
                lock (store.Gate)
                {
                    IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (info == null || !system.Devices.TryGetValue(deviceId, out DeviceRecord device))
                    {
                        return Results.NotFound();
                    }

                    device.ReplacementInfo = info;
                    return Results.Ok();
                }
            });

            devices.MapDelete("{deviceId}/single", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
                Delete(context, store, systemId, deviceId, wholeCombination: false));

            devices.MapDelete("{deviceId}/backendOnly", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
                Delete(context, store, systemId, deviceId, wholeCombination: true));

            devices.MapDelete("{deviceId}/force", (HttpContext context, CloudStore store, Guid systemId, string deviceId) =>
                Delete(context, store, systemId, deviceId, wholeCombination: true));
        }

        /// <summary>
        /// A device id belongs to one system at a time.
        /// </summary>
        private static bool InOtherSystem(CloudStore store, Guid systemId, string deviceId)
        {
            return store.Systems.Values.Any(s => s.SystemId != systemId && s.Devices.ContainsKey(deviceId));
        }

        private static CreateDeviceResult Create(CloudStore store, CloudSystem system, CreateCombinationDeviceDTO create)
        {
            if (create?.CreateDeviceDTOs == null || create.CreateDeviceDTOs.Count == 0 || create.CreateDeviceDTOs.Any(d => string.IsNullOrEmpty(d.SerialNumber)))
            {
                return CreateDeviceResult.Error;
            }

            // The device proves it is in onboarding with this challenge; the stand-in has no
            // device registry to check it against, so it only has to be there.
            if (string.IsNullOrEmpty(create.OwningChallenge))
            {
                return CreateDeviceResult.InvalidCallange;
            }

            if (create.CreateDeviceDTOs.Any(d => InOtherSystem(store, system.SystemId, d.SerialNumber)))
            {
                return CreateDeviceResult.DeviceInUseOrBeingDeleted;
            }

            int fingerprintDevices = system.Devices.Values.Count(d => d.DeviceType.IsFingerprint())
                + create.CreateDeviceDTOs.Count(d => d.DeviceType.IsFingerprint() && !system.Devices.ContainsKey(d.SerialNumber));
            if (fingerprintDevices > store.Limits.MaxFingerprintDeviceCount)
            {
                return CreateDeviceResult.DeviceLimitReached;
            }

            string primary = string.IsNullOrEmpty(create.PrimaryDeviceId) ? create.CreateDeviceDTOs[0].SerialNumber : create.PrimaryDeviceId;
            foreach (CreateDeviceDTO part in create.CreateDeviceDTOs)
            {
                system.Devices[part.SerialNumber] = new DeviceRecord
                {
                    Id = part.SerialNumber,
                    Name = part.Name,
                    DeviceType = part.DeviceType,
                    DeviceVariant = part.DeviceVariant,
                    FirmwareAppApiVersion = part.FirmwareAppApiVersion ?? 0,
                    NumOfRelays = part.NumOfRelays,
                    LocationId = part.LocationId,
                    PrimaryDeviceId = string.Equals(part.SerialNumber, primary, StringComparison.OrdinalIgnoreCase) ? null : primary,
                    Link = store.Link(part.SerialNumber),
                };
            }

            CreateDeviceDTO actor = create.CreateDeviceDTOs.FirstOrDefault(d => d.NumOfRelays > 0);
            if (!string.IsNullOrEmpty(create.DefaultFunctionName) && actor != null && !system.Functions.Values.Any(f => string.Equals(f.DeviceId, actor.SerialNumber, StringComparison.OrdinalIgnoreCase)))
            {
                int id = store.NextFunctionId();
                system.Functions[id] = new FunctionRecord
                {
                    Id = id,
                    Name = create.DefaultFunctionName,
                    Type = FunctionTypeEnum.Door,
                    DeviceId = actor.SerialNumber,
                    RelayId = 0,
                    Operation = RelayOperationEnum.ImpulseOpenLatch,
                    Duration = DefaultRelayDuration,
                };
            }

            return CreateDeviceResult.Success;
        }

        /// <summary>
        /// The new parts of a combination take the place of the old ones (the old primary's
        /// combination and the old parts named): each keeps the name, location and access point of
        /// the old part of its kind, and the functions of the old primary switch the new primary's
        /// relays. The new devices are created as by creation, whose result is the answer. The old
        /// parts stay until the app deletes them.
        /// </summary>
        private static CreateDeviceResult Replace(CloudStore store, CloudSystem system, ReplaceCombinationDeviceDTO replace)
        {
            if (replace == null || !system.Devices.TryGetValue(replace.OldPrimaryDeviceId ?? string.Empty, out DeviceRecord oldPrimary))
            {
                return CreateDeviceResult.Error;
            }

            var oldParts = Combination(system, oldPrimary)
                .Concat((replace.OldCreateDeviceDTOs ?? new List<CreateDeviceDTO>()).Where(d => d.SerialNumber != null && system.Devices.ContainsKey(d.SerialNumber)).Select(d => system.Devices[d.SerialNumber]))
                .Distinct()
                .ToList();
            var functions = system.Functions.Values.Where(f => string.Equals(f.DeviceId, oldPrimary.Id, StringComparison.OrdinalIgnoreCase)).ToList();
            string newPrimary = string.IsNullOrEmpty(replace.PrimaryDeviceId) ? replace.CreateDeviceDTOs?.FirstOrDefault()?.SerialNumber : replace.PrimaryDeviceId;

            // Moved before creation, so that the new primary gets no default function beside them.
            functions.ForEach(f => f.DeviceId = newPrimary);
            CreateDeviceResult result = Create(store, system, replace);
            if (result != CreateDeviceResult.Success)
            {
                functions.ForEach(f => f.DeviceId = oldPrimary.Id);
                return result;
            }

            foreach (DeviceRecord part in replace.CreateDeviceDTOs.Select(d => system.Devices[d.SerialNumber]))
            {
                DeviceRecord old = part.PrimaryDeviceId == null ? oldPrimary
                    : oldParts.FirstOrDefault(o => o.PrimaryDeviceId != null && o.DeviceType == part.DeviceType)
                      ?? oldParts.FirstOrDefault(o => o.PrimaryDeviceId != null && o.DeviceType.IsFingerprint() == part.DeviceType.IsFingerprint());
                if (old != null)
                {
                    oldParts.Remove(old);
                    part.Name = old.Name;
                    part.LocationId = old.LocationId;
                    part.AccessPointId = old.AccessPointId;
                }
            }

            return result;
        }

        private static UpdateDeviceAndAccessPointResultEnum UpdateWithAccessPoint(CloudStore store, CloudSystem system, string deviceId, UpdateDeviceAndAccessPointRequest request)
        {
            if (request == null || !system.Devices.TryGetValue(deviceId, out DeviceRecord device))
            {
                return UpdateDeviceAndAccessPointResultEnum.InvalidParameter;
            }

            if (request.UpdateDevice != null && !Update(system, deviceId, request.UpdateDevice).Success)
            {
                return UpdateDeviceAndAccessPointResultEnum.ErrorUpdatingDevice;
            }

            int? accessPointId = request.MoveDeviceToAccessPoint?.AccessPointId;
            if (request.CreateAccessPoint != null)
            {
                if (string.IsNullOrWhiteSpace(request.CreateAccessPoint.Name) || system.AccessPoints.Values.Any(a => string.Equals(a.Name, request.CreateAccessPoint.Name, StringComparison.CurrentCultureIgnoreCase)))
                {
                    return UpdateDeviceAndAccessPointResultEnum.ErrorCreatingAccessPoint;
                }

                var created = new AccessPointRecord { Id = store.NextAccessPointId(), Name = request.CreateAccessPoint.Name, Type = request.CreateAccessPoint.AccessPointType, LocationId = system.Location?.Id ?? 0 };
                system.AccessPoints[created.Id] = created;
                accessPointId = created.Id;
                foreach (int functionId in request.CreateAccessPoint.FunctionIds ?? new List<int>())
                {
                    if (system.Functions.TryGetValue(functionId, out FunctionRecord function))
                    {
                        function.AccessPointIds.Add(created.Id);
                    }
                }
            }

            if (accessPointId.HasValue)
            {
                if (!system.AccessPoints.ContainsKey(accessPointId.Value))
                {
                    return UpdateDeviceAndAccessPointResultEnum.ErrorMovingAccessPoint;
                }

                DeviceCategoryEnum category = request.MoveDeviceToAccessPoint?.DeviceCategoryForAssignment ?? DeviceCategoryEnum.Unknown;
                if (category == DeviceCategoryEnum.Controller || category == DeviceCategoryEnum.Actor)
                {
                    foreach (FunctionRecord function in system.Functions.Values.Where(f => string.Equals(f.DeviceId, device.Id, StringComparison.OrdinalIgnoreCase)))
                    {
                        function.AccessPointIds.Add(accessPointId.Value);
                    }
                }
                else
                {
                    int? left = device.AccessPointId;
                    device.AccessPointId = accessPointId;

                    // A move is confirmed as "Delete access point": the one the reader leaves goes once no device is left in it.
                    if (request.MoveDeviceToAccessPoint != null && left.HasValue && left != accessPointId && !system.Devices.Values.Any(d => d.AccessPointId == left))
                    {
                        AccessPointRoutes.Remove(system, left.Value);
                    }
                }
            }

            return UpdateDeviceAndAccessPointResultEnum.Success;
        }

        private static UpdateDeviceResultDTO Update(CloudSystem system, string deviceId, UpdateDeviceDTO update)
        {
            if (update == null || !system.Devices.TryGetValue(deviceId ?? string.Empty, out DeviceRecord device))
            {
                return new UpdateDeviceResultDTO { Success = false, Message = "Device not found" };
            }

            // The app also sends partial updates without a name: the time zone, that it reached the
            // device, and the detail page's Alexa switch (the only one that carries the switch).
            if (update.Name != null && string.IsNullOrWhiteSpace(update.Name))
            {
                return new UpdateDeviceResultDTO { Success = false, Message = "A device needs a name" };
            }

            if (update.Name != null)
            {
                device.Name = update.Name;
            }
            else if (update.Timezone == null && !update.IsTimezoneSentToDevice)
            {
                device.IsAlexaEnabled = update.IsAlexaEnabled;
            }

            device.Timezone = update.Timezone ?? device.Timezone;
            device.IsTimezoneSentToDevice |= update.IsTimezoneSentToDevice;
            return new UpdateDeviceResultDTO { Success = true, Posix = Posix(device.Timezone) };
        }

        /// <summary>
        /// The POSIX rule of a time zone, which the app hands on to the device: the footer line of
        /// the zone's TZif file (version 2 and later); null for a zone this machine does not know.
        /// </summary>
        private static string Posix(string timeZoneId)
        {
            try
            {
                if (string.IsNullOrEmpty(timeZoneId) || !TimeZoneInfo.TryFindSystemTimeZoneById(timeZoneId, out TimeZoneInfo zone) || !zone.HasIanaId)
                {
                    return null;
                }

                string[] lines = System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine("/usr/share/zoneinfo", zone.Id))).Split('\n');
                return lines.Length > 2 && lines[^1].Length == 0 && lines[^2].Length > 0 ? lines[^2] : null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        private static IResult Delete(HttpContext context, CloudStore store, Guid systemId, string deviceId, bool wholeCombination)
        {
            lock (store.Gate)
            {
                IResult error = Access.Administrator(context, store, systemId, out _, out CloudSystem system);
                if (error != null)
                {
                    return error;
                }

                if (!system.Devices.TryGetValue(deviceId, out DeviceRecord device))
                {
                    return Results.NotFound();
                }

                var removed = wholeCombination ? Combination(system, device).ToList() : new List<DeviceRecord> { device };
                foreach (DeviceRecord part in removed)
                {
                    system.Devices.Remove(part.Id);
                    foreach (int functionId in system.Functions.Values.Where(f => string.Equals(f.DeviceId, part.Id, StringComparison.OrdinalIgnoreCase)).Select(f => f.Id).ToList())
                    {
                        system.Functions.Remove(functionId);
                    }
                }

                // What was a secondary part of the removed primary stands alone now.
                foreach (DeviceRecord rest in system.Devices.Values.Where(d => removed.Any(r => string.Equals(r.Id, d.PrimaryDeviceId, StringComparison.OrdinalIgnoreCase))))
                {
                    rest.PrimaryDeviceId = null;
                }

                return Json.Reply(DeleteDeviceResult.Success);
            }
        }

        /// <summary>
        /// A primary device holds the network link (Wi-Fi, as the app onboards it); the other
        /// parts of a combination reach the cloud through it.
        /// </summary>
        private static ConnectionOverviewDTO Connection(DeviceRecord device)
        {
            ConnectionTypeEnum type = device.PrimaryDeviceId == null ? ConnectionTypeEnum.Wifi : ConnectionTypeEnum.None;
            return new ConnectionOverviewDTO
            {
                Type = type,
                ConnectionStrength = type == ConnectionTypeEnum.Wifi && device.OnlineStatus == DeviceOnlineStatus.Online
                    ? ConnectionStrengthHelper.GetConnectionStrengthFromRssiValue(device.Link.Reported.Rssi)
                    : ConnectionStrength.None,
            };
        }

        /// <summary>
        /// A device the server hears from is active; one it does not hear from has no connection.
        /// Once the published firmware is released to the system, a device it waits for reports the
        /// release (its update pending or required), or that it is updating once its update was started.
        /// </summary>
        public static DeviceSystemStatus SystemStatus(CloudSystem system, DeviceRecord device)
        {
            if (device.OnlineStatus != DeviceOnlineStatus.Online)
            {
                return DeviceSystemStatus.NoConnection;
            }

            if (system.FirmwareRelease is DeviceSystemStatus release && FirmwareRolloutRoutes.WaitsFor(device))
            {
                return device.UpdateStarted ? DeviceSystemStatus.Updating : release;
            }

            return DeviceSystemStatus.Active;
        }

        /// <summary>
        /// The device with the other parts of its combination, primary first.
        /// </summary>
        public static IEnumerable<DeviceRecord> Combination(CloudSystem system, DeviceRecord device)
        {
            string primary = device.PrimaryDeviceId ?? device.Id;
            return system.Devices.Values
                .Where(d => string.Equals(d.Id, primary, StringComparison.OrdinalIgnoreCase) || string.Equals(d.PrimaryDeviceId, primary, StringComparison.OrdinalIgnoreCase))
                .OrderBy(d => d.PrimaryDeviceId == null ? 0 : 1);
        }

        public static DeviceOverviewDTO Overview(CloudSystem system, DeviceRecord device)
        {
            var parts = Combination(system, device).ToList();
            DeviceRecord secondary = device.PrimaryDeviceId == null ? parts.FirstOrDefault(p => p.PrimaryDeviceId != null) : null;
            return new DeviceOverviewDTO
            {
                Id = device.Id,
                Name = device.Name,
                SerialNumber = device.Id,
                DeviceType = device.DeviceType,
                DeviceVariant = device.DeviceVariant,
                OnlineStatus = device.OnlineStatus,
                SystemStatus = SystemStatus(system, device),
                DeviceConfigurationState = system.Functions.Values.Any(f => parts.Any(p => string.Equals(p.Id, f.DeviceId, StringComparison.OrdinalIgnoreCase)))
                    ? DeviceConfigurationStateEnum.FullConfigured
                    : DeviceConfigurationStateEnum.Unconfigured,
                FirmwareAppApiVersion = device.FirmwareAppApiVersion,
                IsTimezoneSentToDevice = device.IsTimezoneSentToDevice,
                IsCombinationDevice = parts.Count > 1,
                IsAccessPointAssigned = parts.Any(p => p.AccessPointId.HasValue),
                SecondaryDevice = secondary == null ? null : Overview(system, secondary),
                ConnectedDevicesIds = parts.Where(p => p.Id != device.Id).Select(p => p.Id).ToList(),
                LocationId = device.LocationId,
                LocationName = system.Location?.Id == device.LocationId ? system.Location.Name : null,
            };
        }

        /// <summary>
        /// The brightness of the device's lights as it reported it: in standby (the state SignalingPage
        /// sets, or the one a replacement sets) and otherwise; null when none was set for standby.
        /// </summary>
        private static DeviceSignalingDTO Signaling(DeviceRecord device)
        {
            Dictionary<int, uint> set = device.Link.Reported.Signaling ?? new Dictionary<int, uint>();
            if (!set.TryGetValue((int)SignalingState.StandbyBrightness, out uint standby) && !set.TryGetValue((int)SignalingState.Standby, out standby))
            {
                return null;
            }

            return new DeviceSignalingDTO { StandbyBrightness = standby, Brightness = set.GetValueOrDefault((int)SignalingState.NotSignaling, set.GetValueOrDefault((int)SignalingState.Default, standby)) };
        }

        private static IResult Read<T>(HttpContext context, CloudStore store, Guid systemId, Func<CloudSystem, T> read)
        {
            lock (store.Gate)
            {
                IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                return error ?? Json.Reply(read(system));
            }
        }

        /// <summary>
        /// The answer to a caller who is no member of the system or to a device the system does not
        /// have; null when neither.
        /// </summary>
        private static IResult DeviceError(HttpContext context, CloudStore store, Guid systemId, string deviceId)
        {
            lock (store.Gate)
            {
                IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                return error ?? (system.Devices.ContainsKey(deviceId) ? null : Results.NotFound());
            }
        }

        private static IResult ReadDevice<T>(HttpContext context, CloudStore store, Guid systemId, string deviceId, Func<CloudSystem, DeviceRecord, T> read)
        {
            lock (store.Gate)
            {
                IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                if (error != null)
                {
                    return error;
                }

                return system.Devices.TryGetValue(deviceId, out DeviceRecord device) ? Json.Reply(read(system, device)) : Results.NotFound();
            }
        }
    }
}
