/*
 * Before use, a page calls InitializeAsync with an optional summary. Without a stored id, a
 * default webhook is built. With one, the encrypted webhook and the current system's third-party
 * key are fetched and the definition is decrypted. The name, location and symbol are copied into
 * bindable properties that write back to Webhook. The authentication fields go through
 * SetAuthentication, which can switch the webhook's authentication method type. The device, header
 * and body pages receive the Webhook object or their own parameters, and their results are read
 * back in OnNavigatedTo. OnSaveAsync validates the name, creates or updates the webhook, and goes
 * back with ForceReload. Derived view models can override HandleInitializeAsync and OnSaveAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Common.Validation;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.ThirdParty;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.Extensions;
using Prism.Navigation;
using HttpMethod = callerio.biOnyx.Shared.Models.DTO.ThirdParty.HttpMethod;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.ThirdPartyBase
{
    /// <summary>
    /// Shared part of the pages that edit a function webhook (an HTTP call the app or a third party
    /// runs as a function): loads and decrypts the webhook, takes back what the device, header and
    /// body pages return, tests and saves it.
    /// </summary>
    public class WebhookDetailBaseViewModel : PageViewModel, IInitializeAsync
    {
        /// <summary>
        /// Protected so that derived page view models can call the same clients; the constructor
        /// requires each of them to be non-null.
        /// </summary>
        protected readonly IFunctionWebhookServiceClient functionWebhookServiceClient;
        protected readonly IFunctionServiceClient functionServiceClient;
        protected readonly ISystemServiceClient systemServiceClient;
        protected readonly IAppStateService appStateService;
        protected readonly IUserInteractionService userInteractionService;
        protected readonly IDeviceServiceClient deviceServiceClient;
        protected readonly IDeviceRulesServiceClient deviceRulesServiceClient;
        protected readonly IStatusCodeAlertService statusCodeAlertService;

        /// <summary>
        /// Null until HandleInitializeAsync has run; while it is null, OnNavigatedTo ignores
        /// returned values and the write-through setters only change their own fields.
        /// </summary>
        private InternalFunctionWebhookDTO webhook;
        private string functionName;
        private string locationName;
        private FunctionWebhookSymbol symbol;
        private string deviceName;
        private string functionNameValidationErrorText;
        private bool isFunctionNameInvalid;
        /// <summary>
        /// True when the initializing summary had no FunctionWebhookId; OnSaveAsync uses it to
        /// choose between create and update.
        /// </summary>
        private bool isNewWebhook;
        private string expiresAtDisplayText;

        public WebhookDetailBaseViewModel(
            IBaseServices baseServices,
            IFunctionWebhookServiceClient functionWebhookServiceClient,
            IFunctionServiceClient functionServiceClient,
            ISystemServiceClient systemServiceClient,
            IAppStateService appStateService,
            IUserInteractionService userInteractionService,
            IDeviceServiceClient deviceServiceClient,
            IDeviceRulesServiceClient deviceRulesServiceClient,
            IStatusCodeAlertService statusCodeAlertService)
            : base(baseServices)
        {
            this.functionWebhookServiceClient = functionWebhookServiceClient ?? throw new ArgumentNullException(nameof(functionWebhookServiceClient));
            this.functionServiceClient = functionServiceClient ?? throw new ArgumentNullException(nameof(functionServiceClient));
            this.systemServiceClient = systemServiceClient ?? throw new ArgumentNullException(nameof(systemServiceClient));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.deviceServiceClient = deviceServiceClient ?? throw new ArgumentNullException(nameof(deviceServiceClient));
            this.deviceRulesServiceClient = deviceRulesServiceClient ?? throw new ArgumentNullException(nameof(deviceRulesServiceClient));
            this.statusCodeAlertService = statusCodeAlertService ?? throw new ArgumentNullException(nameof(statusCodeAlertService));
        }

        /// <summary>
        /// Replacing the webhook raises a change only for this property; the properties derived
        /// from it are raised separately at the end of HandleInitializeAsync.
        /// </summary>
        public InternalFunctionWebhookDTO Webhook
        {
            get => webhook;
            set => SetProperty(ref webhook, value);
        }

        /// <summary>
        /// Written through to the webhook; any edit clears the invalid flag.
        /// </summary>
        public string FunctionName
        {
            get => functionName;
            set
            {
                // The invalid flag is cleared on every set, including the copy in
                // HandleInitializeAsync, so a freshly loaded page starts without a name error.
                SetProperty(ref functionName, value);
                if (Webhook != null)
                {
                    Webhook.FunctionName = value;
                }

                IsFunctionNameInvalid = false;
            }
        }

        public string LocationName
        {
            get => locationName;
            set
            {
                // Same write-through as FunctionName: before a webhook exists, only the bindable
                // field changes.
                SetProperty(ref locationName, value);
                if (Webhook != null)
                {
                    Webhook.LocationName = value;
                }
            }
        }

        public FunctionWebhookSymbol Symbol
        {
            get => symbol;
            set
            {
                SetProperty(ref symbol, value);
                if (Webhook != null)
                {
                    Webhook.Symbol = value;
                }
            }
        }

        /// <summary>
        /// Name of the device that runs the webhook (Webhook.ActorDeviceId).
        /// </summary>
        public string DeviceName
        {
            // Set from the device list in LoadDeviceNameAsync, or directly from the device
            // returned by the selection page in OnNavigatedTo.
            get => deviceName;
            set => SetProperty(ref deviceName, value);
        }

        public string FunctionNameValidationErrorText
        {
            get => functionNameValidationErrorText;
            set => SetProperty(ref functionNameValidationErrorText, value);
        }

        /// <summary>
        /// Set by OnSaveAsync when the name fails validation, and cleared by any edit of
        /// FunctionName.
        /// </summary>
        public bool IsFunctionNameInvalid
        {
            get => isFunctionNameInvalid;
            set => SetProperty(ref isFunctionNameInvalid, value);
        }

        public bool IsNewWebhook
        {
            get => isNewWebhook;
            set => SetProperty(ref isNewWebhook, value);
        }

        public string ExpiresAtDisplayText
        {
            get => expiresAtDisplayText;
            set => SetProperty(ref expiresAtDisplayText, value);
        }

        /// <summary>
        /// The additional HTTP headers of the webhook, for the header list.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> AdditionalHeaders =>
            Webhook?.Definition?.AdditionalHttpHeaders?.ToList() ?? new List<KeyValuePair<string, string>>();

        /// <summary>
        /// The authentication fields of the page: a typed access token makes the webhook's
        /// authentication an issued access token, a refresh token, token endpoint, scope or
        /// authorization address an issued refresh token.
        /// </summary>
        public string AccessToken
        {
            // Returns null whenever the authentication is of another method type, so the field
            // shows empty instead of throwing.
            get => (Webhook?.Definition?.Authentication as OAuth2IssuedAccessTokenAuthenticationMethodDTO)?.AccessToken;
            set => SetAuthentication<OAuth2IssuedAccessTokenAuthenticationMethodDTO>(value, a => a.AccessToken = value);
        }

        public string RefreshToken
        {
            get => RefreshTokenAuthentication?.RefreshToken;
            // These four setters share the refresh-token method type. For example, typing a scope
            // while the webhook holds an access-token method replaces that method with a new
            // refresh-token method that keeps ExpiresIn, after which AccessToken reads null.
            set => SetAuthentication<OAuth2IssuedRefreshTokenAuthenticationMethodDTO>(value, a => a.RefreshToken = value);
        }

        public string TokenEndpoint
        {
            get => RefreshTokenAuthentication?.TokenEndpoint;
            set => SetAuthentication<OAuth2IssuedRefreshTokenAuthenticationMethodDTO>(value, a => a.TokenEndpoint = value);
        }

        public string Scope
        {
            get => RefreshTokenAuthentication?.Scope;
            set => SetAuthentication<OAuth2IssuedRefreshTokenAuthenticationMethodDTO>(value, a => a.Scope = value);
        }

        public string AuthorizationEndpoint
        {
            get => RefreshTokenAuthentication?.AuthorizationEndpoint;
            set => SetAuthentication<OAuth2IssuedRefreshTokenAuthenticationMethodDTO>(value, a => a.AuthorizationEndpoint = value);
        }

        public int? ExpiresIn
        {
            // Read from whichever authentication method is current, so it stays visible across a
            // method switch done by SetAuthentication.
            get => Webhook?.Definition?.Authentication?.ExpiresIn;
            set
            {
                // Without an authentication object the value is dropped. A new webhook always has
                // one, of the base type with no authentication.
                if (Webhook?.Definition?.Authentication != null)
                {
                    Webhook.Definition.Authentication.ExpiresIn = value;
                }
            }
        }

        /// <summary>
        /// Shared by the four refresh-token getters; it is null unless the current method has
        /// exactly that type or a subtype of it.
        /// </summary>
        private OAuth2IssuedRefreshTokenAuthenticationMethodDTO RefreshTokenAuthentication =>
            Webhook?.Definition?.Authentication as OAuth2IssuedRefreshTokenAuthenticationMethodDTO;

        public ICommand EditDeviceCommand => LoadingCommand(OnEditDeviceAsync);

        public ICommand TestCommand => LoadingCommand(OnTestAsync);

        public ICommand SaveCommand => LoadingCommand(OnSaveAsync);

        /// <summary>
        /// Passes a default pair, whose key and value are null, so the header page is opened with
        /// nothing to change.
        /// </summary>
        public ICommand AddAdditionalHeaderCommand => this.CreateCommand(() => OnChangeAdditionalHeaderAsync(default));

        public ICommand ChangeAdditionalHeaderCommand => this.CreateCommand<KeyValuePair<string, string>>(OnChangeAdditionalHeaderAsync);

        public ICommand RemoveAdditionalHeaderCommand => this.CreateCommand<KeyValuePair<string, string>>(OnRemoveAdditionalHeader);

        public ICommand EditBodyCommand => LoadingCommand(OnEditBodyAsync);

        /// <summary>
        /// A missing summary parameter leaves summary null, which HandleInitializeAsync treats as a
        /// new webhook. Any failure is shown as a data access error, and the page keeps whatever
        /// state was set before the failure.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            parameters.TryGetValue("InternalFunctionWebhookSummaryDTOObject", out InternalFunctionWebhookSummaryDTO summary);

            try
            {
                await HandleInitializeAsync(summary).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, ex).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// A summary with an id loads the stored webhook; without one a new webhook is built.
        /// </summary>
        protected virtual async Task HandleInitializeAsync(InternalFunctionWebhookSummaryDTO summary)
        {
            // Both a null summary and a summary without an id lead to a new webhook.
            IsNewWebhook = summary?.FunctionWebhookId == null;
            if (IsNewWebhook)
            {
                Webhook = DefaultWebhook();
            }
            else
            {
                // The three awaits depend on each other in order: the encrypted webhook, then the
                // current system's key, then the decryption that needs both. If no current system
                // is set, .Value throws, and InitializeAsync reports that as a data access error.
                var encryptedWebhook = await functionWebhookServiceClient.GetEncryptedFunctionWebhookAsync(summary.FunctionWebhookId.Value).ConfigureAwait(true);
                var thirdPartyKey = await systemServiceClient.GetThirdPartyKeyAsync(appStateService.GetCurrentSystemId().Value).ConfigureAwait(true);
                var definition = await functionWebhookServiceClient.DecryptFunctionWebhookDefinitionAsync(encryptedWebhook, thirdPartyKey).ConfigureAwait(true);
                // Combines the summary's fields with the decrypted definition into the editable
                // webhook.
                Webhook = summary.ToInternalFunctionWebhookDTO(definition);
            }

            // Assigning through the setters writes the same values back into Webhook and clears
            // the name error flag.
            FunctionName = Webhook.FunctionName;
            LocationName = Webhook.LocationName;
            Symbol = Webhook.Symbol;
            ExpiresAtDisplayText = SetExpiresAtDisplayTextFromExpiresAt();
            // These properties have no fields of their own and read the new webhook directly, so
            // bindings only refresh when they are raised by hand.
            RaisePropertyChanged(nameof(AdditionalHeaders));
            foreach (var name in new[] { nameof(AccessToken), nameof(RefreshToken), nameof(TokenEndpoint), nameof(Scope), nameof(AuthorizationEndpoint), nameof(ExpiresIn) })
            {
                RaisePropertyChanged(name);
            }

            // Comes last because it reads ActorDeviceId from the webhook that was just set.
            await LoadDeviceNameAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Writes a typed authentication value; the webhook's authentication becomes the method
        /// the value belongs to (keeping its expiry). An empty value changes no method.
        /// </summary>
        private void SetAuthentication<T>(string value, Action<T> set)
            where T : AuthenticationMethodDTO, new()
        {
            // Two cases return without effect: a webhook without a definition, and an empty value
            // for a method type that is not current. For example, clearing the refresh token field
            // on an access-token webhook does not switch the method. An empty value for the
            // current type still reaches the setter and clears that field.
            if (Webhook?.Definition == null || (string.IsNullOrEmpty(value) && Webhook.Definition.Authentication is not T))
            {
                return;
            }

            // For example, on a new webhook whose authentication is the base type with no
            // authentication, typing an access token creates an access-token method with ExpiresIn
            // copied (here null), installs it, and then writes the token into it.
            if (Webhook.Definition.Authentication is not T method)
            {
                method = new T { ExpiresIn = Webhook.Definition.Authentication?.ExpiresIn };
                Webhook.Definition.Authentication = method;
            }

            set(method);
        }

        /// <summary>
        /// Takes back what the device, header and body pages return.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The base handling runs first, even when nothing is taken back.
            base.OnNavigatedTo(parameters);

            // Results that arrive before initialization are ignored, since there is no webhook to
            // put them in.
            if (Webhook == null)
            {
                return;
            }

            // The selection page's result arrives under this key as a full device, so the name is
            // shown without reloading the device list.
            if (parameters.TryGetValue("ActorDeviceId", out DeviceOverviewDTO device) && device != null)
            {
                Webhook.ActorDeviceId = device.Id;
                DeviceName = device.Name;
            }

            if (parameters.TryGetValue("AdditionalHeader", out KeyValuePair<string, string> additionalHeader))
            {
                // A webhook loaded without headers gets an empty dictionary before the first
                // returned header is stored.
                Webhook.Definition.AdditionalHttpHeaders ??= new Dictionary<string, string>();
                // An edited header replaces the pair it was opened with.
                if (parameters.TryGetValue("UnchangedHeader", out KeyValuePair<string, string> unchangedHeader))
                {
                    // Removing the old key first lets a renamed header replace its old entry. For
                    // example, opening X-A: 1 and returning X-B: 2 leaves only X-B: 2.
                    Webhook.Definition.AdditionalHttpHeaders.Remove(unchangedHeader.Key);
                }

                // The indexer adds a new key or overwrites an existing one, so returning a key
                // that already exists replaces its value instead of throwing.
                Webhook.Definition.AdditionalHttpHeaders[additionalHeader.Key] = additionalHeader.Value;
                RaisePropertyChanged(nameof(AdditionalHeaders));
            }

            if (parameters.TryGetValue("BodyDto", out BodyDTO body))
            {
                // The returned body replaces the whole previous body.
                Webhook.Definition.Body = body;
            }
        }

        private async Task LoadDeviceNameAsync()
        {
            // Without a device id, no server call is made and the name is cleared.
            if (string.IsNullOrEmpty(Webhook.ActorDeviceId))
            {
                DeviceName = null;
                return;
            }

            // Fetches the whole device overview of the current system and matches it by id; an id
            // that is not found leaves the name null.
            var devices = await deviceServiceClient.GetDeviceOverviewForCurrentSystemAsync().ConfigureAwait(true);
            DeviceName = devices.FirstOrDefault(d => d.Id == Webhook.ActorDeviceId)?.Name;
        }

        /// <summary>
        /// The choice comes back through OnNavigatedTo under the ActorDeviceId key.
        /// </summary>
        private async Task OnEditDeviceAsync() =>
            await NavigationService.NavigateAsync("WebhookSelectDevicePage").ConfigureAwait(true);

        /// <summary>
        /// Hands over the webhook object itself and the pair being edited; the page's result is
        /// read in OnNavigatedTo under AdditionalHeader and UnchangedHeader.
        /// </summary>
        private async Task OnChangeAdditionalHeaderAsync(KeyValuePair<string, string> header)
        {
            var parameters = new NavigationParameters
            {
                { "InternalFunctionWebhookDTOObject", Webhook },
                { "InternalFunctionWebhookDTOChangeObject", header },
            };
            await NavigationService.NavigateAsync("RequestHeaderPage", parameters).ConfigureAwait(true);
        }

        private void OnRemoveAdditionalHeader(KeyValuePair<string, string> header)
        {
            // Remove returns false for an absent key, and the null checks yield null for a missing
            // dictionary; in both cases no change is raised.
            if (Webhook?.Definition?.AdditionalHttpHeaders?.Remove(header.Key) == true)
            {
                RaisePropertyChanged(nameof(AdditionalHeaders));
            }
        }

        private async Task OnEditBodyAsync()
        {
            var parameters = new NavigationParameters
            {
                { "InternalFunctionWebhookDTOObject", Webhook },
            };
            // The edited body is read back in OnNavigatedTo under the BodyDto key.
            await NavigationService.NavigateAsync("RequestBodyPage", parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Runs the webhook once as it stands; the user is told when the call fails.
        /// </summary>
        private async Task OnTestAsync()
        {
            // Runs the current, possibly unsaved, state of the webhook, including its definition
            // and device; nothing here reports a success.
            await statusCodeAlertService.TryExecuteAndShowAlertOnErrorAsync(async () =>
                await functionServiceClient.ExecuteFunctionWebhookAsync(
                    Webhook.ActorDeviceId,
                    Webhook.FunctionId,
                    Webhook.FunctionName,
                    Webhook.Definition).ConfigureAwait(true)).ConfigureAwait(true);
        }

        /// <summary>
        /// Steps in order: validate the name, create or update, invalidate the cache, start the
        /// device-rules update, go back. Any failure shows an error and stays on the page with the
        /// edits kept.
        /// </summary>
        protected virtual async Task OnSaveAsync()
        {
            // An invalid name stops the save before any call is made; the flag stays set until
            // FunctionName is edited again.
            if (!DisplayNameValidator.IsValid(FunctionName))
            {
                IsFunctionNameInvalid = true;
                FunctionNameValidationErrorText = Translations.NameNotValid;
                return;
            }

            try
            {
                if (IsNewWebhook)
                {
                    var created = await functionWebhookServiceClient.CreateFunctionWebhookAsync(Webhook).ConfigureAwait(true);
                    // The returned id is stored on the local webhook; a null result leaves the id
                    // null.
                    Webhook.FunctionWebhookId = created?.FunctionWebhookId;
                }
                else
                {
                    await functionWebhookServiceClient.UpdateFunctionWebhookAsync(Webhook).ConfigureAwait(true);
                }

                // Later loads read the saved state; the device rules follow without holding up
                // the page.
                functionWebhookServiceClient.InvalidateEncryptedFunctionWebhooksCache();
                deviceRulesServiceClient.UpdateDeviceRulesSharedDocumentForCurrentSystemAsync().SafeFireAndForget(ex => { });
            }
            catch (HttpRequestException ex)
            {
                // Caught before the general handler, so failed HTTP calls get the save-specific
                // message and every other error gets the data access message.
                await userInteractionService.DisplayErrorAsync(Translations.SaveFunctionErrorTitle, Translations.SaveFunctionErrorMessage, ex).ConfigureAwait(true);
                return;
            }
            catch (Exception ex)
            {
                await userInteractionService.DisplayErrorAsync(Translations.DataAccessErrorTitle, Translations.DataAccessErrorMessage, ex).ConfigureAwait(true);
                return;
            }

            // Reached only after a successful save; ForceReload is passed to the page being
            // returned to.
            await NavigationService.GoBackAsync(new NavigationParameters { { "ForceReload", true } }).ConfigureAwait(true);
        }

        /// <summary>
        /// A new webhook of the app's own integration: a POST without authentication, named after
        /// nothing yet.
        /// </summary>
        private static InternalFunctionWebhookDTO DefaultWebhook() => new InternalFunctionWebhookDTO
        {
            IntegrationName = "callerio bionyx",
            Definition = new FunctionWebhookDefinitionDTO
            {
                Method = HttpMethod.Post,
                SecurityLevel = CallSecurityLevel.None,
                AdditionalHttpHeaders = new Dictionary<string, string>(),
                Authentication = new AuthenticationMethodDTO
                {
                    ApiAuthenticationType = AuthenticationMethodType.None
                }
            }
        };

        /// <summary>
        /// Returns the text rather than setting it; the caller assigns it to ExpiresAtDisplayText.
        /// A webhook without an expiry gets null, so no expiry text is shown.
        /// </summary>
        protected string SetExpiresAtDisplayTextFromExpiresAt()
        {
            if (!Webhook.ExpiresAt.HasValue)
            {
                return null;
            }

            // The time is converted to the device's local time and always formatted with a fixed
            // pattern: two-digit day, month and year, then the 24-hour time with seconds. Only the
            // surrounding sentence comes from the translation.
            return string.Format(Translations.ActiveUntil, Webhook.ExpiresAt.Value.ToLocalTime().ToString("dd.MM.yy - HH:mm:ss"));
        }
    }
}
