/*
 * Tracks the first-steps walkthrough: completed, skipped and last completed step. Reads are
 * synchronous and writes are async.
 */
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.FirstSteps
{
    public interface IFirstStepsService
    {
        bool HasCompleted();
        bool HasSkipped();
        int LastCompletedStep();

        Task SetHasCompletedAsync(bool hasCompleted);
        Task SetSkippedAsync(bool hasSkipped);
        Task SetLastCompletedStepAsync(int step);
    }
}
