// Stands in for the cloud's firmware rollout: the blob storage beside the account management
// (AccountManagementUri) with an index of the published firmware images per pair of device types
// ("fwrollout/{acquisition}_{controller}/index.json") and the images, as
// FirmwareUpdateFromMobileDeviceService downloads them, the API's list of the devices of a
// system that a published firmware is waiting for ("System/{id}/Device/readyForUpdate"), and the
// start of their update over the cloud ("System/{id}/Device/{deviceId}/DeviceUpdate/Start") once
// the firmware is released to the system.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.Cloudmanagement;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.FirmwareUpdate;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace CloudApi
{
    public static class FirmwareRolloutRoutes
    {
        /// <summary>
        /// Length of the published images' firmware, after their header.
        /// </summary>
        private const int ImageLength = 20000;

        /// <summary>
        /// The cloud's own command that starts a device's update to the image it names ("url") of
        /// the version it names ("upvers").
        /// </summary>
        public const string UpdateCommand = "startCloudUpdate";

        /// <summary>
        /// The firmware published for each device type.
        /// </summary>
        public static IReadOnlyDictionary<DeviceTypeEnum, Version> Published { get; } = new Dictionary<DeviceTypeEnum, Version>
        {
            [DeviceTypeEnum.DLineController] = new Version(3, 12, 0),
            [DeviceTypeEnum.DLineFingerprint] = new Version(3, 12, 1),
        };

        public static void Map(IEndpointRouteBuilder app, RouteGroupBuilder api)
        {
            app.MapGet($"{FwRolloutDbPathHelper.BlobContainer}/{{types}}/{FwRolloutDbPathHelper.IndexFileName}", (HttpContext context, string types) =>
            {
                if (!TryParseTypes(types, out DeviceTypeEnum acquisition, out DeviceTypeEnum controller))
                {
                    return Results.NotFound();
                }

                string folder = $"{context.Request.Scheme}://{context.Request.Host}/{FwRolloutDbPathHelper.BlobContainer}/{types}/";
                return Json.Reply(new DeviceLineFirmwareUpdateInfo
                {
                    AcType = acquisition,
                    CtType = controller,
                    Acquisition = Images(acquisition, folder),
                    Controller = Images(controller, folder),
                });
            });

            app.MapGet($"{FwRolloutDbPathHelper.BlobContainer}/{{types}}/{{file}}", (string types, string file) =>
            {
                if (TryParseTypes(types, out DeviceTypeEnum acquisition, out DeviceTypeEnum controller))
                {
                    foreach (DeviceTypeEnum type in new[] { acquisition, controller })
                    {
                        if (Published.TryGetValue(type, out Version version) && FileName(type, version) == file)
                        {
                            return Results.Bytes(Image(type, version), "application/octet-stream");
                        }
                    }
                }

                return Results.NotFound();
            });

            api.MapGet("System/{systemId:guid}/Device/readyForUpdate", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    return error ?? Json.Reply(system.Devices.Values
                        .Where(WaitsFor)
                        .Select(d => new DeviceReadyForUpdateDTO { DeviceId = d.Id, DeviceName = d.Name, DesiredVersion = Published[d.DeviceType].ToString() })
                        .ToList());
                }
            });

            // Once the published firmware is released to the system, its update starts on the devices
            // of the combination that it waits for and that are not updating yet: each is handed the
            // image's address and version over its link, as the cloud's own command, and is updating
            // until it reports that version. The answer names those that took it.
            api.MapPost("System/{systemId:guid}/Device/{deviceId}/DeviceUpdate/Start", async (HttpContext context, CloudStore store, DeviceLinks links, Guid systemId, string deviceId) =>
            {
                var updates = new List<(DeviceRecord Device, JObject Command)>();
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    if (error != null)
                    {
                        return error;
                    }

                    if (!system.Devices.TryGetValue(deviceId, out DeviceRecord device))
                    {
                        return Results.NotFound();
                    }

                    foreach (DeviceRecord part in DeviceRoutes.Combination(system, device).Where(d => system.FirmwareRelease.HasValue && !d.UpdateStarted && WaitsFor(d)))
                    {
                        part.UpdateStarted = true;
                        updates.Add((part, new JObject { ["url"] = ImageUri(context.Request, system, part).ToString(), ["upvers"] = Published[part.DeviceType].ToString() }));
                    }
                }

                JToken[] answers = await Task.WhenAll(updates.Select(u => links.CallAsync(u.Device.Id, UpdateCommand, u.Command))).ConfigureAwait(false);
                var started = new List<string>();
                lock (store.Gate)
                {
                    for (int i = 0; i < updates.Count; i++)
                    {
                        updates[i].Device.UpdateStarted = answers[i] != null;
                        if (answers[i] != null)
                        {
                            started.Add(updates[i].Device.Id);
                        }
                    }
                }

                return Json.Reply(new FirmwareUpdateOperationStatusDTO
                {
                    IsStarted = started.Count > 0,
                    OperationId = started.Count > 0 ? Guid.NewGuid().ToString() : null,
                    ReleaseGroup = started.Count > 0 ? ReleaseGroupType.Standard.ToString() : null,
                    UpdateInitiatedFor = started,
                });
            });
        }

        /// <summary>
        /// Whether the published firmware waits for the device: it is of a type with published
        /// firmware and did not report that it runs that version or a newer one.
        /// </summary>
        public static bool WaitsFor(DeviceRecord device)
            => Published.TryGetValue(device.DeviceType, out Version published) && !(Version.TryParse(device.FirmwareVersion, out Version runs) && runs >= published);

        /// <summary>
        /// The address of the image published for the device, in the folder of its combination's
        /// pair of types.
        /// </summary>
        public static Uri ImageUri(HttpRequest request, CloudSystem system, DeviceRecord device)
        {
            var parts = DeviceRoutes.Combination(system, device).ToList();
            DeviceTypeEnum acquisition = parts.FirstOrDefault(p => p.DeviceType.IsFingerprint())?.DeviceType ?? DeviceTypeEnum.Unspecified;
            DeviceTypeEnum controller = parts.FirstOrDefault(p => !p.DeviceType.IsFingerprint())?.DeviceType ?? DeviceTypeEnum.Unspecified;
            string types = FwRolloutDbPathHelper.GetCacheName(acquisition, controller, true);
            return new Uri($"{request.Scheme}://{request.Host}/{FwRolloutDbPathHelper.BlobContainer}/{types}/{FileName(device.DeviceType, Published[device.DeviceType])}");
        }

        /// <summary>
        /// The folder name of a pair of types, as FwRolloutDbPathHelper makes it.
        /// </summary>
        private static bool TryParseTypes(string folder, out DeviceTypeEnum acquisition, out DeviceTypeEnum controller)
        {
            for (int split = folder.IndexOf('_', StringComparison.Ordinal); split > 0; split = folder.IndexOf('_', split + 1))
            {
                if (Enum.TryParse(folder.Substring(0, split), true, out acquisition)
                    && Enum.TryParse(folder.Substring(split + 1), true, out controller)
                    && FwRolloutDbPathHelper.GetCacheName(acquisition, controller, true) == folder)
                {
                    return true;
                }
            }

            acquisition = controller = DeviceTypeEnum.Unknown;
            return false;
        }

        private static List<FirmwareVersionUpdateInfo> Images(DeviceTypeEnum type, string folder)
        {
            var images = new List<FirmwareVersionUpdateInfo>();
            if (Published.TryGetValue(type, out Version version))
            {
                images.Add(new FirmwareVersionUpdateInfo { Version = version.ToString(), FirmwareImageUri = new Uri(folder + FileName(type, version)) });
            }

            return images;
        }

        private static string FileName(DeviceTypeEnum type, Version version)
            => string.Create(CultureInfo.InvariantCulture, $"{type.ToString().ToLowerInvariant()}-{version}.cuf");

        /// <summary>
        /// A combined update file (version 2): the magic "CUF2", the header length, the update
        /// version (major, minor, build), the length of the firmware after the header (big-endian),
        /// then the firmware.
        /// </summary>
        private static byte[] Image(DeviceTypeEnum type, Version version)
        {
            const int headerLength = 16;
            var image = new byte[headerLength + ImageLength];
            Encoding.ASCII.GetBytes("CUF2", image);
            BinaryPrimitives.WriteUInt16BigEndian(image.AsSpan(4), headerLength);
            BinaryPrimitives.WriteUInt16BigEndian(image.AsSpan(6), (ushort)version.Major);
            BinaryPrimitives.WriteUInt16BigEndian(image.AsSpan(8), (ushort)version.Minor);
            BinaryPrimitives.WriteUInt16BigEndian(image.AsSpan(10), (ushort)Math.Max(0, version.Build));
            BinaryPrimitives.WriteUInt32BigEndian(image.AsSpan(12), ImageLength);
            byte[] block = SHA256.HashData(Encoding.ASCII.GetBytes(FileName(type, version)));
            for (int at = headerLength; at < image.Length; at += block.Length)
            {
                block = SHA256.HashData(block);
                block.AsSpan(0, Math.Min(block.Length, image.Length - at)).CopyTo(image.AsSpan(at));
            }

            return image;
        }
    }
}
