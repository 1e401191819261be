using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Common.Wizard
{
    /// <summary>
    /// Where a wizard step leads: the navigation path and the parameters to pass. A path of "../"
    /// means going back.
    /// </summary>
    public class WizardNavigationResult
    {
        /// <summary>
        /// Without parameters an empty set is created, so callers can add to it.
        /// </summary>
        public WizardNavigationResult(string navigationUrl, INavigationParameters parameters = null)
        {
            this.NavigationUrl = navigationUrl;
            this.Parameters = parameters ?? new NavigationParameters();
        }

        public string NavigationUrl { get; }

        public INavigationParameters Parameters { get; }
    }
}
