/*
 * Holds the latest integrity verdict for this mobile client and answers whether the device and the
 * app pass it. A verdict comes either from a fresh check or from the state the backend already
 * stored for this device. In a fresh check, a backend nonce is passed to the platform integrity
 * service, and the resulting token goes back to the backend for interpretation. Both paths replace
 * the shared integrityState under lockObject. Without the integrity feature the overall checks
 * report success. When a fresh check fails overall, the system keys of all the user's systems are
 * removed in the background.
 */
using System;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.Integrity;
using callerio.biOnyx.Mobile.Core.PushNotification;
using callerio.biOnyx.Mobile.Core.Security.SystemKey;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Security;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Shared.Models.DTO.MobileClient;
using callerio.biOnyx.Shared.Models.DTO.User;
using Microsoft.Extensions.Logging;
using Prism.Events;

namespace callerio.biOnyx.Mobile.FormsServices.Integrity
{
    /// <summary>
    /// Service to Evaluate a MobileClient via the Play Integrity API.
    /// </summary>
    public class IntegrityEvaluationService : IIntegrityEvaluationService
    {
        /// <summary>
        /// Age after which NeedRerunIntegrityCheck asks for a new check.
        /// </summary>
        private const int IntegrityResultValidForHours = 12;
        /// <summary>
        /// Shorter age used by GetIntegrityFromBackendAsync to decide whether a failing state may
        /// trigger a fresh check.
        /// </summary>
        private const int IntegrityResultValidForMinutes = 15;
        /// <summary>
        /// Guards integrityState, which async checks replace while other callers read it.
        /// </summary>
        private readonly object lockObject = new();

        private readonly IMobileClientService mobileClientService;
        private readonly IDeviceInstallationService deviceInstallationService;
        private readonly IIntegrityService integrityService;
        private readonly IEventAggregator eventAggregator;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        private readonly ILogger<IntegrityEvaluationService> logger;
        private readonly ISystemKeyHandlingService systemKeyHandlingService;
        private readonly IAppStateService appStateService;

        /// <summary>
        /// Each check swaps in a whole new result object; readers take the lock to see a complete
        /// one.
        /// </summary>
        private IntegrityResultDTO integrityState = IntegrityResultDTO.CreateUnevaluatedIntegrityResult();

        /// <inheritdoc />
        public string NextPageUrl { get; set; }

        /// <inheritdoc />
        public Prism.Navigation.INavigationParameters NextPageNavigationParameters { get; set; }

        private IUserServiceClient UserClient => userClientProvider.ServiceClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="IntegrityEvaluationService"/> class.
        /// </summary>
        /// <param name="userClientProvider">A <see cref="IServiceClientProvider{TServiceClient}"/> for the <see cref="IUserServiceClient"/> .</param>
        /// <param name="mobileClientService">A <see cref="IMobileClientService"/> for integrity related requests.</param>
        /// <param name="integrityService">A <see cref="IIntegrityService"/> for integrity tokens and evaluation.</param>
        /// <param name="deviceInstallationService">A <see cref="IDeviceInstallationService"/>.</param>
        /// <param name="eventAggregator">A <see cref="IEventAggregator"/>.</param>
        /// <param name="systemKeyHandlingService">A <see cref="ISystemKeyHandlingService"/>.</param>
        /// <param name="appStateService">A <see cref="IAppStateService"/>.</param>
        /// <param name="logger">A <see cref="ILogger{TCategoryName}"/> for this instance.</param>
        public IntegrityEvaluationService(
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            IMobileClientService mobileClientService,
            IIntegrityService integrityService,
            IDeviceInstallationService deviceInstallationService,
            IEventAggregator eventAggregator,
            ISystemKeyHandlingService systemKeyHandlingService,
            IAppStateService appStateService,
            ILogger<IntegrityEvaluationService> logger)
        {
            this.userClientProvider = userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.mobileClientService = mobileClientService ?? throw new ArgumentNullException(nameof(mobileClientService));
            this.integrityService = integrityService ?? throw new ArgumentNullException(nameof(integrityService));
            this.deviceInstallationService = deviceInstallationService ?? throw new ArgumentNullException(nameof(deviceInstallationService));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.systemKeyHandlingService = systemKeyHandlingService ?? throw new ArgumentNullException(nameof(systemKeyHandlingService));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc />
        public bool GetCurrentOverAllState()
        {
            // Without the integrity feature the client counts as passing, so callers are not
            // blocked by a check that cannot run.
            if (!integrityService.HasIntegrityFeature())
            {
                return true;
            }

            // Both the device verdict and the app verdict must pass.
            return GetDeviceIntegrityState() && GetAppIntegrityState();
        }

        /// <inheritdoc />
        public bool GetAppIntegrityState()
        {
            lock (lockObject)
            {
                // Only the exact UNRECOGNIZED_VERSION verdict fails; null or any other value
                // counts as passing.
                return integrityState.AppRecognitionVerdict != "UNRECOGNIZED_VERSION";
            }
        }

        /// <inheritdoc />
        public bool GetDeviceIntegrityState()
        {
            lock (lockObject)
            {
                // A null device verdict fails; otherwise it passes when it contains UNEVALUATED,
                // MEETS_DEVICE_INTEGRITY or MEETS_BASIC_INTEGRITY.
                return integrityState.DeviceRecognitionVerdict != null &&
                       (integrityState.DeviceRecognitionVerdict.Contains("UNEVALUATED")
                        || integrityState.DeviceRecognitionVerdict.Contains("MEETS_DEVICE_INTEGRITY")
                        || integrityState.DeviceRecognitionVerdict.Contains("MEETS_BASIC_INTEGRITY"));
            }
        }

        /// <inheritdoc />
        public bool NeedRerunIntegrityCheck()
        {
            lock (lockObject)
            {
                // A result created at 08:00 UTC, for example, needs a rerun from just after 20:00
                // UTC.
                return integrityState.Created < DateTime.UtcNow.AddHours(-IntegrityResultValidForHours);
            }
        }

        /// <inheritdoc />
        public bool NeedShortlyRerunIntegrityCheck()
        {
            lock (lockObject)
            {
                // A result created at 08:00 UTC, for example, counts as stale here from just after
                // 08:15 UTC.
                return integrityState.Created < DateTime.UtcNow.AddMinutes(-IntegrityResultValidForMinutes);
            }
        }

        /// <inheritdoc />
        public async Task<bool> DoIntegrityCheckAsync()
        {
            if (!integrityService.HasIntegrityFeature())
            {
                return true;
            }

            try
            {
                // A null OwnSystemId throws inside the try, is logged, and the previous state is
                // kept.
                var user = await UserClient.GetCurrentUserAsync(refresh: false).ConfigureAwait(true);
                // The backend issues a nonce for this system and device; the same nonce goes into
                // the platform check and is sent back with the token so the backend can match
                // them.
                var nonceDto = await mobileClientService.CreateNonceForMobileClientAsync(user.OwnSystemId!.Value, deviceInstallationService.GetDeviceId()).ConfigureAwait(true);

                var encryptedIntegrityTokenDto = new EncryptedIntegrityTokenDTO(nonceDto.Nonce, await integrityService.DoIntegrityCheckAsync(nonceDto.Nonce).ConfigureAwait(true), nonceDto.Created);

                var result = await mobileClientService.InterpretIntegrityTokenAsync(user.OwnSystemId!.Value, deviceInstallationService.GetDeviceId(), encryptedIntegrityTokenDto).ConfigureAwait(true);

                lock (lockObject)
                {
                    integrityState = result;
                }

                // Published after every completed check, passing or not, so subscribers can
                // re-read the state.
                eventAggregator.GetEvent<IntegrityIssueEvent>().Publish();

                if (!GetCurrentOverAllState())
                {
                    // Key removal runs unawaited; its errors are logged inside
                    // DeleteAllSystemKeysAsync.
                    DeleteAllSystemKeysAsync().SafeFireAndForget();
                }
            }
            catch (Exception e)
            {
                // Any failure keeps the previous integrityState, so the value returned below
                // reflects the older verdict.
                logger.LogError(e, "Cannot do Inegrity check");
            }

            return GetCurrentOverAllState();
        }

        /// <inheritdoc />
        public async Task<bool> GetIntegrityFromBackendAsync()
        {
            // While the app may not communicate with the device, the stored state is not fetched
            // and the call reports success.
            if (appStateService.OnboardingMode == callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode.OnboardingMode.AppMayNotCommunicateWithDevice)
            {
                return true;
            }

            if (!integrityService.HasIntegrityFeature())
            {
                return true;
            }

            try
            {
                var user = await UserClient.GetCurrentUserAsync(refresh: false).ConfigureAwait(true);

                // Reads the verdict the backend last stored for this device, without a new
                // platform check.
                var result = await mobileClientService.GetIntegrityStateForMobileClientAsync(user.OwnSystemId!.Value, deviceInstallationService.GetDeviceId()).ConfigureAwait(true);

                lock (lockObject)
                {
                    integrityState = result;
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "Get Integrity State forf tihs device");
            }

            // A failing state older than 15 minutes leads to one fresh check. A failing state
            // younger than that is returned as it is, which limits how often the platform check
            // runs.
            if (!GetCurrentOverAllState() && NeedShortlyRerunIntegrityCheck())
            {
                // The fresh check also removes system keys if it still fails.
                return await DoIntegrityCheckAsync().ConfigureAwait(true);
            }

            return GetCurrentOverAllState();
        }

        /// <remarks>
        /// It is a securety feature to delete all system keys from the device, if the integrity state is not given.
        /// </remarks>
        internal async Task DeleteAllSystemKeysAsync()
        {
            try
            {
                // Keys are removed for every system returned for the current user, not only the
                // user's own system.
                var systems = await UserClient.GetSystemsForCurrentUserAsync(refresh: false).ConfigureAwait(true);

                foreach (var system in systems)
                {
                    systemKeyHandlingService.RemoveSystemKeys(system.SystemId);
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, since this method is started unawaited.
                logger.LogError(e, "Error removing system keys.");
            }
        }

        /// <inheritdoc />
        public string GetIntegrityWarningPagePath()
        {
            // The unknown page is chosen only for a null device verdict together with an
            // UNEVALUATED app verdict; every other state maps to the issue page.
            if (integrityService != null && integrityState.DeviceRecognitionVerdict == null && integrityState.AppRecognitionVerdict == "UNEVALUATED")
            {
                return "IntegrityUnknownPage";
            }

            return "IntegrityIssuePage";
        }

        /// <inheritdoc/>
        public async Task IgnoreIntegrityResultAsync()
        {
            // The local state changes before the backend call, so checks made in the meantime
            // already see the ignoring result.
            integrityState = IntegrityResultDTO.CreateIgnoringIntegrityResult();

            // Cancel all open integrity issues
            var user = await UserClient.GetCurrentUserAsync(refresh: false).ConfigureAwait(true);
            // The backend call runs unawaited, so its failure does not surface through this method
            // and the local ignoring state remains.
            mobileClientService.IgnoreUnkownIntegrityStateForMobileClientAsync(user.OwnSystemId!.Value, deviceInstallationService.GetDeviceId()).SafeFireAndForget();
        }
    }
}
