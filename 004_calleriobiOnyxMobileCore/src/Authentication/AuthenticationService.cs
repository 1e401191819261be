/*
 * Signs users in and out against an Azure AD B2C tenant through MSAL, and keeps the signed-in
 * user's identity, decoded from the ID token, in memory. Interactive sign-ins go through
 * AuthenticateAsync and cached ones through a silent token request; in both, ApplyResult fills
 * userContext. Successful sign-in paths then call RaiseUserSignedIn, which announces the user
 * through a .NET event, a Prism aggregator event and the app's onboarding mode. The MSAL client is
 * built lazily on first use of PublicClientApplication. When the user cancels, the result is
 * Cancelled; the password-forgotten page response switches to the reset-password authority, and
 * other caught errors are logged and rethrown.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.AsyncEventHandler;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using Prism.Events;
using Xamarin.Essentials;
using OnboardingMode = callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode.OnboardingMode;

namespace callerio.biOnyx.Mobile.Core.Authentication
{
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// Prefix of the service exception message that the B2C page produces for its
        /// password-forgotten link; it is matched with StartsWith, so the code must lead the
        /// message.
        /// </summary>
        private const string PasswordForgottenErrorCode = "AADB2C90118";

        private readonly ILogger<AuthenticationService> logger;
        private readonly IAppStateService appStateService;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Configuration is read through this delegate on every use rather than stored, so each
        /// configFunc() call re-reads whatever the delegate returns.
        /// </summary>
        private readonly Func<B2CConfiguration> configFunc;
        private readonly IUiRootObject activityService;
        /// <summary>
        /// Null when nobody is signed in; ApplyResult sets it and SignOutAsync clears it.
        /// IsUserLoggedIn and HasValidToken both depend on it.
        /// </summary>
        private UserContext userContext;
        private IPublicClientApplication publicClientApplication;

        /// <summary>
        /// Builds the MSAL client on first access; later accesses return the same instance until
        /// BuildPublicClientApplication is called again and replaces it.
        /// </summary>
        public IPublicClientApplication PublicClientApplication
        {
            get
            {
                if (publicClientApplication == null)
                {
                    BuildPublicClientApplication();
                }

                return publicClientApplication;
            }
        }

        public event EventHandler<UserSignedInEventArgs> UserSignedIn;
        public event AsyncEventHandler<EventArgs> UserSigningOut;
        public event EventHandler UserSignedOut;

        public AuthenticationService(
            IUiRootObject activityService,
            IAppStateService appStateService,
            IEventAggregator eventAggregator,
            ILogger<AuthenticationService> logger,
            Func<B2CConfiguration> b2cConfiguration)
        {
            this.activityService = activityService ?? throw new ArgumentNullException(nameof(activityService));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.configFunc = b2cConfiguration ?? throw new ArgumentNullException(nameof(b2cConfiguration));
        }

        /// <summary>
        /// Creates a new MSAL client from the current configuration and replaces any earlier one.
        /// The parent activity or window is passed as a callback, so it is resolved when MSAL needs
        /// it, not at build time.
        /// </summary>
        public void BuildPublicClientApplication()
        {
            var config = configFunc();

            publicClientApplication = PublicClientApplicationBuilder
                .Create(config.ClientId.ToString())
                .WithParentActivityOrWindow(() => activityService.UiRootObject)
                .WithTenantId(config.Tenant)
                .WithB2CAuthority(config.SignUpSignInAuthority)
                .WithIosKeychainSecurityGroup(config.IOSKeyChainGroup)
                .WithRedirectUri(config.RedirectUri)
                .Build();
        }

        /// <summary>
        /// Returns Success at once, with no UI, while the in-memory token has not expired.
        /// Otherwise it runs interactive sign-in with the client's default authority. On the
        /// password-forgotten error it loops again with the reset-password authority, and a
        /// completed reset also counts as signed in.
        /// </summary>
        public async Task<AuthenticationResultEnum> SignInAsync()
        {
            if (!HasValidToken())
            {
                bool retry = true;
                string authority = null;
                while (retry)
                {
                    try
                    {
                        // Cleared before each attempt, so the loop ends after a success or after
                        // any catch branch that does not set it again.
                        retry = false;
                        await AuthenticateAsync(authority).ConfigureAwait(true);
                    }
                    catch (MsalException e)
                    {
                        // The user closing the login UI is a normal outcome, so it is returned
                        // instead of thrown.
                        if (e.ErrorCode == "authentication_canceled")
                        {
                            logger.LogInformation(TrackableEvent.SignInCancelled.ToString());
                            return AuthenticationResultEnum.Cancelled;
                        }

                        if (e is MsalServiceException && e.Message.StartsWith(PasswordForgottenErrorCode))
                        {
                            // The next pass runs the interactive flow against the reset-password
                            // policy; if that page reports a forgotten password again, the loop
                            // repeats.
                            authority = configFunc().ResetPasswordAuthority;
                            logger.LogInformation(TrackableEvent.ResetPasswordTriggered.ToString());
                            retry = true;
                            continue;
                        }

                        logger.LogError(e, "Failed to Sign In", new Dictionary<string, string>
                        {
                            { nameof(e.ErrorCode), e.ErrorCode }
                        });
                        // Rethrows with the original stack trace after the error code has been
                        // logged.
                        throw;
                    }
                }
            }

            RaiseUserSignedIn();
            logger.LogInformation(TrackableEvent.SignIn.ToString());
            return AuthenticationResultEnum.Success;
        }

        /// <summary>
        /// Interactive sign-up against the sign-up authority. Only MsalClientException is caught
        /// here, so other exception types reach the caller without this method's logging.
        /// </summary>
        public async Task<AuthenticationResultEnum> SignUpAsync()
        {
            try
            {
                await AuthenticateAsync(configFunc().SignUpAuthority).ConfigureAwait(true);
            }
            catch (MsalClientException e)
            {
                if (e.ErrorCode == "authentication_canceled")
                {
                    logger.LogInformation(TrackableEvent.SignUpCancelled.ToString());
                    return AuthenticationResultEnum.Cancelled;
                }

                logger.LogError(e, "Failed to Sign Up", new Dictionary<string, string>
                {
                    { nameof(e.ErrorCode), e.ErrorCode }
                });
                throw;
            }

            RaiseUserSignedIn();
            return AuthenticationResultEnum.Success;
        }

        /// <summary>
        /// Same flow as SignInAsync, but it always shows UI, starts with the combined
        /// sign-up/sign-in authority and skips the in-memory token check.
        /// </summary>
        public async Task<AuthenticationResultEnum> SignUpSignInAsync()
        {
            string authority = configFunc().SignUpSignInAuthority;
            while (true)
            {
                try
                {
                    await AuthenticateAsync(authority).ConfigureAwait(true);
                    break;
                }
                catch (MsalException e)
                {
                    if (e.ErrorCode == "authentication_canceled")
                    {
                        logger.LogInformation(TrackableEvent.SignUpCancelled.ToString());
                        return AuthenticationResultEnum.Cancelled;
                    }

                    // The page's password-forgotten link: as in SignInAsync, the reset policy
                    // takes over interactively.
                    if (e is MsalServiceException && e.Message.StartsWith(PasswordForgottenErrorCode))
                    {
                        authority = configFunc().ResetPasswordAuthority;
                        logger.LogInformation(TrackableEvent.ResetPasswordTriggered.ToString());
                        continue;
                    }

                    logger.LogError(e, "Failed to Sign in or Sign Up", new Dictionary<string, string>
                    {
                        { nameof(e.ErrorCode), e.ErrorCode }
                    });
                    throw;
                }
            }

            RaiseUserSignedIn();
            return AuthenticationResultEnum.Success;
        }

        /// <summary>
        /// Runs the reset-password policy interactively. Success updates userContext through
        /// AuthenticateAsync but, unlike the sign-in paths, raises no signed-in event.
        /// </summary>
        public async Task<AuthenticationResultEnum> ResetPasswordAsync()
        {
            try
            {
                logger.LogInformation(TrackableEvent.ResetPasswordTriggered.ToString());
                await AuthenticateAsync(configFunc().ResetPasswordAuthority).ConfigureAwait(true);
            }
            catch (MsalClientException e)
            {
                if (e.ErrorCode == "authentication_canceled")
                {
                    logger.LogInformation(TrackableEvent.ResetPasswordCancelled.ToString());
                    return AuthenticationResultEnum.Cancelled;
                }

                logger.LogError(e, "Failed to Reset Password", new Dictionary<string, string>
                {
                    { nameof(e.ErrorCode), e.ErrorCode }
                });
                throw;
            }

            return AuthenticationResultEnum.Success;
        }

        /// <summary>
        /// Try to sign in to the cloud from cache. If failed, try to refresh.<br/>
        ///
        /// If still failed, show UI.<br/>
        ///
        /// In case B2C config change, cache changed, remove idm cache and show UI when running.
        /// </summary>
        public async Task<AuthenticationResultEnum> TrySignInFromCacheAsync()
        {
            // Basic onboarding reports Success without touching MSAL or raising UserSignedIn.
            if (appStateService.OnboardingMode == OnboardingMode.BasicOnboarding)
            {
                // cache is not necessary in this state
                return AuthenticationResultEnum.Success;
            }

            if (!HasValidToken())
            {
                var accounts = await PublicClientApplication.GetAccountsAsync().ConfigureAwait(true);

                AuthenticationResult authenticationResult = null;

                // Policies are tried in this order. The first one with a matching cached account
                // decides the outcome, unless its silent call throws MsalUiRequiredException.
                var signInPolicies = new[]
                {
                    Tuple.Create(configFunc().SignInPolicy, configFunc().Authority),
                    Tuple.Create(configFunc().SignUpSignInPolicy, configFunc().SignUpSignInAuthority),
                    Tuple.Create(configFunc().SignUpPolicy, configFunc().SignUpAuthority),
                    Tuple.Create(configFunc().ResetPasswordPolicy, configFunc().ResetPasswordAuthority),
                };

                foreach (var policy in signInPolicies)
                {
                    try
                    {
                        if (GetAccountByPolicy(accounts, policy.Item1) != null)
                        {
                            // The token is requested with the account found for this policy and
                            // that same policy's authority.
                            authenticationResult = await PublicClientApplication.AcquireTokenSilent(configFunc().Scopes, GetAccountByPolicy(accounts, policy.Item1))
                                .WithB2CAuthority(policy.Item2)
                                .ExecuteAsync()
                                .ConfigureAwait(true);

                            ApplyResult(authenticationResult);
                            RaiseUserSignedIn();
                            return AuthenticationResultEnum.Success;
                        }
                    }
                    catch (MsalUiRequiredException e)
                    {
                        // UI-required only means this policy cannot be used silently, so the loop
                        // moves on to the next policy.
                        logger.LogError(e, "Failed to Sign In from Cache with " + policy.Item1);

                        // A MsalUiRequiredException happened on AcquireTokenSilent.
                        // This indicates you need to call AcquireTokenInteractive to acquire a token
                    }
                    catch (Exception e)
                    {
                        // Any other failure ends the search at once and is reported as a missing
                        // cloud connection, whatever its actual cause.
                        logger.LogError(e, "No valid internet connection");
                        return AuthenticationResultEnum.NoCloudConnection;
                    }
                }

                logger.LogInformation("Failed to Sign In from Cache, needs UI");
                // No policy worked silently, so the user is signed out fully: UserSigningOut
                // handlers run, every cached account is removed and UserSignedOut is raised before
                // the caller is told UI is needed.
                await SignOutAsync().ConfigureAwait(true);
                return AuthenticationResultEnum.UiRequired;
            }

            RaiseUserSignedIn();
            return AuthenticationResultEnum.Success;
        }

        /// <summary>
        /// Throws NotLoggedInException instead of returning null when nobody is signed in. The
        /// returned context may hold an expired token, since expiry is not checked here.
        /// </summary>
        public UserContext GetUserContext()
        {
            return userContext ?? throw new NotLoggedInException();
        }

        public bool IsUserLoggedIn()
        {
            return userContext != null;
        }

        /// <summary>
        /// Order matters: UserSigningOut handlers run, and all are awaited, while the user context
        /// and cached accounts still exist. With no subscribers, the null event falls back to a
        /// completed task.
        /// </summary>
        public async Task SignOutAsync()
        {
            await (UserSigningOut?.InvokeAllAsync(this, EventArgs.Empty) ?? Task.CompletedTask)
                .ConfigureAwait(true);

            var accounts = await PublicClientApplication.GetAccountsAsync().ConfigureAwait(true);
            foreach (var account in accounts)
            {
                await PublicClientApplication.RemoveAsync(account).ConfigureAwait(true);
            }

            logger.LogInformation(TrackableEvent.SignOut.ToString());
            // Logs the current call stack so the log shows which path triggered the sign-out.
            var stackTrace = System.Environment.StackTrace;
            logger.LogInformation(stackTrace);

            // Cleared only after the cache is emptied; if account removal throws, userContext
            // stays set and UserSignedOut is not raised.
            userContext = null;
            UserSignedOut?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Replaces userContext with a new one built from the ID token's claims. A null result or
        /// an empty token throws before the old context is touched, so a bad result leaves the
        /// previous user in place.
        /// </summary>
        private void ApplyResult(AuthenticationResult result)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            if (string.IsNullOrEmpty(result.AccessToken) || string.IsNullOrEmpty(result.IdToken))
            {
                throw new ArgumentException(
                    "Neither the Access Token nor the Id Token can be null or empty.");
            }

            // ReadJwtToken only decodes the token; no signature or lifetime validation happens
            // here.
            var claims = new JwtSecurityTokenHandler().ReadJwtToken(result.IdToken);

            userContext = new UserContext();

            // ApplyClaim ignores every claim except sub, name and exp.
            foreach (var claim in claims.Claims)
            {
                if (claim != null)
                {
                    ApplyClaim(userContext, claim.Type, claim.Value);
                }
            }

            // The access token is stored alongside the claims, which all come from the ID token.
            userContext.AccessToken = result.AccessToken;
        }

        /// <summary>
        /// Onboarding mode is set first, so it changes even if the later steps fail.
        /// UserObjectId.Value throws when no sub claim was read or userContext is null. That
        /// exception, or one from a subscriber, is caught and logged, so the caller still returns
        /// Success and the Prism event may be skipped.
        /// </summary>
        private void RaiseUserSignedIn()
        {
            try
            {
                appStateService.OnboardingMode = OnboardingMode.WaitingForCommand;
                var eventArgs = new UserSignedInEventArgs(userContext.UserObjectId.Value);
                UserSignedIn?.Invoke(this, eventArgs);

                eventAggregator.GetEvent<UserSignedInEvent>().Publish();
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to raise UserSignedIn event");
            }
        }

        /// <summary>
        /// Maps the three claims in use. Guid.Parse and long.Parse throw on malformed values, which
        /// aborts ApplyResult. Example for exp: a value of 3600 sets TokenExpirationUtc to one hour
        /// after the Unix epoch.
        /// </summary>
        private void ApplyClaim(UserContext userContext, string type, string value)
        {
            switch (type)
            {
                case "sub":
                    userContext.UserObjectId = Guid.Parse(value);
                    break;

                case "name":
                    userContext.DisplayName = value;
                    break;

                case "exp":
                    var origine = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    userContext.TokenExpirationUtc = origine.AddSeconds(long.Parse(value));
                    break;
            }
        }

        /// <summary>
        /// A token expiring exactly now still counts as valid. If no exp claim was read,
        /// TokenExpirationUtc stays at DateTime.MinValue and the token is treated as expired.
        /// </summary>
        private bool HasValidToken()
        {
            if (userContext == null) return false;
            if (userContext.TokenExpirationUtc < DateTime.UtcNow) return false;

            return true;
        }

        public async Task<bool> HasAccountsAsync()
        {
            var accounts = await PublicClientApplication.GetAccountsAsync().ConfigureAwait(true);
            return accounts.Any();
        }

        /// <summary>
        /// Always shows the interactive MSAL UI. A null or blank authority keeps the one the client
        /// was built with; any other value overrides it for this call only. On success the result
        /// is applied to userContext before it is returned.
        /// </summary>
        private async Task<AuthenticationResult> AuthenticateAsync(string authority = null)
        {
            var accounts = await PublicClientApplication.GetAccountsAsync().ConfigureAwait(true);

            var acquireTokenInteractiveParam = PublicClientApplication.AcquireTokenInteractive(configFunc().Scopes);
            if (!string.IsNullOrWhiteSpace(authority))
            {
                acquireTokenInteractiveParam.WithAuthority(authority);
            }

            var res = await acquireTokenInteractiveParam
                // For IOS only. Must be set to false as long as B2C-Webpage is using recaptcha. Else B2C shows
                // an invalid redirect-url error page
                .WithUseEmbeddedWebView(DeviceInfo.Platform != DevicePlatform.iOS)
                .ExecuteAsync().ConfigureAwait(true);

            ApplyResult(res);
            return res;
        }

        /// <summary>
        /// Finds the first account whose home object id, up to its first dot, ends with the
        /// lower-cased policy name. Example: object id u1-abc.t1 with policy ABC gives the segment
        /// u1-abc, which ends with abc, so it matches. Returns null when no account matches.
        /// </summary>
        private IAccount GetAccountByPolicy(IEnumerable<IAccount> accounts, string policy)
        {
            foreach (var account in accounts)
            {
                if (account.HomeAccountId != null && account.HomeAccountId.ObjectId.Split('.')[0].EndsWith(policy.ToLower(CultureInfo.InvariantCulture), StringComparison.Ordinal)) return account;
            }

            return null;
        }
    }
}
