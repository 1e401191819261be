/*
 * Manages the app's single active device connection, either by reconnecting to a known device or
 * by joining a new one with a serialized token. Both public connect paths follow the same order.
 * They refuse to start while another attempt is running, tear down the previous connection and
 * cached state through CleanupConnectionAsync, and store the chosen connection in the app state
 * service. Then they run the device handshake. Reconnect reads the cached system, records known
 * and default devices, and either reloads the data model at once or schedules a background load
 * from the device five seconds later. Token connect exchanges a recovery or invitation token
 * before initializing the system.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using callerio.biOnyx.Device.DeviceCommunication.Clients;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetOnboardingMode;
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.MockService;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Mobile.Core.LocalMode.Datamodel;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.KnownDevices;
using Microsoft.Extensions.Logging;

namespace callerio.biOnyx.Mobile.Core.Services.Reconnect
{
    using User = callerio.biOnyx.Mobile.Core.LocalMode.DataModel.User;
    public class ReconnectService : IReconnectService, IDisposable
    {
        private readonly IAppStateService appStateService;
        private readonly IKnownConnectedDevicesService knownConnectedDevicesClient;
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;
        private readonly ITokenManager tokenManager;
        private readonly ILogger<ReconnectService> logger;
        /// <summary>
        /// Owns one background thread that runs the delayed data-model loads queued by
        /// ReconnectBleDeviceAsync; it is disposed in Dispose(bool).
        /// </summary>
        private readonly EventLoopScheduler eventLoopScheduler = new EventLoopScheduler();

        private bool disposedValue;
        /// <summary>
        /// Set for the whole of ReconnectAsync(device) or ConnectWithTokenAsync and reset in their
        /// finally blocks, so a call made while one is in progress returns false without touching
        /// any state.
        /// </summary>
        private bool isConnecting;

        /// <summary>
        /// Reads the provider's ServiceClient on every use; nothing is cached in this class.
        /// </summary>
        private IStateSynchronizer StateSynchronizer => stateSynchronizerProvider.ServiceClient;

        public ReconnectService(IAppStateService appStateService,
            IKnownConnectedDevicesService knownConnectedDevicesClient,
            IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider,
            ITokenManager tokenManager,
            ILogger<ReconnectService> logger)
        {
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.knownConnectedDevicesClient = knownConnectedDevicesClient ?? throw new ArgumentNullException(nameof(knownConnectedDevicesClient));
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
            this.tokenManager = tokenManager ?? throw new ArgumentNullException(nameof(tokenManager));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Returns app state to the no-connection baseline and is run before every new connection
        /// attempt and after a failed reconnect. It clears the reconnect flag, resets the
        /// onboarding mode, disconnects and drops any current connection, and clears the
        /// synchronizer cache and the stored system id and location.
        /// </summary>
        public async Task CleanupConnectionAsync()
        {
            appStateService.ReconnectRequired = false;
            appStateService.OnboardingMode = OnboardingMode.ValidFactoryProduced;

            if (appStateService.CurrentDeviceConnection is not null)
            {
                logger.LogInformation("Disconnected from previous Connection. Allowed only one at a time.");

                await appStateService.CurrentDeviceConnection.DisconnectAsync().ConfigureAwait(true);

                appStateService.CurrentDeviceConnection = null;
            }

            StateSynchronizer.ClearCache();
            appStateService.ClearSystemIdAndLocation();
        }

        /// <summary>
        /// A null sequence gives null. When a default device with a non-empty id is stored and
        /// anything was discovered, only the device whose SerialNumber matches is returned, or null
        /// if none matches; SingleOrDefault throws if two discovered devices share that serial. For
        /// example, default "A" with discovered [B, A] gives A, and with [B] gives null. Without
        /// such a default, the first discovered device is returned only when no connection is
        /// current; otherwise the result is null.
        /// </summary>
        public IDeviceConnection SelectCorrectDevice(IEnumerable<IDeviceConnection> devices)
        {
            if (devices == null)
            {
                return null;
            }

            // Materialized once so the sequence is enumerated a single time and can be indexed
            // below.
            var discoveredDevices = devices.ToList();
            var defaultDev = knownConnectedDevicesClient.GetDefaultDevice();

            // only connect to default Device
            if (defaultDev != null && !string.IsNullOrEmpty(defaultDev.Id) && discoveredDevices.Any())
            {
                return discoveredDevices
                    .SingleOrDefault(d => d.SerialNumber == defaultDev.Id);
            }

            // if there is no default Device select first available Device
            // if connection to default timed out use another available Ble
            if (appStateService.CurrentDeviceConnection == null && discoveredDevices.Any())
            {
                if (defaultDev != null && !string.IsNullOrEmpty(defaultDev.Id))
                {
                    return discoveredDevices.Find(d => d.SerialNumber != defaultDev.Id);
                }

                return discoveredDevices[0];
            }

            return null;
        }

        /// <summary>
        /// Expects ReconnectAsync to have stored a non-null CurrentDeviceConnection. Any exception
        /// from the awaited steps resets state through CleanupConnectionAsync and is rethrown, so
        /// the caller sees the failure with no half-open connection left in app state.
        /// </summary>
        private async Task ReconnectBleDeviceAsync()
        {
            LocalModeSystem localModeSystem;

            try
            {
                await appStateService.CurrentDeviceConnection.ConnectForLocalModeAsync().ConfigureAwait(false);

                localModeSystem = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(false);
                appStateService.CurrentSystemId = localModeSystem.Id;
                // The system id and reconnect flag come from the cached model before the device is
                // queried, so app state is filled even if the later load from the device fails.
                appStateService.ReconnectRequired = true;

                knownConnectedDevicesClient.AddKnownConnectedDevice(localModeSystem.Devices);
                knownConnectedDevicesClient.AddOrUpdateDefaultDevice(localModeSystem.Devices);

                // An outdated cached model is reloaded right away and awaited, so its failures
                // reach the catch below. Otherwise the model is loaded later in the background.
                if (StateSynchronizer.IsDataModelOutDated(localModeSystem))
                {
                    await StateSynchronizer.LoadAsync(true).ConfigureAwait(false);
                }
                else
                {
                    var jsonRpcClient = appStateService.CurrentDeviceConnection?.JsonRpcClient ?? throw new InvalidOperationException("JsonRpcClient is not available.");
                    // With the mock client, both the RPC logic connection and the deferred load
                    // are skipped.
                    if (jsonRpcClient is not JsonRpcChannelClientMock)
                    {
                        // Not awaited: a failing RPC connect is only logged and does not trigger
                        // the cleanup in the catch below.
                        jsonRpcClient.LogicConnection.ConnectAsync()
                            .SafeFireAndForget(ex =>
                            {
                                logger.LogError(ex, "RPC Connect ended with an exception");
                            });

                        // Runs once, five seconds later, on eventLoopScheduler's thread, which
                        // blocks on the load. LoadDataModelFromDeviceAsync catches its own errors,
                        // so this handler only sees exceptions raised inside those handlers, such
                        // as a failing repair from cache.
                        Scheduler.Schedule(eventLoopScheduler, TimeSpan.FromSeconds(5), () =>
                        {
                            try
                            {
                                LoadDataModelFromDeviceAsync().GetAwaiter().GetResult();
                            }
                            catch (Exception ex)
                            {
                                logger.LogError(ex, "LM data model could not loaded.");
                            }
                        });
                    }
                }
            }
            catch (Exception)
            {
                // Only failures raised before the method returns reach here; the scheduled load
                // cannot trigger this cleanup.
                await CleanupConnectionAsync().ConfigureAwait(true);
                throw;
            }
        }

        /// <summary>
        /// A null selection still goes through the other overload, which cleans up the old
        /// connection and then returns false.
        /// </summary>
        public async Task<bool> ReconnectAsync(IEnumerable<IDeviceConnection> devices)
        {

            var device = SelectCorrectDevice(devices);
            return await ReconnectAsync(device).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns false when an attempt is already running, or when device is null after the
        /// previous connection has already been cleaned up. Exceptions from ReconnectBleDeviceAsync
        /// propagate, so true means the handshake completed.
        /// </summary>
        public async Task<bool> ReconnectAsync(IDeviceConnection device)
        {
            if (isConnecting)
            {
                return false;
            }

            try
            {
                isConnecting = true;

                await CleanupConnectionAsync().ConfigureAwait(false);

                appStateService.CurrentDeviceConnection = device;

                if (appStateService.CurrentDeviceConnection is null)
                {
                    logger.LogError("No device found to connect to. Aborting Reconnect!");
                    return false;
                }

                await ReconnectBleDeviceAsync().ConfigureAwait(false);
            }
            finally
            {
                isConnecting = false;
            }

            return true;
        }

        /// <summary>
        /// The token is deserialized before cleanup, so an exception there propagates while the
        /// current connection is still untouched. This path's handshake has no cleanup catch; an
        /// exception thrown by ConnectNewBleDeviceAsync propagates with the new device left as the
        /// current connection.
        /// </summary>
        public async Task<bool> ConnectWithTokenAsync(IDeviceConnection device, string tokenStr)
        {
            if (isConnecting)
            {
                return false;
            }

            try
            {
                isConnecting = true;

                var token = Token.DeserializeToken(tokenStr);

                await CleanupConnectionAsync().ConfigureAwait(false);
                appStateService.CurrentDeviceConnection = device;

                if (appStateService.CurrentDeviceConnection is null)
                {
                    logger.LogError("No device found to connect to. Aborting Reconnect!");
                    return false;
                }

                await ConnectNewBleDeviceAsync(token).ConfigureAwait(false);
            }
            finally
            {
                isConnecting = false;
            }

            return true;
        }

        /// <summary>
        /// Precondition: CurrentDeviceConnection was just set by ConnectWithTokenAsync. The RPC
        /// logic connection is awaited here, unlike on reconnect, but its failure is only logged
        /// and the token exchange is still attempted.
        /// </summary>
        private async Task ConnectNewBleDeviceAsync(Token token)
        {
            await appStateService.CurrentDeviceConnection.ConnectForLocalModeAsync().ConfigureAwait(false);

            var jsonRpcClient = appStateService.CurrentDeviceConnection?.JsonRpcClient ?? throw new InvalidOperationException("JsonRpcClient is not available.");

            if (jsonRpcClient is not JsonRpcChannelClientMock)
            {
                try
                {
                    await jsonRpcClient.LogicConnection.ConnectAsync().ConfigureAwait(false);

                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "RPC Connect ended with an exception");
                }
            }

            // Only Recovery and Invite tokens are accepted. Any other type throws before the
            // system id, reconnect flag or known devices are written.
            if (token.TokenType == callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken.TokenType.Recovery)
            {
                await tokenManager.ExchangeRecoveryTokenAsync(token).ConfigureAwait(false);
            }
            else if (token.TokenType == callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken.TokenType.Invite)
            {
                await tokenManager.ExchangeInvitationTokenAsync(token).ConfigureAwait(false);
            }
            else
            {
                throw new InvalidOperationException("invalid token");
            }

            // The cached system is read only after the token exchange has been awaited.
            var localModeSystem = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(false);

            appStateService.CurrentSystemId = localModeSystem.Id;
            appStateService.ReconnectRequired = true;

            await StateSynchronizer.InitializeExistingSystemAsync(localModeSystem.Id).ConfigureAwait(false);

            knownConnectedDevicesClient.AddKnownConnectedDevice(localModeSystem.Devices);
            knownConnectedDevicesClient.AddOrUpdateDefaultDevice(localModeSystem.Devices);
        }

        /// <summary>
        /// Forces a full reload and compares the current user's role before and after it, notifying
        /// app state only when the role differs. Synchronization is then started without awaiting;
        /// its exceptions are logged at information level and never reach the handlers below. A
        /// null user from either query throws inside the try and is reported as a communication
        /// error.
        /// </summary>
        private async Task LoadDataModelFromDeviceAsync()
        {
            try
            {
                var oldUserModel = await StateSynchronizer.GetCurrentUserAsync().ConfigureAwait(false);
                User oldUser = oldUserModel.Item1;

                var localModeSystem = await StateSynchronizer.LoadAsync(true).ConfigureAwait(false);

                var newUserModel = await StateSynchronizer.GetCurrentUserAsync().ConfigureAwait(false);
                var newUser = newUserModel.Item1;

                if (oldUser.Role != newUser.Role)
                {
                    appStateService.UserRoleChanged(newUser.Role);
                }

                StateSynchronizer.SynchronizeAsync(localModeSystem)
                    .SafeFireAndForget(ex =>
                    {
                        logger.LogInformation(ex, "SynchronizeAsync ended with an exception");
                    });
            }
            catch (ValidationException ex)
            {
                logger.LogError(ex, "LM data model is corrupt.");
                appStateService.LmDataModelNotLoaded(DataModelError.DataValidationError);
                await StateSynchronizer.RepairDataModelFromCacheAsync().ConfigureAwait(false);
            }
            catch (JsonRPCException ex)
            {
                // JSON-RPC errors are split by message text: those containing "Jwt-Auth:" are
                // reported as token errors, and all others as communication errors.
                if (ex.Message.Contains("Jwt-Auth:"))
                {
                    logger.LogError(ex, "LM access token is not valid any more.");
                    appStateService.LmDataModelNotLoaded(DataModelError.TokenError);
                }
                else
                {
                    logger.LogError(ex, "LM data model could not loaded.");
                    appStateService.LmDataModelNotLoaded(DataModelError.CommunicationError);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "LM data model could not loaded.");
                appStateService.LmDataModelNotLoaded(DataModelError.CommunicationError);
            }
        }

        /// <summary>
        /// True only when the device's serial number is among the known devices and its stored
        /// access token lists the Admin scope. The &amp;&amp; short-circuits, so no token is loaded
        /// for an unknown device, and a null token or scope list compares unequal to true and
        /// yields false.
        /// </summary>
        public async Task<bool> HasAdminTokenForDeviceAsync(IDeviceConnection device)
        {
            return knownConnectedDevicesClient.GetKnownConnectedDevices()
                       .FirstOrDefault(d => d.Id == device.SerialNumber)
                       is not null &&
                (await StateSynchronizer.LoadAccessTokenAsync(device.SerialNumber).ConfigureAwait(false))
                ?.GetScopes()?.Contains(callerio.biOnyx.Device.DeviceCommunication.CommandsData.IssueToken.IssueScope.Admin) == true;
        }

        /// <summary>
        /// Collects associated serial numbers per token issuer for every known device with a
        /// non-empty id whose type IsDline rejects. A device without a stored token, or whose token
        /// has no associated list, is skipped. When two tokens share an issuer, only the first
        /// one's list is kept; for example, devices D1 and D2 both issued by "X" yield a single "X"
        /// entry holding D1's list.
        /// </summary>
        public async Task<Dictionary<string, IEnumerable<string>>> GetAssociatedDevicesAsync(CancellationToken cancellationToken)
        {
            Dictionary<string, IEnumerable<string>> associatedSerialNumbers = new Dictionary<string, IEnumerable<string>>();

            var allDevices = knownConnectedDevicesClient.GetKnownConnectedDevices();
            foreach (var device in allDevices)
            {
                if (!string.IsNullOrEmpty(device.Id) && !callerio.biOnyx.Shared.Device.DeviceTypeHelper.IsDline(device.DeviceType))
                {
                    // Set on every matching device, before its token is loaded.
                    appStateService.OnboardingMode = OnboardingMode.ValidFactoryProduced;

                    var token = await StateSynchronizer.LoadAccessTokenAsync(device.Id, cancellationToken).ConfigureAwait(false);
                    if (token != null)
                    {
                        string iss = token.GetIss();
                        IEnumerable<string> associated = token.GetAssDevs();
                        if (!associatedSerialNumbers.ContainsKey(iss) && associated != null)
                        {
                            associatedSerialNumbers.Add(iss, associated);
                        }
                    }
                }
            }

            return associatedSerialNumbers;
        }

        /// <summary>
        /// Always returns a single entry keyed by the token's issuer; unlike the async overload, a
        /// null associated list is stored as is.
        /// </summary>
        public Dictionary<string, IEnumerable<string>> GetAssociatedDevices(Token accessToken)
        {
            Dictionary<string, IEnumerable<string>> associatedSerialNumbers = new Dictionary<string, IEnumerable<string>>();

            string iss = accessToken.GetIss();
            IEnumerable<string> associated = accessToken.GetAssDevs();
            associatedSerialNumbers.Add(iss, associated);

            return associatedSerialNumbers;
        }

        /// <summary>
        /// The disposedValue flag turns repeated calls into no-ops, and the scheduler is disposed
        /// only when called with disposing set to true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    eventLoopScheduler.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
