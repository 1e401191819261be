/*
 * Immutable outcome of application startup: the URL to navigate to, a result code that defaults to
 * Ok, and optional Prism navigation parameters, all fixed at construction.
 */
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.FormsServices.Startup
{
	public class ApplicationStartupResult
    {
        public ApplicationStartupResultEnum Result { get; }

        public string NavigationUrl { get; }

        public INavigationParameters NavigationParameters { get; }

        public ApplicationStartupResult(string navigationUrl, ApplicationStartupResultEnum result = ApplicationStartupResultEnum.Ok, INavigationParameters navigationParameters = default)
        {
            NavigationUrl = navigationUrl;
            Result = result;
            NavigationParameters = navigationParameters;
        }
    }
}
