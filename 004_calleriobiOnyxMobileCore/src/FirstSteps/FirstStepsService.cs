/*
 * Persists progress through the first-steps flow in IUserSettings: a completed flag, a skipped
 * flag and the last completed step number. Reads are synchronous and return a default whenever
 * TryLoadValue reports false. Writes pass straight through and return the task from SetValueAsync.
 */
using callerio.biOnyx.Mobile.Core.UserSettings;
using System;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.FirstSteps
{
    public class FirstStepsService : IFirstStepsService
    {
        private IUserSettings UserSettings { get; }

        public FirstStepsService(IUserSettings userSettings)
        {
            UserSettings = userSettings ?? throw new ArgumentNullException(nameof(userSettings));
        }

        /// <summary>
        /// Returns false when no stored value can be loaded, so "not completed" is the default
        /// state.
        /// </summary>
        public bool HasCompleted()
        {
            if (UserSettings.TryLoadValue(UserSettingsConstants.UserCompletedFirstSteps, out bool hasCompleted))
            {
                return hasCompleted;
            }

            return false;
        }

        public bool HasSkipped()
        {
            if (UserSettings.TryLoadValue(UserSettingsConstants.UserSkippedFirstSteps, out bool hasSkipped))
            {
                return hasSkipped;
            }

            return false;
        }

        /// <summary>
        /// Returns 1 rather than 0 when nothing is stored, so callers see the same value before any
        /// step is saved as after saving step 1.
        /// </summary>
        public int LastCompletedStep()
        {
            if (UserSettings.TryLoadValue(UserSettingsConstants.LastCompletedStep, out int step))
            {
                return step;
            }

            return 1;
        }

        public Task SetHasCompletedAsync(bool hasCompleted)
        {
            return UserSettings.SetValueAsync(UserSettingsConstants.UserCompletedFirstSteps, hasCompleted);
        }

        public Task SetSkippedAsync(bool hasSkipped)
        {
            return UserSettings.SetValueAsync(UserSettingsConstants.UserSkippedFirstSteps, hasSkipped);
        }

        public Task SetLastCompletedStepAsync(int step)
        {
            return UserSettings.SetValueAsync(UserSettingsConstants.LastCompletedStep, step);
        }
    }
}
