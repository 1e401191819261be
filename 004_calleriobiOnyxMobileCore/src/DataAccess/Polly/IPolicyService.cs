/*
 * Contract for running an async function under a wait-and-retry policy and returning its result.
 */
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.DataAccess.Polly
{
    public interface IPolicyService
    {
        Task<T> GetWaitAndRetryAsync<T>(Func<Task<T>> func);
    }
}
