/*
 * Bundles six shared services (navigation, connectivity, platform, app state, user interaction and
 * known connected devices) into one object, so page view models can take a single constructor
 * argument. Each value is set once in the constructor and exposed through a get-only property.
 */
using System;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using Shiny.Net;

namespace callerio.biOnyx.Mobile.Common.PageViewModels.Services
{
    public class BaseServices : IBaseServices
    {
        public INavigationServiceExt navigationServiceExt { get; }
        public IConnectivity connectivity { get; }
        public Shiny.IPlatform platform { get; }
        
        public IAppStateService appStateService { get; }
        public IUserInteractionService UserInteractionService { get; }
        public IKnownConnectedDevicesService KnownConnectedDevicesClient { get; }

        public BaseServices(
            INavigationServiceExt navigationServiceExt,
            IConnectivity connectivity,
            Shiny.IPlatform platform,
            IAppStateService appStateService,
            IUserInteractionService userInteractionService,
            IKnownConnectedDevicesService knownConnectedDevicesClient
        )
        {
            // Five of the six arguments are null-checked and fail fast with ArgumentNullException.
            // appStateService is assigned without a check, so a null passed in stays null.
            this.navigationServiceExt = navigationServiceExt ?? throw new ArgumentNullException(nameof(navigationServiceExt));
            this.connectivity = connectivity ?? throw new ArgumentNullException(nameof(connectivity));
            this.platform = platform ?? throw new ArgumentNullException(nameof(platform));
            UserInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            KnownConnectedDevicesClient = knownConnectedDevicesClient ?? throw new ArgumentNullException(nameof(knownConnectedDevicesClient));
            this.appStateService = appStateService;
        }
    }
}
