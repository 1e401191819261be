/*
 * Reports whether an integrity check is supported and runs one for a given nonce.
 */
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Integrity
{
    public interface IIntegrityService
    {
        bool HasIntegrityFeature();
        Task<string> DoIntegrityCheckAsync(string nonce);
    }
}
