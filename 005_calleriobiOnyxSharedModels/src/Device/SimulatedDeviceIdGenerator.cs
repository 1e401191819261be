/*
 * Builds random serial numbers and fingerprint-controller pairs for simulated devices. A serial
 * number joins the article number, a fixed version, a random week, year and postfix, and then goes
 * through DeviceSerialnumber.Create. Pair creation picks article numbers by onboarding type and
 * returns null when either serial number or the resulting CombiDevice is rejected.
 */
using callerio.biOnyx.Shared.Device;
using System.Security.Cryptography;

namespace callerio.biOnyx.Shared.Models.Device
{
    public static class SimulatedDeviceIdGenerator
    {

        public static DeviceSerialnumber CreateSerialnumber(uint articleNumber)
        {
            var version = (byte)1;
            // GetInt32's upper bound is exclusive, so week is 1 to 52, year 0 to 98 and postfix 1
            // to 9998.
            var week = (byte)RandomNumberGenerator.GetInt32(1, 53);
            var year = (byte)RandomNumberGenerator.GetInt32(0, 99);
            var postfix = (short)RandomNumberGenerator.GetInt32(1,9999);
            // For example, article 450008, week 7, year 23 and postfix 42 give "4500080107230042",
            // since the D2 and D4 formats pad with zeros.
            return DeviceSerialnumber.Create($"{articleNumber}{version:D2}{week:D2}{year:D2}{postfix:D4}", false);
        }

        public static CombiDevice CreateCombiDevice(OnboardingDeviceType type)
        {
            switch (type)
            {
                case OnboardingDeviceType.Home:
                    {
                        var ctl = CreateSerialnumber(450008u);
                        var fp = CreateSerialnumber(450007u);

                        if (fp != null && ctl != null)
                        {
                            return CombiDevice.Create(fp, ctl);
                        }

                        break;
                    }
                case OnboardingDeviceType.GalmeVex:
                    {
                        var ctl = CreateSerialnumber(450016u);
                        var fp = CreateSerialnumber(450012u);

                        if (fp != null && ctl != null)
                        {
                            return CombiDevice.Create(fp, ctl);
                        }

                        break;
                    }
                case OnboardingDeviceType.GalmeVexWithRelay:
                    {
                        var ctl = CreateSerialnumber(450016u);
                        var relay = CreateSerialnumber(450015u);

                        if (relay != null && ctl != null)
                        {
                            // The relay serial number fills the Fingerprint slot of the pair.
                            return CombiDevice.Create(relay, ctl);
                        }

                        break;
                    }
                default:
                    {
                        // Onboarding types without a case here yield null.
                        return null;
                    }
            }

            // Reached only when a case breaks because one of its serial numbers came back null.
            return null;
        }

        /// <summary>
        /// Builds a pair the same way as the Home case, but from its own two article numbers.
        /// </summary>
        public static CombiDevice CreateTorredexDlineCombiDevice()
        {
            var ctl = CreateSerialnumber(450020u);
            var fp = CreateSerialnumber(450019u);

            if (fp != null && ctl != null)
            {
                return CombiDevice.Create(fp, ctl);
            }
            return null;
        }
    }
}
