// Stands in for Prism.Forms' RegisterForNavigation: registers a page under a navigation name
// (its type name by default) together with its view model.
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Ioc
{
    /// <summary>Registers pages for navigation.</summary>
    public static class NavigationRegistrationExtensions
    {
        /// <summary>Registers the page under <paramref name="name"/> (default: its type name); its view model is built by the container.</summary>
        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null)
            where TView : Page
        {
            RegisterForNavigation<TView>(containerRegistry, name);
            ViewModelLocationProvider.Register(typeof(TView).ToString(), typeof(TViewModel));
        }

        /// <summary>Registers the page under <paramref name="name"/> (default: its type name).</summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null)
            where TView : Page
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                name = typeof(TView).Name;
            }

            containerRegistry.Register(typeof(object), typeof(TView), name);
            PageNavigationRegistry.Register(name, typeof(TView));
        }
    }
}
