/*
 * Backs one function tile by wrapping a FunctionOverviewDTO, which is either passed in directly,
 * built from an internal webhook summary, or converted from an encrypted webhook. It exposes the
 * flags the template selector reads and a command that runs the function. Every public constructor
 * sets Function, OperationName, OperationExecutingText and FunctionImage. The two webhook
 * constructors also start an asynchronous logo lookup, whose result is pushed onto
 * IntegrationImage on the main thread. When run, the command passes through backup-key,
 * device-update and reset guards and a time-window check, then executes a relay or webhook call,
 * keeping IsExecuting true while that work is in flight.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using callerio.biOnyx.Mobile.Common.Commands;
using callerio.biOnyx.Mobile.Common.ViewModels;
using callerio.biOnyx.Mobile.Core.IotDeviceStatus;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Mobile.FormsServices.DeviceUpdate;
using callerio.biOnyx.Mobile.FormsServices.ResetAndDeleteDevice;
using callerio.biOnyx.Mobile.FormsServices.Security;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.ThirdParty;
using callerio.biOnyx.Shared.Models.Extensions;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace callerio.biOnyx.Mobile.Controls.Functions
{
    public class FunctionViewModel : SelectableViewModel, ICommandExecutionContext
    {
        /// <summary>
        /// Every injected service may be null. The command is enabled only when
        /// userInteractionService and functionServiceClient are present. The backup-key, update,
        /// reset and haptic steps are skipped when their service is absent.
        /// </summary>
        private readonly IStatusCodeAlertService statusAlertService;
        private readonly IFunctionServiceClient functionServiceClient;
        private readonly IUserInteractionService userInteractionService;
        private readonly IHapticFeedback hapticFeedback;
        private readonly IDeviceUpdateService deviceUpdateService;
        private readonly IDeviceResetService deviceResetService;
        private readonly INoBackupKeyManager noBackupKeyManager;
        private readonly IDeviceCommunicationFailureService deviceCommunicationFailureService;

        /// <summary>
        /// Set only by the internal webhook constructor, and passed unchanged to
        /// ExecuteFunctionWebhookAsync.
        /// </summary>
        private readonly FunctionWebhookDefinitionDTO functionWebhookDefinitionDto;

        private bool isHiddenPlaceholder;

        private bool isDummy;

        private bool isEnabled;

        private bool isExecuting;

        private bool isEditable;

        private string integrationImage;

        public bool IsPlaceHolder {
            get => this.isHiddenPlaceholder;
            set => this.SetProperty(ref this.isHiddenPlaceholder, value);
        }

        public bool IsDummy
        {
            get => this.isDummy;
            set => this.SetProperty(ref this.isDummy, value);
        }

        public bool IsEnabled
        {
            get => this.isEnabled;
            set => this.SetProperty(ref this.isEnabled, value);
        }

        public bool IsExecuting
        {
            get => this.isExecuting;
            set => this.SetProperty(ref this.isExecuting, value);
        }

        public bool IsEditable
        {
            get => this.isEditable;
            set => this.SetProperty(ref this.isEditable, value);
        }

        /// <summary>
        /// Derived from Function.Type, so it holds for tiles from every constructor.
        /// </summary>
        public bool IsWebhookFunction => this.Function.Type.IsFunctionWebhookFunction();

        public string OperationName { get; set; }

        /// <summary>
        /// Null or empty names fall back to a localized text. For both webhook constructors, Name
        /// holds the location name rather than the function name.
        /// </summary>
        public string FunctionName => !string.IsNullOrEmpty(this.Function.Name) ? this.Function.Name : Translations.RelayNoFunction;

        public string OperationExecutingText { get; set; }

        public object Payload { get; set; }

        public string FunctionImage { get; set; }

        /// <summary>
        /// Set only by the FunctionOverviewDTO constructor, and read by FunctionToImage to override
        /// the per-type icon.
        /// </summary>
        public bool IsTorredex { get; }

        public string IntegrationImage {
            get => this.integrationImage;
            // The private setter raises change notification, which the logo continuation relies on
            // to update bound views.
            private set => this.SetProperty(ref this.integrationImage, value);
        }

        public FunctionOverviewDTO Function { get; }

        public InternalFunctionWebhookSummaryDTO FunctionWebhook { get; }

        public ICommand FunctionCommand { get; }

        /// <summary>
        /// Optional callback, awaited after a time-window rejection so the surrounding view can
        /// reload. It can be assigned only from within this assembly.
        /// </summary>
        public Func<Task> RefreshDashboardAction { get; internal set; }

        /// <summary>
        /// Shared by the first two public constructors: it stores the services and builds
        /// FunctionCommand with CanExecuteFunction as its guard. It does not set Function, so each
        /// caller assigns it afterwards.
        /// </summary>
        private FunctionViewModel(
            IFunctionServiceClient functionServiceClient = null,
            IUserInteractionService userInteractionService = null,
            IHapticFeedback hapticFeedback = null,
            IDeviceUpdateService deviceUpdateService = null,
            IDeviceResetService deviceResetService = null,
            INoBackupKeyManager noBackupKeyManager = null,
            IStatusCodeAlertService statusAlertService = null,
            IDeviceCommunicationFailureService deviceCommunicationFailureService = null) {
            this.statusAlertService = statusAlertService;
            this.functionServiceClient = functionServiceClient;
            this.userInteractionService = userInteractionService;
            this.hapticFeedback = hapticFeedback;
            this.deviceUpdateService = deviceUpdateService;
            this.deviceResetService = deviceResetService;
            this.noBackupKeyManager = noBackupKeyManager;
            this.deviceCommunicationFailureService = deviceCommunicationFailureService;

            this.FunctionCommand = this.CreateCommand(this.ExecuteFunctionAsync, this.CanExecuteFunction);
        }

        public FunctionViewModel(
            FunctionOverviewDTO function,
            IFunctionServiceClient functionServiceClient = null,
            IUserInteractionService userInteractionService = null,
            IHapticFeedback hapticFeedback = null,
            IDeviceUpdateService deviceUpdateService = null,
            IDeviceResetService deviceResetService = null,
            INoBackupKeyManager noBackupKeyManager = null,
            IStatusCodeAlertService statusAlertService = null,
            IDeviceCommunicationFailureService deviceCommunicationFailureService = null,
            bool isTorredex = false) : this(functionServiceClient, userInteractionService, hapticFeedback, deviceUpdateService, deviceResetService, noBackupKeyManager, statusAlertService, deviceCommunicationFailureService) {
            // A null DTO throws here, after the chained constructor has already created the
            // command.
            this.Function = function ?? throw new ArgumentNullException(nameof(function));
            // Both texts get the same localized name, derived from the function's type and
            // operation.
            this.OperationName = LocalizationHelper.GetRelayFunctionName(function.Type, function.Operation);
            this.OperationExecutingText = LocalizationHelper.GetRelayFunctionName(function.Type, function.Operation);
            this.IsTorredex = isTorredex;

            // Must come after the IsTorredex assignment, because FunctionToImage reads that flag.
            this.FunctionImage = this.FunctionToImage();
        }

        public FunctionViewModel(
            InternalFunctionWebhookSummaryDTO internalFunctionWebhookSummaryDto,
            DeviceOnlineStatus deviceOnlineStatus,
            FunctionWebhookDefinitionDTO functionWebhookDefinition,
            IFunctionServiceClient functionServiceClient = null,
            IUserInteractionService userInteractionService = null,
            IHapticFeedback hapticFeedback = null,
            IDeviceUpdateService deviceUpdateService = null,
            IDeviceResetService deviceResetService = null,
            INoBackupKeyManager noBackupKeyManager = null,
            IStatusCodeAlertService statusAlertService = null,
            IDeviceCommunicationFailureService deviceCommunicationFailureService = null) : this(functionServiceClient, userInteractionService, hapticFeedback, deviceUpdateService, deviceResetService, noBackupKeyManager, statusAlertService, deviceCommunicationFailureService) {
            this.FunctionWebhook = internalFunctionWebhookSummaryDto;
            this.functionWebhookDefinitionDto = functionWebhookDefinition;

            // Builds a stand-alone overview for an internal webhook. The type is forced to
            // FunctionInternal, a null FunctionId becomes 0, and the online status comes from the
            // caller rather than the summary.
            this.Function = new FunctionOverviewDTO {
                Name = internalFunctionWebhookSummaryDto.LocationName,
                DeviceId = internalFunctionWebhookSummaryDto.ActorDeviceId,
                Id = internalFunctionWebhookSummaryDto.FunctionId ?? 0,
                Type = FunctionTypeEnum.FunctionInternal,
                OnlineStatus = deviceOnlineStatus,
                IsInTimeWindow = internalFunctionWebhookSummaryDto.IsInTimeWindow
            };

            // The webhook's function name becomes the operation label, while Function.Name carries
            // the location name.
            this.OperationName = internalFunctionWebhookSummaryDto.FunctionName;

            this.OperationExecutingText = Translations.RelayOpen;

            // Takes FunctionToImage's internal branch, which reads FunctionWebhook.Symbol, so
            // FunctionWebhook must already be assigned above.
            this.FunctionImage = this.FunctionToImage();

            // Assigned to the field directly, so no change notification is raised. Because
            // Function is internal here, this gives the generic HTTP icon until a logo arrives.
            this.integrationImage = this.FallbackIntegrationImageUri();

            // Fire-and-forget: the whole chain is skipped when no client was injected. Otherwise
            // the continuation runs on the thread-pool scheduler, and a null ThirdPartyClientId is
            // passed through as is.
            this.functionServiceClient?
                .GetLogoUriAsync(this.FunctionWebhook?.ThirdPartyClientId)
                .ContinueWith(this.OnIntegrationImageUriLoaded, TaskScheduler.Default);
        }

        public FunctionViewModel(
            EncryptedFunctionWebhookDTO functionWebhook,
            IFunctionServiceClient functionServiceClient = null,
            IUserInteractionService userInteractionService = null,
            IHapticFeedback hapticFeedback = null,
            IDeviceUpdateService deviceUpdateService = null,
            IDeviceResetService deviceResetService = null) {
            // Does not chain to the private constructor, so it assigns services and creates the
            // command itself. The status alert, backup-key and communication-failure services stay
            // null, and IsTorredex stays false.
            this.FunctionWebhook = functionWebhook ?? throw new ArgumentNullException(nameof(functionWebhook));

            this.Function = functionWebhook.ToFunction();

            this.OperationName = functionWebhook.FunctionName;
            // Replaces the name produced by ToFunction with the location name, matching the
            // internal webhook tile's layout.
            this.Function.Name = functionWebhook.LocationName;
            this.OperationExecutingText = Translations.RelayOpen;

            this.functionServiceClient = functionServiceClient;
            this.userInteractionService = userInteractionService;
            this.hapticFeedback = hapticFeedback;
            this.deviceUpdateService = deviceUpdateService;
            this.deviceResetService = deviceResetService;

            this.FunctionCommand = this.CreateCommand(this.ExecuteFunctionAsync, this.CanExecuteFunction);

            this.FunctionImage = this.FunctionToImage();

            // Gives the HTTP icon only when ToFunction produced a FunctionInternal type, and null
            // otherwise.
            this.integrationImage = this.FallbackIntegrationImageUri();

            this.functionServiceClient?.GetLogoUriAsync(this.FunctionWebhook?.ThirdPartyClientId).ContinueWith(this.OnIntegrationImageUriLoaded, TaskScheduler.Default);
        }

        /// <summary>
        /// A faulted or cancelled lookup yields null, leaving the fallback image in place. Only a
        /// non-blank URI replaces it. The assignment is marshalled to the main thread because this
        /// continuation runs on the thread pool and the setter notifies bound views.
        /// </summary>
        private void OnIntegrationImageUriLoaded(Task<string> task) {
            string uri = task.IsCompletedSuccessfully ? task.Result : null;

            if (!string.IsNullOrWhiteSpace(uri)) {
                MainThread.BeginInvokeOnMainThread(() => this.IntegrationImage = uri);
            }
        }

        private string FallbackIntegrationImageUri()
        {
            if(this.Function?.Type != FunctionTypeEnum.FunctionInternal)
            {
                return null;
            }

            return "ic_smarthome_connect_http";
        }

        /// <summary>
        /// True for real functions; the add (dummy) and placeholder tiles are excluded.
        /// </summary>
        public bool IsValid() {
            return !this.IsDummy && !this.IsPlaceHolder;
        }

        /// <summary>
        /// Returns true only when the device ids match and the online status actually changed, for
        /// example Online to Offline. An update for another device, or one repeating the current
        /// status, returns false and leaves the tile untouched. The shared DTO is changed in place
        /// rather than replaced.
        /// </summary>
        public bool Update(DeviceStatusUpdatedDto deviceStatusUpdatedDto) {
            if (deviceStatusUpdatedDto.DeviceId != this.Function.DeviceId) {
                return false;
            }

            var updated = false;

            if (deviceStatusUpdatedDto.OnlineStatus != this.Function.OnlineStatus) {
                this.Function.OnlineStatus = deviceStatusUpdatedDto.OnlineStatus;
                updated = true;
            }

            return updated;
        }

        /// <summary>
        /// Compares the selection and state flags, OperationName, Payload by reference (object ==),
        /// and Function through its default equality comparer. Names, images and FunctionWebhook
        /// are not compared.
        /// </summary>
        public override bool Equals(object obj) {
            return obj is FunctionViewModel model &&
                   this.IsSelected == model.IsSelected &&
                   this.IsDummy == model.IsDummy &&
                   this.IsEnabled == model.IsEnabled &&
                   this.IsExecuting == model.IsExecuting &&
                   this.IsEditable == model.IsEditable &&
                   this.OperationName == model.OperationName &&                  
                   this.Payload == model.Payload &&
                   EqualityComparer<FunctionOverviewDTO>.Default.Equals(this.Function, model.Function);
        }

        /// <summary>
        /// Folds the same fields as Equals except Payload, in a fixed order with a multiply-and-add
        /// step. Leaving Payload out still gives equal objects equal hashes. Because the flags are
        /// mutable, the hash changes whenever the tile's state does.
        /// </summary>
        public override int GetHashCode() {
            var hashCode = -2112095135;
            hashCode = hashCode * -1521134295 +this.IsSelected.GetHashCode();
            hashCode = hashCode * -1521134295 + this.IsDummy.GetHashCode();
            hashCode = hashCode * -1521134295 + this.IsEnabled.GetHashCode();
            hashCode = hashCode * -1521134295 + this.IsExecuting.GetHashCode();
            hashCode = hashCode * -1521134295 + this.IsEditable.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.OperationName);          
            hashCode = hashCode * -1521134295 + EqualityComparer<FunctionOverviewDTO>.Default.GetHashCode(this.Function);
            return hashCode;
        }

        /// <summary>
        /// Must match the checks in CheckFunctionExecutionParameters, so the command is disabled
        /// rather than throwing; a webhook tile also needs the status alert service that runs its
        /// webhook.
        /// </summary>
        private bool CanExecuteFunction()
        {
            return this.userInteractionService != null && this.functionServiceClient != null && (this.statusAlertService != null || !this.IsWebhookFunction);
        }

        private async Task ExecuteFunctionAsync() {

            // Runs before the try block, so a missing required service propagates out of the
            // command instead of becoming a connection-error dialog.
            this.CheckFunctionExecutionParameters();

            try {
                // Each guard returns true when the function must not run. IsExecuting has not been
                // set yet, so an early return leaves the tile idle. ConfigureAwait(true) keeps
                // later property changes and dialogs on the captured context.
                if (this.noBackupKeyManager is { } && await this.noBackupKeyManager.HandleBackupCodeNeededToProceedAsync().ConfigureAwait(true)) {
                    return;
                }

                if (this.deviceUpdateService is { } && await this.deviceUpdateService.HandleDeviceUpdatingOrRequiredAsync().ConfigureAwait(true)) {
                    return;
                }

                if (this.deviceResetService is { } && await this.deviceResetService.CheckIfDeviceResetIsRequiredAsync().ConfigureAwait(true)) {
                    return;
                }

                // Set only after every guard passes. Each later exit path clears it: the
                // time-window return, the end of the try block, and the catch.
                this.IsExecuting = true;

                // A tile built without haptic feedback runs its function without it.
                this.hapticFeedback?.Perform(HapticFeedbackType.LongPress);

                // A function bound to a device is checked against the server before it runs;
                // functions with a null DeviceId skip this check. When triggering is not allowed,
                // the user sees the time-window error, IsExecuting is cleared, and the optional
                // refresh callback runs.
                if(this.Function.DeviceId is { } && (await this.functionServiceClient.IsDeviceCurrentlyAllowedToTriggerFunctionAsync(this.Function.DeviceId).ConfigureAwait(true) == false)) {
                    await this.userInteractionService.DisplayErrorAsync(Translations.Error, Translations.NotInTimeWindowMessage).ConfigureAwait(true);                    
                    this.IsExecuting = false;

                    if(this.RefreshDashboardAction is { }) {
                        await this.RefreshDashboardAction().ConfigureAwait(true);
                    }

                    return;
                }

                // Relay functions fetch fresh details by Id first. A false execution result is
                // reported through the generic connection-error handler.
                if (this.Function.Type.IsRelayFunction()) {
                    FunctionDetailsShortDTO functionDetails = await this.functionServiceClient.GetFunctionDetailsAsync(this.Function.Id).ConfigureAwait(true);

                    try {
                        if (!await this.functionServiceClient.ExecuteFunctionAsync(functionDetails).ConfigureAwait(true)) {
                            await this.userInteractionService.DisplayAndHandleConnectionErrorAsync().ConfigureAwait(true);
                        }
                    } catch (TaskCanceledException taskCanceledException) {
                        // Find out whether the error was caused by function execution on IoT device
                        await this.deviceCommunicationFailureService.HandleDeviceCommunicationTimedOutAsync(functionDetails.DeviceId, true, taskCanceledException).ConfigureAwait(true);
                    }
                }

                // The relay and webhook checks are separate ifs on Function.Type. The webhook call
                // passes the device, the function id (0 for an internal summary with no
                // FunctionId), the operation label and the stored definition.
                if (this.Function.Type.IsFunctionWebhookFunction()) {
                    // Errors are shown by the status alert service; a webhook tile without one
                    // (the EncryptedFunctionWebhookDTO constructor) cannot run, see
                    // CanExecuteFunction.
                    await this.statusAlertService.TryExecuteAndShowAlertOnErrorAsync(async () => {
                        return await this.functionServiceClient.ExecuteFunctionWebhookAsync(
                            this.Function.DeviceId,
                            this.Function.Id,
                            this.OperationName,
                            this.functionWebhookDefinitionDto).ConfigureAwait(true);
                    }).ConfigureAwait(true);
                }

                this.IsExecuting = false;
                 
            }
            catch (Exception exception) {
                this.IsExecuting = false;
                await this.userInteractionService.DisplayAndHandleConnectionErrorAsync(exception).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Available only when the device is Online, any attached webhook reports valid in the
        /// first item of IsValid's tuple, and IsInTimeWindow is not false. Tiles without a webhook
        /// skip the webhook check.
        /// </summary>
        public bool IsAvailable() {
            return this.Function.OnlineStatus == DeviceOnlineStatus.Online
                && (this.FunctionWebhook == null || this.FunctionWebhook.IsValid().Item1)
                && this.Function.IsInTimeWindow != false;
        }

        private void CheckFunctionExecutionParameters() {
            if (this.userInteractionService == null) {
                throw new InvalidOperationException($"{nameof(this.userInteractionService)} must be specified!");
            }

            if (this.functionServiceClient == null) {
                throw new InvalidOperationException($"{nameof(this.functionServiceClient)} must be specified!");
            }
        }

        /// <summary>
        /// Maps the tile to an image resource name. Internal functions map by
        /// FunctionWebhook.Symbol, so FunctionWebhook must be set first, and an unlisted symbol
        /// falls back to the generic HTTP icon. All other functions map by FunctionTypeEnum, and an
        /// unlisted type gives an empty string.
        /// </summary>
        private string FunctionToImage() {
            string tosAsString;
            if(this.Function.Type == FunctionTypeEnum.FunctionInternal)
            {
                switch (this.FunctionWebhook.Symbol)
                {
                    case FunctionWebhookSymbol.Garagentor:
                        tosAsString = "functionType_garagedoor";
                        break;
                    case FunctionWebhookSymbol.Tor:
                        tosAsString = "functionType_gate";
                        break;
                    case FunctionWebhookSymbol.Tür:
                        tosAsString = "functionType_door";
                        break;
                    case FunctionWebhookSymbol.Alarmanlage:
                        tosAsString = "functionType_alarm";
                        break;
                    default:
                        tosAsString = "ic_smarthome_connect_http";
                        break;
                }

                return tosAsString;
            }

            // The Torredex flag overrides the per-type icon for every non-internal function.
            if (this.IsTorredex) {
                return "torredex_door";
            }

            switch (this.Function.Type) {
                case FunctionTypeEnum.Door:
                    tosAsString = "functionType_door";
                    break;
                case FunctionTypeEnum.Garage:
                    tosAsString = "functionType_garagedoor";
                    break;
                case FunctionTypeEnum.Gate:
                    tosAsString = "functionType_gate";
                    break;
                case FunctionTypeEnum.Alarm:
                    tosAsString = "functionType_alarm";
                    break;
                case FunctionTypeEnum.None:
                    tosAsString = "functionType_none";
                    break;
                default:
                    tosAsString = string.Empty;
                    break;
            }

            return tosAsString;
        }
    }
}
