/*
 * Lets the user edit a notification webhook's call security level, request timeout and
 * authentication method, and can run an OAuth sign-in to get tokens for it. On initialization the
 * pickers are built first, then values are read from the loaded webhook definition, and the picker
 * is set to match its authentication. Picker and expiry changes arrive through
 * HandlePropertyChanged, which keeps the held access-token and refresh-token objects and the
 * webhook's ExpiresAt in line with the selection. Saving writes the chosen authentication object
 * and the timeout in milliseconds into the definition before the base save runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.Authentication.ThirdParty;
using callerio.biOnyx.Mobile.Core.Authentication.ThirdParty.Models;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.DeviceRules;
using callerio.biOnyx.Mobile.Core.Services.NotificationApi;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Shared.Helpers.HelperTypes;
using callerio.biOnyx.Shared.Models.DTO.NotificationAPI;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared;
using Shiny;
using Xamarin.Essentials;
using Prism.Events;

namespace callerio.biOnyx.Mobile.Views.ThirdParty.NotificationApi
{
    public class NotificationDetailPageViewModel : NotificationDetailBaseViewModel
    {
        private readonly IThirdPartyAuthenticationService thirdPartyAuthenticationService;

        /// <summary>
        /// Timeout, in seconds, used when the stored definition has no timeout.
        /// </summary>
        private const int DefaultTimeoutInSeconds = 6;

        private CallSecurityLevel selectedSecurityLevel;

        private double timeout;

        /// <summary>
        /// Each read gives a new empty object for its token type, so edits to one never reach
        /// another reset or another view model.
        /// </summary>
        private static OAuth2IssuedAccessTokenAuthenticationMethodDTO DefaultAccessTokenMethod => new OAuth2IssuedAccessTokenAuthenticationMethodDTO()
        {
            ApiAuthenticationType = AuthenticationMethodType.OAuth2AccessToken
        };

        private static OAuth2IssuedRefreshTokenAuthenticationMethodDTO DefaultRefreshTokenMethod => new OAuth2IssuedRefreshTokenAuthenticationMethodDTO()
        {
            ApiAuthenticationType = AuthenticationMethodType.OAuth2RefreshToken
        };

        private EnumTitle<AuthenticationMethodType> selectedAuthenticationMethodPickerValue;

        public ThirdPartyAuthenticationConfig ThirdPartyAuthenticationConfig { get; set; } = new ThirdPartyAuthenticationConfig();

        /// <summary>
        /// Nullable because a null value stands for the picker entry that starts OAuth setup rather
        /// than a stored token type.
        /// </summary>
        private AuthenticationMethodType? selectedAuthenticationMethod = AuthenticationMethodType.Unknown;

        /// <summary>
        /// Each field starts with its own fresh default object from the static getters, so resets
        /// never share an instance.
        /// </summary>
        private OAuth2IssuedAccessTokenAuthenticationMethodDTO accessTokenAuthentication = DefaultAccessTokenMethod;

        private OAuth2IssuedRefreshTokenAuthenticationMethodDTO refreshTokenAuthentication = DefaultRefreshTokenMethod;

        public NotificationDetailPageViewModel(IBaseServices baseServices, INotificationHookServiceClient notificationHookServiceClient, ISystemServiceClient systemServiceClient, IAppStateService appStateService, IThirdPartyAuthenticationService thirdPartyAuthenticationService, IDeviceRulesServiceClient deviceRulesServiceClient, IEventAggregator eventAggregator) : base(baseServices, notificationHookServiceClient, systemServiceClient, appStateService, deviceRulesServiceClient, eventAggregator)
        {
            this.thirdPartyAuthenticationService = thirdPartyAuthenticationService;
        }

        /// <summary>
        /// The base handler runs first, then the change is routed by property name; the security
        /// level is written straight into the definition so that IsCallSecurityLevelValid sees the
        /// picked value.
        /// </summary>
        protected override void HandlePropertyChanged(string propertyName)
        {
            base.HandlePropertyChanged(propertyName);
            if (propertyName.Equals(nameof(SelectedAuthenticationMethodPickerValue), StringComparison.Ordinal))
            {
                PostSelectedAuthenticationMethodFromPickerUpdated();
            }
            else if (propertyName.Equals(nameof(SelectedSecurityLevel), StringComparison.Ordinal))
            {
                Webhook.Definition.SecurityLevel = SelectedSecurityLevel;
            }
            else if (propertyName.Equals(nameof(ExpiresIn), StringComparison.Ordinal))
            {
                PostExpiresInUpdated();
            }
        }

        /// <summary>
        /// Only the two token types replace the definition's authentication object. For Unknown,
        /// and for the null OAuth-setup entry, the existing object is kept but marked Unknown and
        /// its expiry is cleared.
        /// </summary>
        protected override async Task OnSaveAsync()
        {
            switch (SelectedAuthenticationMethod)
            {
                case AuthenticationMethodType.OAuth2AccessToken:
                    Webhook.Definition.Authentication = AccessTokenAuthentication;
                    break;
                case AuthenticationMethodType.OAuth2RefreshToken:
                    Webhook.Definition.Authentication = RefreshTokenAuthentication;
                    break;
                default:
                    Webhook.Definition.Authentication.ApiAuthenticationType =
                        AuthenticationMethodType.Unknown;
                    Webhook.Definition.Authentication.ExpiresIn = null;
                    Webhook.ExpiresAt = null;
                    break;
            }

            // The cast drops any fraction of a millisecond; with the slider's 0.5 step, 7.5 s
            // gives 7500.
            Webhook.Definition.Timeout = (int)(Timeout * 1000); //Converting the timeout from seconds into miliseconds
            await base.OnSaveAsync();
        }

        public ICommand SetupOAuthCommand => LoadingCommand(OnSetupOAuthAsync);

        /// <summary>
        /// An invalid result leaves every value as it was. ExpiresIn is set before the token
        /// objects are built so they copy the computed seconds.
        /// </summary>
        private async Task OnSetupOAuthAsync()
        {
            // A TaskCanceledException from the authentication call is swallowed below, so the page
            // stays as it was.
            try
            {
                var authenticationResult = await thirdPartyAuthenticationService.AuthenticateAsync(ThirdPartyAuthenticationConfig);
                if (!thirdPartyAuthenticationService.WebAuthenticatorResultIsValid(authenticationResult))
                {
                    return;
                }

                if (authenticationResult.ExpiresIn is null)
                {
                    ExpiresIn = null;
                }
                else
                {
                    // The absolute expiry becomes seconds from now and is truncated, e.g. an
                    // expiry 3600.7 s ahead gives 3600.
                    ExpiresIn = (int)(authenticationResult.ExpiresIn.Value - DateTimeOffset.UtcNow).TotalSeconds;
                }

                // With both tokens the refresh-token method wins; with only an access token the
                // access-token method is used; with neither, no selection changes.
                if (!authenticationResult.AccessToken.IsEmpty() && !authenticationResult.RefreshToken.IsEmpty())
                {
                    RefreshTokenAuthentication = new OAuth2IssuedRefreshTokenAuthenticationMethodDTO()
                    {
                        RefreshToken = authenticationResult.RefreshToken,
                        ClientId = ThirdPartyAuthenticationConfig.ClientId,
                        ExpiresIn = ExpiresIn,
                        Scope = ThirdPartyAuthenticationConfig.Scope,
                        TokenEndpoint = ThirdPartyAuthenticationConfig.TokenUrl,
                        AuthorizationEndpoint = ThirdPartyAuthenticationConfig.AuthorizationUrl,
                        ApiAuthenticationType = AuthenticationMethodType.OAuth2RefreshToken
                    };
                    // Setting the picker runs PostSelectedAuthenticationMethodFromPickerUpdated
                    // through HandlePropertyChanged, which resets the access-token object to its
                    // default.
                    SelectedAuthenticationMethodPickerValue = AuthenticationMethods.Find(x => x.Enum == AuthenticationMethodType.OAuth2RefreshToken);
                }
                else if (!authenticationResult.AccessToken.IsEmpty())
                {
                    AccessTokenAuthentication = new OAuth2IssuedAccessTokenAuthenticationMethodDTO()
                    {
                        AccessToken = authenticationResult.AccessToken,
                        ClientId = ThirdPartyAuthenticationConfig.ClientId,
                        ExpiresIn = ExpiresIn,
                        ApiAuthenticationType = AuthenticationMethodType.OAuth2AccessToken
                    };
                    SelectedAuthenticationMethodPickerValue = AuthenticationMethods.Find(x => x.Enum == AuthenticationMethodType.OAuth2AccessToken);
                }
            }
            catch (TaskCanceledException)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Copies the picked entry's enum into SelectedAuthenticationMethod and clears the data of
        /// the type not chosen. Picking access token resets the refresh-token object and the
        /// reverse; Unknown clears the expiry; the null OAuth-setup entry keeps both objects.
        /// </summary>
        private void PostSelectedAuthenticationMethodFromPickerUpdated()
        {
            SelectedAuthenticationMethod = SelectedAuthenticationMethodPickerValue.Enum;
            switch (SelectedAuthenticationMethod)
            {
                case null:
                    break;
                case AuthenticationMethodType.OAuth2AccessToken:
                    RefreshTokenAuthentication = DefaultRefreshTokenMethod;
                    break;
                case AuthenticationMethodType.OAuth2RefreshToken:
                    AccessTokenAuthentication = DefaultAccessTokenMethod;
                    break;
                case AuthenticationMethodType.Unknown:
                    Webhook.ExpiresAt = null;
                    ExpiresIn = null;
                    break;
                // Reached by any other enum value, which resets both token objects.
                default:
                    RefreshTokenAuthentication = DefaultRefreshTokenMethod;
                    AccessTokenAuthentication = DefaultAccessTokenMethod;
                    break;
            }

            RaisePropertyChanged(nameof(SelectedAuthenticationMethod));
        }

        /// <summary>
        /// Puts the new expiry onto the authentication object of the current method, if it has one,
        /// and recomputes the webhook's ExpiresAt and its display text.
        /// </summary>
        private void PostExpiresInUpdated()
        {
            var currentAuthenticationMethod = GetCurrentAuthenticationMethod();
            if (currentAuthenticationMethod != null)
            {
                currentAuthenticationMethod.ExpiresIn = ExpiresIn;
            }

            // Update the ExpiresAtDisplayText based on the new resulted ExpiresAt DateTimeOffset
            if (ExpiresIn is null)
            {
                Webhook.ExpiresAt = null;
                ExpiresAtDisplayText = null;
            }
            else
            {
                // ExpiresAt is the shared IsExpiredCompareValue moved forward by the seconds, e.g.
                // ExpiresIn 3600 gives one hour after that value.
                Webhook.ExpiresAt =
                    SharedConstants.ThirdParty.IsExpiredCompareValue.AddSeconds(ExpiresIn.Value);

                ExpiresAtDisplayText = SetExpiresAtDisplayTextFromExpiresAt();
            }
        }

        /// <summary>
        /// Gives the held object for the two token types and null for Unknown, the OAuth-setup
        /// entry or any other value, so callers must check for null.
        /// </summary>
        private AuthenticationMethodDTO GetCurrentAuthenticationMethod()
        {
            if (SelectedAuthenticationMethod != null)
            {
                switch (SelectedAuthenticationMethod)
                {
                    case AuthenticationMethodType.OAuth2AccessToken:
                        return AccessTokenAuthentication;
                    case AuthenticationMethodType.OAuth2RefreshToken:
                        return RefreshTokenAuthentication;
                }
            }

            return null;
        }

        /// <summary>
        /// A security-level failure returns at once with a translated message; otherwise the base
        /// class decides.
        /// </summary>
        protected override Task<ValidationResponse> AdditionalValidationsAsync()
        {
            if (!IsCallSecurityLevelValid())
            {
                return Task.FromResult(new ValidationResponse() { Successful = false, Information = Translations.HttpAndTlsWithCACheckNotAllowed });
            }

            return base.AdditionalValidationsAsync();
        }

        /// <summary>
        /// A webhook without a URL passes this check. Otherwise the check fails only when the URL
        /// starts with "http:" (case ignored) and the security level is TlsWithCACheck.
        /// </summary>
        private bool IsCallSecurityLevelValid()
        {
            // The null-conditional chain also lets a missing webhook or definition pass.
            if (string.IsNullOrEmpty(Webhook?.Definition?.Url))
            {
                return true;
            }

            var urlIsHttp = Webhook.Definition.Url.StartsWith("http:", true, CultureInfo.CurrentCulture);

            if (urlIsHttp && Webhook.Definition.SecurityLevel == CallSecurityLevel.TlsWithCACheck)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// SetupPickers must come before SetupValuesBasedOnAuthenticationMethod because
        /// SetupAuthenticationMethod searches AuthenticationMethods, which SetupPickers assigns.
        /// </summary>
        protected override async Task HandleInitializeAsync(NotificationHookSummaryDto notificationHookSummaryDTO, string integratorName)
        {
            await base.HandleInitializeAsync(notificationHookSummaryDTO, integratorName);
            SetupPickers();
            SetupGeneralValues();
            SetupValuesBasedOnAuthenticationMethod();
        }

        /// <summary>
        /// Re-runs the picker handler on navigation so SelectedAuthenticationMethod and the token
        /// objects match the current picker entry.
        /// </summary>
        protected override void HandleOnNavigatedTo(Prism.Navigation.INavigationParameters parameters)
        {
            base.HandleOnNavigatedTo(parameters);
            PostSelectedAuthenticationMethodFromPickerUpdated();
        }

        /// <summary>
        /// Setting SelectedSecurityLevel goes through HandlePropertyChanged, which writes the same
        /// value back into the definition.
        /// </summary>
        private void SetupGeneralValues()
        {
            SelectedSecurityLevel = Webhook.Definition.SecurityLevel;
            SetupTimeout(Webhook.Definition?.Timeout);
        }

        /// <summary>
        /// Keeps the loaded authentication object in the matching field, so saving writes it back
        /// unchanged if that type stays selected.
        /// </summary>
        private void SetupValuesBasedOnAuthenticationMethod()
        {
            switch (Webhook.Definition.Authentication)
            {
                case OAuth2IssuedRefreshTokenAuthenticationMethodDTO refreshTokenAuthentication:
                    RefreshTokenAuthentication = refreshTokenAuthentication;
                    break;
                case OAuth2IssuedAccessTokenAuthenticationMethodDTO accessTokenAuthentication:
                    AccessTokenAuthentication = accessTokenAuthentication;
                    break;
            }

            SetupAuthenticationMethod();
        }

        /// <summary>
        /// A refresh-token object with an authorization endpoint was made by the OAuth flow, so the
        /// picker shows the OAuth-setup entry and the config is rebuilt from it to allow signing in
        /// again. Any other object selects the entry whose enum equals its stored type; Find gives
        /// null if none matches.
        /// </summary>
        internal void SetupAuthenticationMethod()
        {
            switch (Webhook.Definition.Authentication)
            {
                case OAuth2IssuedRefreshTokenAuthenticationMethodDTO refreshTokenAuthentication
                when !refreshTokenAuthentication.AuthorizationEndpoint.IsEmpty():
                    SelectedAuthenticationMethodPickerValue = AuthenticationMethods.Find(x => x.Enum == null);
                    ThirdPartyAuthenticationConfig = new ThirdPartyAuthenticationConfig(refreshTokenAuthentication);
                    RaisePropertyChanged(nameof(ThirdPartyAuthenticationConfig));
                    break;
                default:
                    SelectedAuthenticationMethodPickerValue = AuthenticationMethods.Find(x =>
                        x.Enum == Webhook.Definition.Authentication.ApiAuthenticationType);
                    break;
            }
        }

        /// <summary>
        /// Four entries; the OAuth entry uses a null enum so it cannot be mistaken for a stored
        /// token type.
        /// </summary>
        internal void SetupPickers()
        {

            AuthenticationMethods = new List<EnumTitle<AuthenticationMethodType>>
            {
                new EnumTitle<AuthenticationMethodType>
                    {Title = Translations.NoAuthentification, Enum = AuthenticationMethodType.Unknown},
                new EnumTitle<AuthenticationMethodType>
                    {Title = Translations.AccessToken, Enum = AuthenticationMethodType.OAuth2AccessToken},
                new EnumTitle<AuthenticationMethodType>
                    {Title = Translations.RefreshToken, Enum = AuthenticationMethodType.OAuth2RefreshToken},
                new EnumTitle<AuthenticationMethodType>
                    {Title = Translations.OAuthAuthentication, Enum = null}
            };

            // Enum.GetValues lists one item per name, so Distinct removes repeats when two names
            // share a numeric value.
            SecurityLevels = Enum.GetValues(typeof(CallSecurityLevel)).OfType<CallSecurityLevel>().Distinct().ToList();
            RaisePropertyChanged(nameof(SecurityLevels));
            RaisePropertyChanged(nameof(AuthenticationMethods));
        }

        /// <summary>
        /// Converts stored milliseconds to seconds, e.g. 2500 gives 2.5; a null timeout gives the
        /// 6-second default.
        /// </summary>
        protected void SetupTimeout(int? timeout)
        {
            if (timeout is not null)
            {
                Timeout = timeout.Value / 1000.0; //Converting the timeout from miliseconds into seconds
            }
            else
            {
                Timeout = DefaultTimeoutInSeconds;
            }
        }

        public List<CallSecurityLevel> SecurityLevels { get; set; }

        public CallSecurityLevel SelectedSecurityLevel
        {
            get => selectedSecurityLevel;
            set => SetProperty(ref selectedSecurityLevel, value);
        }

        /// <summary>
        /// The timeout slider offers 1 to 15 seconds in steps of 0.5.
        /// </summary>
        public double TimeoutSliderStepValue => 0.5;
        public double TimeoutMinimumValue => 1;
        public double TimeoutMaximumValue => 15;

        /// <summary>
        /// Held in seconds; OnSaveAsync converts it to milliseconds.
        /// </summary>
        public double Timeout
        {
            get => timeout;
            set => SetProperty(ref timeout, value);
        }

        public List<EnumTitle<AuthenticationMethodType>> AuthenticationMethods { get; set; }

        public EnumTitle<AuthenticationMethodType> SelectedAuthenticationMethodPickerValue
        {
            get => selectedAuthenticationMethodPickerValue;
            set => SetProperty(ref selectedAuthenticationMethodPickerValue, value);
        }

        /// <summary>
        /// Null here means the OAuth-setup picker entry was chosen.
        /// </summary>
        public AuthenticationMethodType? SelectedAuthenticationMethod
        {
            get => selectedAuthenticationMethod;
            set => SetProperty(ref selectedAuthenticationMethod, value);
        }

        public OAuth2IssuedAccessTokenAuthenticationMethodDTO AccessTokenAuthentication
        {
            get => accessTokenAuthentication;
            set => SetProperty(ref accessTokenAuthentication, value);
        }

        public OAuth2IssuedRefreshTokenAuthenticationMethodDTO RefreshTokenAuthentication
        {
            get => refreshTokenAuthentication;
            set => SetProperty(ref refreshTokenAuthentication, value);
        }
    }
}
