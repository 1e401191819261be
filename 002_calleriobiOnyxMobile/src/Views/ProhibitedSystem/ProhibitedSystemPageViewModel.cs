/*
 * View model for a page that leaves the user three ways out: go back to system choice for
 * onboarding, sign out, or disconnect the device. The constructor wires each action to a command
 * through CreateCommand. OnNavigatedTo stores the device serial number passed in by the caller,
 * and the disconnect command later uses it to forget that device.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using SetOnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication;
using callerio.biOnyx.Mobile.Core.Localization;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.ProhibitedSystem
{
   public class ProhibitedSystemPageViewModel : PageViewModel
   {
      private readonly IAuthenticationService authenticationService;
      private readonly ILogger<ProhibitedSystemPageViewModel> logger;
      private readonly IBaseServices baseServices;
      private string connectedDevice;

      /// <summary>
      /// Read from app state on every access, so it is true for any onboarding mode other than
      /// Bionyx20.
      /// </summary>
      public bool IsPlusMode => baseServices.appStateService.OnboardingMode != SetOnboardingMode.OnboardingMode.Bionyx20;

      public ProhibitedSystemPageViewModel(
         IAuthenticationService authenticationService,
         IBaseServices baseServices,
         ILogger<ProhibitedSystemPageViewModel> logger)
         : base(baseServices)
      {
         this.baseServices = baseServices ?? throw new ArgumentNullException(nameof(baseServices));
         this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
         this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

         SystemChoiceCommand = this.CreateCommand(async () => 
         {
            // The ForOnboardingFlow=true query parameter is passed on to SystemChoicePage.
            await NavigationService.NavigateAsync("SystemChoicePage?ForOnboardingFlow=true").ConfigureAwait(true);
         });

         LogOutCommand = this.CreateCommand(OnLogOutAsync);

         DisconnectCommand = this.CreateCommand(OnDisconnectAsync);
      }

      public ICommand SystemChoiceCommand { get; }

      public ICommand LogOutCommand { get; }

      public ICommand DisconnectCommand { get; }

      public override void OnNavigatedTo(INavigationParameters parameters)
      {
         base.OnNavigatedTo(parameters);

         // If no "Device" parameter is given, the earlier value is kept (null at first), and
         // disconnect then removes that value.
         if (parameters.TryGetValue("Device", out string serialNumber))
         {
            connectedDevice = serialNumber;
         }
      }

      private async Task OnLogOutAsync()
      {
         try
         {
            await authenticationService.SignOutAsync().ConfigureAwait(true);
         }
         catch (Exception e)
         {
            logger.LogError(e, "Failed to sign out user!");
         }

         // In Prism, the leading slash makes this an absolute route that resets the navigation
         // stack.
         await NavigationService.NavigateAsync("/UserWelcomePage").ConfigureAwait(true);
      }

      private async Task OnDisconnectAsync()
      {
         try
         {
            baseServices.KnownConnectedDevicesClient.RemoveDefaultDevice();
            baseServices.KnownConnectedDevicesClient.RemoveKnownConnectedDevice(connectedDevice);

            if (baseServices.appStateService.CurrentDeviceConnection != null)
            {
               // If DisconnectAsync throws, the connection reference is kept and the clearing and
               // navigation below are skipped.
               await baseServices.appStateService.CurrentDeviceConnection.DisconnectAsync().ConfigureAwait(true);
               baseServices.appStateService.CurrentDeviceConnection = null;
            }

            baseServices.appStateService.ClearSystemIdAndLocation();

            await NavigationService.NavigateAsync("/BionyxWelcomePage").ConfigureAwait(true);
         }
         catch (Exception e)
         {
            await baseServices.UserInteractionService.DisplayErrorAsync(Translations.LogOutErrorTitle, Translations.LogOutErrorMessage, e).ConfigureAwait(true);
         }
      }
   }
}
