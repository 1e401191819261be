/*
 * Describes a system's exported mapping as JSON: a system name plus lists of users and devices,
 * each an id paired with a name. The JsonProperty attributes fix the camelCase keys that
 * Newtonsoft.Json reads and writes, so renaming a C# property leaves the JSON unchanged.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace callerio.biOnyx.Shared.Models.DTO.SystemMapping
{
    [Serializable]
    [TypewriterEnabled]
    [ExcludeFromCodeCoverage]
    public class SystemMappingExport
    {
        [JsonProperty("system")]
        public string System { get; set; }
        /// <summary>
        /// Nothing here initializes the lists, so they stay null when deserialized JSON omits the
        /// key.
        /// </summary>
        [JsonProperty("users")]
        public IList<UserMapping> Users { get; set; }
        [JsonProperty("devices")]
        public IList<DeviceMapping> Devices { get; set; }
    }

    #region SubDTOs

    [Serializable]
    [TypewriterEnabled]
    [ExcludeFromCodeCoverage]
    public class UserMapping
    {
        [JsonProperty("userId")]
        public string UserId { get; set; }
        [JsonProperty("userName")]
        public string UserName { get; set; }
    }

    [Serializable]
    [TypewriterEnabled]
    [ExcludeFromCodeCoverage]
    public class DeviceMapping
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }
        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }
    }

    #endregion
}
