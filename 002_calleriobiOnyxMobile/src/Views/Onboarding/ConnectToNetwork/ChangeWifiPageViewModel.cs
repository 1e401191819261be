/*
 * Supplies the view model for the change-WiFi page by reusing the connect-to-network base view
 * model as it is. The constructor takes the onboarding service, the device, user, system and
 * function client providers, the wizard, and the interaction, platform, key handling, app state
 * and device rules dependencies from the container. It forwards every one of them to the base,
 * which holds all behaviour, and adds no members of its own.
 */
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Onboarding;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using Microsoft.Extensions.Logging;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;

namespace callerio.biOnyx.Mobile.Views.Onboarding.ConnectToNetwork
{
    public class ChangeWifiPageViewModel : ConnectToNetworkPageBaseViewModel
    {
        /// <summary>
        /// The base call passes logger ahead of runtimePlatform, an order different from this
        /// parameter list. Any change to the base constructor must keep these positional arguments
        /// matched by type.
        /// </summary>
        public ChangeWifiPageViewModel(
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
            IDeviceRulesServiceClient deviceRulesClient
            ) : base(deviceOnboardingService, deviceClientProvider,
            userServceClientProvider, systemClientProvider, functionClientProvider,
            onboardingWizard, userInteraction, baseServices, logger,
            runtimePlatform, systemKeyHandlingService, appStateService,
            backupKeyHandlingService, deviceRulesClient)
        {
        }
    }
}
