/*
 * Gives callers the running Prism application's dependency container and navigation service,
 * looking up the current App instance again on every call.
 */
using System;
using Prism;
using Prism.Ioc;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.FormsServices.GlobalApplication
{
    /// <summary>
    /// Provides a way to request global application services.
    /// </summary>
    public class GlobalApplicationProvider : IGlobalApplicationProvider
    {
        private App GetCurrentApplication()
        {
            // Both public methods go through this check, so a call made before the App instance
            // exists throws instead of returning null.
            if (PrismApplication.Current is App app)
            {
                return app;
            }

            throw new ArgumentNullException($"{nameof(App)}.{nameof(App.Current)} seems to not be initialized yet.");
        }

        /// <inheritdoc/>
        public IContainerProvider GetContainer()
        {
            return GetCurrentApplication().Container;
        }

        /// <inheritdoc/>
        public INavigationService GetNavigationServiceFromApplication()
        {
            return GetCurrentApplication().GetNavigationService();
        }
    }
}
