/*
 * Runs a firmware update over a BLE device connection and reports its progress, then opens the
 * result page. On arrival, OnNavigatedTo reads the connection, the update type and the emergency
 * flag from the navigation parameters. RunUpdateAsync then starts a one-second duration timer and
 * a subscription to progress events, and awaits UpdateAsync. UpdateAsync works in two passes:
 * first it transfers an image to each part that has one and puts the other parts on a restart
 * list; then it authorizes or restarts every part, with the controller last. The isRunning flag
 * ties the steps together: it blocks a second start, keeps the timer alive and is cleared in a
 * finally block. CancelAsync cancels the token and goes back; a cancelled run ends without opening
 * the result page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Device.DeviceCommunication.CommandsData.GetLocalModeUpdateState;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Core.DeviceCommunication.Connection;
using callerio.biOnyx.Mobile.Core.Events;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.FormsServices.FirmwareUpdate;
using callerio.biOnyx.Shared.Models.Device;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.Views.Device.Update
{
    /// <summary>
    /// Runs a firmware update over BLE and shows its progress: reads the update service of the
    /// device, looks up the images for the update type, transfers them, authorizes the updated
    /// chips and restarts the others, then opens the result page.
    /// </summary>
    public class UpdateProgressPageViewModel : PageViewModel
    {
        /// <summary>
        /// Image shown while the update runs.
        /// </summary>
        private const string ProgressImage = "DownloadIcon";

        private readonly IFirmwareUpdateFromMobileDeviceService firmwareUpdateFromMobileDeviceService;
        private readonly IEventAggregator eventAggregator;
        private readonly ILogger<UpdateProgressPageViewModel> logger;

        /// <summary>
        /// The three inputs are kept so they can be passed unchanged to the result page once the
        /// run ends.
        /// </summary>
        private IDeviceConnection deviceConnection;
        private FirmwareUpdateType firmwareUpdateType;
        private bool isEmergencyUpdate;
        /// <summary>
        /// Exists only while a run is in progress and is set back to null afterwards, so
        /// CancelAsync's null check does nothing outside a run.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private SubscriptionToken progressSubscription;
        /// <summary>
        /// Set before the first await of a run and cleared in its finally block. It blocks a second
        /// start from OnNavigatedTo and decides whether the duration timer keeps firing.
        /// </summary>
        private bool isRunning;

        private string firmwareUpdateProgressImage;
        private string firmwareUpdateProgressText;
        private string updateDuration;

        public string FirmwareUpdateProgressImage
        {
            get => firmwareUpdateProgressImage;
            set => SetProperty(ref firmwareUpdateProgressImage, value);
        }

        public string FirmwareUpdateProgressText
        {
            get => firmwareUpdateProgressText;
            set => SetProperty(ref firmwareUpdateProgressText, value);
        }

        /// <summary>
        /// Time since the update started, as minutes and seconds.
        /// </summary>
        public string UpdateDuration
        {
            get => updateDuration;
            set => SetProperty(ref updateDuration, value);
        }

        public ICommand CancelCommand { get; }

        public UpdateProgressPageViewModel(IBaseServices baseServices,
            IFirmwareUpdateFromMobileDeviceService firmwareUpdateFromMobileDeviceService,
            IEventAggregator eventAggregator,
            ILogger<UpdateProgressPageViewModel> logger) : base(baseServices)
        {
            this.firmwareUpdateFromMobileDeviceService = firmwareUpdateFromMobileDeviceService ?? throw new ArgumentNullException(nameof(firmwareUpdateFromMobileDeviceService));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            CancelCommand = this.CreateCommand(CancelAsync);
        }

        /// <summary>
        /// The update starts on arrival; coming back to the page while it runs does not start a
        /// second one.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (isRunning)
            {
                return;
            }

            // When a key is missing, TryGetValue leaves its default: a null connection, the enum's
            // default value or false.
            parameters.TryGetValue("DeviceConnection", out IDeviceConnection connection);
            parameters.TryGetValue("FirmwareUpdateType", out FirmwareUpdateType type);
            parameters.TryGetValue("EmergencyUpdate", out bool emergencyUpdate);
            deviceConnection = connection;
            firmwareUpdateType = type;
            isEmergencyUpdate = emergencyUpdate;

            await RunUpdateAsync().ConfigureAwait(true);
        }

        private async Task RunUpdateAsync()
        {
            // Setting the flag before any await means that a second OnNavigatedTo during the run
            // returns at once.
            isRunning = true;
            cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;
            var startTime = DateTime.Now;

            FirmwareUpdateProgressImage = ProgressImage;
            FirmwareUpdateProgressText = string.Empty;
            // The "mm\:ss" format shows only the minutes and seconds parts of the span: 75 seconds
            // shows as 01:15, and 1 h 2 min 5 s as 02:05.
            UpdateDuration = TimeSpan.Zero.ToString(@"mm\:ss");
            // The timer keeps firing while the callback returns true, so the first tick after
            // isRunning is cleared stops it.
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                UpdateDuration = (DateTime.Now - startTime).ToString(@"mm\:ss");
                return isRunning;
            });
            // Progress is delivered on the UI thread, and the token is kept so that the finally
            // block can unsubscribe.
            progressSubscription = eventAggregator.GetEvent<UpdateProgressEvent>().Subscribe(OnUpdateProgress, ThreadOption.UIThread);

            string errorInfo = null;
            try
            {
                errorInfo = await UpdateAsync(token).ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
                // Cancelled by the user, who has already left the page.
                logger.LogInformation("Firmware update cancelled");
                // This return skips the result page. The finally block still runs before it takes
                // effect.
                return;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Firmware update failed");
                // Any other failure is mapped to the same generic text that a failed transfer or
                // authorization returns.
                errorInfo = Translations.DeviceUpdateCurrentlyNotPossible;
            }
            finally
            {
                isRunning = false;
                eventAggregator.GetEvent<UpdateProgressEvent>().Unsubscribe(progressSubscription);
                // The source is disposed and set to null here, so a later cancel tap cannot reach
                // a disposed source.
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }

            var parameters = new NavigationParameters
            {
                { "DeviceConnection", deviceConnection },
                { "FirmwareUpdateType", firmwareUpdateType },
                { "EmergencyUpdate", isEmergencyUpdate }
            };

            // ErrorInfo is added only on failure; a success result carries just the three inputs.
            if (errorInfo != null)
            {
                parameters.Add("ErrorInfo", errorInfo);
            }

            await NavigationService.NavigateAsync(Constants.NavigationConstants.Device.DeviceUpdateResultPage, parameters).ConfigureAwait(true);
        }

        /// <summary>
        /// Returns null when every chip took its update, else the text the result page shows.
        /// </summary>
        private async Task<string> UpdateAsync(CancellationToken token)
        {
            var bleFirmwareUpdateInformation = await firmwareUpdateFromMobileDeviceService
                .ReadBleFirmwareUpdateServiceAsync(deviceConnection, token).ConfigureAwait(true);

            // If the update service cannot be read, or it lists no parts, the update stops before
            // any lookup or transfer.
            if (bleFirmwareUpdateInformation == null || !bleFirmwareUpdateInformation.BleFirmwareUpdateProperties.Any())
            {
                return Translations.FirmwareNotReadyForBleUpdate;
            }

            var availableUpdates = await firmwareUpdateFromMobileDeviceService
                .CheckFirmwareUpdateAvailabilityAsync(bleFirmwareUpdateInformation, firmwareUpdateType, token).ConfigureAwait(true);

            // No image is available for this update type, so nothing is transferred or restarted.
            if (availableUpdates == null || !availableUpdates.IsAnyFirmwareUpdateAvailable())
            {
                return Translations.NoUpdatesFound;
            }

            var deviceLine = bleFirmwareUpdateInformation.GetDeviceLine();
            var acquisitionType = bleFirmwareUpdateInformation.GetAcquisitionDeviceDeviceType();
            var controllerType = bleFirmwareUpdateInformation.GetControllerDeviceType();
            // Holds the positions of parts that received no new image. The second pass uses it to
            // accept states from these parts that it would reject from the others.
            var restartOnly = new List<int>();

            foreach (var part in bleFirmwareUpdateInformation.BleFirmwareUpdateProperties)
            {
                // Any unit type other than controller or acquisition maps to null, so that part
                // only restarts.
                var image = part.UnitType switch
                {
                    DeviceUnitType.Controller => availableUpdates.ControllerFirmware,
                    DeviceUnitType.Acquisition => availableUpdates.AcquisitionFirmware,
                    _ => null
                };

                // A chip without a new image only restarts, so that it runs with the updated ones.
                if (image == null)
                {
                    firmwareUpdateFromMobileDeviceService.AddToRestartList(part, deviceConnection);
                    restartOnly.Add(part.Position);
                    continue;
                }

                // The stream is disposed at the end of each loop iteration, once its transfer has
                // completed.
                using var stream = await firmwareUpdateFromMobileDeviceService
                    .GetFirmwareImageAsync(part.UnitType, acquisitionType, controllerType, image.FirmwareImageUri, token).ConfigureAwait(true);

                var transferState = await firmwareUpdateFromMobileDeviceService
                    .TransferFirmwareUpdateAsync(part, deviceLine, part.UnitType, deviceConnection, stream, token).ConfigureAwait(true);

                // Each transfer has to end waiting for authorization. Any other state ends the
                // whole update before the second pass starts.
                if (transferState != UpdateState.WaitingAuthorize)
                {
                    logger.LogError($"Firmware transfer to {part.ProductionSerial} ended in state {transferState}");
                    return Translations.DeviceUpdateCurrentlyNotPossible;
                }
            }

            // The reader chips are installed before the controller, which they are reached through.
            foreach (var part in bleFirmwareUpdateInformation.BleFirmwareUpdateProperties.OrderBy(p => p.UnitType == DeviceUnitType.Controller))
            {
                // The ordering sorts on a bool, and false comes before true. OrderBy keeps the
                // original order within each group, so parts listed as Controller, Acquisition A,
                // Acquisition B are processed as A, B, Controller.
                var state = await firmwareUpdateFromMobileDeviceService
                    .AuthorizeOrRestartFirmwareUpdateAsync(part.Position, token).ConfigureAwait(true);

                // A chip that only restarts may find nothing to restart for (its device reports
                // another state); only a chip with a new image must have taken it.
                if (state != UpdateState.AskRestart && !restartOnly.Contains(part.Position))
                {
                    logger.LogError($"Authorizing or restarting {part.ProductionSerial} ended in state {state}");
                    return Translations.DeviceUpdateCurrentlyNotPossible;
                }
            }

            // Null tells RunUpdateAsync that every part passed both passes.
            return null;
        }

        private void OnUpdateProgress(int percentComplete)
        {
            // A progress event of 42 shows as "42 %".
            FirmwareUpdateProgressText = $"{percentComplete} %";
        }

        private async Task CancelAsync()
        {
            // Where the service calls observe the token, cancelling makes them throw
            // OperationCanceledException. RunUpdateAsync then logs the cancel and skips the result
            // page, because this method has already navigated back.
            cancellationTokenSource?.Cancel();
            await NavigationService.GoBackAsync().ConfigureAwait(true);
        }
    }
}
