/*
 * Filters device overviews down to the ids of fingerprint devices or controller devices, using the
 * device-type classification helpers. Both queries are lazy LINQ, so they run only when
 * enumerated.
 */
using callerio.biOnyx.Shared.Models.DTO.Device;
using System.Collections.Generic;
using System.Linq;
using callerio.biOnyx.Shared.Device;

namespace callerio.biOnyx.Shared.Models.Extensions
{
    public static class DeviceOverviewDTOExtensions
    {
        public static IEnumerable<string> GetFingerprintIds(this IEnumerable<DeviceOverviewDTO> overviewDevices)
        {
            return overviewDevices
                    .Where(d => d.DeviceType.IsFingerprint())
                    .Select(e => e.Id);
        }

        public static IEnumerable<string> GetControllerIds(this IEnumerable<DeviceOverviewDTO> overviewDevices)
        {
            return overviewDevices
                    .Where(d => d.DeviceType.IsController())
                    .Select(e => e.Id);
        }
    }
}
