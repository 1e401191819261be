// Stands in for the fingerprint device's enrollment of a finger: the user's finger is placed and
// lifted as many times as the template needs, the device reports each step (on the enrollment
// notification channel and to getAPEnrollState), builds the template and waits for the app to
// confirm it before it stores the access property.
using System;
using System.Threading;
using System.Threading.Tasks;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetAccessPropertyEnrollmentState;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;
using callerio.biOnyx.Shared.Models.IoT.Messages.Enrollment;
using Newtonsoft.Json;

namespace FingerprintDevice
{
    internal sealed class EnrollmentRun
    {
        /// <summary>
        /// The method of the enrollment progress notification.
        /// </summary>
        public const string NotificationMethod = "notifyAPEnroll";

        private static readonly EnrollVector[] Guidance = { EnrollVector.Center, EnrollVector.Top, EnrollVector.Bottom, EnrollVector.Left, EnrollVector.Right };

        private readonly DeviceState state;
        private readonly Action<string> notify;
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly NotifyEnrollmentParams progress;

        public EnrollmentRun(DeviceState state, Guid accessPropertyId, int sessionId, bool sendNotifications, Action<string> notify)
        {
            this.state = state;
            this.notify = sendNotifications ? notify : null;
            AccessPropertyId = accessPropertyId;
            SessionId = sessionId;
            progress = new NotifyEnrollmentParams
            {
                AccessPropertyId = accessPropertyId,
                SessionId = sessionId,
                EnrollmentState = NotifyEnrollmentState.None,
                Pattern = new SatellitePattern(),
                Vectors = Array.Empty<EnrollVector>(),
            };
        }

        public Guid AccessPropertyId { get; }

        public int SessionId { get; }

        /// <summary>
        /// Whether the enrollment ended (stored, failed or quit).
        /// </summary>
        public bool IsFinished { get; private set; }

        public void Start() => _ = Task.Run(() => RunAsync(cancellation.Token));

        /// <summary>
        /// The progress as getAPEnrollState reports it. Call under the state's lock.
        /// </summary>
        public GetAccessPropertyEnrollmentStateResponseDto GetState()
            => new GetAccessPropertyEnrollmentStateResponseDto
            {
                AccessPropertyId = progress.AccessPropertyId,
                SessionId = progress.SessionId,
                EnrollmentState = progress.EnrollmentState,
                TryCount = progress.TryCount,
                TemplateCount = progress.TemplateCount,
                ExtractionResult = progress.ExtractionResult,
                AcceptanceResult = progress.AcceptanceResult,
                ConstructionResult = progress.ConstructionResult,
                Area = progress.Area,
                Vectors = progress.Vectors,
            };

        /// <summary>
        /// The app accepts the template: the access property is stored. False unless the template
        /// waits for confirmation. Call under the state's lock.
        /// </summary>
        public bool Confirm()
        {
            if (progress.EnrollmentState != NotifyEnrollmentState.Done)
            {
                return false;
            }

            if (!state.StoredAccessProperties.Contains(AccessPropertyId))
            {
                state.StoredAccessProperties.Add(AccessPropertyId);
            }

            Report(NotifyEnrollmentState.Success);
            IsFinished = true;
            return true;
        }

        /// <summary>
        /// The app gives the enrollment up. Call under the state's lock.
        /// </summary>
        public void Quit()
        {
            cancellation.Cancel();
            if (!IsFinished)
            {
                progress.ConstructionResult = ConstructionResult.None;
                Report(NotifyEnrollmentState.Failure);
                IsFinished = true;
            }
        }

        private async Task RunAsync(CancellationToken token)
        {
            try
            {
                int placements = Math.Max(1, state.Options.EnrollmentPlacements);
                for (int placement = 1; placement <= placements; placement++)
                {
                    Step(() =>
                    {
                        progress.Vectors = new[] { Guidance[(placement - 1) % Guidance.Length] };
                        progress.ExtractionResult = ExtractionResult.None;
                        progress.AcceptanceResult = AcceptanceResult.None;
                        Report(NotifyEnrollmentState.WaitForFinger);
                    });
                    await DelayAsync(token).ConfigureAwait(false);
                    Step(() =>
                    {
                        progress.TryCount++;
                        Report(NotifyEnrollmentState.Acquire);
                    });
                    await DelayAsync(token).ConfigureAwait(false);
                    Step(() =>
                    {
                        progress.ExtractionResult = ExtractionResult.Success;
                        Report(NotifyEnrollmentState.Extracting);
                    });
                    await DelayAsync(token).ConfigureAwait(false);
                    Step(() =>
                    {
                        progress.AcceptanceResult = AcceptanceResult.Accepted;
                        progress.TemplateCount = placement;
                        progress.Area = placement * 100 / placements;
                        progress.Pattern = CreatePattern(placement, placements);
                        Report(NotifyEnrollmentState.LiftFinger);
                    });
                    await DelayAsync(token).ConfigureAwait(false);
                    Step(() => Report(NotifyEnrollmentState.CheckLift));
                    await DelayAsync(token).ConfigureAwait(false);
                }

                Step(() =>
                {
                    progress.Vectors = Array.Empty<EnrollVector>();
                    Report(NotifyEnrollmentState.CalculateTemplate);
                });
                await DelayAsync(token).ConfigureAwait(false);
                Step(() =>
                {
                    progress.ConstructionResult = ConstructionResult.Success;
                    Report(NotifyEnrollmentState.Done);
                });
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void Step(Action action)
        {
            lock (state.Gate)
            {
                if (!cancellation.IsCancellationRequested)
                {
                    action();
                }
            }
        }

        private Task DelayAsync(CancellationToken token) => Task.Delay(state.Options.EnrollmentStepDuration, token);

        /// <summary>
        /// Satellites turn yellow as their area is first recorded and green once the template is
        /// complete.
        /// </summary>
        private static SatellitePattern CreatePattern(int placement, int placements)
        {
            SatelliteColor Color(int needed) => placement >= placements ? SatelliteColor.Green : placement >= needed ? SatelliteColor.Yellow : SatelliteColor.Grey;
            return new SatellitePattern { Top = Color(1), Bottom = Color(2), Left = Color(3), Right = Color(4) };
        }

        private void Report(NotifyEnrollmentState enrollmentState)
        {
            progress.EnrollmentState = enrollmentState;
            if (notify == null)
            {
                return;
            }

            var notification = new BaseNotificationDto<NotifyEnrollmentParams> { Method = NotificationMethod, Parameters = progress };
            string json = JsonConvert.SerializeObject(notification, Formatting.None);
            notify(json);
        }
    }
}
