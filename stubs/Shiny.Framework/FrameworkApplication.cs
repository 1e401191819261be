// Stands in for Shiny.Framework's FrameworkApplication: the Prism application of a Shiny app. It
// uses the container the Shiny host built (FrameworkStartup), registers the app's types through the
// startup's ConfigureApp and navigates to the first page through its RunApp.
using Prism;
using Prism.DryIoc;
using Prism.Ioc;

namespace Shiny
{
    /// <summary>The application of a Shiny and Prism app.</summary>
    public abstract class FrameworkApplication : PrismApplication
    {
        /// <summary>
        /// Only called when the Shiny host wasn't started with a FrameworkStartup (which sets
        /// the container itself): a container of the application's own.
        /// </summary>
        protected override IContainerExtension CreateContainerExtension() => new DryIocContainerExtension();

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
            => FrameworkStartup.Current?.ConfigureApp(this, containerRegistry);

        protected override async void OnInitialized()
        {
            if (FrameworkStartup.Current != null)
            {
                await FrameworkStartup.Current.RunApp(NavigationService).ConfigureAwait(true);
            }
        }
    }
}
