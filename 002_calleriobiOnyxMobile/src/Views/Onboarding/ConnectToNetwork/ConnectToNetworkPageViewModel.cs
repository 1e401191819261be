/*
 * Supplies the onboarding page's view model with its dependencies and adds no behaviour of its
 * own. All fourteen services are forwarded unchanged to ConnectToNetworkPageBaseViewModel, which
 * holds whatever network-connection logic the page uses. A maintainer changing how this page
 * behaves therefore works in the base class. This constructor only has to keep its parameter list
 * in step with the base constructor's.
 */
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork
{
    /// <summary>
    /// Concrete subclass for the page. It exists so the page has its own type, with its own logger
    /// category, while sharing the base implementation.
    /// </summary>
    public class ConnectToNetworkPageViewModel : ConnectToNetworkPageBaseViewModel
    {
        /// <summary>
        /// Passes every argument straight through. The logger goes to the base before
        /// runtimePlatform, the reverse of this parameter list, so adding or reordering a
        /// dependency means editing both lists.
        /// </summary>
        public ConnectToNetworkPageViewModel(
            DeviceOnboardingService deviceOnboardingService,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IServiceClientProvider<IUserServiceClient> userServceClientProvider,
            IServiceClientProvider<ISystemServiceClient> systemClientProvider,
            IServiceClientProvider<IFunctionServiceClient> functionClientProvider,
            IOnboardingWizard onboardingWizard,
            IUserInteractionService userInteraction,
            IBaseServices baseServices,
            IRuntimePlatform runtimePlatform,
            ILogger<ConnectToNetworkPageViewModel> logger,
            ISystemKeyHandlingService systemKeyHandlingService,
            IAppStateService appStateService,
            IBackupKeyHandlingService backupKeyHandlingService,
            IDeviceRulesServiceClient deviceRulesClient)
            : base(
                  deviceOnboardingService,
                  deviceClientProvider,
                  userServceClientProvider,
                  systemClientProvider,
                  functionClientProvider,
                  onboardingWizard,
                  userInteraction,
                  baseServices,
                  logger,
                  runtimePlatform,
                  systemKeyHandlingService,
                  appStateService,
                  backupKeyHandlingService,
                  deviceRulesClient)
        {
        }
    }
}
