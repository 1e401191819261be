/*
 * Supplies the purpose, device id and extra KDF strings that AesBlobEncrypter feeds into key
 * derivation and associated data. Each static factory fixes one purpose and sets the extra KDF and
 * feature-specific data to empty strings. Blobs made for different purposes therefore derive
 * different keys from the same master key, salt and time.
 */
using callerio.biOnyx.Shared.Models.DTO.Encrypter;

namespace callerio.biOnyx.Shared.Models.Encryption
{
    public class EncryptionDataProvider : IEncryptionDataProvider
    {
        private readonly string deviceId;
        private readonly string extraKdfDataData;
        private readonly string featureSpecificData;
        private readonly PurposeTypeEnum purpose;

        /// <summary>
        /// Leaves every field at its default: null strings and the enum's default value. DeriveKey
        /// interpolates null as empty text, but the associated-data JSON records null device and
        /// extra data as JSON null rather than "".
        /// </summary>
        public EncryptionDataProvider()
        {
        }

        private EncryptionDataProvider(string deviceId, PurposeTypeEnum purpose, string extraKdfDataData, string featureSpecificData)
        {
            this.deviceId = deviceId;
            this.purpose = purpose;
            this.extraKdfDataData = extraKdfDataData;
            this.featureSpecificData = featureSpecificData;
        }

        public static IEncryptionDataProvider CreateEncryptionData(string deviceID)
        {
            return new EncryptionDataProvider(deviceID, PurposeTypeEnum.ExecAction, "", "");
        }

        public static IEncryptionDataProvider CreateForSharedDocument(string deviceID)
        {
            return new EncryptionDataProvider(deviceID, PurposeTypeEnum.SharedDocument, "", "");
        }

        public static IEncryptionDataProvider CreateForAccessLog(string deviceID)
        {
            return new EncryptionDataProvider(deviceID, PurposeTypeEnum.AccessLog, "", "");
        }

        public static IEncryptionDataProvider CreateForBiometricLog(string deviceID)
        {
            return new EncryptionDataProvider(deviceID, PurposeTypeEnum.BiometricLog, "", "");
        }

        public static IEncryptionDataProvider CreateForTemplate(string deviceID)
        {
            return new EncryptionDataProvider(deviceID, PurposeTypeEnum.Template, "", "");
        }

        public static IEncryptionDataProvider CreateForImage(string deviceID)
        {
            return new EncryptionDataProvider(deviceID, PurposeTypeEnum.Image, "", "");
        }

        /// <summary>
        /// Uses an empty device id, so keys derived for this purpose do not depend on any device.
        /// </summary>
        public static IEncryptionDataProvider CreateForThirdPartyKey()
        {
            return new EncryptionDataProvider(string.Empty, PurposeTypeEnum.PermanentKey, "", "");
        }

        /// <summary>
        /// Builds a new DTO on each call from the stored purpose and feature data.
        /// </summary>
        public DataStaticDTO GetStaticData()
        {
            return new DataStaticDTO
            {
                PurposeType = purpose,
                FeatureSpecificData = featureSpecificData
            };
        }

        public string GetExtraKdfDataData()
        {
            return extraKdfDataData;
        }

        public string GetDeviceId()
        {
            return deviceId;
        }
    }
}
