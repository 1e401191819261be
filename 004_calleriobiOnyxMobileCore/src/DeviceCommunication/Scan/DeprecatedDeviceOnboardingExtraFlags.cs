using System;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    /// <summary>
    /// Flags use only bits 12 to 15 of the ushort; lower bits are left clear by every member.
    /// </summary>
    [Flags]
    public enum DeprecatedDeviceOnboardingExtraFlags : ushort
    {
        None = 0, //Bit 0 - 12 not set 
        HasCloudConsumingSlineDevice = 1 << 12, // Bit 13 == 1   
        EthernetOnbordingCapable = 1 << 13, // Bit 14 == 1
        HasCloudConsumingDevice = 1 << 14, // Bit 15 == 1
        /// <summary>
        /// 1 &lt;&lt; 15 is 32768, the top bit of the ushort.
        /// </summary>
        Default = 1 << 15 // Bit 16 == 1
    }
}
