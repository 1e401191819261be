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
                default:
                    return false;
            }
        }
    }
}
