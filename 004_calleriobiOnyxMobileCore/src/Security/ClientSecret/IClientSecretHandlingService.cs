/*
 * Declares asynchronous operations that return a CreateMobileClientDTO when a client secret is
 * loaded, created or handled at startup, plus byte-array encrypt and decrypt calls.
 */
using callerio.biOnyx.Shared.Models.DTO.MobileClient;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Security.ClientSecret
{
    public interface IClientSecretHandlingService
    {
        Task<CreateMobileClientDTO> LoadOrCreateClientSecretAsync();
        Task<byte[]> EncryptDataAsync(byte[] dataToEncrypt);
        Task<byte[]> DecryptDataAsync(byte[] dataToDecrypt);
        Task<CreateMobileClientDTO> ClientSecretStartupHandlingAsync();
    }
}
