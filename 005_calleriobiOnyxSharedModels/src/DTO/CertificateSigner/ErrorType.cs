/*
 * Signing error kinds; NoError is 0, so the default means no error.
 */
namespace callerio.biOnyx.Shared.Models.DTO.CertificateSigner
{
    public enum ErrorType
    {
        NoError = 0,
        KeyVaultError = 1,
        GeneralError = 2,
        InvalidInput = 3,
    }
}
