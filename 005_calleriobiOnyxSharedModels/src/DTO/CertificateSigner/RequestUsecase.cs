/*
 * Signing request purposes; ProduceDevice is 0 and so the default.
 */
namespace callerio.biOnyx.Shared.Models.DTO.CertificateSigner
{
    public enum RequestUsecase
    {
        ProduceDevice = 0,

        IssueCombiDeviceDynamicCert = 1,

        RenewCombiDeviceDynamicCert = 2
    }
}
