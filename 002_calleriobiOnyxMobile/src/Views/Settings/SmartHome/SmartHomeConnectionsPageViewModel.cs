/*
 * Drives a settings page that shows and switches the current system's smart-home (third-party)
 * integration and its notification API, lists the external integrations behind the function
 * webhooks, and opens related pages. InitializeAsync loads the integration state, the
 * webhook-based integration list, the user's role, whether the notification API is allowed and its
 * status. OnNavigatedTo then reloads on request, prepares the shared key pair and opens the
 * IsCommandReady gate. The two toggle handlers do nothing while that gate is closed, close it
 * while they run, and share the cached thirdPartyKey so both features use one key pair. Leaving or
 * destroying the page closes the gate again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.NotificationApi;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.ThirdParty;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.ThirdParty;
using callerio.biOnyx.Mobile.Views.ThirdParty.ExternalHttpCalls;
using callerio.biOnyx.Mobile.Views.ThirdParty.NotificationApi;
using callerio.biOnyx.Mobile.Views.ThirdParty.SystemMapping;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.DTO.System;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Models.Extensions;
using callerio.biOnyx.Shared.Models.Device;
using Prism.Navigation;
using Xamarin.Forms;
using FirmwareAppApiVersion = callerio.biOnyx.Shared.Constants.FirmwareAppApiVersion;

namespace callerio.biOnyx.Mobile.Views.Settings.SmartHome
{
    public class SmartHomeConnectionsPageViewModel : PageViewModel, IInitializeAsync
    {
        /// <summary>
        /// Gate for both toggle handlers: false until OnNavigatedTo has a key ready, false while a
        /// toggle is running, and false after navigating away or Destroy.
        /// </summary>
        private bool IsCommandReady;

        private bool isSmartHomeConnectionActivated;
        private bool isNotificationApiAllowed;
        private bool isNotificationApiActivated;
        private bool shouldShowLabel;
        private bool isSystemAdmin;
        private UserRole userRole;
        /// <summary>
        /// Key pair shared by both features: generated locally when neither is active, otherwise
        /// fetched from the server, and reused by whichever toggle enables a feature.
        /// </summary>
        private ThirdPartyKeyDto thirdPartyKey;
        /// <summary>
        /// Set only by CheckNotificationApiStatusAsync, which returns early unless the notification
        /// API is allowed.
        /// </summary>
        private NotificationApiStatusDto notificationApiStatus;

        public string SystemId { get; set; }

        public bool IsSmartHomeConnectionActivated
        {
            get => this.isSmartHomeConnectionActivated;
            set => this.SetProperty(ref this.isSmartHomeConnectionActivated, value);
        }

        public bool IsNotificationApiAllowed
        {
            get => this.isNotificationApiAllowed;
            set => this.SetProperty(ref this.isNotificationApiAllowed, value);
        }

        public bool IsNotificationApiActivated
        {
            get => this.isNotificationApiActivated;
            set => this.SetProperty(ref this.isNotificationApiActivated, value);
        }

        public bool IsSystemAdmin
        {
            get => this.isSystemAdmin;
            set => this.SetProperty(ref this.isSystemAdmin, value);
        }

        public UserRole UserRole
        {
            get => this.userRole;
            set => this.SetProperty(ref this.userRole, value);
        }

        public bool ShouldShowLabel
        {
            get => this.shouldShowLabel;
            set => this.SetProperty(ref this.shouldShowLabel, value);
        }

        /// <summary>
        /// Filled by LoadSmarthomeConnectionsAsync; it has no change notification of its own.
        /// </summary>
        public List<InternalFunctionWebhookSummaryDTO> FunctionWebhooks { get; set; }

        /// <summary>
        /// Has no setter notification, so LoadSmarthomeConnectionsAsync raises PropertyChanged for
        /// it by hand after replacing the list.
        /// </summary>
        public List<ThirdPartyClientDTO> ExternalIntegrations { get; set; }


        /// <summary>
        /// Each of these reads the provider's ServiceClient on every access instead of caching a
        /// client.
        /// </summary>
        private IUserServiceClient UserClient => this.userClientProvider.ServiceClient;

        private ISystemServiceClient SystemClient => this.systemClientProvider.ServiceClient;

        private INotificationHookServiceClient NotificationHookServiceClient => this.notificationHookServiceClientProvider.ServiceClient;

        private IDeviceServiceClient DeviceClient => this.deviceClientProvider.ServiceClient;

        private readonly IAppStateService appStateService;
        private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
        private readonly IDeviceRulesServiceClient deviceRulesServiceClient;
        private readonly IFunctionWebhookServiceClient functionWebhookServiceClient;
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly IServiceClientProvider<INotificationHookServiceClient> notificationHookServiceClientProvider;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IThirdPartyService thirdPartyService;

        public ICommandAdapter ToggleSmartHomeConnectionsCommand { get; }

        public ICommandAdapter ToggleNotificationApiCommand { get; }

        /// <summary>
        /// Expression-bodied, so each read of this and the three commands below builds a new
        /// command.
        /// </summary>
        public ICommandAdapter EditNotificationHookCommand => LoadingCommand(this.OnEditNotificationHookAsync);

        public ICommandAdapter ExportSystemMappingCommand => LoadingCommand(this.OnExportSystemMappingAsync);

        public ICommand SelectExternalIntegrationCommand => this.CreateCommand<ThirdPartyClientDTO>(this.OnSelectExternalIntegrationAsync);

        public ICommand BackCommand => this.LoadingCommand(this.BackAsync);


        /// <summary>
        /// Every dependency is null-checked. The two toggle commands are built once here, unlike
        /// the navigation commands.
        /// </summary>
        public SmartHomeConnectionsPageViewModel(IBaseServices baseServices,
            IAppStateService appStateService,
            IUserInteractionService userInteractionService,
            IFunctionWebhookServiceClient functionWebhookServiceClient,
            IDeviceRulesServiceClient deviceRulesServiceClient,
            IServiceClientProvider<ISystemServiceClient> systemClientProvider,
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IServiceClientProvider<INotificationHookServiceClient> notificationHookServiceClientProvider,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            ThirdPartyService thirdPartyService)
            : base(baseServices)
        {
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
            this.functionWebhookServiceClient = functionWebhookServiceClient ?? throw new ArgumentNullException(nameof(functionWebhookServiceClient));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceRulesServiceClient = deviceRulesServiceClient ?? throw new ArgumentNullException(nameof(deviceRulesServiceClient));
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.notificationHookServiceClientProvider = notificationHookServiceClientProvider ?? throw new ArgumentNullException(nameof(notificationHookServiceClientProvider));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.thirdPartyService = thirdPartyService ?? throw new ArgumentNullException(nameof(thirdPartyService));

            this.ToggleSmartHomeConnectionsCommand = this.CreateCommand<ToggledEventArgs>(this.OnToggleSmartHomeConnectionsAsync);
            this.ToggleNotificationApiCommand = this.CreateCommand<ToggledEventArgs>(this.OnToggleNotificationApiAsync);
        }

        /// <summary>
        /// value.Value is the switch's new state: true enables the integration, false asks before
        /// disabling it.
        /// </summary>
        private async Task OnToggleSmartHomeConnectionsAsync(ToggledEventArgs value)
        {
            if (!this.IsCommandReady)
            {
                return;
            }

            try
            {
                this.IsCommandReady = false;
                // Needs a current system id. Value on an empty nullable throws before any server
                // call, and the finally block still reopens the gate.
                var systemIdGuid = this.appStateService.GetCurrentSystemId().Value;

                if (value.Value)
                {
                    // A new key is made only when the notification API is off and none is cached.
                    // Otherwise the key already in use is sent, so both features keep the same
                    // pair.
                    if (!this.IsNotificationApiActivated && this.thirdPartyKey == null)
                    {
                        this.thirdPartyKey = await this.thirdPartyService.GenerateAndEncryptRsaKeyPairAsync().ConfigureAwait(true);
                    }

                    await SystemClient.EnabledThirdPartyIntegrationAsync(systemIdGuid, this.thirdPartyKey).ConfigureAwait(true);
                }
                else
                {
                    // Disabling needs confirmation. Enabling goes straight to the server.
                    var deactivateConfirmed = await this.userInteractionService
                        .DisplayDialogAsync(
                            Translations.DeactivateSmarthomeQuestionTitle,
                            Translations.DeactivateSmarthomeQuestionMessage,
                            Translations.Deactivate,
                            Translations.Cancel)
                        .ConfigureAwait(true);

                    // On cancel the property is forced back to true while IsCommandReady is still
                    // false. The toggled event this can raise from the bound switch is then
                    // dropped instead of running the handler again.
                    if (deactivateConfirmed)
                    {
                        await this.SystemClient.DisableThirdPartyIntegrationAsync(systemIdGuid).ConfigureAwait(true);
                    }
                    else
                    {
                        // Activate switch back
                        this.IsSmartHomeConnectionActivated = true;
                    }
                }
            }
            finally
            {
                // Runs on success, cancel and exception alike. It reopens the gate, then starts a
                // background refresh of the device-rules shared document whose errors the empty
                // handler swallows.
                this.IsCommandReady = true;

                this.deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().SafeFireAndForget(ex =>
                {
                });
            }
        }

        /// <summary>
        /// Mirrors OnToggleSmartHomeConnectionsAsync, except that enabling first needs a stored
        /// data-privacy confirmation, and disabling also touches the notification hook client.
        /// </summary>
        private async Task OnToggleNotificationApiAsync(ToggledEventArgs value)
        {
            if (!this.IsCommandReady)
            {
                return;
            }

            try
            {
                this.IsCommandReady = false;

                var systemIdGuid = this.appStateService.GetCurrentSystemId().Value;

                if (value.Value)
                {
                    // With no confirmation date, it only navigates to the confirmation page and
                    // returns. Nothing is enabled, but the finally block still reopens the gate.
                    if (!this.notificationApiStatus.DataPrivacyStatementConfirmationDate.HasValue)
                    {
                        await NavigationService
                            .NavigateAsync(nameof(NotificationApiDataPrivacyStatementConfirmationPage))
                            .ConfigureAwait(true);

                        return;
                    }

                    // Same sharing rule as the smart-home toggle: a key is generated only if the
                    // other feature is off and none is cached.
                    if (!this.IsSmartHomeConnectionActivated && this.thirdPartyKey == null)
                    {
                        this.thirdPartyKey = await this.thirdPartyService.GenerateAndEncryptRsaKeyPairAsync().ConfigureAwait(true);
                    }

                    // The cached key travels inside the DTO. UserConfirmedDataPrivacyStatement is
                    // sent as false.
                    var enableNotificationApiDto =
                        new EnableNotificationApiDto
                        {
                            KeyPairDto = this.thirdPartyKey,
                            UserConfirmedDataPrivacyStatement = false
                        };

                    await this.SystemClient.EnableNotificationApiAsync(systemIdGuid, enableNotificationApiDto).ConfigureAwait(true);
                    // Refreshes the device-rules document in the background after enabling.
                    // Failures are ignored.
                    this.deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().SafeFireAndForget(_ =>
                    {
                    });
                }
                else
                {
                    var deactivateConfirmed = await this.userInteractionService
                        .DisplayDialogAsync(
                            Translations.DeactivateNotificationApiQuestionTitle,
                            Translations.DeactivateNotificationQuestionMessage,
                            Translations.Deactivate,
                            Translations.Cancel)
                        .ConfigureAwait(true);

                    // On confirm the API is disabled on the server, the hook client's
                    // encrypted-hook cache is invalidated, and then the rules refresh starts. On
                    // cancel the switch is forced back on while the gate is closed.
                    if (deactivateConfirmed)
                    {
                        await this.SystemClient.DisableNotificationApiAsync(systemIdGuid).ConfigureAwait(true);
                        this.NotificationHookServiceClient.InvalidateEncryptedNotificationHooksCache();

                        this.deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().SafeFireAndForget(_ =>
                        {
                        });
                    }
                    else
                    {
                        // Activate switch back
                        this.IsNotificationApiActivated = true;
                    }
                }
            }
            finally
            {
                // Reopens the gate on every path, including the early return to the privacy page.
                this.IsCommandReady = true;
            }
        }

        /// <summary>
        /// Passes the selected client's ClientName to ExternalHttpCallsPage under the
        /// "IntegrationName" key.
        /// </summary>
        private async Task OnSelectExternalIntegrationAsync(ThirdPartyClientDTO thirdPartyClient)
        {
            var navigationParameters = new NavigationParameters
            {
                { "IntegrationName", thirdPartyClient.ClientName }
            };

            await NavigationService.NavigateAsync(nameof(ExternalHttpCallsPage), navigationParameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Opens NotificationDetailPage with a fixed integration name under the same
        /// "IntegrationName" key used for external integrations.
        /// </summary>
        private async Task OnEditNotificationHookAsync()
        {
            var navigationParameters = new NavigationParameters
            {
                { "IntegrationName", "callerio bionyx" }
            };

            await NavigationService.NavigateAsync(nameof(NotificationDetailPage), navigationParameters).ConfigureAwait(true);
        }

        private async Task OnExportSystemMappingAsync()
        {
            await NavigationService.NavigateAsync(nameof(ExportSystemMappingPage)).ConfigureAwait(true);
        }

        /// <summary>
        /// Navigates forward to SettingsPage by name rather than popping the navigation stack.
        /// </summary>
        private async Task BackAsync()
        {
            await NavigationService.NavigateAsync(nameof(SettingsPage)).ConfigureAwait(true);
        }

        /// <summary>
        /// The order matters. IsSmartHomeConnectionActivated is set before loading connections
        /// because ShouldShowLabel reads it. IsSystemAdmin is set before the allowance check, which
        /// requires it. The allowance is set before the status check, which skips when it is false.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // Stored as a string and announced by hand because SystemId is a plain auto-property.
            this.SystemId = this.appStateService.GetCurrentSystemId().ToString();
            this.RaisePropertyChanged(nameof(this.SystemId));

            var isEnabled = await this.SystemClient
                .IsThirdPartyIntegrationEnabledAsync(this.appStateService.GetCurrentSystemId().Value)
                .ConfigureAwait(true);

            this.IsSmartHomeConnectionActivated = isEnabled;
            await this.LoadSmarthomeConnectionsAsync().ConfigureAwait(true);

            var currentUser = await this.UserClient
                .GetCurrentUserAsync(false)
                .ConfigureAwait(true);

            // Takes the role from the user's entry whose SystemId matches the current system.
            this.UserRole = currentUser.SystemRoles.FirstOrDefault(x => x.SystemId == this.appStateService.CurrentSystemId).UserRole;

            // Admin only when a non-empty system id is selected and the role is
            // SystemAdministrator.
            this.IsSystemAdmin = this.appStateService.CurrentSystemId.GetValueOrDefault() != Guid.Empty
                && this.UserRole == UserRole.SystemAdministrator;

            await this.CheckIsNotificationApiAllowedAsync().ConfigureAwait(true);
            await this.CheckNotificationApiStatusAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// async void, so exceptions here are not returned to a caller. IsCommandReady becomes true
        /// only at the end, after the optional reloads and the key lookup have finished.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Reloads the integration list only when the navigation parameters carry ForceReload
            // set to true.
            if (parameters != null
                && parameters.TryGetValue("ForceReload", out bool forceReload) 
                && forceReload)
            {
                await LoadSmarthomeConnectionsAsync().ConfigureAwait(true);
            }

            // Re-reads the notification API status only when ForceCheckNotificationApiActivation
            // is true. CheckNotificationApiStatusAsync still skips if the API is not allowed.
            if (parameters != null
                && parameters.TryGetValue(
                    key: "ForceCheckNotificationApiActivation",
                    value: out bool forceCheckNotificationApiActivation)
                && forceCheckNotificationApiActivation)
            {
                await this.CheckNotificationApiStatusAsync().ConfigureAwait(true);
            }

            // With both features off, a fresh local key is generated for whichever gets enabled
            // first. If either is on, the server's stored key is fetched so enabling the other one
            // reuses it.
            if (!this.IsSmartHomeConnectionActivated && !this.IsNotificationApiActivated)
            {
                this.thirdPartyKey = await this.thirdPartyService.GenerateAndEncryptRsaKeyPairAsync().ConfigureAwait(true);
            }
            else
            {
                this.thirdPartyKey = await this.SystemClient.GetThirdPartyKeyAsync(this.appStateService.GetCurrentSystemId().Value)
                    .ConfigureAwait(true);
            }

            this.IsCommandReady = true;
        }

        /// <summary>
        /// Closes the gate so toggle events raised while the page is not shown are ignored.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            this.IsCommandReady = false;
        }

        /// <summary>
        /// Closes the gate after base cleanup so late toggle events do nothing.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            this.IsCommandReady = false;
        }

        /// <summary>
        /// Builds ExternalIntegrations from the webhooks. It keeps the external ones, takes their
        /// distinct ThirdPartyClientId values, and maps each to the matching client of the current
        /// system. For example, webhooks A and B on client 1 and C on client 2 give two entries.
        /// SingleOrDefault puts null in the list for an id with no client and throws if two clients
        /// share an id.
        /// </summary>
        private async Task LoadSmarthomeConnectionsAsync()
        {
            var functionWebhooks = await this.functionWebhookServiceClient.EnumerateFunctionWebhookAsync().ConfigureAwait(true);
            this.FunctionWebhooks = functionWebhooks.ToList();

            var thirdPartyClients = await this.systemClientProvider.ServiceClient
                .GetThirdPartyClientsAsync(this.appStateService.CurrentSystemId.Value)
                .ConfigureAwait(true);

            this.ExternalIntegrations = FunctionWebhooks
                .WhereExternalFunctionWebhooks()
                .Select(functionWebhook => functionWebhook.ThirdPartyClientId)
                .Distinct()
                .Select(externalThirdPartyClientId => thirdPartyClients
                    .SingleOrDefault(thirdPartyClient => thirdPartyClient.ClientId == externalThirdPartyClientId))
                .ToList();

            this.RaisePropertyChanged(nameof(this.ExternalIntegrations));
            // The label shows only when at least one integration exists and the smart-home
            // connection is on. Every other case hides it.
            if (this.ExternalIntegrations.Any() && this.IsSmartHomeConnectionActivated)
            {
                this.ShouldShowLabel = true;
            }
            else
            {
                this.ShouldShowLabel = false;
            }
        }

        /// <summary>
        /// Allowed only for a system admin when at least one device reports a firmware app API
        /// version that DeviceVersionHelper accepts for the notification API. Device versions are
        /// fetched even for non-admins, but &amp;&amp; skips the Any check for them.
        /// </summary>
        private async Task CheckIsNotificationApiAllowedAsync()
        {
            var deviceDtoVersion = await this.DeviceClient
                .GetDeviceVersionsAsync(refresh: false)
                .ConfigureAwait(true);

            this.IsNotificationApiAllowed = this.IsSystemAdmin &&
                deviceDtoVersion.Any(
                    d => DeviceVersionHelper.SupportsNotificationApi((FirmwareAppApiVersion)d.Value.FirmwareAppApiVersion));
        }

        /// <summary>
        /// When not allowed, it returns without a call, leaving notificationApiStatus and
        /// IsNotificationApiActivated as they were.
        /// </summary>
        private async Task CheckNotificationApiStatusAsync()
        {
            if (!this.IsNotificationApiAllowed)
            {
                return;
            }

            this.notificationApiStatus = await this.SystemClient
                .GetNotificationApiStatusAsync(this.appStateService.GetCurrentSystemId().Value)
                .ConfigureAwait(true);

            this.IsNotificationApiActivated = this.notificationApiStatus.IsEnabled;
        }
    }
}
