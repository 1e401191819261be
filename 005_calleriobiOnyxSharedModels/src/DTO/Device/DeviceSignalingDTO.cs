using callerio.biOnyx.Shared;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    /// <summary>
    /// The signaling (LED) settings of a device.
    /// </summary>
    [TypewriterEnabled]
    public class DeviceSignalingDTO
    {
        /// <summary>
        /// Brightness of the LEDs in standby, in percent (0-100).
        /// </summary>
        public uint StandbyBrightness { get; set; }

        /// <summary>
        /// Brightness of the LEDs while signaling, in percent (0-100).
        /// </summary>
        public uint Brightness { get; set; }
    }
}
