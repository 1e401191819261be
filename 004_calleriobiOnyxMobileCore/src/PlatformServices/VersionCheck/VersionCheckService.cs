/*
 * Decides whether the running app meets the minimum version that the backend reports for its
 * platform.
 */
using callerio.biOnyx.Shared.Models.DTO.User;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.Core.PlatformServices.VersionCheck
{
    public class VersionCheckService : IVersionCheckService
    {
        private readonly IRuntimePlatform runtimePlatform;

        public VersionCheckService(IRuntimePlatform runtimePlatform)
        {
            this.runtimePlatform = runtimePlatform ?? throw new System.ArgumentNullException(nameof(runtimePlatform));
        }

        public bool IsVersionValid(OutdatedApiDTO outdatedApiDTO)
        {
            // Only an exact ordinal match with the Android platform name selects the Android
            // minimum; any other platform string uses the iOS minimum. For example, running 2.3.0
            // against a minimum of 2.4.0 gives false.
            System.Version minimumVersion = runtimePlatform.Platform.Equals(DevicePlatform.Android.ToString(), System.StringComparison.Ordinal) ? outdatedApiDTO.MinVersionAndroid : outdatedApiDTO.MinVersionIos;

            return runtimePlatform.Version >= minimumVersion;
        }
    }
}
