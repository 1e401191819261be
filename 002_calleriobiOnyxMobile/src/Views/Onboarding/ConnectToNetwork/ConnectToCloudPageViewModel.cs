/*
 * Defines a view model for the cloud-connection onboarding page that adds nothing of its own and
 * takes all its behaviour from the shared network-connection base, which receives every injected
 * service through the constructor.
 */
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork
{
    /// <summary>
    /// Declares no members, so everything this view model exposes is inherited from
    /// ConnectToNetworkPageBaseViewModel, and any change there changes this page too.
    /// </summary>
    public class ConnectToCloudPageViewModel : ConnectToNetworkPageBaseViewModel
    {
        /// <summary>
        /// Passes all fourteen dependencies unchanged to the base constructor, but the base call
        /// takes logger before runtimePlatform, the reverse of this constructor's own parameter
        /// order, so keep that swap when adding or reordering parameters.
        /// </summary>
        public ConnectToCloudPageViewModel(SecureOnboardingService deviceOnboardingService, IServiceClientProvider<IDeviceServiceClient> deviceClientProvider, IServiceClientProvider<IUserServiceClient> userServceClientProvider, IServiceClientProvider<ISystemServiceClient> systemClientProvider, IServiceClientProvider<IFunctionServiceClient> functionClientProvider, IOnboardingWizard onboardingWizard, IUserInteractionService userInteraction, IBaseServices baseServices, IRuntimePlatform runtimePlatform, ILogger<ConnectToNetworkPageViewModel> logger, ISystemKeyHandlingService systemKeyHandlingService, IAppStateService appStateService, IBackupKeyHandlingService backupKeyHandlingService, IDeviceRulesServiceClient deviceRulesClient) : base(deviceOnboardingService, deviceClientProvider, userServceClientProvider, systemClientProvider, functionClientProvider, onboardingWizard, userInteraction, baseServices, logger, runtimePlatform, systemKeyHandlingService, appStateService, backupKeyHandlingService, deviceRulesClient)
        {
        }
    }
}
