/*
 * Runs a finger enrollment through the secondary device's JSON-RPC client and the locally cached
 * state, keeping the session, user, access property and finger of the enrollment in progress in
 * fields. InitEnrollmentAsync picks the access property id: the stored one for a re-enrollment, or
 * a new Guid otherwise. StartEnrollmentAsync sends the start call, and CreateEnrollmentMonitor
 * builds a local-mode monitor whose confirm and completed events call back into this class. On
 * confirmation the enrollment is confirmed on the device once. On completion the access property
 * is added to the stored state, saved, and EnrollmentCompleted is raised as succeeded or failed.
 */
using callerio.biOnyx.Mobile.Core.AppState;
using callerio.biOnyx.Mobile.Core.LocalMode;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Enrollment.Monitoring;
using callerio.biOnyx.Shared.Models.DTO.Enrollment;
using System;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Mobile.Core.LocalMode.DataModel;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;

namespace callerio.biOnyx.Mobile.Core.Services.Enrollment
{
    using AccessProperty = callerio.biOnyx.Mobile.Core.LocalMode.DataModel.AccessProperty;
    public class EnrollmentServiceClientLocalMode : IEnrollmentServiceClient
    {
        private readonly IAppStateService appStateService;
        private readonly IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider;

        private IStateSynchronizer StateSynchronizer => stateSynchronizerProvider.ServiceClient;

        /// <summary>
        /// These four fields describe the current enrollment. Init and Start set them, and
        /// CreateEnrollmentMonitor and both handlers read them.
        /// </summary>
        private int? sessionId;
        private Guid? userId;
        private Guid? accessPropertyId;
        private FingerIdentifier? fingerId;

        /// <summary>
        /// The lock guards only the check-and-set of isBusy, so confirm and completion handling
        /// never overlap. A handler that finds isBusy set returns at once and does nothing.
        /// </summary>
        private readonly object isBusyLock = new object();
        /// <summary>
        /// Set only after the device accepted a confirmation. Init and Start reset it, so each
        /// enrollment is confirmed at most once.
        /// </summary>
        private bool isConfirmed;
        private bool isBusy;
        public event EventHandler<AsyncEventArgs<EnrollmentResponseDTO>> EnrollmentCompleted;

        public EnrollmentServiceClientLocalMode(IAppStateService appStateService,
            IServiceClientProvider<IStateSynchronizer> stateSynchronizerProvider)
        {
            this.appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            this.stateSynchronizerProvider = stateSynchronizerProvider ?? throw new ArgumentNullException(nameof(stateSynchronizerProvider));
        }

        public Task CancelEnrollmentAsync(CancelEnrollmentRequestDTO request)
        {
            string accessToken = StateSynchronizer.AccessToken?.Value;

            // A request without a session id is sent with -1.
            return appStateService.CurrentDeviceConnection.SecondaryDeviceDeviceConnection.JsonRpcClient.QuitAccessPropertyEnrollmentAsync(request.AccessPropertyId, request.SessionId.GetValueOrDefault(-1), accessToken);
        }

        public async Task<InitEnrollmentResponseDTO> InitEnrollmentAsync(InitEnrollmentRequestDTO request)
        {
            // Clearing the session means a confirm notification that arrives before
            // StartEnrollmentAsync fails validation in the handler.
            sessionId = null;
            userId = request.UserId;
            fingerId = request.FingerId;

            if (request.IsReEnrollment)
            {
                var localModeSystem = await StateSynchronizer.LoadFromCacheAsync().ConfigureAwait(false);
                // Single throws unless exactly one cached access property is enrolled for this
                // user and finger. An Enrolled value of null counts as not enrolled.
                var sampleAccessProperty = localModeSystem.AccessProperties.Single(x => x.Enrolled.GetValueOrDefault() && x.UserId == userId && x.FingerId == fingerId);
                accessPropertyId = sampleAccessProperty.Id;
            }
            else
            {
                // A new enrollment gets an id generated here. It reaches the stored state only
                // when completion is handled.
                accessPropertyId = Guid.NewGuid();
            }



            isConfirmed = false;

            // The notification URI carries the id (see ToUri). The token is null when the
            // synchronizer holds none.
            var result = new InitEnrollmentResponseDTO(accessPropertyId.Value, new NotificationConnectionInfoDTO(ToUri(accessPropertyId.Value), StateSynchronizer.AccessToken?.Value));

            return result;
        }

        public Task StartEnrollmentAsync(StartEnrollmentRequestDTO request)
        {
            string accessToken = StateSynchronizer.AccessToken?.Value;
            var jsonRpcClient = appStateService.CurrentDeviceConnection.SecondaryDeviceDeviceConnection.JsonRpcClient;

            // The request's ids replace those chosen by InitEnrollmentAsync, so later
            // notifications are checked against these.
            sessionId = request.SessionId;
            accessPropertyId = request.AccessPropertyId;
            fingerId = request.FingerId;


            isConfirmed = false;
            // fingerId.Value throws if the request had no finger. The finger is sent as its
            // integer value.
            return jsonRpcClient.StartEnrollmentAsync(accessPropertyId.Value, sessionId, (int)fingerId.Value, accessToken);
        }

        public IFingerEnrollmentMonitor CreateEnrollmentMonitor(NotificationConnectionInfoDTO connectionInfo, int sessionId)
        {
            // The monitor is bound to the current access property, so Init or Start must come
            // first.
            if (!accessPropertyId.HasValue)
            {
                throw new InvalidOperationException($"{nameof(accessPropertyId)} has not been set.");
            }
            var deviceConnection = appStateService.CurrentDeviceConnection.SecondaryDeviceDeviceConnection;
            // The monitor gets its token from connectionInfo, not from the state synchronizer.
            var monitor = new FingerEnrollmentMonitorLocalMode(accessPropertyId.Value, sessionId, deviceConnection, connectionInfo.AccessToken, TimeSpan.FromSeconds(10));
            monitor.ConfirmEnrollment += OnConfirmEnrollment;
            monitor.EnrollmentCompleted += OnEnrollmentCompleted;

            return monitor;
        }

        private void OnConfirmEnrollment(object sender, AsyncEventArgs<EnrollmentNotificationDTO> e)
        {
            // Handing back the task lets the monitor await the confirmation, while this handler
            // itself returns synchronously.
            e.Task = OnConfirmEnrollmentAsync(e.Data);
        }

        private async Task OnConfirmEnrollmentAsync(EnrollmentNotificationDTO enrollmentNotificationDTO)
        {
            lock (isBusyLock)
            {
                if (isBusy)
                {
                    return;
                }
                isBusy = true;
            }
            try
            {
                // Early returns still pass through finally, so isBusy is cleared.
                if (isConfirmed)
                {
                    // already confirmed
                    return;
                }

                if (!accessPropertyId.HasValue)
                {
                    throw new InvalidOperationException($"{nameof(accessPropertyId)} has not been set.");
                }
                // A notification for another access property is rejected and, like every failure
                // here, ignored.
                if (accessPropertyId.Value != enrollmentNotificationDTO.AccessPropertyId)
                {
                    throw new ArgumentException("Wrong AccessPropertyId specified.", nameof(enrollmentNotificationDTO));
                }
                if (!sessionId.HasValue)
                {
                    throw new InvalidOperationException($"{nameof(sessionId)} has not been set.");
                }

                string accessToken = StateSynchronizer.AccessToken?.Value;

                await appStateService.CurrentDeviceConnection.SecondaryDeviceDeviceConnection.JsonRpcClient.ConfirmAccessPropertyEnrollmentAsync(accessPropertyId.Value, sessionId.Value, accessToken).ConfigureAwait(false);

                // Any exception, including the validation ones above, leaves isConfirmed false, so
                // a later notification tries again.
                isConfirmed = true;
            }
            catch (Exception)
            {
                // ignore
            }
            finally
            {
                isBusy = false;
            }
        }

        private void OnEnrollmentCompleted(object sender, AsyncEventArgs<EnrollmentResponseDTO> e)
        {
            e.Task = OnEnrollmentCompletedAsync(e.Data);
        }

        private async Task OnEnrollmentCompletedAsync(EnrollmentResponseDTO enrollmentResponseDTO)
        {
            lock (isBusyLock)
            {
                // A completion that arrives while a confirmation is running is dropped, and
                // EnrollmentCompleted is not raised for it.
                if (isBusy)
                {
                    return;
                }
                isBusy = true;
            }

            // Holds the failure so subscribers are notified before it is thrown.
            Exception exception = null;

            try
            {
                if (!userId.HasValue)
                {
                    throw new InvalidOperationException($"{nameof(userId)} has not been set.");
                }
                if (!accessPropertyId.HasValue)
                {
                    throw new InvalidOperationException($"{nameof(accessPropertyId)} has not been set.");
                }
                if (accessPropertyId.Value != enrollmentResponseDTO.AccessPropertyId)
                {
                    throw new ArgumentException("Wrong AccessPropertyId specified.", nameof(enrollmentResponseDTO));
                }
                if (!fingerId.HasValue)
                {
                    throw new InvalidOperationException($"{nameof(fingerId)} has not been set.");
                }

                // Failures while loading or saving the stored state are kept like the validation
                // ones, so EnrollmentCompleted reports a finger that was not persisted as failed.
                try
                {
                    var localModeSystem = await StateSynchronizer.LoadAsync(false, default, true).ConfigureAwait(false);

                    // An existing access property, as in a re-enrollment, is left as it is. Only a
                    // missing one is created as a Finger property for the stored user and finger.
                    var accessProperty = localModeSystem.AccessProperties.TryFind(enrollmentResponseDTO.AccessPropertyId);
                    if (accessProperty == null)
                    {
                        accessProperty = new AccessProperty(enrollmentResponseDTO.AccessPropertyId, userId.Value, AccessPropertyTypeEnum.Finger, fingerId.Value, true);
                        localModeSystem.AccessProperties.Add(accessProperty);
                    }

                    var jsonRpcClient = appStateService.CurrentDeviceConnection.SecondaryDeviceDeviceConnection.JsonRpcClient;

                    await StateSynchronizer.SaveAsync(localModeSystem).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    exception = e;
                }
            }
            catch (Exception e)
            {
                exception = e;
            }
            finally
            {
                // Runs in finally so subscribers hear of completion even when validation or saving
                // failed, then as not succeeded; the exception is rethrown only after they have
                // finished.
                try
                {
                    // On failure, subscribers get a copy with the same id and false in place of
                    // the received response.
                    await OnEnrollmentAndSaveCompletedAsync(exception == null ? enrollmentResponseDTO : new EnrollmentResponseDTO(enrollmentResponseDTO.AccessPropertyId, false)).ConfigureAwait(false);
                }
                finally
                {
                    isBusy = false;
                }
            }

            if (exception != null)
            {
                // The failure reaches whoever awaits the task this class handed back through the
                // monitor's event args.
                throw exception;
            }
        }

        private async Task OnEnrollmentAndSaveCompletedAsync(EnrollmentResponseDTO enrollmentResponseDTO)
        {
            var args = new AsyncEventArgs<EnrollmentResponseDTO>(enrollmentResponseDTO);
            EnrollmentCompleted?.Invoke(this, args);
            // Awaiting the task a subscriber puts in args keeps isBusy set until that subscriber
            // has finished.
            await args.Task.ConfigureAwait(false);
        }

        private static string ToUri(Guid accessPropertyId)
        {
            // The "D" format gives the hyphenated form of the Guid, which escaping leaves as it
            // is. The result reads urn:bionyx:parameters?accessPropertyId=<id>.
            string accessPropertyIdAsString = Uri.EscapeDataString(accessPropertyId.ToString("D"));
            return new Uri($"urn:bionyx:parameters?accessPropertyId={accessPropertyIdAsString}", UriKind.Absolute).ToString();
        }
    }
}
