/*
 * Decides whether a version counts as valid, given an OutdatedApiDTO.
 */
using callerio.biOnyx.Shared.Models.DTO.User;

namespace callerio.biOnyx.Mobile.Core.PlatformServices.VersionCheck
{
    public interface IVersionCheckService
    {
        bool IsVersionValid(OutdatedApiDTO outdatedApiDTO);
    }
}
