// Stands in for the cloud's firmware rollout: the blob storage beside the account management
// (AccountManagementUri) with an index of the published firmware images per pair of device types
// ("fwrollout/{acquisition}_{controller}/index.json") and the images, as
// FirmwareUpdateFromMobileDeviceService downloads them, and the API's list of the devices of a
// system that a published firmware is waiting for ("System/{id}/Device/readyForUpdate").
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Helpers;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.FirmwareUpdate;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudApi
{
    public static class FirmwareRolloutRoutes
    {
        /// <summary>
        /// Length of the published images' firmware, after their header.
        /// </summary>
        private const int ImageLength = 20000;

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

            // A device of a type with published firmware is ready for it unless it reported that it
            // runs that version or a newer one.
            api.MapGet("System/{systemId:guid}/Device/readyForUpdate", (HttpContext context, CloudStore store, Guid systemId) =>
            {
                lock (store.Gate)
                {
                    IResult error = Access.Member(context, store, systemId, out _, out CloudSystem system);
                    return error ?? Json.Reply(system.Devices.Values
                        .Where(d => Published.ContainsKey(d.DeviceType) && !(Version.TryParse(d.FirmwareVersion, out Version runs) && runs >= Published[d.DeviceType]))
                        .Select(d => new DeviceReadyForUpdateDTO { DeviceId = d.Id, DeviceName = d.Name, DesiredVersion = Published[d.DeviceType].ToString() })
                        .ToList());
                }
            });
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
