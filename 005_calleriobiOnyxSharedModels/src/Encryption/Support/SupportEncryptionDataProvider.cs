/*
 * Data provider with a fixed purpose and an empty device id, extra KDF data and feature data. Keys
 * derived through it therefore vary only with the purpose, master key, salt and timestamp.
 */
using callerio.biOnyx.Shared.Models.DTO.Encrypter;

namespace callerio.biOnyx.Shared.Models.Encryption.Support
{
    public class SupportEncryptionDataProvider : IEncryptionDataProvider
    {
        private readonly PurposeTypeEnum purposeType;

        public SupportEncryptionDataProvider(PurposeTypeEnum purposeType)
        {
            this.purposeType = purposeType;
        }

        public DataStaticDTO GetStaticData()
        {
            return new DataStaticDTO
            {
                PurposeType = purposeType,
                FeatureSpecificData = "",
            };
        }

        public string GetExtraKdfDataData()
        {
            return "";
        }

        public string GetDeviceId()
        {
            return "";
        }
    }
}
