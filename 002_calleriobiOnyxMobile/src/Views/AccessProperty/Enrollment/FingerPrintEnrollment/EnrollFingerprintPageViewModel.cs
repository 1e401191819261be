/*
 * Runs one fingerprint enrollment screen. On arrival it reads the session id and optional
 * notification connection info, and the wizard's FingerEnrollmentData. When connection info is
 * present, it starts the enrollment on the server under a new random session id and subscribes to
 * a monitor bound to that id. The monitor's completion, notification and failure events are moved
 * onto the main thread. Notifications update a bound EnrollmentStateViewModel, while completion,
 * failure and cancellation ask the shared wizard for the next navigation target. Leaving the page
 * disposes the monitor and lets the screen turn off again.
 */
namespace callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.FingerPrintEnrollment
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Security.Cryptography;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using AsyncAwaitBestPractices;
    using callerio.biOnyx.Mobile.Common.Commands;
    using callerio.biOnyx.Mobile.Common.PageViewModels;
    using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
    using callerio.biOnyx.Mobile.Common.Wizard;
    using callerio.biOnyx.Mobile.Core.Device;
    using callerio.biOnyx.Mobile.Core.Localization;
    using callerio.biOnyx.Mobile.Core.PlatformServices;
    using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
    using callerio.biOnyx.Mobile.Core.Services.Common;
    using callerio.biOnyx.Mobile.Core.Services.Enrollment;
    using callerio.biOnyx.Mobile.Core.Services.Enrollment.Monitoring;
    using callerio.biOnyx.Mobile.Core.UserInteraction;
    using callerio.biOnyx.Mobile.Views.AccessProperty.Enrollment.Wizard;
    using callerio.biOnyx.Shared.Models.DTO.Enrollment;
    using Microsoft.Extensions.Logging;
    using Prism.Navigation;
    using Xamarin.Forms;

    public class EnrollFingerprintPageViewModel : PageViewModel
    {
        private readonly IEnrollFingerprintWizard enrollFingerprintWizard;
        private readonly IServiceClientProvider<IEnrollmentServiceClient> enrollmentClientProvider;
        private readonly IRuntimePlatform runtimePlatform;
        private readonly IUserInteractionService userInteractionService;
        private readonly IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider;
        private readonly ILogger<EnrollFingerprintPageViewModel> logger;
        /// <summary>
        /// Taken from the wizard in HandleOnNavigatedToAsync; while it is null, StartEnrolmentAsync
        /// does nothing and CancelAsync skips the confirmation dialog.
        /// </summary>
        private FingerEnrollmentData currentFingerEnrollmentData;
        private EnrollmentStateViewModel currentEnrollmentState;
        private IFingerEnrollmentMonitor fingerEnrollmentMonitor;
        private NotificationConnectionInfoDTO notificationConnectionInfo;
        /// <summary>
        /// Set by CancelAsync so that the failure event caused by our own cancellation does not
        /// navigate to the failure page; cleared on every OnNavigatedTo.
        /// </summary>
        private bool cancelEnrollment = false;
        /// <summary>
        /// Template count from the previous notification, kept only to detect the step from 4 to 5
        /// templates that marks the central image as finished.
        /// </summary>
        private int templateCountBefore;
        /// <summary>
        /// TryCount seen when the central image finished; later notifications with the same
        /// TryCount keep showing the central-image state.
        /// </summary>
        private int tryCountOnCentralImageFinished;
        /// <summary>
        /// Set by Next and never reset in this class, so once the user moves on, the central-image
        /// state is not shown again for this instance.
        /// </summary>
        private bool dontShowCentralTemplateAgain = false;

        public EnrollFingerprintPageViewModel(
            IEnrollFingerprintWizard enrollFingerprintWizard,
            IServiceClientProvider<IEnrollmentServiceClient> enrollmentClientProvider,
            IRuntimePlatform runtimePlatform,
            IUserInteractionService userInteractionService,
            IBaseServices baseServices,
            IServiceClientProvider<IAccessPropertyServiceClient> accessPropertyClientProvider,
            ILogger<EnrollFingerprintPageViewModel> logger)
            : base(baseServices)
        {
            // -1 means no session yet; it is replaced by the navigation parameter and then by the
            // random id from StartEnrolmentAsync.
            this.SessionId = -1;
            this.enrollFingerprintWizard = enrollFingerprintWizard ?? throw new ArgumentNullException(nameof(enrollFingerprintWizard));
            this.enrollmentClientProvider = enrollmentClientProvider ?? throw new ArgumentNullException(nameof(enrollmentClientProvider));
            this.runtimePlatform = runtimePlatform ?? throw new ArgumentNullException(nameof(runtimePlatform));
            this.userInteractionService = userInteractionService ?? throw new ArgumentNullException(nameof(userInteractionService));
            this.accessPropertyClientProvider = accessPropertyClientProvider ?? throw new ArgumentNullException(nameof(accessPropertyClientProvider));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            this.RetryCommand = this.CreateCommand(this.Retry);
            this.NextCommand = this.CreateCommand(this.Next);
            this.CancelCommand = this.CreateCommand(this.CancelAsync);
        }

        private IEnrollmentServiceClient EnrollmentClient
            => this.enrollmentClientProvider.ServiceClient;

        private IAccessPropertyServiceClient AccessPropertyClient
            => this.accessPropertyClientProvider.ServiceClient;

        [SuppressMessage("Design", "CA1721:Property names should not match get methods", Justification = "Data binding requirement")]
        public EnrollmentStateViewModel CurrentEnrollmentState
        {
            get => this.currentEnrollmentState;
            set => this.SetProperty(ref this.currentEnrollmentState, value);
        }

        public ICommand RetryCommand { get; }

        public ICommand NextCommand { get; }

        public ICommand CancelCommand { get; }

        public int SessionId { get; private set; }

        /// <summary>
        /// Bound by the view; it is re-raised through EnrollmentStateChangedCallback because it
        /// depends on the state object rather than on a backing field.
        /// </summary>
        public Color TitleColor
        {
            get
            {
                // Uses the AccentColor resource while the state asks for a yellow title, otherwise
                // OnPrimaryColor.
                if (this.CurrentEnrollmentState != null && this.CurrentEnrollmentState.ShowStateTitleInYellow)
                {
                    Application.Current.Resources.TryGetValue("AccentColor", out object accentColor);
                    return (Color)accentColor;
                }

                Application.Current.Resources.TryGetValue("OnPrimaryColor", out object onBackgroundColor);
                return (Color)onBackgroundColor;
            }
        }

        /// <summary>
        /// Passed to each new EnrollmentStateViewModel so that its state changes refresh the
        /// TitleColor binding.
        /// </summary>
        private void EnrollmentStateChangedCallback()
            => this.RaisePropertyChanged(nameof(this.TitleColor));

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Not awaited, so navigation continues while the monitor is torn down.
            this.DisposeEnrollmentMonitorAsync().SafeFireAndForget();

            this.runtimePlatform.KeepScreenOn = false;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The screen stays awake for the whole enrollment, and a cancel flag left from an
            // earlier visit is cleared so that real failures are handled again.
            this.runtimePlatform.KeepScreenOn = true;
            this.cancelEnrollment = false;
            base.OnNavigatedTo(parameters);

            // The async setup runs detached; its exceptions are handled inside
            // HandleOnNavigatedToAsync, which routes them to FailedEnrollmentAsync.
            this.HandleOnNavigatedToAsync(parameters).SafeFireAndForget();
        }

        internal async Task HandleOnNavigatedToAsync(INavigationParameters parameters)
        {
            try
            {
                // The session id is required; without it the catch block below treats the page as
                // an internal failure.
                if (parameters.TryGetValue("SessionId", out int sessionId))
                {
                    this.SessionId = sessionId;
                }
                else
                {
                    throw new InvalidOperationException($"Navigation parameter '{nameof(this.SessionId)}' is not available.");
                }

                // Optional: without connection info no enrollment is started and no monitor
                // exists, so the page only shows the initial state.
                if (parameters.TryGetValue("NotificationConnectionInfo", out NotificationConnectionInfoDTO notificationConnectionInfo))
                {
                    this.notificationConnectionInfo = notificationConnectionInfo;
                }

                // A fresh state object on every navigation, so notifications from an earlier visit
                // do not carry over.
                this.CurrentEnrollmentState = new EnrollmentStateViewModel(this.enrollFingerprintWizard, this.EnrollmentStateChangedCallback);

                if (this.enrollFingerprintWizard.FingerPrintEnrollmentData is not FingerEnrollmentData fingerEnrollmentData)
                {
                    throw new InvalidOperationException($"{nameof(this.HandleOnNavigatedToAsync)}: Unexpected: enrollmentData is not of type:{nameof(FingerEnrollmentData)}");
                }

                this.currentFingerEnrollmentData = fingerEnrollmentData;

                if (this.notificationConnectionInfo != null)
                {
                    // The order matters: StartEnrolmentAsync replaces SessionId, and the monitor
                    // must be created afterwards so that it listens on the new id.
                    await this.StartEnrolmentAsync().ConfigureAwait(true);
                    await this.CreateEnrollmentMonitorAsync(this.notificationConnectionInfo)
                              .ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                // The user and finger are logged only when the wizard still has enrollment data.
                if (this.enrollFingerprintWizard != null && this.enrollFingerprintWizard.FingerPrintEnrollmentData != null)
                {
                    this.logger.LogDebug(ex, $"{nameof(this.HandleOnNavigatedToAsync)}: Failed to start enrollment for user '{this.enrollFingerprintWizard.FingerPrintEnrollmentData.UserId}' " +
                        $"and finger '{this.enrollFingerprintWizard.FingerPrintEnrollmentData.Finger}'");
                }

                // Update state in chain of responsibility to give the user a chance to retry
                await this.FailedEnrollmentAsync(new(EnrollmentFailureReason.InternalFailure))
                          .ConfigureAwait(true);
            }
        }

        /// <summary>
        /// The upper bound is exclusive, so values run from 0 to int.MaxValue - 1, are never
        /// negative and cannot equal the -1 placeholder.
        /// </summary>
        private int GenerateRandomSessionIdValue()
            => RandomNumberGenerator.GetInt32(0, int.MaxValue);

        private async Task StartEnrolmentAsync()
        {
            if (this.currentFingerEnrollmentData != null)
            {
                this.SessionId = this.GenerateRandomSessionIdValue();

                var enrollmentData = new StartEnrollmentRequestDTO
                {
                    AccessPointId = this.currentFingerEnrollmentData.AccessPointId,
                    AccessPropertyId = this.enrollFingerprintWizard.AccessPropertyId,
                    SessionId = this.SessionId,
                    IsReEnrollment = this.currentFingerEnrollmentData.IsReEnrollment,
                    FingerId = this.currentFingerEnrollmentData.Finger
                };

                await this.EnrollmentClient.StartEnrollmentAsync(enrollmentData)
                          .ConfigureAwait(true);
            }
        }

        private async Task CreateEnrollmentMonitorAsync(NotificationConnectionInfoDTO connectionInfo)
        {
            // The monitor is bound to the current SessionId; HandleNotification still checks each
            // notification's id against it.
            this.fingerEnrollmentMonitor
                    = this.EnrollmentClient.CreateEnrollmentMonitor(connectionInfo, this.SessionId);

            this.fingerEnrollmentMonitor.EnrollmentCompleted += (_, e) =>
            {
                this.logger.LogInformation($"{nameof(this.CreateEnrollmentMonitorAsync)}: Received enrollment completion information [{e.Data}]");
                // The handler does not await the work; it hands the main-thread task back through
                // e.Task, because finishing updates bound state and navigates.
                e.Task = this.InvokeOnMainThreadAsync(this.FinishedEnrollmentAsync);
            };

            this.fingerEnrollmentMonitor.EnrollmentNotification += (_, e) =>
            {
                this.logger.LogInformation($"{nameof(this.CreateEnrollmentMonitorAsync)}: Received enrollment notification [{e.Data}]");
                e.Task = this.InvokeOnMainThreadAsync(() => this.HandleNotification(e.Data));
            };

            this.fingerEnrollmentMonitor.EnrollmentFailed += (_, e) =>
            {
                this.logger.LogError($"RegisterCallback: Enrollment failed [{e.Data}].");
                // A reason of zero is ignored, as is any failure that arrives after the user
                // cancelled.
                if (e.Data.Reason != 0 && !this.cancelEnrollment)
                {
                    e.Task = this.InvokeOnMainThreadAsync(() => this.FailedEnrollmentAsync(e.Data));
                }
            };

            // Nothing follows the await, so resuming off the main thread is harmless here.
            await this.fingerEnrollmentMonitor.EnableAsync()
                      .ConfigureAwait(false);
        }

        private async Task DisposeEnrollmentMonitorAsync()
        {
            if (this.fingerEnrollmentMonitor != null)
            {
                await this.fingerEnrollmentMonitor.DisposeAsync()
                          .ConfigureAwait(false);

                // Cleared so that a second call, from OnNavigatedFrom after
                // FinishedEnrollmentAsync, does nothing.
                this.fingerEnrollmentMonitor = null;
            }
        }

        /// <summary>
        ///     Handle the received notifications.
        /// </summary>
        /// <param name="notification">The notification.</param>
        private void HandleNotification(EnrollmentNotificationDTO notification)
        {
            // Notifications before HandleOnNavigatedToAsync has created the state have nothing to
            // update.
            if (this.CurrentEnrollmentState == null)
            {
                return;
            }

            // Notifications without a session id are accepted; those carrying another session's id
            // are logged and dropped.
            if (notification.SessionId.HasValue && this.SessionId != notification.SessionId)
            {
                this.logger.LogError($"{nameof(this.HandleNotification)}: unexpected sessionId[Current:{this.SessionId} -> notification:{notification.SessionId}]");
                return;
            }

            // Once an error is on screen, Success and Failure notifications must not overwrite it;
            // other states still pass.
            if (notification.State == Shared.Models.IoT.Messages.Enrollment.NotifyEnrollmentState.Success || notification.State == Shared.Models.IoT.Messages.Enrollment.NotifyEnrollmentState.Failure)
            {
                if (this.CurrentEnrollmentState.DisplayError)
                {
                    return;
                }
            }

            // For example, a previous count of 4 and a new count of 5 gives true, while 5 followed
            // by 5 gives false, so this fires only on the transition.
            var centralImageFinished = this.templateCountBefore == 4 && notification.TemplateCount == 5;

            // Updated before the early returns below, so lift and warning notifications also move
            // the count forward.
            this.templateCountBefore = notification.TemplateCount;

            // A Failure cancels vibration and restores the last valid state, then falls through to
            // the checks below instead of returning.
            if (notification.State == Shared.Models.IoT.Messages.Enrollment.NotifyEnrollmentState.Failure)
            {
                this.Retry();
            }

            if (notification.State == Shared.Models.IoT.Messages.Enrollment.NotifyEnrollmentState.CheckLift)
            {
                this.StartVibration();
                this.CurrentEnrollmentState.ShowLiftFingerState();
                return;
            }

            // A warning is shown only for a real extraction error, meaning neither None nor
            // Success, and never for a Failure notification, which Retry has already handled.
            if (notification.ExtractionResult != Shared.Models.IoT.Messages.Enrollment.ExtractionResult.None && notification.ExtractionResult != Shared.Models.IoT.Messages.Enrollment.ExtractionResult.Success && notification.State != Shared.Models.IoT.Messages.Enrollment.NotifyEnrollmentState.Failure)
            {
                this.StartVibration();
                this.CurrentEnrollmentState.ShowWarningState(notification.ExtractionResult);
                return;
            }

            if (notification.State == Shared.Models.IoT.Messages.Enrollment.NotifyEnrollmentState.Extracting)
            {
                this.StartVibration();
            }

            // Below five templates the normal progress view is used; from five on, the
            // central-image or extended view is used.
            if (notification.TemplateCount < 5)
            {
                this.CurrentEnrollmentState.ShowFingerprintState(notification.State, notification.TemplateCount, notification.Area);
            }
            else
            {
                // The first notification at the 4-to-5 step records its TryCount and shows the
                // central image. Later notifications with that TryCount keep that view, and any
                // other TryCount, or Next having been pressed, switches to the extended view.
                if (centralImageFinished && !this.dontShowCentralTemplateAgain)
                {
                    this.tryCountOnCentralImageFinished = notification.TryCount;
                    this.CurrentEnrollmentState.ShowCentralImageFinished(notification.State, notification.Area);
                    this.RaisePropertyChanged(nameof(this.CurrentEnrollmentState));
                }
                else if (this.tryCountOnCentralImageFinished == notification.TryCount && !this.dontShowCentralTemplateAgain)
                {
                    this.CurrentEnrollmentState.ShowCentralImageFinished(notification.State, notification.Area);
                    this.RaisePropertyChanged(nameof(this.CurrentEnrollmentState));
                }
                else
                {
                    this.CurrentEnrollmentState.ShowExtendedFingerprintState(notification.State, notification.Pattern, notification.Area);
                }
            }
        }

        private async Task FailedEnrollmentAsync(EnrollmentFailedDTO failure)
        {
            // Progress is reset so that the next attempt starts from zero.
            this.enrollFingerprintWizard.OldMaxPercentage = 0;

            // The wizard is told about the failure in every case, but its navigation target is
            // used only when the reason is not a duplicate.
            var getWizardNavigationResult = this.enrollFingerprintWizard.FailedEnrollment();

            if (failure.Reason == EnrollmentFailureReason.DuplicateFound)
            {
                await this.NavigationService.NavigateAsync("EnrollFingerprintFailedDuplicateFoundPage", null)
                          .ConfigureAwait(true);
            }
            else
            {
                await this.NavigationService.NavigateAsync(getWizardNavigationResult)
                          .ConfigureAwait(true);
            }
        }

        private async Task FinishedEnrollmentAsync()
        {
            this.enrollFingerprintWizard.OldMaxPercentage = 0;

            // Guards against handling completion twice, which would navigate twice.
            if (!this.enrollFingerprintWizard.HasEnrollmentAlreadyFinished)
            {
                var result = this.enrollFingerprintWizard.FingerPrintEnrolled();

                // The monitor is disposed before navigating, so no further events reach this page
                // after it has moved on.
                await this.DisposeEnrollmentMonitorAsync().ConfigureAwait(true);

                await this.NavigationService.NavigateAsync(result)
                          .ConfigureAwait(true);
            }
        }

        private void Retry()
        {
            this.CancelVibration();
            // The state object may still be null when a Failure arrives early or when the Retry
            // command fires before setup.
            this.CurrentEnrollmentState?.ShowLastValidState();
        }

        private void Next()
        {
            // This persists for the instance; HandleNotification checks it to stop showing the
            // central-image view.
            this.dontShowCentralTemplateAgain = true;
            this.CurrentEnrollmentState?.ShowExtendedFingerprintState(
                this.CurrentEnrollmentState.EnrollmentState,
                this.CurrentEnrollmentState.Pattern,
                this.CurrentEnrollmentState.Area);
        }

        private async Task CancelAsync()
        {
            // Only new users must confirm; answering No returns before anything is changed on the
            // server.
            if (this.currentFingerEnrollmentData?.IsNewUser ?? false)
            {
                if (!await this.userInteractionService.DisplayDialogAsync(Translations.CancelEnrollmentTitle,
                        Translations.CancelEnrollmentMessage,
                        Translations.Yes,
                        Translations.No)
                    .ConfigureAwait(true))
                {
                    return;
                }
            }

            // Set before the server call so that the EnrollmentFailed event caused by the
            // cancellation is suppressed.
            this.cancelEnrollment = true;

            try
            {
                // The request carries the current SessionId, which is the random id when an
                // enrollment was started and otherwise the navigation value.
                var cancelEnrollment = new CancelEnrollmentRequestDTO(
                    this.enrollFingerprintWizard.AccessPropertyId,
                    this.SessionId,
                    this.enrollFingerprintWizard.FingerPrintEnrollmentData.IsReEnrollment);
                await this.EnrollmentClient.CancelEnrollmentAsync(cancelEnrollment)
                          .ConfigureAwait(true);

                // Important: Skip the access property deletion for re-enrollment user/prints
                // Because our server will reject deleting of already used APs with 403, anyway,
                // but does not reject deleting od AP, that is available in enrollment server state for this AP
                // until enrollment finish. (!important after that enrollment service must be restarted).

                if (this.enrollFingerprintWizard.FingerPrintEnrollmentData != null
                    && !this.enrollFingerprintWizard.FingerPrintEnrollmentData.IsReEnrollment)
                {
                    // User that is in normal creation state is deleted during cancellation
                    await this.AccessPropertyClient.DeleteAccessPropertyAsync(this.enrollFingerprintWizard.AccessPropertyId)
                              .ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                // Server errors are only logged; the user still leaves the page below.
                this.logger.LogDebug(ex, $"{nameof(this.CancelAsync)}: Failed to cancel enrollment for access property with id '{this.enrollFingerprintWizard.AccessPropertyId}'");
            }
            finally
            {
                // Runs whether or not the server calls succeeded, so vibration never outlives the
                // page.
                this.CancelVibration();
            }

            // The wizard picks the target page after cancellation, even when the server calls
            // failed.
            var result = this.enrollFingerprintWizard.CancelEnrollment();
            await this.NavigationService.NavigateAsync(result)
                      .ConfigureAwait(true);
        }

        private void StartVibration()
        {
            try
            {
                // Called for lift, warning and extracting notifications; failures are logged and
                // never interrupt notification handling.
                this.runtimePlatform.HapticFeedbackOrVibrate(Xamarin.Essentials.HapticFeedbackType.Click, true, VibrationType.None);
            }
            catch (Exception ex)
            {
                this.logger.LogDebug(ex, $"{nameof(this.StartVibration)}: Failed to vibrate");
            }
        }

        private void CancelVibration()
        {
            try
            {
                // Called from Retry and CancelAsync; errors are swallowed for the same reason as
                // in StartVibration.
                this.runtimePlatform.CancelVibration();
            }
            catch (Exception ex)
            {
                this.logger.LogDebug(ex, $"{nameof(this.CancelVibration)}: Failed to cancel vibration");
            }
        }
    }
}
