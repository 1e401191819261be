/*
 * Interface that gives encryption code its static data, its extra KDF data and the device id.
 */
using callerio.biOnyx.Shared.Models.DTO.Encrypter;

namespace callerio.biOnyx.Shared.Models.Encryption
{
    public interface IEncryptionDataProvider
    {
        DataStaticDTO GetStaticData();

        string GetExtraKdfDataData();

        string GetDeviceId();
    }
}
