/*
 * Decides which page the app opens after sign-in by working through the current user's account
 * state and any pending onboarding links in a fixed order. Setters and public properties store
 * deep-link data (an email link, invitation or system ids, a confirmation id, an invitation code).
 * StartupAsync then reads that data, clears parts of it once handled, and returns an
 * ApplicationStartupResult with a navigation path. The system-init helpers set
 * appState.CurrentSystemId and location, create or load the system key, and pick between pending
 * invitations, system choice, dashboard and onboarding. Data meant to steer a start must be set
 * before StartupAsync runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Constants;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Authentication.Exceptions;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.Exceptions;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.PlatformServices.VersionCheck;
using callerio.biOnyx.Mobile.Core.Restore;
using callerio.biOnyx.Mobile.Core.Security.ClientSecret;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Invitation;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.FormsServices.ExternalLinks;
using callerio.biOnyx.Mobile.FormsServices.Invitation;
using callerio.biOnyx.Mobile.FormsServices.Navigation;
using callerio.biOnyx.Mobile.Views.Onboarding.Wizard;
using callerio.biOnyx.Mobile.FormsServices.BackgroundWorker;
using callerio.biOnyx.Shared.Exceptions;
using callerio.biOnyx.Shared.Models.DTO.Invitation;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Essentials;

namespace callerio.biOnyx.Mobile.FormsServices.Startup {
	/// <summary>
	/// Keeps onboarding link state in instance properties between the setter calls and a later
	/// StartupAsync or ConfirmEmailWithLinkAsync, so the same instance must serve both.
	/// </summary>
	public class ApplicationStartupService {

		private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
		private readonly IServiceClientProvider<ISystemServiceClient> systemClientProvider;
		private readonly IServiceClientProvider<IInvitationServiceClient> invitationClientProvider;
		private readonly IOnboardingWizard onboardingWizard;
		private readonly IAppStateService appState;
		private readonly INavigationServiceExt navigationServiceExt;
		private readonly ILogger<ApplicationStartupService> logger;
		private readonly ISystemKeyHandlingService systemKeyHandlingService;
		private readonly IBackupService backupService;
		private readonly IBiometricAuthenticationService biometricAuthenticationService;
		private readonly IClientSecretHandlingService clientSecretHandlingService;
		private readonly IPreferenceStorageService preferenceStorageService;
		private readonly IEventAggregator eventAggregator;
		private readonly IVersionCheckService versionCheckService;
		private readonly TestConfiguration testConfiguration;
		private readonly OnboardingDeviceWizard onboardingDeviceWizard;
		private readonly IInvitationService invitationService;
		/// <summary>
		/// Link taken from an onboarding email; HandleSendGridLinkAsync clears it and turns the
		/// address it resolves to into one of the ids below.
		/// </summary>
		public string? OnboardingSendGridLink { get; private set; }
		public string? OnboardingInvitationKey { get; private set; }
		/// <summary>
		/// For this id and the two below, Guid.Empty means nothing is pending; StartupAsync tests
		/// each against Guid.Empty and the Reset methods restore that value.
		/// </summary>
		public Guid OnboardingInvitationId { get; private set; }
		public Guid OnboardingSystemId { get; private set; }
		public Guid EmailConfirmationId { get; private set; }
		/// <summary>
		/// When true, StartupAsync sends a user with exactly one pending invitation to code entry;
		/// StartupAsync does not clear it, only ResetUserInvitation does.
		/// </summary>
		private bool UserInvitationActive { get; set; }
		/// <summary>
		/// Each access reads the provider's current client instead of keeping one, so the client
		/// used can differ between calls.
		/// </summary>
		private IUserServiceClient UserClient => userClientProvider.ServiceClient;
		private ISystemServiceClient SystemClient => systemClientProvider.ServiceClient;
		private IInvitationServiceClient InvitationClient => invitationClientProvider.ServiceClient;
		//indicates if email was confirmed during onboarding process, flag is set to false at onboarding startup and used to handle the future costs info screen in wizard
		public bool EmailWasConfirmed { get; set; }
		/// <summary>
		/// Code that StartupAsync tries against the user's pending invitations; it is set to null
		/// only after one invitation accepts it.
		/// </summary>
		public string? PendingComfortmodeInvitationCode { get; set; }

		/// <summary>
		/// Every dependency except invitationService is null-checked. Building the service also
		/// starts the background worker, so construction has that side effect.
		/// </summary>
		public ApplicationStartupService(
			IServiceClientProvider<IUserServiceClient> userClientProvider,
			IServiceClientProvider<ISystemServiceClient> systemClientProvider,
			IServiceClientProvider<IInvitationServiceClient> invitationClientProvider,
			IBiometricAuthenticationService biometricAuthenticationService,
			IBackupService backupService,
			IOnboardingWizard onboardingWizard,
			IAppStateService appStateService,
			INavigationServiceExt navigationServiceExt,
			ISystemKeyHandlingService systemKeyHandlingService,
			IClientSecretHandlingService clientSecretHandlingService,
			ILogger<ApplicationStartupService> logger,
			IPreferenceStorageService preferenceStorageService,
			IEventAggregator eventAggregator,
			IVersionCheckService versionCheckService,
			IBackgroundWorkerService backgroundWorkerServiceService,
			OnboardingDeviceWizard onboardingDeviceWizard,
			IInvitationService invitationService,
			TestConfiguration testConfiguration) {
			this.systemKeyHandlingService = systemKeyHandlingService ?? throw new ArgumentNullException(nameof(systemKeyHandlingService));
			this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
			this.systemClientProvider = systemClientProvider ?? throw new ArgumentNullException(nameof(systemClientProvider));
			this.backupService = backupService ?? throw new ArgumentNullException(nameof(backupService));
			this.invitationClientProvider = invitationClientProvider ?? throw new ArgumentNullException(nameof(invitationClientProvider));
			this.onboardingWizard = onboardingWizard ?? throw new ArgumentNullException(nameof(onboardingWizard));
			this.appState = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
			this.navigationServiceExt = navigationServiceExt ?? throw new ArgumentNullException(nameof(navigationServiceExt));

			this.biometricAuthenticationService = biometricAuthenticationService ?? throw new ArgumentNullException(nameof(biometricAuthenticationService));
			this.clientSecretHandlingService = clientSecretHandlingService ?? throw new ArgumentNullException(nameof(clientSecretHandlingService));
			this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
			this.preferenceStorageService = preferenceStorageService ?? throw new ArgumentNullException(nameof(preferenceStorageService));
			this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
			this.versionCheckService = versionCheckService ?? throw new ArgumentNullException(nameof(versionCheckService));
			this.onboardingDeviceWizard = onboardingDeviceWizard ?? throw new ArgumentNullException(nameof(onboardingDeviceWizard));
			this.testConfiguration = testConfiguration ?? throw new ArgumentNullException(nameof(testConfiguration));
			this.invitationService = invitationService;
			backgroundWorkerServiceService.InitBackgroundWorkerService();
			EmailWasConfirmed = false;
		}

		public void SetOnboardingInvitationId(Guid invitationId) {
			// Logs a structured onboarding event with the step name and id before storing the
			// value.
			logger.LogInformation(TrackableEvent.Onboarding.ToString(), new Dictionary<string, string> {
				{ "Step", nameof(SetOnboardingInvitationId) },
				{ "InvitationId", invitationId.ToString() }
			});
			OnboardingInvitationId = invitationId;
		}

		public void SetOnboardingEmailHostUrl(string emailHostUrl) {
			logger.LogInformation("set onboaring email host url");
			OnboardingSendGridLink = emailHostUrl;
		}

		public void SetOnboardingInvitationKey(string invitationKey) {
			logger.LogInformation("set onboaring invitation key");
			OnboardingInvitationKey = invitationKey;
		}

		public void SetUserInvitation() {
			logger.LogInformation("set userinvitation to true");
			UserInvitationActive = true;
		}

		/// <summary>
		/// Both resets return the flags to their 'nothing pending' values so a later start does not
		/// act on them again.
		/// </summary>
		public void ResetUserInvitation() => UserInvitationActive = false;
		public void ResetOnboardingInvitationId() => OnboardingInvitationId = Guid.Empty;

		public void SetOnboardingSystemId(Guid systemId) {
			logger.LogInformation(TrackableEvent.Onboarding.ToString(), new Dictionary<string, string> {
				{ "Step", nameof(SetOnboardingSystemId) },
				{ "SystemId", systemId.ToString() }
			});
			OnboardingSystemId = systemId;
		}

		public void ResetOnboardingSystemId() => OnboardingSystemId = Guid.Empty;

		public void SetEmailConfirmationId(Guid confirmationId) {
			logger.LogInformation(TrackableEvent.Onboarding.ToString(), new Dictionary<string, string> {
				{ "Step", nameof(SetEmailConfirmationId) },
				{ "ConfirmationId", confirmationId.ToString() }
			});
			EmailConfirmationId = confirmationId;
		}

		public void ResetEmailConfirmationId() => EmailConfirmationId = Guid.Empty;

		/// <summary>
		/// Returns the first route that applies, in this order: version or access errors, a single
		/// deep-link invitation, an invitation code, email link, email confirmation, missing device
		/// PIN, telemetry consent, unconfirmed email, invitation id, system id, and finally the
		/// user's systems. Only the last three routes pass through the session-expiry check, which
		/// forceDirectLogin skips.
		/// </summary>
		public async Task<ApplicationStartupResult> StartupAsync(bool forceDirectLogin = false) {
			// Each start resets the onboarding mode to the setup start value before anything else
			// runs.
			this.appState.OnboardingMode = OnboardingMode.SetupStart;
			UserDTO user;
			try {
				user = await GetCurrentUserOnStartupAsync().ConfigureAwait(true);
			}
			catch (HttpRequestException ex) {
				// Failures whose message contains MethodNotAllowed or BadRequest are treated as an
				// app/API incompatibility. If the version check passes the user goes to
				// BackendVersionMismatchPage, otherwise to InvalidOsVersionPage. Other HTTP
				// failures are rethrown.
				if (ex.Message.Contains("MethodNotAllowed") || ex.Message.Contains("BadRequest")) {
					string versionMismatchPath = await CheckIfCurrentVersionIsAllowedAsync().ConfigureAwait(true) ?
							"BackendVersionMismatchPage" :
						"InvalidOsVersionPage";
					logger.LogError(ex, "StartupAsync: Application version is not compatible with Backend Api version", "Startup Error");
					return new ApplicationStartupResult(versionMismatchPath, ApplicationStartupResultEnum.BackendVersionMismatch);
				}

				throw;
			}
			catch (ForbiddenException e) {
				logger.LogError(e, "Error while GetCurrentUserOnStartupAsync()");
				return new ApplicationStartupResult("UserLoggedOutPage", ApplicationStartupResultEnum.ForbiddenError);
			}


			if (user == null)
				throw new InvalidOperationException("StartupAsync: Could not onboard new user");


			// Only applies once email is confirmed. With exactly one pending invitation its id is
			// passed to the code entry page; with zero or several the flow goes on.
			if (UserInvitationActive && user.PendingConfirmation != EmailConfirmationTypeEnum.Email) {
				logger.LogDebug("UserInvitationActive: Started from deep link");
				// The invitation list is requested with the user's own system as the current
				// system.
				appState.CurrentSystemId = user.OwnSystemId!.Value;
				var invitations = await InvitationClient.GetAllPendingInvitationsForUserAsync().ConfigureAwait(true);
				if (invitations.Count() == 1) {
					var navParams = new NavigationParameters {
						{"confirmInvitationGuid", invitations.First().Id}
					};
					return new ApplicationStartupResult("EnterInvitationCodePage", ApplicationStartupResultEnum.Ok, navParams);
				}
			}

			// The code is tried against each pending invitation until one accepts it. It is
			// cleared only on success, so a code that fits none stays pending for the next start.
			// The invitation is answered from the own system; the joined system becomes the current
			// one, also while the telemetry consent is asked.
			Guid? joinedSystemId = null;
			if (PendingComfortmodeInvitationCode != null && user.PendingConfirmation != EmailConfirmationTypeEnum.Email) {
				appState.CurrentSystemId = user.OwnSystemId!.Value;
				var invitations = await InvitationClient.GetAllPendingInvitationsForUserAsync().ConfigureAwait(true);
				foreach (var invitation in invitations) {
					try {
						joinedSystemId = await invitationService.HandleAcceptInvitationAsync(invitation.Id, PendingComfortmodeInvitationCode).ConfigureAwait(true);
						appState.CurrentSystemId = joinedSystemId;
						PendingComfortmodeInvitationCode = null;
						break;
					} catch (Exception e) {
						logger.LogError(e, "Error while handling invitation Code");
					}
				}
			}

			// Runs before the confirmation and id checks below because resolving the link can set
			// EmailConfirmationId, OnboardingInvitationId or OnboardingSystemId for this same
			// start.
			if (!string.IsNullOrEmpty(OnboardingSendGridLink)) {
				await HandleSendGridLinkAsync().ConfigureAwait(true);
			}

			// The user is fetched again after accepting so the later checks, such as
			// PendingConfirmation, see the confirmed state. The current system falls back to the
			// own system only if nothing, or Guid.Empty, is set. Any failure here ends startup
			// with EmailConfirmationFailed and an empty path.
			if (EmailConfirmationId != Guid.Empty) {
				try {
					await UserClient.AcceptEmailConfirmationAsync(EmailConfirmationId).ConfigureAwait(true);
					ResetEmailConfirmationId();
					user = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);
					if (this.appState.CurrentSystemId == default
							|| this.appState.CurrentSystemId == Guid.Empty) {
						this.appState.CurrentSystemId = user.OwnSystemId!.Value;
					}

					clientSecretHandlingService.ClientSecretStartupHandlingAsync();
					EmailWasConfirmed = true;
				}
				catch (Exception e) {
					logger.LogError(e, "StartupAsync: Error accepting email confirmation for user",
							"Onboarding Error");
					return new ApplicationStartupResult("", ApplicationStartupResultEnum.EmailConfirmationFailed);
				}
			}

			// A device without a PIN code cannot go further; this is checked before consent and
			// email state.
			if (await biometricAuthenticationService.IsPinCodeSetOnDeviceAsync().ConfigureAwait(true) == UsePinStatusEnum.NotAvailable) {
					return new ApplicationStartupResult("MissingPinCodeErrorPage", ApplicationStartupResultEnum.PinCodeMissing);
			}
			if (user.TelemetryConsent == TelemetryConsentEnum.NotAsked) {
				logger.LogDebug("StartupAsync: Ask for telemetry consent");
				// Keeps the system joined through an invitation code as current, otherwise uses
				// the own system.
				appState.CurrentSystemId = joinedSystemId ?? user.OwnSystemId!.Value;
				return new ApplicationStartupResult("TelemetryConsentPage", ApplicationStartupResultEnum.Ok);
			}

			// For an unconfirmed email the own system's key is created and saved before the user
			// is sent to confirm.
			if (user.PendingConfirmation == EmailConfirmationTypeEnum.Email) {
				logger.LogDebug("StartupAsync: Email not confirmed");
				appState.CurrentSystemId = user.OwnSystemId!.Value;
				await systemKeyHandlingService.CreateAndSaveSystemKeyAsync(user.OwnSystemId.Value).ConfigureAwait(true);
				return new ApplicationStartupResult("ConfirmEmailPage", ApplicationStartupResultEnum.Ok);
			}

			// InvitationException statuses EmailMismatch and ClientUnknown lead to the prohibited
			// page, which also resets the current system to the own one. Any other status, or any
			// other exception, returns InvitationAcceptError with an empty path.
			if (OnboardingInvitationId != Guid.Empty) {
				try {
					return CheckForSessionExpired(forceDirectLogin, await CheckAndHandleInvitationAsync().ConfigureAwait(true));
				} catch (InvitationException e) {
					logger.LogError(e, "StartupAsync: Error accepting invitation for user", "Onboarding Error");
					switch (e.ErrorStatus) {
						case AcceptInvitationStatus.EmailMismatch:
							return new ApplicationStartupResult(HandleProhibitedSystem(user), ApplicationStartupResultEnum.InvitationAcceptErrorWrongEmail);
						case AcceptInvitationStatus.ClientUnknown:
							return new ApplicationStartupResult(HandleProhibitedSystem(user), ApplicationStartupResultEnum.InvitationAcceptErrorUnkownClient);
						default:
							return new ApplicationStartupResult("", ApplicationStartupResultEnum.InvitationAcceptError);
					}
				}
				catch (Exception e) {
					logger.LogError(e, "StartupAsync: Error starting onboarding for user's system", "Onboarding Error");
					return new ApplicationStartupResult("", ApplicationStartupResultEnum.InvitationAcceptError);
				}
			}


			// Reached only without a pending invitation id. Any failure while onboarding the
			// linked system gives OnboardSystemError.
			if (OnboardingSystemId != Guid.Empty) {
				try {
					logger.LogDebug("StartupAsync: Onboard system");
					return CheckForSessionExpired(forceDirectLogin, await HandleOnboardingSystemAsync(user).ConfigureAwait(true));
				}
				catch (Exception e) {
					logger.LogError(e, "StartupAsync: Error onboard system for user", "Onboarding Error");
					return new ApplicationStartupResult("", ApplicationStartupResultEnum.OnboardSystemError);
				}
			}

			// Default route when no link state is pending; failures give
			// UserSystemInfoObtainingError.
			try {
				logger.LogDebug("StartupAsync: Handle systems");
				return CheckForSessionExpired(forceDirectLogin, await CheckAndHandleSystemsAsync(user).ConfigureAwait(true));
			}
			catch (Exception e) {
				logger.LogError(e, "StartupAsync: Error obtaining systems info for current user", "Onboarding Error");
				return new ApplicationStartupResult("", ApplicationStartupResultEnum.UserSystemInfoObtainingError);
			}
		}

		/// <summary>
		/// Uses the user endpoint meant for outdated API versions and lets the version check
		/// service judge the returned data.
		/// </summary>
		private async Task<bool> CheckIfCurrentVersionIsAllowedAsync() {
			var outdatedApiDTO = await UserClient.GetCurrentUserForOutdatedApiAsync().ConfigureAwait(true);
			return versionCheckService.IsVersionValid(outdatedApiDTO);
		}

		public WizardNavigationResult StartLocalMode() {
			return onboardingWizard.StartOnboardingLocalMode();
		}

		/// <summary>
		/// Initializes the own system, creating its key, and publishes ChooseDefaultSystemEvent
		/// only after the init finishes.
		/// </summary>
		public async Task<string> HandleDefaultSystemAsync(UserDTO user, bool checkForPendingInvitations = true) {
			var result = await DoSystemInitAsync(user.OwnSystemId!.Value, true, checkForPendingInvitations).ConfigureAwait(true);
			eventAggregator.GetEvent<ChooseDefaultSystemEvent>().Publish();

			return result;
		}

		/// <summary>
		/// A chosen system loads its key from the cloud instead of creating one and skips the
		/// pending-invitation check.
		/// </summary>
		public async Task<string> HandleChosenSystemAsync(Guid systemId) {
			return await DoSystemInitAsync(systemId, false, false).ConfigureAwait(true);
		}

		/// <summary>
		/// Sets the current system and location, then decides the path. A pending invitation wins
		/// if requested and no backup key is missing. An onboarded system when not migrating goes
		/// to system choice if the key is missing, otherwise to the dashboard after publishing
		/// update events. Example: not onboarded, one overview entry, key missing and Migrate false
		/// gives "/DashboardMainPage". Only when none of these apply does onboarding start.
		/// </summary>
		private async Task<string> DoSystemInitAsync(Guid systemId, bool isDefaultSystem, bool checkForPendingInvitations) {
			appState.CurrentSystemId = systemId;

			var userOverview = await UserClient.GetUserOverviewAndKeyBackupAsync(systemId).ConfigureAwait(true);
			SetCurrentSystemAndLocation(systemId, userOverview.Location!);

			bool backupKeyMissing = await IsBackKeyIsMissingAsync(systemId, isDefaultSystem).ConfigureAwait(true);

			if (checkForPendingInvitations && !backupKeyMissing) {
				var result = await InvitationClient.GetAllPendingInvitationsForUserAsync().ConfigureAwait(true);
				if (result.Any())
					return NavigationConstants.Invitation.GetConfirmInvitationPage(result.First().Id);
			}

			if (userOverview.IsOnboarded && !appState.Migrate) {
				if (backupKeyMissing)
					return $"SystemChoicePage?ForOnboardingFlow=true&CommingFromBackupWizardBool=true";

				eventAggregator.GetEvent<UpdateApTemplatesEvent>().Publish();
				eventAggregator.GetEvent<ApplyPostFwUpdateActionEvent>().Publish();
				return "/DashboardMainPage";
			}

			// Several overview entries with a missing key send the user to system choice first.
			if (userOverview.UserOverview!.Count() > 1 & backupKeyMissing) {//user has system and key is missing, to restore access, need to select the correct system
				return "SystemChoicePage?ForOnboardingFlow=true&CommingFromBackupWizardBool=true";
			}

			if (backupKeyMissing && !appState.Migrate)
				return "/DashboardMainPage";

			return StartOnboarding();
		}

		/// <summary>
		/// With forceDirectLogin the path is returned unchanged. Otherwise, if the app was put in
		/// the background over 30 minutes ago and biometrics are enabled, AutomaticSignoutPage is
		/// returned with the original path stored under NavigationParametersForSessionExpired.
		/// Example: backgrounded at 10:00, checked at 10:31, gives the sign-out page. A missing
		/// background time defaults to now and never expires; a missing biometric flag counts as
		/// enabled.
		/// </summary>
		private ApplicationStartupResult CheckForSessionExpired(bool forceDirectLogin, string path, ApplicationStartupResultEnum applicationStartupResultEnum = ApplicationStartupResultEnum.Ok, INavigationParameters? parameters = null) {
			if (forceDirectLogin) {
				return new ApplicationStartupResult(path, applicationStartupResultEnum, parameters);
			}
			var appPutInBackgroundTime = preferenceStorageService.GetPreference("AppPutInBackgroundTime", DateTime.Now);
			var isBiometricEnabled = preferenceStorageService.GetPreference("IsBiometricEnabled", true);
			if (appPutInBackgroundTime.AddMinutes(30) < DateTime.Now & isBiometricEnabled) {
				parameters ??= new NavigationParameters();
				parameters.Add("NavigationParametersForSessionExpired", path);
				return new ApplicationStartupResult("AutomaticSignoutPage", applicationStartupResultEnum, parameters);
			}

			return new ApplicationStartupResult(path, applicationStartupResultEnum, parameters);
		}

		/// <summary>
		/// The default system creates and saves its key, while any other system loads it from the
		/// cloud. Only the MissingBackupKey status counts as missing.
		/// </summary>
		private async Task<bool> IsBackKeyIsMissingAsync(Guid systemId, bool isDefaultSystem) {
			var task = isDefaultSystem
							? systemKeyHandlingService.CreateAndSaveSystemKeyAsync(systemId)
							: systemKeyHandlingService.LoadSystemKeyFromCloudAsync(systemId);
			var result = await task.ConfigureAwait(true);
			return result == SysKeyCreatedStatus.MissingBackupKey;
		}

		/// <summary>
		/// A NotFoundException means the account does not exist yet, so the user is onboarded with
		/// the two-letter UI language, for example "en". The returned user includes systems.
		/// </summary>
		private async Task<UserDTO> GetCurrentUserOnStartupAsync() {
			UserDTO user;
			try {
				user = await UserClient.GetCurrentUserAndSystemsAsync().ConfigureAwait(true);
				logger.LogDebug("GetCurrentUserAsync: User logged in");
			}
			catch (NotFoundException e) {
				logger.LogInformation(e, "GetCurrentUserAsync: New user, redirect to onboarding");
				user = await UserClient.OnboardUserAsync(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).ConfigureAwait(true);
			}
			return user;
		}

		/// <summary>
		/// Same fallback as the startup variant but reads the user without systems;
		/// ConfirmEmailWithLinkAsync uses it.
		/// </summary>
		private async Task<UserDTO> GetCurrentUserAsync() {
			UserDTO user;
			try {
				user = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);
				logger.LogDebug("GetCurrentUserAsync: User logged in");
			}
			catch (NotFoundException e) {
				logger.LogInformation(e, "GetCurrentUserAsync: New user, redirect to onboarding");
				user = await UserClient.OnboardUserAsync(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).ConfigureAwait(true);
			}
			return user;
		}

		public Task<string> CheckAndHandleInvitationAsync() {
			throw new InvitationException("CheckAndHandleInvitationAsync: Error accepting invitation", AcceptInvitationStatus.ClientUnknown);
		}

		/// <summary>
		/// Attempts to restore the backup key for the user; a failed restore is only logged. The
		/// linked system must be in the user's list and not expired, or the prohibited page is
		/// returned. The id is reset only when no call throws, so after an exception it remains
		/// set.
		/// </summary>
		private async Task<string> HandleOnboardingSystemAsync(UserDTO user) {
			var userSystemsInfo = await UserClient.GetSystemsForCurrentUserAsync().ConfigureAwait(true);

			if (!backupService.RestoreBackupKeyIos(user.UserId)) {
				logger.Log(LogLevel.Debug, "No key from Backup found at restoring progress");
			}

			string systemDestination;
			// Example: an Expires value one day in the past sends the user to ProhibitedSystemPage
			// even though the system is listed.
			var onboardedSystem = userSystemsInfo.FirstOrDefault(s => s.SystemId == OnboardingSystemId);
			if (onboardedSystem == null || (onboardedSystem.Expires.HasValue && onboardedSystem.Expires.Value < DateTime.Now))
				systemDestination = HandleProhibitedSystem(user);
			else
				systemDestination = await HandleChosenSystemAsync(OnboardingSystemId).ConfigureAwait(true);

			ResetOnboardingSystemId();
			return systemDestination;
		}

		/// <summary>
		/// With more than one system, a previously selected system is reused if one is set.
		/// Otherwise the own system becomes current and the user picks on the system choice page.
		/// Zero or one system goes through the default system path.
		/// </summary>
		private async Task<string> CheckAndHandleSystemsAsync(UserDTO user) {
			var userSystemsInfo = await UserClient.GetSystemsForCurrentUserAsync().ConfigureAwait(true);

			if (userSystemsInfo.Count() > 1) {
				if (appState.CurrentSystemId != null) //user has a previously selected system
					return await HandlePreviouslySelectedSystemAsync(user, userSystemsInfo).ConfigureAwait(true);

				appState.CurrentSystemId = user.OwnSystemId;
				return "SystemChoicePage?ForOnboardingFlow=true";
			}

			return await HandleDefaultSystemAsync(user).ConfigureAwait(true);
		}

		private async Task<string> HandlePreviouslySelectedSystemAsync(UserDTO user, IEnumerable<UserSystemDTO> userSystemsInfo) {
			// Both checks below send the user to the prohibited page: the remembered system is no
			// longer in the list, or its access has expired.
			var lastVisitedSystemInfo = userSystemsInfo.FirstOrDefault(s => s.SystemId == appState.CurrentSystemId); //CurrentSystemId has been initialized and set to the previously selected system on init

			if (lastVisitedSystemInfo == null)
				return HandleProhibitedSystem(user);

			if (lastVisitedSystemInfo.Expires.HasValue && lastVisitedSystemInfo.Expires.Value < DateTime.Now)
				return HandleProhibitedSystem(user);

			return await HandleChosenSystemAsync(appState.CurrentSystemId!.Value).ConfigureAwait(true);
		}

		private string HandleProhibitedSystem(UserDTO user) {
			// Falls back to the own system so the app has a valid current system while the
			// prohibited page is shown.
			appState.CurrentSystemId = user.OwnSystemId;
			return "ProhibitedSystemPage";
		}

		/// <summary>
		/// Clears the cached system limits each time the current system and location are set here.
		/// </summary>
		private void SetCurrentSystemAndLocation(Guid systemId, Shared.Models.DTO.Location.LocationDTO? location) {
			appState.CurrentSystemId = systemId;
			appState.CurrentLocation = location;
			SystemClient.InvalidateSystemLimitsCache();
		}
		/// <summary>
		/// Handles an email confirmation link outside StartupAsync. It confirms only while the
		/// user's email is pending and a confirmation id is set. Errors are only logged, and
		/// navigation to the default system's path happens either way.
		/// </summary>
		public async Task ConfirmEmailWithLinkAsync() {
			var user = await GetCurrentUserAsync().ConfigureAwait(true);
			if (user == null) {
				throw new InvalidOperationException("ConfirmEmailWithLinkAsync: Could not onboard new user");
			}

			if (user.PendingConfirmation == EmailConfirmationTypeEnum.Email && EmailConfirmationId != Guid.Empty) {
				try {
					appState.CurrentSystemId = user.OwnSystemId;
					await UserClient.AcceptEmailConfirmationAsync(EmailConfirmationId).ConfigureAwait(true);
					ResetEmailConfirmationId();
					user = await UserClient.GetCurrentUserAsync().ConfigureAwait(true);
					if (this.appState.CurrentSystemId == default
							|| this.appState.CurrentSystemId == Guid.Empty) {
						this.appState.CurrentSystemId = user.OwnSystemId!.Value;
					}

					clientSecretHandlingService.ClientSecretStartupHandlingAsync();
				}
				catch (Exception e) {
					logger.LogError(e, "ConfirmEmailWithLinkAsync: Error accepting email confirmation for user", "Onboarding Error");
				}
			}

			var path = await HandleDefaultSystemAsync(user).ConfigureAwait(true);
			await navigationServiceExt.NavigateAsync(path).ConfigureAwait(true);
		}

		/// <summary>
		/// Order of precedence: a selected device resumes onboarding, then the future-costs screen
		/// if it is enabled and the email was confirmed in this session, and otherwise the wizard's
		/// start URL.
		/// </summary>
		private string StartOnboarding() {
			if (this.onboardingDeviceWizard.GetSelectedLMDevice() != null) {
				return "ContinueOnboardingPage";
			}

			if (testConfiguration.ShowFutureCosts && EmailWasConfirmed) {
				return "FutureCostsInfoscreenPage";
			}

			return onboardingWizard.StartOnboarding().NavigationUrl;
		}

		/// <summary>
		/// Follows the email link with a GET and inspects the final request URI after redirects. A
		/// path containing /onboarding/confirmation takes its last segment as the confirmation id;
		/// /onboarding/invitation reads the id and ik query values; /onboarding/start reads
		/// systemId. Example: a final path /onboarding/confirmation/{guid} splits on '/' and the
		/// last part is parsed. A value that is not a valid Guid makes the Guid constructor throw
		/// out of StartupAsync.
		/// </summary>
		private async Task HandleSendGridLinkAsync() {
			string url = OnboardingSendGridLink!;
			// The link is cleared before the request so one link is handled at most once, even if
			// the request fails.
			OnboardingSendGridLink = string.Empty;
			HttpClient httpClient = new HttpClient();
			var response = await httpClient.GetAsync(url).ConfigureAwait(true);
			if (response != null && response.RequestMessage != null && response.RequestMessage.RequestUri != null) {
				var qscoll = HttpUtility.ParseQueryString(response.RequestMessage.RequestUri.Query);
				if (response.RequestMessage.RequestUri.AbsolutePath.Contains("/onboarding/confirmation", StringComparison.OrdinalIgnoreCase)) {
					var lastSegment = response.RequestMessage.RequestUri.AbsolutePath.Split('/');
					SetEmailConfirmationId(new Guid(lastSegment[^1]));
				}
				if (response.RequestMessage.RequestUri.AbsolutePath.Equals("/onboarding/invitation", StringComparison.OrdinalIgnoreCase)) {
					SetOnboardingInvitationId(new Guid(qscoll["id"]));
					SetOnboardingInvitationKey(qscoll["ik"]);
				}
				if (response.RequestMessage.RequestUri.AbsolutePath.Equals("/onboarding/start", StringComparison.OrdinalIgnoreCase)) {
					SetOnboardingSystemId(new Guid(qscoll["systemId"]));
				}
			}
			else {
				try {
					await Browser.OpenAsync(new Uri(OnboardingSendGridLink!), BrowserLaunchMode.SystemPreferred).ConfigureAwait(true);
				}
				catch (Exception e) {
					logger.LogError(e, "HandleSendGridLinkAsync: Error can not open browser");
				}
			}
			httpClient.Dispose();
		}
	}
}
