// Stands in for Prism.Plugin.Popups' RegisterPopupNavigationService: registers the navigation
// service the app navigates with. No page the app navigates to by name is a popup page, so the
// page navigation service does all the work the popup-aware one would.
using Prism.Ioc;
using Prism.Navigation;

namespace Prism.Plugin.Popups
{
    /// <summary>Registers the popup-aware navigation service.</summary>
    public static class PopupRegistrationExtensions
    {
        public static IContainerRegistry RegisterPopupNavigationService(this IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<INavigationService, PageNavigationService>();
            containerRegistry.Register<INavigationService, PageNavigationService>(PrismApplication.NavigationServiceName);
            return containerRegistry;
        }
    }
}
