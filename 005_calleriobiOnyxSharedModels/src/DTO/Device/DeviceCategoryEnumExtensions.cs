using callerio.biOnyx.Shared.Device;

namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    public static class DeviceCategoryEnumExtensions
    {
        /// <summary>
        /// Whether devices of the type belong to the category.
        /// </summary>
        public static bool ContainsDeviceType(this DeviceCategoryEnum category, DeviceTypeEnum deviceType)
        {
            switch (category)
            {
                case DeviceCategoryEnum.Fingerprint:
                    return deviceType.IsFingerprint();
                case DeviceCategoryEnum.Controller:
                    return deviceType.IsController();
                case DeviceCategoryEnum.CombinationDevice:
                    return deviceType.IsCombiDevice();
                // The device overview's "All" chip: its other categories (actors, finger scanners)
                // are now the controller and fingerprint values, which get chips of their own.
                case DeviceCategoryEnum.Unknown:
                    return true;
                default:
                    return false;
            }
        }
    }
}
