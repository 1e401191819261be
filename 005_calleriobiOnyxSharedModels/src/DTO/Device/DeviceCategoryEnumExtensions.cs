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
                case DeviceCategoryEnum.FingerScanner:
                case DeviceCategoryEnum.Identification:
                case DeviceCategoryEnum.IdentificationDevice:
                case DeviceCategoryEnum.IdentMedium:
                    return deviceType.IsFingerprint();
                case DeviceCategoryEnum.Controller:
                case DeviceCategoryEnum.Actor:
                    return deviceType.IsController();
                case DeviceCategoryEnum.CombinationDevice:
                    return deviceType.IsCombiDevice();
                default:
                    return false;
            }
        }
    }
}
