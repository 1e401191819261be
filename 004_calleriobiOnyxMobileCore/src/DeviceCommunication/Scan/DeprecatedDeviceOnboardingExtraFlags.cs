using System;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    /// <summary>
    /// The xLine device kind sits in bits 0 and 1 of the ushort, the other flags in bits 12 to 15.
    /// </summary>
    [Flags]
    public enum DeprecatedDeviceOnboardingExtraFlags : ushort
    {
        None = 0, //Bit 0 - 12 not set 
        IS_DEVICE_CORE = 1 << 0, // Bit 1 == 1
        IS_DEVICE_CONTROLLER = 1 << 1, // Bit 2 == 1
        HasCloudConsumingSlineDevice = 1 << 12, // Bit 13 == 1   
        EthernetOnbordingCapable = 1 << 13, // Bit 14 == 1
        HasCloudConsumingDevice = 1 << 14, // Bit 15 == 1
        /// <summary>
        /// 1 &lt;&lt; 15 is 32768, the top bit of the ushort.
        /// </summary>
        Default = 1 << 15 // Bit 16 == 1
    }
}
