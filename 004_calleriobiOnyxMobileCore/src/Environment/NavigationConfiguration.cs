/*
 * Holds one flag, AnimationDefault, as the navigation section of EnvironmentSettings.
 */
namespace callerio.biOnyx.Mobile.Core.Environment
{
    public class NavigationConfiguration
    {
        public bool AnimationDefault { get; set; }
    }
}
