/*
 * Shared retry settings: number of retries and the wait between attempts.
 */
using System;

namespace callerio.biOnyx.Mobile.Core.DataAccess.Polly
{
    public static class PollyConstants
    {
        public const int RetryCount = 3;
        public static readonly TimeSpan SleepDuration = TimeSpan.FromSeconds(1);
    }
}
