/*
 * Holds minimum firmware versions and an API version threshold for firmware rollout. It also
 * decides which device types the rollout type checks accept, either alone or as a fingerprint and
 * controller pair. A pair needs a fingerprint and a controller of different types, both in the
 * combi list, from matching product lines.
 */
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.Models.DTO.Cloudmanagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace callerio.biOnyx.Shared.Models.FirmwareRollout
{
    public static class FwRolloutConstants
    {
        /// <summary>
        /// These act as lowest and highest bounds, since any three-part Version compares between
        /// them.
        /// </summary>
        public static readonly Version ZeroVersion = new(0, 0, 0);
        public static readonly Version MaxVersion = new(int.MaxValue, int.MaxValue, int.MaxValue);

        public static readonly Version MinDlineFpFwVer = new(0x01, 0x00, 0xFB);     // 1.0.251
        public static readonly Version MinDlineCtFwVer = new(0x01, 0x00, 0xFB);     // 1.0.251

        public static readonly Version MinXlineFpFwVer = new(0x04, 0x00, 0x42);     // 4.0.66
        public static readonly Version MinXlineCtFwVer = new(0x04, 0x00, 0x3F);     // 4.0.63

        public static readonly Version MinSlineFpFwVer = new(0x04, 0x00, 0x42);     // 4.0.66

        public static readonly Version MinGatewayFwVer = new(0x04, 0x03, 0x00);     // 4.3.0

        public static readonly ApiVersionDTO MinBleLmApiVersionThreshold = new ApiVersionDTO()
        {
            CloudVersion = 6,
            AppVersion = 8,
            FwVersion = 3,
            FwUpdateVersion = 0
        };
    }

    public static class FwRolloutDbTypeHelper
    {
        #region private fields

        // single device
        private static readonly IEnumerable<DeviceTypeEnum> AllowedStandaloneDeviceTypes = new List<DeviceTypeEnum>
        {
            DeviceTypeEnum.ObyDigital
        };

        // combi devices and device pairs
        private static readonly IEnumerable<DeviceTypeEnum> AllowedCombiDeviceTypes = new List<DeviceTypeEnum>
        {
            DeviceTypeEnum.ObdDlineFp,
            DeviceTypeEnum.ObdDlineCt,
            DeviceTypeEnum.ObdXlineFp,
            DeviceTypeEnum.ObdXlineCt,
            DeviceTypeEnum.ObdSlineFp
        };

        #endregion

        /// <summary>
        /// A type is valid if it appears in either list; pairing is not checked here.
        /// </summary>
        public static bool IsValidType(DeviceTypeEnum t)
        {
            return AllowedStandaloneDeviceTypes.Contains(t) || AllowedCombiDeviceTypes.Contains(t);
        }

        public static bool IsValidStandaloneType(DeviceTypeEnum t)
        {
            return AllowedStandaloneDeviceTypes.Contains(t);
        }

        public static bool IsValidCombiType(DeviceTypeEnum tFp, DeviceTypeEnum tCt)
        {
            // The same type given twice is rejected before any other check.
            if (tFp == tCt)
            {
                return false;
            }

            if (!tFp.IsFingerprint() || !tCt.IsController())
            {
                return false;
            }

            if (!AllowedCombiDeviceTypes.Contains(tFp) || !AllowedCombiDeviceTypes.Contains(tCt))
            {
                return false;
            }

            // Dline fingerprints pair only with Dline controllers. Sline and Xline fingerprints
            // pair only with controllers that pass IsXline, so an Sline fingerprint with a Dline
            // controller is rejected.
            if (tFp.IsDline())
            {
                return tCt.IsDline();
            }

            return (tFp.IsSline() || tFp.IsXline()) && tCt.IsXline();
        }
    }
}
