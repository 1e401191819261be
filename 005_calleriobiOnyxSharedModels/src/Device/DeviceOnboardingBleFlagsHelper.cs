/*
 * Turns a raw short flags value into the list of named onboarding BLE flags it contains, and turns
 * such a list into one space-separated string of flag names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace callerio.biOnyx.Shared.Models.Device
{
    public static class DeviceOnboardingBleFlagsHelper
    {
        public static IEnumerable<DeviceOnboardingBleFlags> GetAsDeviceOnboardingBleFlags(short flags)
        {
            // Candidates are every enum member except None and MFGDATA_INVALID, in the order
            // Enum.GetValues returns them, so results keep that order.
            var deviceOnboardingBleFlags = System.Enum.GetValues(typeof(DeviceOnboardingBleFlags)).Cast<DeviceOnboardingBleFlags>().Except(new List<DeviceOnboardingBleFlags>() { DeviceOnboardingBleFlags.None, DeviceOnboardingBleFlags.MFGDATA_INVALID }).ToList();

            var result = new List<DeviceOnboardingBleFlags>();
            foreach (var item in deviceOnboardingBleFlags)
            {
                var deviceOnboardingBleFlag = (ushort) item;
                // A member matches only if all of its bits are set; if one member combined bits 2
                // and 4, flags 6 would match it along with 2 and 4, while flags 2 would match only
                // 2.
                if (((flags & deviceOnboardingBleFlag) == deviceOnboardingBleFlag) == true)
                    result.Add(item);
            }
            return result;
        }
        public static string ToString(IEnumerable<DeviceOnboardingBleFlags> flags)
        {
            var sb = new StringBuilder();
            foreach (var flag in flags)
            {
                // The separator goes before every name but the first; an empty input returns an
                // empty string.
                if(!string.IsNullOrEmpty(sb.ToString()))
                    sb.Append(' ');
                sb.Append(flag.ToString());
            }
            return sb.ToString();
        }
    }
}
