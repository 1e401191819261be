/*
 * Drives a page with one slider card that sets a device's standby illumination brightness. The
 * constructor builds the slider item and its grouped list. InitializeAsync then reads the device
 * details from the navigation parameters, seeds the slider from the per-device session storage
 * value or the device's reported setting, and subscribes to status updates that enable or disable
 * the slider. When a drag ends, the value is sent as two encrypted signalization commands, and a
 * flag holds back drags made while a send is still running. Leaving the page unsubscribes and
 * removes the periodic status request.
 */
using callerio.biOnyx.Mobile.Common;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.Errors;
using callerio.biOnyx.Mobile.Common.PageViewModels;
using callerio.biOnyx.Mobile.Common.PageViewModels.Services;
using callerio.biOnyx.Mobile.Controls.Cards;
using callerio.biOnyx.Mobile.Controls.ListItems;
using callerio.biOnyx.Mobile.Core.IotDeviceStatus;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.EncryptedCommands;
using callerio.biOnyx.Mobile.Core.SessionStorage;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Models.DTO.Device;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using DeviceModels = callerio.biOnyx.Shared.Models.Device;

namespace callerio.biOnyx.Mobile.Views.Device.Signaling
{
    /// <summary>
    /// View model of Signaling page
    /// </summary>
    public class SignalingPageViewModel : PageViewModel, IInitializeAsync
    {
        /// <summary>
        /// Suffix combined with the device ID, so each device gets its own session storage entry
        /// for the last value it was sent.
        /// </summary>
        private const string StandbyBrightnessSliderStorageKey = "StandbyBrightnessSliderValue";
        /// <summary>
        /// Step passed to the slider card, so drags move in increments of 5.
        /// </summary>
        private const uint StandbyBrightnessSliderStepValue = 5;

        private readonly IIotDeviceStatusService iotDeviceStatusService;
        private readonly IEncryptedCommandsServiceClient encryptedCommandsServiceClient;
        private readonly ISessionStorageService sessionStorageService;
        private readonly IDeviceCommunicationFailureService deviceCommunicationFailureService;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;

        /// <summary>
        /// Read from the provider on every access rather than cached, so each command uses whatever
        /// client the provider currently supplies.
        /// </summary>
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;

        private DeviceDetailsDTO deviceDetails;

        private uint standbyBrightness;
        private bool isStandbyBrightnessSliderEnabled;
        /// <summary>
        /// Set while a brightness send is awaited, so drags that end in the meantime are not sent
        /// in parallel.
        /// </summary>
        private bool isProcessingBrightnessSliderValue;
        private GroupedItemsOverviewViewModel groupedItems;
        private ListItemViewModel sliderItem;

        public GroupedItemsOverviewViewModel GroupedItems
        {
            get => groupedItems;
            set => SetProperty(ref groupedItems, value);
        }

        public ListItemViewModel SliderItem
        {
            get => sliderItem;
            set => SetProperty(ref sliderItem, value);
        }

        public ICommand GoBackCommand { get; }
        public ICommand StandbyBrightnessSliderDragCompletedCommand { get; }

        public uint StandbyBrightness
        {
            get => standbyBrightness;
            set
            {
                SetProperty(ref standbyBrightness, value);
                // Keeps the slider card's displayed value in step with this property, so
                // SliderItem must already exist; the constructor creates it before anything can
                // set this.
                SliderItem.Value = StandbyBrightness;
                // The power-consumption label depends on this value, so its visibility is
                // re-announced on every change.
                RaisePropertyChanged(nameof(IsHighBrightnessIncreasesPowerConsumptionLabelVisible));
            }
        }

        public bool IsStandbyBrightnessSliderEnabled
        {
            get => isStandbyBrightnessSliderEnabled;
            set
            {
                SetProperty(ref isStandbyBrightnessSliderEnabled, value);
                // Mirrors the flag onto the card so the bound slider is actually enabled or
                // disabled.
                SliderItem.IsEnabled = IsStandbyBrightnessSliderEnabled;
            }
        }

        /// <summary>
        /// With the threshold of 80, a brightness of 80 shows the label and 79 hides it.
        /// </summary>
        public bool IsHighBrightnessIncreasesPowerConsumptionLabelVisible => StandbyBrightness >= IsHighBrightnessIncreasesPowerConsumptionLabelVisibleLevel;
        private const int IsHighBrightnessIncreasesPowerConsumptionLabelVisibleLevel = 80;

        /// <summary>
        /// Constructor
        /// </summary>
        public SignalingPageViewModel(
             IBaseServices baseServices,
             IIotDeviceStatusService iotDeviceStatusService,
             IEncryptedCommandsServiceClient encryptedCommandsServiceClient,
             ISessionStorageService sessionStorageService,
             IDeviceCommunicationFailureService deviceCommunicationFailureService,
             IServiceClientProvider<IDeviceServiceClient> deviceClientProvider
        ) : base(baseServices)
        {
            // All dependencies except the communication failure service are rejected when null.
            this.iotDeviceStatusService = iotDeviceStatusService ?? throw new ArgumentNullException(nameof(iotDeviceStatusService));
            this.encryptedCommandsServiceClient = encryptedCommandsServiceClient ?? throw new ArgumentNullException(nameof(encryptedCommandsServiceClient));
            this.sessionStorageService = sessionStorageService ?? throw new ArgumentNullException(nameof(sessionStorageService));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.deviceCommunicationFailureService = deviceCommunicationFailureService;
            // The commands are created before GenerateGroupItems because the slider item takes the
            // drag-completed command as its Command.
            GoBackCommand = this.CreateCommand(GoBackAsync);
            StandbyBrightnessSliderDragCompletedCommand = this.CreateCommand<object>(OnStandbyBrightnessSliderDragCompleted);
            GenerateGroupItems();
        }

        /// <summary>
        /// Generate group items
        /// </summary>
        private void GenerateGroupItems()
        {
            // The single slider row, using the drag-completed command so a value is handled only
            // when the user releases the slider, not on each move.
            SliderItem = new ListItemViewModel()
            {
                Type = typeof(SliderCard),
                Command = StandbyBrightnessSliderDragCompletedCommand,
                Header = Translations.BrightnessOfTheStandbyIllumination,
                SliderStep = StandbyBrightnessSliderStepValue
            };

            var itemList = new ObservableCollection<GroupedItemViewModel>
            {
                new GroupedItemViewModel(new ObservableCollection<ListItemViewModel>()
                {
                    SliderItem
                }, Translations.StandbyIllumination)
            };
            // Wraps one group, titled with the standby illumination text, that holds only the
            // slider item.
            GroupedItems = new GroupedItemsOverviewViewModel(itemList);
            // Notifies bindings of the two properties that read through to the new slider item.
            RaisePropertyChanged(nameof(IsStandbyBrightnessSliderEnabled));
            RaisePropertyChanged(nameof(StandbyBrightness));
        }

        #region Prism navigation overrides

        /// <summary>
        /// Initialize view model using navigation parameters
        /// </summary>
        /// <param name="parameters">Navigation parameters</param>
        public Task InitializeAsync(INavigationParameters parameters)
        {
            // Must run first: the following steps read deviceDetails, and it throws when the
            // details parameter is missing.
            ReadParameters(parameters);
            InitStandbyBrightness();
            StartOnlineStatusMonitoring();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Override Navigated from event of page lifecycle from current view-model
        /// </summary>
        /// <param name="parameters">Navigation parameters</param>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Pairs with StartOnlineStatusMonitoring so the handler and periodic request do not
            // outlive the page.
            StopOnlineStateMonitoring();
        }
        #endregion

        public async Task<bool> SetStandbyBrightnessAsync(uint processingBrightnessSliderValue)
        {
            try
            {
                // The first command sends the slider value as the standby brightness; only its
                // result decides whether the value is stored and what is returned.
                var retVal = await encryptedCommandsServiceClient.SetSignalizationSettingAsync(DeviceClient, deviceDetails.Id, DeviceModels.SignalingState.StandbyBrightness, processingBrightnessSliderValue);
                // The second command sends a brightness derived from the slider value for the
                // not-signaling state; its result is not checked.
                await encryptedCommandsServiceClient.SetSignalizationSettingAsync(DeviceClient, deviceDetails.Id, DeviceModels.SignalingState.NotSignaling, GenerateDefaultBrightnessFromStandbyBrightness(processingBrightnessSliderValue));
                
                if (retVal)
                {
                    // Only in case the command was successfully send, we can save this value in session storage as a new last set value
                    StoreStandbyBrightnessSliderValueInSessionStorage(deviceDetails.Id, processingBrightnessSliderValue);
                }

                return retVal;
            }
            catch (TaskCanceledException ex)
            {
                // A timeout is passed to the failure service with an info popup, after which
                // execution falls through to the final return.
                await deviceCommunicationFailureService.HandleDeviceCommunicationTimedOutAsync(deviceDetails.Id, showInfoPopup: true, ex);
            }

            // Reached only after a TaskCanceledException was handled.
            return true;
        }

        #region Helpers

        /// <summary>
        /// Read navigation parameters
        /// </summary>
        /// <param name="parameters">Navigation parameters</param>
        private void ReadParameters(INavigationParameters parameters)
        {
            // On success the details are kept and the method returns early; otherwise it falls
            // through to the throw.
            if (parameters.TryGetValue(Constants.NavigationConstants.Device.Parameters.DeviceDetails, out DeviceDetailsDTO deviceDetails))
            {
                this.deviceDetails = deviceDetails;
                return;
            }
            // Raised through the helper, naming the missing details parameter, so the page cannot
            // start without a device.
            ExceptionHelper.ThrowNewArgumentNullException(nameof(parameters), Constants.NavigationConstants.Device.Parameters.DeviceDetails);
        }

        /// <summary>
        /// Set initial standby brightness value based on the value in session storage, device settings and unavailability
        /// </summary>
        private void InitStandbyBrightness()
        {
            // Prefers the last value stored in session storage for this device; without one it
            // uses the device's reported standby brightness, or 50 when the device has no
            // signaling data.
            StandbyBrightness = GetStandbyBrightnessSliderValueFromSessionStorage(deviceDetails.Id, deviceDetails.Signaling?.StandbyBrightness ?? 50);
            RaisePropertyChanged(nameof(StandbyBrightness));
            // The slider starts disabled when the device is reported Unavailable and enabled for
            // any other status.
            IsStandbyBrightnessSliderEnabled = deviceDetails.OnlineStatus.Status != DeviceOnlineStatus.Unavailable;
            RaisePropertyChanged(nameof(IsStandbyBrightnessSliderEnabled));
        }

        /// <summary>
        /// Go back action
        /// </summary>
        private async Task GoBackAsync()
        {
            // Passes the device ID back so the previous page knows which device was being viewed.
            INavigationParameters navigationParameters = new NavigationParameters
            {
                { Constants.NavigationConstants.Device.Parameters.SelectedDeviceID, deviceDetails.Id },
            };
            await NavigationService.GoBackAsync(navigationParameters);
        }

        /// <summary>
        /// Event handler for Drag completed
        /// </summary>
        /// <param name="obj">Object</param>
        private void OnStandbyBrightnessSliderDragCompleted(object obj)
        {
            // The command parameter is unboxed as a double and rounded to the nearest whole
            // number, so a release at 42.7 becomes 43.
            StandbyBrightness = Convert.ToUInt32((double)obj);
            ProcessStandbyBrightnessSliderChanged(StandbyBrightness);
        }

        /// <summary>
        /// Send request and save value if the operation was successful
        /// </summary>
        /// <param name="sliderValue">Slider value</param>
        private async void ProcessStandbyBrightnessSliderChanged(uint sliderValue)
        {
            // A drag that ends while a send is running returns here; its value is already in
            // StandbyBrightness and is picked up after the running send finishes.
            if (isProcessingBrightnessSliderValue)
            {
                return;
            }

            isProcessingBrightnessSliderValue = true;

            // Captures the value being sent so it can be compared with StandbyBrightness once the
            // await returns.
            uint processingBrightnessSliderValue = sliderValue;
            await SetStandbyBrightnessAsync(processingBrightnessSliderValue);
            isProcessingBrightnessSliderValue = false;

            // For example, if 40 is being sent and the user releases at 70 meanwhile, 70 differs
            // from 40 after the send and is sent next; if nothing changed, processing stops here.
            if (processingBrightnessSliderValue != StandbyBrightness)
            {
                // The slider value was changed between the call. We need to process it again with a new value
                ProcessStandbyBrightnessSliderChanged(StandbyBrightness);
            }
        }

        /// <summary>
        /// Save new last-set standby brightness slider value for device to session storage
        /// </summary>
        /// <param name="deviceId">Device ID</param>
        /// <param name="brightness">New value</param>
        public void StoreStandbyBrightnessSliderValueInSessionStorage(string deviceId, uint brightness)
        {
            // Called only after a successful send, so the stored value is the last one the device
            // accepted.
            sessionStorageService.Set(GenerateStandbyBrightnessSliderValueSessionStorageKey(deviceId, StandbyBrightnessSliderStorageKey), brightness);
        }

        /// <summary>
        /// Read the last-set standby brightness slider value for device from session storage
        /// </summary>
        /// <param name="deviceId">Device ID</param>
        /// <param name="fallbackValue">Fallback value if there is not value for device in session storage</param>
        /// <returns>The last-set standby brightness slider value for device</returns>
        public uint GetStandbyBrightnessSliderValueFromSessionStorage(string deviceId, uint fallbackValue)
        {
            // The stored value is cast to uint; the fallback is handed to the storage lookup for
            // when this device has no entry.
            return (uint)sessionStorageService.Get(GenerateStandbyBrightnessSliderValueSessionStorageKey(deviceId, StandbyBrightnessSliderStorageKey), fallbackValue);
        }

        /// <summary>
        /// Generate key to store a value on behalf of a device in session storage
        /// </summary>
        /// <param name="deviceId">Device ID</param>
        /// <param name="suffix">Suffix</param>
        /// <returns>Key to store a value on behalf of a device in session storage</returns>
        private static string GenerateStandbyBrightnessSliderValueSessionStorageKey(string deviceId, string suffix)
        {
            // For device ID "abc" and the standby suffix, the key is
            // "abc_StandbyBrightnessSliderValue".
            return $"{deviceId}_{suffix}";
        }

        private static uint GenerateDefaultBrightnessFromStandbyBrightness(uint standbyBrightness)
        {
            // Adds 25 to the standby value and caps it at 100: a standby value of 60 gives 85, and
            // 90 gives 100.
            return Math.Min(standbyBrightness + 25, 100);
        }

        private void StartOnlineStatusMonitoring()
        {
            // Removing the handler before adding it keeps it from being registered twice if
            // initialization runs again.
            iotDeviceStatusService.OnDeviceStatusUpdate -= IotDeviceStatusService_DeviceStatusUpdate;
            iotDeviceStatusService.OnDeviceStatusUpdate += IotDeviceStatusService_DeviceStatusUpdate;
            // Asks the status service for periodic updates; StopOnlineStateMonitoring removes this
            // request again.
            iotDeviceStatusService.AddPeriodicUpdateRequest();
        }

        private void StopOnlineStateMonitoring()
        {
            iotDeviceStatusService.OnDeviceStatusUpdate -= IotDeviceStatusService_DeviceStatusUpdate;
            // Undoes the periodic request added in StartOnlineStatusMonitoring.
            iotDeviceStatusService.RemovePeriodicUpdateRequest();
        }

        private void IotDeviceStatusService_DeviceStatusUpdate(object sender, DeviceStatusUpdatedEventArgs e)
        {
            // The update is applied on the main thread because it changes bound properties that
            // drive the UI.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Updates for other devices are ignored; for this device the slider is disabled
                // only while it is reported Unavailable.
                if (e.DeviceStatusUpdate.DeviceId == deviceDetails.Id)
                {
                    IsStandbyBrightnessSliderEnabled = e.DeviceStatusUpdate.OnlineStatus != DeviceOnlineStatus.Unavailable;
                    RaisePropertyChanged(nameof(IsStandbyBrightnessSliderEnabled));
                }
            });
        }

        #endregion
    }
}
