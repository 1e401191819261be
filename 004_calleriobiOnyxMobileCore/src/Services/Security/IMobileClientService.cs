/*
 * Declares mobile client registration per user and integrity checks per system Guid and device id:
 * creating a nonce, interpreting an encrypted integrity token, reading the stored integrity state,
 * and ignoring an unknown integrity state.
 */
using callerio.biOnyx.Shared.Models.DTO.MobileClient;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Security
{
    public interface IMobileClientService
    {
        Task<bool> CreateOrUpdateMobileClientAsync(CreateMobileClientDTO createMobileClient);
        Task<IEnumerable<CreateMobileClientDTO>> GetMobileClientForUserAsync(Guid userId);
        Task<CreateNonceForMobileClientDTO> CreateNonceForMobileClientAsync(Guid systemId, string deviceId);
        Task<IntegrityResultDTO> GetIntegrityStateForMobileClientAsync(Guid systemId, string deviceId);
        Task<IntegrityResultDTO> InterpretIntegrityTokenAsync(Guid systemId, string deviceId, EncryptedIntegrityTokenDTO encryptedToken);
        /// <summary>
        /// Returns an int rather than the IntegrityResultDTO the other integrity calls return.
        /// </summary>
        Task<int> IgnoreUnkownIntegrityStateForMobileClientAsync(Guid systemId, string deviceId);
    }

}
