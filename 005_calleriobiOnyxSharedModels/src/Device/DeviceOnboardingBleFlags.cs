using System;

namespace callerio.biOnyx.Shared.Models.Device
{
    [Flags]
    public enum DeviceOnboardingBleFlags : ushort
    {
        None = 0,
        IsCloudConsumerDevice = 0x0400,
        /// <summary>
        /// Only the upper bits are used; CombiDeviceWithEthernet is the two top bits together,
        /// 0x4000 | 0x8000 = 0xC000.
        /// </summary>
        ChargeablePlusMode = 0x0800,
        BleUpdateRequired = 0x1000,
        BleUpdatePossible = 0x2000,
        EthernetOnbordingCapable = 0x4000, // Common for Controller and Combi Device
        HasCloudConsumingDevice  = 0x8000, // so far for Combi Dline
        /// <summary>
        /// Test this with (flags &amp; CombiDeviceWithEthernet) == CombiDeviceWithEthernet, because
        /// matching either bit alone gives true for HasFlag on a single bit.
        /// </summary>
        EthernetOnboardingCapable = EthernetOnbordingCapable,
        DLineCombiFingerprint = HasCloudConsumingDevice,
        CombiDeviceWithEthernet  = (EthernetOnbordingCapable | HasCloudConsumingDevice), // Dline part of combi is Ethernet co.na 
        /// <summary>
        /// The manufacturer data could not be read; never set together with other flags.
        /// </summary>
        MFGDATA_INVALID = 0xFFFF,
    }
}
