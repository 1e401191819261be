using callerio.biOnyx.Shared.Models.Device;

namespace callerio.biOnyx.Shared.Device
{
    /// <summary>
    /// What a version 2 BLE advertisement of a device tells: flags, API version, the primary and the
    /// secondary device and the serial number.
    /// </summary>
    public class BleAdvertisementV2ParsedProps
    {
        public DeviceOnboardingBleFlags Flags { get; set; }
        public int ApiVersion { get; set; }
        public BleAdvertisementV2DevProps PrimDev { get; set; }
        public BleAdvertisementV2DevProps SecDev { get; set; }
        public DeviceSerialnumber Serial { get; set; }
    }

    /// <summary>
    /// One device of a version 2 advertisement.
    /// </summary>
    public class BleAdvertisementV2DevProps
    {
        public DeviceUnitType UnitTyp { get; set; }
        public DeviceLine Line { get; set; }
        public DeviceVariant Variant { get; set; }
        public byte RawFlags { get; set; }
    }
}
