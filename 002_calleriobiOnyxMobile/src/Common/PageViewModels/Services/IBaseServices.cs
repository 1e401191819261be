using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using Shiny.Net;

namespace callerio.biOnyx.Mobile.Common.PageViewModels.Services
{
    /// <summary>
    /// The common services every screen gets through one constructor argument.
    /// </summary>
    public interface IBaseServices
    {
        INavigationServiceExt navigationServiceExt { get; }

        IConnectivity connectivity { get; }

        Shiny.IPlatform platform { get; }

        /// <summary>
        /// May be null.
        /// </summary>
        IAppStateService appStateService { get; }

        IUserInteractionService UserInteractionService { get; }

        IKnownConnectedDevicesService KnownConnectedDevicesClient { get; }
    }
}
