/*
 * Runs an async function under a retry policy that catches every exception type. The function is
 * retried up to three times with a one-second wait between attempts, so it runs at most four
 * times. The exception from the last failure reaches the caller.
 */
using Polly;
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.DataAccess.Polly
{
    public class PolicyService : IPolicyService
    {
        public PolicyService()
        {
        }

        public async Task<T> GetWaitAndRetryAsync<T>(Func<Task<T>> func)
        {
            return await Policy
                  .Handle<Exception>()
                  .WaitAndRetryAsync(PollyConstants.RetryCount, GetSleepDuration)
                  .ExecuteAsync(func).ConfigureAwait(true);
        }

        /// <summary>
        /// The attempt number is ignored, so every wait lasts the same length instead of growing.
        /// </summary>
        private TimeSpan GetSleepDuration(int arg)
        {
            return PollyConstants.SleepDuration;
        }
    }
}
