/*
 * Static checks on fingerprint template, sensor, device, rotation, version and finger values, each
 * returning true only for an accepted set. Most methods compare against a fixed list of enum
 * members. The template version and finger identifier checks test numeric ranges instead, and the
 * image size check depends on the sensor type.
 */
using callerio.biOnyx.Shared.Easemate;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;

namespace callerio.biOnyx.Shared.Models.Easemate
{
    public static class EasemateHelper
    {
        /// <summary>
        /// Template versions whose numeric value is below this are rejected, so 44 passes and 43
        /// fails.
        /// </summary>
        private const int MinimumTemplateVersion = 44;

        public static bool IsValidTemplateType(TemplateType t)
        {
            return t == TemplateType.Easemate_20 ||
                   t == TemplateType.Easemate_30;
        }

        /// <summary>
        /// Narrower than IsValidTemplateType: of the two accepted template types, only Easemate_20
        /// may be stored in the cloud.
        /// </summary>
        public static bool IsCloudStorableTemplateType(TemplateType t)
        {
            return t == TemplateType.Easemate_20;
        }

        public static bool IsValidSensorType(SensorType t)
        {
            return t == SensorType.Uru4500 ||
                   t == SensorType.Synochip537 ||
                   t == SensorType.Cs1k;
        }

        public static bool IsValidDeviceType(DeviceType t)
        {
            return t == DeviceType.Ir ||
                   t == DeviceType.Uv ||
                   t == DeviceType.Th ||
                   t == DeviceType.Debug;
        }

        /// <summary>
        /// Accepts the eighteen members from Degree10 to Degree180 in steps of ten. Any other value
        /// returns false.
        /// </summary>
        public static bool IsValidImageFlipRotation(ImageFlipRotation r)
        {
            return r == ImageFlipRotation.Degree10 ||
                   r == ImageFlipRotation.Degree20 ||
                   r == ImageFlipRotation.Degree30 ||
                   r == ImageFlipRotation.Degree40 ||
                   r == ImageFlipRotation.Degree50 ||
                   r == ImageFlipRotation.Degree60 ||
                   r == ImageFlipRotation.Degree70 ||
                   r == ImageFlipRotation.Degree80 ||
                   r == ImageFlipRotation.Degree90 ||
                   r == ImageFlipRotation.Degree100 ||
                   r == ImageFlipRotation.Degree110 ||
                   r == ImageFlipRotation.Degree120 ||
                   r == ImageFlipRotation.Degree130 ||
                   r == ImageFlipRotation.Degree140 ||
                   r == ImageFlipRotation.Degree150 ||
                   r == ImageFlipRotation.Degree160 ||
                   r == ImageFlipRotation.Degree170 ||
                   r == ImageFlipRotation.Degree180;
        }

        public static bool IsValidTemplateVersion(TemplateVersion t)
        {
            return (int)t >= MinimumTemplateVersion;
        }

        public static bool IsValidFingerIdentifier(FingerIdentifier f)
        {
            // Accepts numeric values from -5 to -1 and from 1 to 5, plus UnknownEmDefault. For
            // example, 3 and -2 pass, 6 fails, and 0 fails unless it equals UnknownEmDefault.
            return ((int)f >= -5
                    && (int)f <= -1) ||
                   ((int)f >= 1
                    && (int)f <= 5) ||
                   f == FingerIdentifier.UnknownEmDefault;
        }

        /// <summary>
        /// Returns false for any sensor that IsValidSensorType rejects, then requires the exact
        /// pixel size for that sensor. Uru4500 needs 208 by 288, and Synochip537 and Cs1k need 192
        /// by 192. Order matters, so 288 by 208 on Uru4500 fails.
        /// </summary>
        public static bool IsValidImageDimension(int width, int height, SensorType t)
        {
            if (!IsValidSensorType(t))
            {
                return false;
            }

            switch (t)
            {
                case SensorType.Uru4500:
                    return width == 208 && height == 288;
                case SensorType.Synochip537:
                    return width == 192 && height == 192;
                case SensorType.Cs1k:
                    return width == 192 && height == 192;
                default:
                    return false;
            }
        }
    }
}
