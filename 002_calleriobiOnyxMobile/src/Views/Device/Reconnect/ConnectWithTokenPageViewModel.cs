/*
 * Handles the page that connects to a selected device using a connection token, then sends the
 * user on to the next page. On arrival, OnNavigatedTo reads the device and token from the
 * navigation parameters. In local mode with a connectable device, it hands off to
 * ConnectWithTokenAsync, which first checks for an existing admin token, then connects and routes
 * the user by role. Every other case, including connection errors, ends by disconnecting the
 * device and going back to the welcome page. ExitCommand leaves the onboarding wizard through
 * OnExitAsync.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Reconnect;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Shared.Models.DTO.User;
using Prism.Navigation;
using OnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode.OnboardingMode;

namespace callerio.biOnyx.Mobile.Views.Device.Reconnect
{
    public sealed class ConnectWithTokenPageViewModel : PageViewModel
    {
        private readonly IAppStateService appStateService;
        private readonly IOnboardingWizard onboardingWizard;
        private readonly IReconnectService reconnectService;
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        /// <summary>
        /// Resolved from the provider on every access rather than cached, so each call uses the
        /// provider's current client.
        /// </summary>
        private IStateSynchronizer StateSynchronizer => this.stateSynchronizerProvider.ServiceClient;

        public ICommand ExitCommand { get; set; }

        public ConnectWithTokenPageViewModel(IAppStateService appStateService, IBaseServices baseServices, IOnboardingWizard onboardingWizard, IReconnectService reconnectService, IUserInteractionService userInteractionService, IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider) : base(baseServices)
        {
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
            this.reconnectService = reconnectService ?? throw new ArgumentNullException(nameof(reconnectService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));

            // The command wraps OnExitAsync, so the exit logic runs only when the command is
            // executed.
            ExitCommand = this.CreateCommand(OnExitAsync);
        }

        /// <summary>
        /// Control never falls through to the welcome page after a successful connect attempt; the
        /// early returns below end the method instead.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            IDeviceConnection? deviceConnection = null;
            // With null parameters neither lookup runs, so the device and token stay null and the
            // method goes straight to the welcome page.
            parameters?.TryGetValue<IDeviceConnection>("SelectedDevice", out deviceConnection);

            string? connectionToken = null;
            parameters?.TryGetValue<string>("ConnectionToken", out connectionToken);
            
            // Outside local mode, or without a device, no connection is tried, and the method
            // disconnects any device and shows the welcome page.
            if (IsLocalMode && deviceConnection != null)
            {
                // Comparing with true treats both false and null as not connectable.
                if (deviceConnection.IsConnectable != true)
                {
                    // The device is passed under two keys along with the token, so the next page
                    // has what it needs to try the same connection again.
                    NavigationParameters parameter = new NavigationParameters {
                        { "DeviceConnection", deviceConnection },
                        { "EnterInvitation", true },
                        { "SelectedDevice", deviceConnection },
                        { "ConnectionToken", connectionToken }, 
                    };
                    await this.NavigationService.NavigateAsync("DeviceNotConnectablePage", parameter).ConfigureAwait(true);
                    return;
                }
                else
                {
                    try 
                    {
                        await ConnectWithTokenAsync(deviceConnection, connectionToken).ConfigureAwait(true);
                        // This return also covers the case where the reconnect service reports
                        // failure without throwing; no navigation happens then and the page stays
                        // open.
                        return;
                    }
                    catch(JsonRPCException e)
                    {
                        // JSON-RPC failures get the reconnect message and all other exceptions get
                        // the pairing message; after either, execution continues to the disconnect
                        // and the welcome page.
                        await this.userInteractionService.DisplayErrorAsync(Translations.PairDeviceTitle, Translations.ReconnectDeviceMessage, e).ConfigureAwait(true);
                    }
                    catch (Exception e)
                    {
                        await this.userInteractionService.DisplayErrorAsync(Translations.PairDeviceTitle, Translations.PairDeviceMessage, e).ConfigureAwait(true);
                    }
                }
            }

            if (deviceConnection != null) 
            {
                // The device is disconnected before leaving, so no connection is left open when
                // the welcome page is shown.
                await deviceConnection.DisconnectAsync().ConfigureAwait(true);
            }
            // The leading slash makes this an absolute Prism navigation, which replaces the
            // navigation stack instead of pushing onto it.
            await this.NavigationService.NavigateAsync("/BionyxWelcomePage").ConfigureAwait(true);
        }

        private async Task ConnectWithTokenAsync(IDeviceConnection deviceConnection, string? tokenStr)
        {
            // An existing admin token blocks the token connection entirely; the user sees an error
            // and onboarding is exited.
            if(await this.reconnectService.HasAdminTokenForDeviceAsync(deviceConnection).ConfigureAwait(true))
            {
                await this.userInteractionService.DisplayErrorAsync(Translations.PairDeviceTitle, Translations.PairDeviceAdminExistMessage).ConfigureAwait(true);
                WizardNavigationResult navigationResult = await this.onboardingWizard.ExitOnboardingAsync().ConfigureAwait(true);
                await this.NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
                return;
            }

            if (await this.reconnectService.ConnectWithTokenAsync(deviceConnection, tokenStr).ConfigureAwait(true))
            {
                var user = await StateSynchronizer.GetCurrentUserAsync().ConfigureAwait(true);
                // The role is read from the first element of the returned tuple. The biOnyx role
                // goes to the dashboard as a new root; any other role goes to the function
                // overview with IsActive set to true.
                if (user.Item1.Role == UserRole.biOnyx)
                {
                    await this.NavigationService.NavigateAsync("/DashboardMainPage").ConfigureAwait(true);
                }
                else
                {
                    NavigationParameters parameter = new NavigationParameters {
                        { "IsActive", true },
                    };
                    await this.NavigationService.NavigateAsync("FunctionOverviewPage", parameter).ConfigureAwait(true);
                }
            }
        }

        private async Task OnExitAsync()
        {
            // The wizard's exit is taken in the current mode, which chooses its implementation;
            // only then is the Mobile onboarding mode cleared. Any other mode stays as it is.
            var navigationResult = await this.onboardingWizard.ExitOnboardingAsync().ConfigureAwait(true);
            if (this.appStateService.OnboardingMode == OnboardingMode.Mobile)
            {
                this.appStateService.OnboardingMode = OnboardingMode.NotSpecified;
            }

            // This navigates with the result computed before the mode was cleared.
            await this.NavigationService.NavigateAsync(navigationResult).ConfigureAwait(true);
        }
    }
}
