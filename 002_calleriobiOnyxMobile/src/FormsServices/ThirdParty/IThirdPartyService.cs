/*
 * Declares two separate third-party helpers: building an encrypted RSA key pair as a
 * ThirdPartyKeyDto, and opening the privacy statement.
 */
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Models.DTO.System;

namespace callerio.biOnyx.Mobile.FormsServices.ThirdParty
{
    /// <summary>
    /// Helpers for third-party integrations.
    /// </summary>
    public interface IThirdPartyService
    {
        Task<ThirdPartyKeyDto> GenerateAndEncryptRsaKeyPairAsync();

        Task OpenDataPrivacyStatementAsync();
    }
}
