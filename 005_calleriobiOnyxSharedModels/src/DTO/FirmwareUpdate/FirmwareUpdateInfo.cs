using System;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Device;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace callerio.biOnyx.Shared.Models.DTO.FirmwareUpdate
{
    /// <summary>
    /// One firmware image of a firmware update index: its version, where to get it, which devices it
    /// is for and which firmware the other device of a combination must have.
    /// </summary>
    public class FirmwareVersionUpdateInfo
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("url")]
        public Uri FirmwareImageUri { get; set; }

        /// <summary>
        /// The version this image updates from at least; null for any.
        /// </summary>
        [JsonProperty("minFromVersion")]
        public string MinimalCurrentVersion { get; set; }

        /// <summary>
        /// Production (article) numbers the image is for; empty for all.
        /// </summary>
        [JsonProperty("productionNumbers")]
        public List<string> ProductionNumbers { get; set; } = new List<string>();

        /// <summary>
        /// Whether the image may be installed on a device whose chips report different versions.
        /// </summary>
        [JsonProperty("allowChipVersionMismatch")]
        public bool AllowChipVersionMismatch { get; set; }

        /// <summary>
        /// Lowest firmware version the other device of a combination must run with this image; null for any.
        /// </summary>
        [JsonProperty("minComplementaryVersion")]
        public string MinimalComplementaryVersion { get; set; }

        [JsonIgnore]
        public Version ParsedVersion => ParseVersion(Version);

        /// <summary>
        /// Whether the other device, running the version of the request, works with this image.
        /// </summary>
        public bool IsFirmwareUpdateInfoCompatibleToComplementaryDevice(SingleDeviceFirmwareUpdateInfoRequest complementaryDevice, ILogger logger)
        {
            var minimal = ParseVersion(MinimalComplementaryVersion);
            if (minimal == null)
            {
                return true;
            }

            if (complementaryDevice?.Version == null)
            {
                logger?.LogWarning($"Firmware {Version} needs the other device at {MinimalComplementaryVersion} at least, whose version is unknown.");
                return false;
            }

            return complementaryDevice.Version >= minimal;
        }

        /// <summary>
        /// Whether the other device, updated to <paramref name="complementaryFirmware"/>, works with this image.
        /// </summary>
        public bool IsFirmwareUpdateInfoCompatibleToComplementaryDevice(FirmwareVersionUpdateInfo complementaryFirmware, string complementaryDeviceId, ILogger logger)
        {
            var minimal = ParseVersion(MinimalComplementaryVersion);
            if (minimal == null)
            {
                return true;
            }

            var other = complementaryFirmware?.ParsedVersion;
            var compatible = other != null && other >= minimal;
            if (!compatible)
            {
                logger?.LogInformation($"Firmware {Version} needs {MinimalComplementaryVersion} at least on device {complementaryDeviceId}, which would get {complementaryFirmware?.Version}.");
            }

            return compatible;
        }

        /// <summary>
        /// Whether the image can be installed on the device of the request.
        /// </summary>
        public bool IsApplicableTo(SingleDeviceFirmwareUpdateInfoRequest device)
        {
            if (device == null)
            {
                return false;
            }

            var version = ParsedVersion;
            if (version == null || (device.Version != null && version <= device.Version))
            {
                return false;
            }

            var minimalCurrent = ParseVersion(MinimalCurrentVersion);
            if (minimalCurrent != null && (device.Version == null || device.Version < minimalCurrent))
            {
                return false;
            }

            if (device.ChipVersionMismatch && !AllowChipVersionMismatch)
            {
                return false;
            }

            return ProductionNumbers == null || ProductionNumbers.Count == 0 || device.ProductionNumber == null ||
                   ProductionNumbers.Any(p => device.ProductionNumber.StartsWith(p, StringComparison.Ordinal));
        }

        internal static Version ParseVersion(string text)
        {
            return global::System.Version.TryParse(text, out var version) ? version : null;
        }
    }

    /// <summary>
    /// The current firmware of one device.
    /// </summary>
    public class SingleDeviceFirmwareUpdateInfoRequest
    {
        public SingleDeviceFirmwareUpdateInfoRequest(Version version, string productionNumber, bool chipVersionMismatch)
        {
            Version = version;
            ProductionNumber = productionNumber;
            ChipVersionMismatch = chipVersionMismatch;
        }

        /// <summary>
        /// The version as the device reports it ("1.2.3"); text that is no version gives a null
        /// <see cref="Version"/>.
        /// </summary>
        public SingleDeviceFirmwareUpdateInfoRequest(string version, string productionNumber, bool chipVersionMismatch)
            : this(FirmwareVersionUpdateInfo.ParseVersion(version), productionNumber, chipVersionMismatch)
        {
        }

        public Version Version { get; }

        /// <summary>
        /// The production serial number of the device.
        /// </summary>
        public string ProductionNumber { get; }

        public string DeviceId => ProductionNumber;

        public bool ChipVersionMismatch { get; }
    }

    /// <summary>
    /// The current firmware of both devices of a combination.
    /// </summary>
    public class FirmwareUpdateInfoRequest
    {
        public FirmwareUpdateInfoRequest(SingleDeviceFirmwareUpdateInfoRequest controller, SingleDeviceFirmwareUpdateInfoRequest acquisition)
        {
            Controller = controller;
            Acquisition = acquisition;
        }

        public SingleDeviceFirmwareUpdateInfoRequest Controller { get; }

        public SingleDeviceFirmwareUpdateInfoRequest Acquisition { get; }
    }

    /// <summary>
    /// The images to install: for the acquisition (fingerprint) device, the controller, both or none.
    /// </summary>
    public class FirmwareUpdateInfoResult
    {
        public FirmwareVersionUpdateInfo AcquisitionFirmware { get; set; }

        public FirmwareVersionUpdateInfo ControllerFirmware { get; set; }

        public bool IsAcquisitionFirmwareUpdateAvailable()
        {
            return AcquisitionFirmware != null;
        }

        public bool IsControllerFirmwareUpdateAvailable()
        {
            return ControllerFirmware != null;
        }

        public bool IsAnyFirmwareUpdateAvailable()
        {
            return IsAcquisitionFirmwareUpdateAvailable() || IsControllerFirmwareUpdateAvailable();
        }
    }

    /// <summary>
    /// Firmware update index of a combination of devices (acquisition and controller type).
    /// </summary>
    public class DeviceLineFirmwareUpdateInfo
    {
        [JsonProperty("acType")]
        public DeviceTypeEnum AcType { get; set; }

        [JsonProperty("ctType")]
        public DeviceTypeEnum CtType { get; set; }

        [JsonProperty("acquisition")]
        public List<FirmwareVersionUpdateInfo> Acquisition { get; set; } = new List<FirmwareVersionUpdateInfo>();

        [JsonProperty("controller")]
        public List<FirmwareVersionUpdateInfo> Controller { get; set; } = new List<FirmwareVersionUpdateInfo>();
    }

    /// <summary>
    /// Firmware update index of a single device type.
    /// </summary>
    public class DevLineFwUpdateInfoStandalone
    {
        [JsonProperty("dbType")]
        public DeviceTypeEnum DbType { get; set; }

        [JsonProperty("standalone")]
        public List<FirmwareVersionUpdateInfo> Standalone { get; set; } = new List<FirmwareVersionUpdateInfo>();
    }

    /// <summary>
    /// Picking images from an index.
    /// </summary>
    public static class FirmwareVersionUpdateInfoExtensions
    {
        /// <summary>
        /// The images that can be installed on the device; null for no index.
        /// </summary>
        public static IEnumerable<FirmwareVersionUpdateInfo> FilterFirmwareUpdateInfo(this IEnumerable<FirmwareVersionUpdateInfo> images, SingleDeviceFirmwareUpdateInfoRequest device, ILogger logger)
        {
            if (images == null)
            {
                return null;
            }

            var result = images.Where(i => i != null && i.IsApplicableTo(device)).ToList();
            logger?.LogInformation($"{result.Count} firmware image(s) apply to device {device?.DeviceId} at {device?.Version}.");
            return result;
        }

        /// <summary>
        /// The newest image that can be installed on the device; null for none.
        /// </summary>
        public static FirmwareVersionUpdateInfo FilterFirmwareUpdateInfoForLatestFirmware(this IEnumerable<FirmwareVersionUpdateInfo> images, SingleDeviceFirmwareUpdateInfoRequest device, ILogger logger)
        {
            return images.FilterFirmwareUpdateInfo(device, logger)?.OrderByDescending(i => i.ParsedVersion).FirstOrDefault();
        }

        /// <summary>
        /// The images the other device of a combination, as it is, works with.
        /// </summary>
        public static IEnumerable<FirmwareVersionUpdateInfo> GetFirmwaresCompatibleToComplementaryDevice(this IEnumerable<FirmwareVersionUpdateInfo> images, SingleDeviceFirmwareUpdateInfoRequest complementaryDevice, ILogger logger)
        {
            return images?.Where(i => i.IsFirmwareUpdateInfoCompatibleToComplementaryDevice(complementaryDevice, logger)).ToList();
        }
    }
}
