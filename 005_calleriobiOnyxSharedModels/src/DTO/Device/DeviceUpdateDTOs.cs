using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    /// <summary>
    /// When the devices of a system update their firmware automatically: on which days, from which
    /// time of day (kept in UTC).
    /// </summary>
    [TypewriterEnabled]
    public class DeviceUpdateSettingsDTO
    {
        public bool UseAutomaticUpdate { get; set; }

        public DayOfWeek[] AutoUpdateStartDays { get; set; } = Array.Empty<DayOfWeek>();

        /// <summary>
        /// Time of day (UTC) the updates start.
        /// </summary>
        public TimeSpan AutoUpdateStartTimeUtc { get; set; }

        /// <summary>
        /// The start time as time of day in the given zone.
        /// </summary>
        public TimeSpan GetAutoUpdateStartTimeLocal(TimeZoneInfo timeZone)
        {
            var utc = DateTime.SpecifyKind(DateTime.UtcNow.Date + AutoUpdateStartTimeUtc, DateTimeKind.Utc);
            return TimeZoneInfo.ConvertTimeFromUtc(utc, timeZone ?? TimeZoneInfo.Utc).TimeOfDay;
        }

        /// <summary>
        /// Sets the start time from a time of day in the given zone.
        /// </summary>
        public void SetAutoUpdateStartTimeUtc(TimeSpan localTime, TimeZoneInfo timeZone)
        {
            var local = DateTime.SpecifyKind(DateTime.UtcNow.Date + localTime, DateTimeKind.Unspecified);
            AutoUpdateStartTimeUtc = TimeZoneInfo.ConvertTimeToUtc(local, timeZone ?? TimeZoneInfo.Utc).TimeOfDay;
        }
    }

    /// <summary>
    /// Authorizes the update of a device to a version.
    /// </summary>
    [TypewriterEnabled]
    public class DeviceUpdateAuthorizeDTO
    {
        public string DeviceId { get; set; }
        public string DesiredVersion { get; set; }
    }

    /// <summary>
    /// A device whose firmware can be updated: the version it runs and the version it gets.
    /// </summary>
    [TypewriterEnabled]
    public class DeviceReadyForUpdateDTO
    {
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string CurrentVersion { get; set; }
        public string DesiredVersion { get; set; }
    }
}
