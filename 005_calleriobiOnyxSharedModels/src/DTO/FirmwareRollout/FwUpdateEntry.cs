/*
 * Describes one pending firmware update: the device serial, its current and desired versions, the
 * firmware URL and the update method. The parameterless constructor fills in sentinels (null
 * serial, the zero version, empty URL, DeviceUpdateMethod.None) that IsValid rejects. So an entry
 * is usable only after every field is set and the versions move strictly upward.
 */
using System;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Shared.IoT.Device;
using callerio.biOnyx.Shared.Models.FirmwareRollout;

namespace callerio.biOnyx.Shared.Models.DTO.FirmwareRollout
{
    public class FwUpdateEntry
    {
        public DeviceSerialnumber Sn { get; set; }

        public Version CurrentVersion { get; set; }

        public Version DesiredVersion { get; set; }

        public string FirmwareUrl { get; set; }

        public DeviceUpdateMethod Method { get; set; }

        /// <summary>
        /// Every default here fails IsValid, which marks an entry that is not yet filled in.
        /// </summary>
        public FwUpdateEntry()
        {
            Sn = null;
            CurrentVersion = FwRolloutConstants.ZeroVersion;
            DesiredVersion = FwRolloutConstants.ZeroVersion;
            FirmwareUrl = string.Empty;
            Method = DeviceUpdateMethod.None;
        }

        public FwUpdateEntry(DeviceSerialnumber sn, Version curVer, Version desVer, string fwUrl, DeviceUpdateMethod method)
        {
            Sn = sn;
            CurrentVersion = curVer;
            DesiredVersion = desVer;
            FirmwareUrl = fwUrl;
            Method = method;
        }

        /// <summary>
        /// The null check comes first and &amp;&amp; short-circuits, so Sn.IsValid is never called
        /// on null. Version compares component by component, so current 1.2 against desired 1.10
        /// passes (2 &lt; 10). Equal versions fail the strict less-than.
        /// </summary>
        public bool IsValid()
        {
            return Sn != null && Sn.IsValid() && Sn.DeviceType.IsValidType() &&
                CurrentVersion != FwRolloutConstants.ZeroVersion &&
                DesiredVersion != FwRolloutConstants.ZeroVersion &&
                CurrentVersion < DesiredVersion &&
                !string.IsNullOrEmpty(FirmwareUrl) &&
                Method != DeviceUpdateMethod.None;
        }        

        /// <summary>
        /// Output looks like "{Sn=..., CurrentVersion=..., DesiredVersion=..., Method=...,
        /// FirmwareUrl=...}".
        /// </summary>
        public override string ToString()
        {
            return $"{{{nameof(Sn)}={Sn}, {nameof(CurrentVersion)}={CurrentVersion}, {nameof(DesiredVersion)}={DesiredVersion}, {nameof(Method)}={Method}, " +
                $"{nameof(FirmwareUrl)}={FirmwareUrl}}}";
        }
    }
}
