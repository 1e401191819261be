/*
 * Each property returns its own name as text, giving settings keys that stay in step with the
 * property names.
 */
namespace callerio.biOnyx.Mobile.Core.UserSettings
{
    public static class UserSettingsConstants
    {
        public static string UserSkippedFirstSteps => nameof(UserSkippedFirstSteps);
        public static string UserCompletedFirstSteps => nameof(UserCompletedFirstSteps);
        public static string LastCompletedStep => nameof(LastCompletedStep);
    }
}
