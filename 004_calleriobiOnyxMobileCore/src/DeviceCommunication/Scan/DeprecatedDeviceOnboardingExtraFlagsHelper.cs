/*
 * Translates a raw 16-bit deprecated onboarding flag word into current DeviceOnboardingBleFlags.
 * GetAsDeprecatedDeviceOnboardingExtraFlags splits the word into the defined deprecated members
 * whose bits are all set. ToDeviceOnboardingBleFlags maps those members to current flags, and
 * ToString joins member names into one string.
 */
using callerio.biOnyx.Shared.Models.Device;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    /// <summary>
    /// DeviceOnboardingExtraFlags
    /// </summary>
    public static class DeprecatedDeviceOnboardingExtraFlagsHelper
    {
        /// <summary>
        /// Get as DeviceOnboardingBleFlags.
        /// </summary>
        public static IEnumerable<DeviceOnboardingBleFlags> ToDeviceOnboardingBleFlags(ushort deprecatedRawFlags)
        {
            var depOnbFlags = GetAsDeprecatedDeviceOnboardingExtraFlags(deprecatedRawFlags);
            var onbFlags = new List<DeviceOnboardingBleFlags>();

            foreach (var flag in depOnbFlags)
            {
                // Both cloud-consumer members map to IsCloudConsumerDevice, so a word with both
                // set yields that flag twice; members without a case are dropped.
                switch (flag)
                {
                    case DeprecatedDeviceOnboardingExtraFlags.HasCloudConsumingSlineDevice:
                    case DeprecatedDeviceOnboardingExtraFlags.HasCloudConsumingDevice:
                        onbFlags.Add(DeviceOnboardingBleFlags.IsCloudConsumerDevice);
                        break;
                    case DeprecatedDeviceOnboardingExtraFlags.EthernetOnbordingCapable:
                        onbFlags.Add(DeviceOnboardingBleFlags.EthernetOnbordingCapable);
                        break;

                    default: break;
                }
            }

            return onbFlags;
        }

        /// <summary>
        /// Get as DeviceOnboardingExtraFlags.
        /// </summary>
        public static IEnumerable<DeprecatedDeviceOnboardingExtraFlags> GetAsDeprecatedDeviceOnboardingExtraFlags(ushort flags)
        {
            // None and Default are never reported. Except also removes repeated values, so enum
            // aliases sharing a value appear once.
            var allFlags = System.Enum.GetValues(typeof(DeprecatedDeviceOnboardingExtraFlags))
                          .Cast<DeprecatedDeviceOnboardingExtraFlags>()
                          .Except(new List<DeprecatedDeviceOnboardingExtraFlags> { DeprecatedDeviceOnboardingExtraFlags.None, DeprecatedDeviceOnboardingExtraFlags.Default }).ToList();

            var result = new List<DeprecatedDeviceOnboardingExtraFlags>();
            foreach (var f in allFlags)
            {
                var ff = (ushort)f;
                // A member matches only when every one of its bits is set, so a multi-bit member
                // needs all of them; a zero-valued member would always match.
                if ((flags & ff) == ff)
                {
                    result.Add(f);
                }
            }

            return result;
        }

        /// <summary>
        /// ToString with DeviceOnboardingExtraFlags.
        /// </summary>
        public static string ToString(IEnumerable<DeprecatedDeviceOnboardingExtraFlags> flags)
        {
            var sb = new StringBuilder();
            foreach (var f in flags)
            {
                // A space goes before every name but the first; an empty sequence gives an empty
                // string.
                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    sb.Append(' ');
                }

                sb.Append(f.ToString());
            }

            return sb.ToString();
        }
    }
}
