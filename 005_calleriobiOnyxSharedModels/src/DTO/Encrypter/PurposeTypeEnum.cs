/*
 * Encryption purposes; related pairs sit side by side, e.g. Template 30 and Image 31, AccessLog 40
 * and BiometricLog 41.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Encrypter
{
    public enum PurposeTypeEnum
    {
        TempKey            = 10,
        ExecAction         = 20,
        Template           = 30,
        Image              = 31,
        AccessLog          = 40,
        BiometricLog       = 41,
        SharedDocument     = 50,
        PermanentKey       = 60
    }
}
