/*
 * No member is 0, so default(DataKeyType) names none; PlainTextOnlyForTesting equals AES (10).
 */
namespace callerio.biOnyx.Shared.Models.DTO.BlobEncryption
{
    public enum DataKeyType
    {
        AES = 10,
        RSA = 20,
        PlainTextOnlyForTesting = AES,
    }
}
