/*
 * Checks or requests one permission; both calls return a Xamarin.Essentials PermissionStatus.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.Core.PlatformServices
{
    public interface IPermission
    {
        Task<PermissionStatus> CheckStatusAsync();
        Task<PermissionStatus> RequestAsync();
    }
}
