/*
 * Handles fingerprint enrollment by calling a REST backend under the current system's path. It
 * also spreads one start-enrollment request over every identification device of an access point.
 * StartEnrollmentAsync asks the backend for the device ids and starts enrollment on each device in
 * turn. Depending on the device's firmware API version, it uses either a plain backend request or
 * an encrypted command. It then reports to the backend the ids of the devices that succeeded for
 * the same session. Monitors made by CreateEnrollmentMonitor pass their completion events on
 * through this client's EnrollmentCompleted event.
 */
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.EncryptedCommands;
using callerio.biOnyx.Mobile.Core.Services.Enrollment.Monitoring;
using callerio.biOnyx.Mobile.Core.Services.Notification;
using callerio.biOnyx.Shared.Constants;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Enrollment;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.Enrollment
{
    /// <summary>
    /// Event arguments that let a handler attach asynchronous work through Task; Task starts as an
    /// already completed task, so awaiting it is valid even when no handler replaced it.
    /// </summary>
    public sealed class AsyncEventArgs<T> : EventArgs
    {
        public T Data { get; }

        public Task Task { get; set; }

        public AsyncEventArgs(T data)
        {
            Data = data;
            Task = Task.CompletedTask;
        }
    }

    public class EnrollmentServiceClientBionyxMode : IEnrollmentServiceClient
    {
        #region Properties

        private readonly IDataAccess dataAccess;
        private readonly IAppStateService appStateService;
        private readonly IDeviceServiceClient deviceClient;
        private readonly IEncryptedCommandsServiceClient encryptedCommandsServiceClient;
        private readonly IServiceClientProvider<INotificationServiceClient> notificationServiceClientProvider;

        /// <summary>
        /// Path segment shared by every endpoint; with system id 7 the init endpoint becomes
        /// "System/7/Enrollment/init".
        /// </summary>
        private const string RestController = "Enrollment";

        #endregion

        #region Events

        public event EventHandler<AsyncEventArgs<EnrollmentResponseDTO>> EnrollmentCompleted;

        #endregion

        #region Constructor
        /// <summary>
        /// All five dependencies are required; a null one throws ArgumentNullException before any
        /// field is used.
        /// </summary>
        public EnrollmentServiceClientBionyxMode(IDataAccess dataAccess, IAppStateService appStateService, IDeviceServiceClient deviceClient,
            IEncryptedCommandsServiceClient encryptedCommandsServiceClient, IServiceClientProvider<INotificationServiceClient> notificationServiceClientProvider)
        {
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.deviceClient = deviceClient ?? throw new ArgumentNullException(nameof(deviceClient));
            this.encryptedCommandsServiceClient = encryptedCommandsServiceClient ?? throw new ArgumentNullException(nameof(encryptedCommandsServiceClient));
            this.notificationServiceClientProvider = notificationServiceClientProvider ?? throw new ArgumentNullException(nameof(notificationServiceClientProvider));
        }

        #endregion

        #region Public methods


        public Task<InitEnrollmentResponseDTO> InitEnrollmentAsync(InitEnrollmentRequestDTO request)
        {
            // The system id is read at call time, so a change of the current system takes effect
            // on the next request.
            var endpoint = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/init";

            return dataAccess.PostWithResultAsync<InitEnrollmentResponseDTO, InitEnrollmentRequestDTO>(endpoint, request);
        }


        public async Task StartEnrollmentAsync(StartEnrollmentRequestDTO request)
        {
            var identificationDeviceIds = await GetIdentificationDeviceIdsForAccessPointAsync(request.AccessPointId).ConfigureAwait(true);
            var successfulEnrollmentDeviceIds = new List<string>();
            // Devices are handled one after another; an exception from any device ends the method
            // before the backend learns which devices succeeded.
            foreach (var deviceId in identificationDeviceIds)
            {
                var response = await SendStartEnrollmentRequestAsync(request, deviceId).ConfigureAwait(true);

                // A null response, a failed one, or one answering for a different session does not
                // count as a successful device.
                if (response != null && response.IsSuccessful && response.SessionId == request.SessionId)
                    successfulEnrollmentDeviceIds.Add(deviceId);
            }

            // The summary is posted even when no device succeeded, in which case the list is
            // empty.
            var postRequest = new PostStartEnrollmentRequestDTO()
            {
                SuccessfulEnrollmentDeviceIds = successfulEnrollmentDeviceIds,
                AccessPointId = request.AccessPointId,
                AccessPropertyId = request.AccessPropertyId,
                SessionId = request.SessionId
            };

            await PostStartEnrollmentAsync(postRequest).ConfigureAwait(true);
        }


        public Task CancelEnrollmentAsync(CancelEnrollmentRequestDTO request)
        {
            var endpoint = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/cancel";

            return dataAccess.PostAsync(endpoint, request);
        }

        public Task<IEnumerable<string>> GetIdentificationDeviceIdsForAccessPointAsync(int accessPointId)
        {
            var endpoint = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/identificationDeviceIds";
            var query = new Dictionary<string, string>()
            {
                { "accessPointId", accessPointId.ToString() }
            };

            // The access point id travels as a query parameter, e.g. 12 becomes accessPointId=12.
            return dataAccess.GetAsync<IEnumerable<string>>(endpoint, query);
        }

        public Task<StartEnrollmentForSingleDeviceResponseDTO> StartEnrollmentForSingleDeviceAsync(StartEnrollmentForSingleDeviceRequestDTO request)
        {
            var endpoint = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/startSingle";

            return dataAccess.PostWithResultAsync<StartEnrollmentForSingleDeviceResponseDTO, StartEnrollmentForSingleDeviceRequestDTO>(endpoint, request);
        }

        public Task PostStartEnrollmentAsync(PostStartEnrollmentRequestDTO request)
        {
            var endpoint = $"System/{appStateService.GetCurrentSystemId()}/{RestController}/postStartEnrollment";

            return dataAccess.PostAsync(endpoint, request);
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Chooses per device between a plain backend start request and an encrypted command, based
        /// on the device's firmware API version.
        /// </summary>
        private async Task<StartEnrollmentForSingleDeviceResponseDTO> SendStartEnrollmentRequestAsync(StartEnrollmentRequestDTO request, string deviceId)
        {
            var deviceVersion = await deviceClient.GetDeviceVersionAsync(deviceId).ConfigureAwait(true);
            // The version number from the device is cast to the enum that the helper uses to
            // decide.
            var requiresEncryptedCommand = DeviceVersionHelper.RequiresEncryptedStartEnrollmentCommand((FirmwareAppApiVersion)deviceVersion.FirmwareAppApiVersion);
            StartEnrollmentForSingleDeviceResponseDTO response;
            if (!requiresEncryptedCommand)
            {
                // The shared request is narrowed to one device, keeping the session, access
                // property and re-enrollment flag.
                var requestForDevice = new StartEnrollmentForSingleDeviceRequestDTO
                {
                    DeviceId = deviceId,
                    AccessPropertyId = request.AccessPropertyId,
                    SessionId = request.SessionId,
                    IsReEnrollment = request.IsReEnrollment
                };
                response = await StartEnrollmentForSingleDeviceAsync(requestForDevice).ConfigureAwait(true);
            }
            else
            {
                // The encrypted path talks through the encrypted commands client and cannot be
                // cancelled, because it always passes CancellationToken.None.
                response = new StartEnrollmentForSingleDeviceResponseDTO(await encryptedCommandsServiceClient.StartEnrollmentAsync(deviceClient, deviceId, request, CancellationToken.None).ConfigureAwait(true));
            }

            return response;
        }
        #endregion

        /// <summary>
        /// Raises this client's event with itself as sender but the same args object, so a Task a
        /// handler assigns is visible to whoever holds e.
        /// </summary>
        private void OnEnrollmentCompleted(object sender, AsyncEventArgs<EnrollmentResponseDTO> e)
        {
            EnrollmentCompleted?.Invoke(this, e);
        }

        /// <inheritdoc/>
        public IFingerEnrollmentMonitor CreateEnrollmentMonitor(NotificationConnectionInfoDTO connectionInfo, int sessionId)
        {
            var monitor = new FingerEnrollmentMonitorBionyxMode(notificationServiceClientProvider, connectionInfo);
            // Each monitor created here feeds its completion events into this client's
            // EnrollmentCompleted event.
            monitor.EnrollmentCompleted += OnEnrollmentCompleted;
            return monitor;
        }
    }
}
