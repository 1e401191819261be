/*
 * Gives callers the Prism dependency container and the application-level navigation service.
 */
using Prism.Ioc;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.FormsServices.GlobalApplication
{
    public interface IGlobalApplicationProvider
    {
        IContainerProvider GetContainer();
        INavigationService GetNavigationServiceFromApplication();
    }
}
