/*
 * Fixed cache age limits; device firmware version entries may be fifteen seconds old.
 */
using System;

namespace callerio.biOnyx.Mobile.Core.Caching
{
    public static class CachingConstants
    {
        public static TimeSpan MaximumDeviceFirmwareVersionCacheEntryAge { get; } = TimeSpan.FromSeconds(15);
    }
}
