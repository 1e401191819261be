using callerio.biOnyx.Shared.Models.Device;

namespace callerio.biOnyx.Mobile.Core.DeviceCommunication.Scan
{
    /// <summary>
    /// Unit type, line and variant of one device as carried in its advertisement.
    /// </summary>
    public class DeviceBleAdvData
    {
        /// <summary>
        /// Gets or sets DeviceUnitType.
        /// </summary>
        public DeviceUnitType UnitTyp { get; set; }

        /// <summary>
        /// Gets or sets DeviceLine 
        /// (fr, 0, 1, 2, 3, 4, ...).
        /// </summary>
        public DeviceLine Line { get; set; }

        /// <summary>
        /// Gets or sets DeviceVariant 
        /// callerioFaceFree, callerioFaceOne, ...).
        /// </summary>
        public DeviceVariant Variant { get; set; }
    }
}
