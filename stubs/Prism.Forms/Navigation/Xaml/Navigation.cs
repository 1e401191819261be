// Stands in for Prism.Forms' Prism.Navigation.Xaml.Navigation: the navigation service kept on each
// page the navigation service creates, for the XAML navigation extensions.
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Navigation.Xaml
{
    internal static class Navigation
    {
        public static readonly BindableProperty NavigationServiceProperty =
            BindableProperty.CreateAttached("NavigationService", typeof(INavigationService), typeof(Navigation), null);

        public static void SetNavigationService(Page page, INavigationService navigationService)
            => page.SetValue(NavigationServiceProperty, navigationService);

        /// <summary>The service of the page around the element; the application's service when no such page has one.</summary>
        public static INavigationService GetNavigationService(Element element)
        {
            for (var current = element; current != null; current = current.Parent)
            {
                if (current is Page page && page.GetValue(NavigationServiceProperty) is INavigationService navigationService)
                {
                    return navigationService;
                }
            }

            return ContainerLocator.Container.Resolve<INavigationService>(PrismApplication.NavigationServiceName);
        }
    }
}
