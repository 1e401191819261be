/*
 * Handles support requests that arrive as notifications: it builds the parameters for the
 * acceptance wizard, records in preferences whether a support action is pending, and carries out
 * the action the user accepts. Each public action decodes a DTO from the notification and usually
 * answers the support service with allow or decline under the request's transaction id. It then
 * deletes the notification for the current user and clears the pending flag. Log recoding pages
 * through chunks from the support service, runs each entry through a CryptoEnricher locally and
 * posts the result back. Device actions first collect the target fingerprint devices, require each
 * status-capable one to be online, then send encrypted commands to each in turn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using callerio.biOnyx.Shared.Device;
using callerio.biOnyx.Mobile.Common.Wizard;
using callerio.biOnyx.Mobile.Core.Environment;
using callerio.biOnyx.Mobile.Core.Exceptions;
using callerio.biOnyx.Mobile.Core.Localization;
using callerio.biOnyx.Mobile.Core.Logging;
using callerio.biOnyx.Mobile.Core.PlatformServices;
using callerio.biOnyx.Mobile.Core.Services.Common;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.EncryptedCommands;
using callerio.biOnyx.Mobile.Core.Services.Support;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Mobile.Core.Support;
using callerio.biOnyx.Mobile.Core.UserInteraction;
using callerio.biOnyx.Shared.Constants;
using callerio.biOnyx.Shared.Easemate;
using callerio.biOnyx.Shared.Models.Device;
using callerio.biOnyx.Shared.Models.DTO.Device;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.Support;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Shared.Models.Encryption.BlobEncrypter;
using callerio.biOnyx.Shared.Models.Encryption.Enricher;
using Microsoft.Extensions.Logging;
using Prism.Navigation;

namespace callerio.biOnyx.Mobile.FormsServices.Support
{
    /// <summary>
    /// Local state written here is the preference keys IsSupportActionNeededBool and
    /// CollectAppLogsUntil plus the trace-file deadline in testConfiguration; everything else goes
    /// through service clients.
    /// </summary>
    public class SupportActionService : ISupportActionService
    {
        private readonly IServiceClientProvider<ISupportServiceClient> supportServiceClientProvider;
        private readonly IServiceClientProvider<IDeviceServiceClient> deviceClientProvider;
        private readonly IServiceClientProvider<IEncryptedCommandsServiceClient> encryptedCommandsProvider;
        private readonly IUserInteractionService userInteractionService;
        private readonly IPreferenceStorageService preferenceStorageService;
        private readonly IEncryptionKeyProvider encryptionKeyFactory;
        private readonly ILoggerFactory loggerFactory;
        private readonly ILogger<ISupportActionService> logger;
        private readonly TestConfiguration testConfiguration;
        private readonly IServiceClientProvider<IUserServiceClient> userClientProvider;
        /// <summary>
        /// These four properties read ServiceClient from their provider on every access instead of
        /// holding a client in a field, so each call goes through the provider.
        /// </summary>
        private IUserServiceClient UserClient => userClientProvider.ServiceClient;
        private ISupportServiceClient SupportClient => supportServiceClientProvider.ServiceClient;
        private IDeviceServiceClient DeviceClient => deviceClientProvider.ServiceClient;
        private IEncryptedCommandsServiceClient EncryptedCommands => encryptedCommandsProvider.ServiceClient;

        /// <summary>
        /// Every dependency except userInteractionService is checked and throws
        /// ArgumentNullException when null; userInteractionService is used only for the failure
        /// dialogs in the biometric and sensor paths.
        /// </summary>
        public SupportActionService(
            IServiceClientProvider<IUserServiceClient> userClientProvider,
            ILoggerFactory loggerFactory,
            IServiceClientProvider<ISupportServiceClient> supportServiceClientProvider,
            IPreferenceStorageService preferenceStorageService,
            IEncryptionKeyProvider encryptionKeyFactory,
            IServiceClientProvider<IDeviceServiceClient> deviceClientProvider,
            IServiceClientProvider<IEncryptedCommandsServiceClient> encryptedCommandsProvider,
            IUserInteractionService userInteractionService,
            TestConfiguration testConfiguration,
            ILogger<ISupportActionService> logger)
        {
            this.userClientProvider =
                userClientProvider ?? throw new ArgumentNullException(nameof(userClientProvider));
            this.supportServiceClientProvider = supportServiceClientProvider ??
                                                throw new ArgumentNullException(
                                                    nameof(supportServiceClientProvider));
            this.preferenceStorageService = preferenceStorageService ??
                                            throw new ArgumentNullException(nameof(preferenceStorageService));
            this.encryptionKeyFactory = encryptionKeyFactory ??
                                        throw new ArgumentNullException(nameof(encryptionKeyFactory));
            this.deviceClientProvider = deviceClientProvider ?? throw new ArgumentNullException(nameof(deviceClientProvider));
            this.encryptedCommandsProvider = encryptedCommandsProvider ?? throw new ArgumentNullException(nameof(encryptedCommandsProvider));
            this.userInteractionService = userInteractionService;
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.testConfiguration = testConfiguration ?? throw new ArgumentNullException(nameof(testConfiguration));
            this.loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public async Task<WizardNavigationResult> StartSupportWizardAsync(
            NotificationOverviewDTO supportNotification)
        {
            // Costs two user-service calls; the role check result is handed to the wizard as
            // IsSysAdminBool.
            var isSysAdminBool = await IsCurrentUserSysAdminAsync();
            NavigationParameters navParams = new NavigationParameters
            {
                { "Notification", supportNotification }, { "IsSysAdminBool", isSysAdminBool },
            };
            // The four recognised notification kinds each add an info text, a title and
            // ShowAdvancedPolicyNext; any other support notification reaches AcceptSupportPage
            // with only Notification and IsSysAdminBool.
            if (supportNotification.IsCollectBiometricDataNotification())
            {
                navParams.Add("AcceptSupportInfoText", Translations.CollectBiometricDataInfo);
                navParams.Add("AcceptSupportTitle", Translations.ConfirmDataAccess);
                navParams.Add("ShowAdvancedPolicyNext", false);
            } else if (supportNotification.IsSensorRotationAndFlipNotification())
            {
                navParams.Add("AcceptSupportInfoText", Translations.SetSensorRotationDataInfo);
                navParams.Add("AcceptSupportTitle", Translations.ConfirmDataAccess);
                navParams.Add("ShowAdvancedPolicyNext", true);
            } else if (supportNotification.IsCollectAppLogsNotification())
            {
                navParams.Add("AcceptSupportInfoText", Translations.CollectAppLogsSupportInfo);
                navParams.Add("AcceptSupportTitle", Translations.ConfirmDataCollection);
                navParams.Add("ShowAdvancedPolicyNext", true);
            }
            else if (supportNotification.IsSendAppLogsNotification())
            {
                navParams.Add("AcceptSupportInfoText", Translations.AccessAppLogsSupportInfo);
                navParams.Add("AcceptSupportTitle", Translations.ConfirmDataAccess);
                navParams.Add("ShowAdvancedPolicyNext", false);
            }
            
            return new WizardNavigationResult("AcceptSupportPage", navParams);
        }

        /// <summary>
        /// Takes the first notification whose category is Support and persists whether one was
        /// found, returning null when none is; an empty sequence therefore clears the pending flag.
        /// IsSupportActionNedded reads the same key back.
        /// </summary>
        public NotificationOverviewDTO HasSupportNotification(
            IEnumerable<NotificationOverviewDTO> notifications)
        {
            var supportNotification =
                notifications.FirstOrDefault(x => x.Category == NotificationCategoryEnum.Support);
            preferenceStorageService.SetPreferenceByValue("IsSupportActionNeededBool",
                supportNotification != null);
            return supportNotification;
        }

        public bool IsSupportActionNedded()
        {
            // Falls back to false when the key has never been written, for example before
            // HasSupportNotification has run.
            return preferenceStorageService.GetPreferenceByValue("IsSupportActionNeededBool", false);
        }

        /// <summary>
        /// Every data type, including unlisted ones through default, gets the same fixed
        /// German-language privacy text, so the argument never changes the result.
        /// </summary>
        public string GetNotificationInfoText(SupportDataType dataType)
        {
            switch (dataType)
            {
                case SupportDataType.Image:
                case SupportDataType.AccessLog:
                default:
                    return
                        "Datenschutzerklärung\r\nDie Nutzung unserer App ist ohne Angabe von personenbezogenen Daten möglich. Daten sind dann personenbezogen, wenn sie einer natürlichen Person zugeordnet werden können.\r\n\r\nBei der Benutzerverwaltungsfunktion der App steht es Ihnen frei, Namen von Benutzern abzuspeichern. Mit dieser Funktion können Sie Benutzer anlegen, aktivieren und löschen. Ebenso können Sie Fingeraufnahmen der Benutzer verwalten und Benutzerrechte einschränken. Wenn Sie diese Funktion verwenden, werden Ihre eingegebenen Daten von unserer App erfasst, gespeichert und an Ihr callerio-System gesendet. Diese Daten stehen dem Inhaber des mobilen Gerätes im Rahmen dieser Funktion weiterhin zur Verfügung.\r\n";
            }
        }

        /// <summary>
        /// Decodes the recode request, tells the support service the user accepted it, then runs
        /// the chunked recoding. The finally block deletes the notification and clears the pending
        /// flag on every exit, whether the outcome is success, decline, failure or a caught
        /// exception.
        /// </summary>
        public async Task<SupportProcessingResultEnum> ProcessLogsAsync(NotificationOverviewDTO notificationViewModel)
        {
            try
            {
                var supportData =
                    notificationViewModel.DecodeFromNotification();

                var supportRequestAccepted =
                    await SupportClient.AllowSupportDataRequestAsync(supportData.Request.User.TransactionId, true);

                // A false answer from the service is reported as UserDecline; cleanup in the
                // finally block still runs.
                if (supportRequestAccepted == false)
                {
                    return SupportProcessingResultEnum.UserDecline;
                }

                var handleSuccessful = await HandleSupportDataAsync(supportData);
                return handleSuccessful
                    ? SupportProcessingResultEnum.Successful
                    : SupportProcessingResultEnum.Error;
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown while decoding the notification, is turned
                // into Error instead of propagating.
                logger.LogError(ex, "Processing logs failed due to unrecognized error");
                return SupportProcessingResultEnum.Error;
            }
            finally
            {
                await FinishSupportActionAndDeleteNotificationAsync(notificationViewModel);
            }
        }

        /// <summary>
        /// Sends a decline for the action's transaction id, then cleans up regardless of the
        /// service's answer and returns that answer.
        /// </summary>
        public async Task<bool> DeclineSupportActionAsync(NotificationOverviewDTO notification)
        {
            SupportActionCmtNotificationRequestDto dto = notification.DecodeFromActionNotification();

            var success =
                await SupportClient.AllowSupportActionRequestAsync(dto.User.TransactionId,
                    false);
            await FinishSupportActionAndDeleteNotificationAsync(notification);
            return success;
        }

        /// <summary>
        /// With allow set, finger-image transmission is enabled on the target devices before the
        /// server is told. If that throws, a dialog is shown and false is returned before the
        /// server is answered and before the notification is deleted, so it stays pending. With
        /// allow false the device step is skipped and only the decline is sent.
        /// </summary>
        public async Task<bool> AllowCollectBiometricDataAsync(NotificationOverviewDTO notification, bool allow)
        {
            SupportActionCmtNotificationRequestDto dto = notification.DecodeFromActionNotification();

            if (allow)
            {
                try
                {
                    await EnableFingerImageTransmissionAsync(dto.Request.UtcEnd, dto.Request.FpDevices);
                }
                catch (Exception ex)
                {
                    logger.LogInformation(ex, "EnableFingerImageTransmissionAsync failed because one device is not available");
                    await userInteractionService.DisplayDialogAsync(Translations.DataAccessConfirmationFailed,
                        Translations.DataAccessConfirmationFailedMessage, Translations.Ok);
                    return false;
                }
            }

            var success =
                await SupportClient.AllowSupportActionRequestAsync(dto.User.TransactionId,
                    allow);
            
            await FinishSupportActionAndDeleteNotificationAsync(notification);
            return success;
        }

        public async Task<bool> AllowCollectAppLogsAsync(NotificationOverviewDTO notification, bool allow)
        {
            SupportActionCmtNotificationRequestDto dto = notification.DecodeFromActionNotification();

            if (allow)
            {
                // Allowing only stores the request's end time as the local log-collection
                // deadline; no device or server call is made before the answer below.
                EnableCollectAppLogs(dto.Request.UtcEnd);
            }

            var result = await SupportClient.AllowSupportActionRequestAsync(dto.User.TransactionId,
                allow);

            await FinishSupportActionAndDeleteNotificationAsync(notification);
            return result;
        }
        
        /// <summary>
        /// Here the server is answered before the local work: when allowed, the log file is read
        /// and uploaded afterwards. A missing log file returns false after the server has already
        /// been told, and the notification is not deleted; other exceptions propagate.
        /// </summary>
        public async Task<bool> AllowStoreCollectedAppLogsAsync(NotificationOverviewDTO notification, bool allow)
        {
            SupportActionCmtNotificationRequestDto dto = notification.DecodeFromActionNotification();
            var result = await SupportClient.AllowSupportActionRequestAsync(dto.User.TransactionId,
                allow);
            if (allow)
            {
                try
                {
                    await StoreCollectedAppLogsAsync(dto.User.TransactionId);
                }
                catch (FileNotFoundException e)
                {
                    logger.LogError(e, "AllowStoreCollectedAppLogsAsync failed - app logs file could not be found!");
                    return false;
                }
            }

            await FinishSupportActionAndDeleteNotificationAsync(notification);
            return result;
        }

        /// <summary>
        /// Parses ActionParameter as an ImageFlipRotation name or numeric value and applies it to
        /// the target devices. Only DeviceAvailableException is handled, with a dialog and false; a
        /// parse failure propagates. This path sends no allow or decline answer to the support
        /// service.
        /// </summary>
        public async Task<bool> SetSensorRotationAndFlipAsync(NotificationOverviewDTO notification)
        {
            SupportActionCmtNotificationRequestDto dto = notification.DecodeFromActionNotification();

            try
            {
                var rotationAndFlip = Enum.Parse<ImageFlipRotation>(dto.Request.ActionParameter);
                await SetSensorRotationAndFlipAsync(rotationAndFlip, dto.Request.FpDevices);
            }
            catch (DeviceAvailableException ex)
            {
                logger.LogInformation(ex, "SetSensorRotationAndFlipAsync failed because one device is not available");
                await userInteractionService.DisplayDialogAsync(Translations.DataAccessConfirmationFailed,
                    Translations.DataAccessConfirmationFailedMessage, Translations.Ok);
                return false;
            }

            // Cleanup runs only after every selected device has been commanded without an
            // exception.
            await FinishSupportActionAndDeleteNotificationAsync(notification);
            return true;
        }
        
        public async Task<bool> DeclineCollectBiometricDataAsync(NotificationOverviewDTO notification)
        {
            // Same as AllowCollectBiometricDataAsync with allow false: no device step, a decline
            // to the server, then cleanup.
            return await AllowCollectBiometricDataAsync(notification, false);
        }
        
        /// <summary>
        /// Pages through the recode order: each round fetches the chunk after currentChunkIndex,
        /// which starts at -1, runs its entries through DecryptAccessLogAsync and posts them under
        /// the same index. Example: the server returns CurrentIndex 0 with NextIndex 1, then
        /// CurrentIndex 1 with NextIndex -1, giving two get/post rounds and true.
        /// </summary>
        private async Task<bool> HandleSupportDataAsync(SupportDataRecodeNotificationRequestDto supportData)
        {
            SupportDataRecodeOrderResponseDto getResult;
            var currentChunkIndex = -1;
            var transactionId = supportData.Request.User.TransactionId;

            do
            {
                getResult = await SupportClient.GetNextSupportDataRecodeOrderChunkAsync(
                    transactionId,
                    currentChunkIndex);

                // AbortSuccessful is accepted so the chunk that carries it is still processed and
                // posted, but the loop condition then stops after that round.
                if (getResult.Result != SupportDataResult.Successful &&
                    getResult.Result != SupportDataResult.AbortSuccessful)
                {
                    return false;
                }

                currentChunkIndex = getResult.CurrentIndex;

                var decryptedEntries = new List<SupportDataRecodingEntryDto>();
                // Entries that fail come back null and are dropped without error, so a posted
                // chunk can hold fewer entries than were fetched, down to none.
                foreach (var entry in getResult.Entries)
                {
                    var decryptedLog = await DecryptAccessLogAsync(supportData, entry);
                    if (decryptedLog != null)
                    {
                        decryptedEntries.Add(new SupportDataRecodingEntryDto()
                        {
                            Name = entry.Name, RawDictionary = Convert.ToBase64String(decryptedLog)
                        });
                    }
                }

                var setResult = await SupportClient.SetNextSupportDataRecodedChunkAsync(
                    new SupportDataRecodedRequestDto(
                        transactionId,
                        getResult.CurrentIndex,
                        decryptedEntries));
                // A rejected post ends the whole process with false; chunks already posted are not
                // undone.
                if (setResult.Result != SupportDataResult.Successful)
                {
                    return false;
                }
            } while (getResult.Result == SupportDataResult.Successful && getResult.NextIndex != -1);

            return true;
        }

        /// <summary>
        /// Returns whatever CryptoEnricher.AddKeyToKeyTable produces for the base64-decoded entry,
        /// using a KeyVaultRsaBlobEncrypter built from the request's SupKey. Any failure yields
        /// null, which the caller treats as an entry to skip.
        /// </summary>
        private async Task<byte[]> DecryptAccessLogAsync(
            SupportDataRecodeNotificationRequestDto supportDataRecodeNotificationRequestDto,
            SupportDataRecodingEntryDto encryptedLog)
        {
            try
            {
                // The key provider is initialised again for every entry, before the enricher that
                // depends on it is created.
                await encryptionKeyFactory.InitKeyProviderAsync();
                var encrypter = new KeyVaultRsaBlobEncrypter(
                    supportDataRecodeNotificationRequestDto.SupKey);
                // The data type comes from the request, not the entry, so all entries of one
                // transaction use the same enricher kind; an unknown type throws, is caught below
                // and gives null for every entry.
                var dataType = supportDataRecodeNotificationRequestDto.Request.Request.DataType;
                CryptoEnricher cryptoEnricher;
                switch (dataType)
                {
                    case SupportDataType.AccessLog:
                        cryptoEnricher = new CryptoEnricher(
                            encryptionKeyFactory,
                            EncryptionDataProvider.CreateForAccessLog(string.Empty),
                            loggerFactory.CreateLogger<CryptoEnricher>());
                        break;
                    case SupportDataType.BiometricLog:
                        cryptoEnricher = new CryptoEnricher(
                            encryptionKeyFactory,
                            EncryptionDataProvider.CreateForBiometricLog(string.Empty),
                            loggerFactory.CreateLogger<CryptoEnricher>());
                        break;
                    case SupportDataType.Image:
                        cryptoEnricher = new CryptoEnricher(encryptionKeyFactory,
                            EncryptionDataProvider.CreateForImage(string.Empty),
                            loggerFactory.CreateLogger<CryptoEnricher>());
                        break;
                    default:
                        throw new ArgumentOutOfRangeException($"Wrong DataType {dataType}");
                }

                // Invalid base64 throws FormatException, which the general catch turns into null.
                var encryptedDataBytes = Convert.FromBase64String(encryptedLog.RawDictionary);
                return cryptoEnricher.AddKeyToKeyTable(encryptedDataBytes, encrypter);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                logger.LogError(ex, ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error decrypting data");
                return null;
            }
        }

        /// <summary>
        /// Deletion runs before the flag is cleared, so if deletion throws, the pending flag stays
        /// true.
        /// </summary>
        private async Task FinishSupportActionAndDeleteNotificationAsync(
            NotificationOverviewDTO notification)
        {
            await DeleteNotificationAsync(notification.Id);
            preferenceStorageService.SetPreferenceByValue("IsSupportActionNeededBool", false);
        }

        private async Task DeleteNotificationAsync(string notificationId)
        {
            // UserObjectId is nullable; .Value throws InvalidOperationException when the current
            // user has none.
            var user = await UserClient.GetCurrentUserAsync(false);
            await UserClient.DeleteNotificationForUserAsync(user.UserObjectId.Value,
                notificationId);
        }

        private async Task<bool> IsCurrentUserSysAdminAsync()
        {
            // Two round trips: the current user first, then the details that carry the role; only
            // UserRole.SysAdmin returns true.
            var userId = await UserClient.GetCurrentUserAsync(false);
            var userDetails = await UserClient.GetDetailsForUserAsync(userId.UserId);
            return userDetails.UserRole == UserRole.SysAdmin;
        }
        
        /// <summary>
        /// Targets the listed ids when fpDevices has any, otherwise every fingerprint-type device
        /// of the current system; a null device list yields an empty result. Devices whose firmware
        /// API version supports the status command must report Confirmed or the whole call throws
        /// DeviceAvailableException, while devices without that support are left out without error.
        /// Example: A (supported, Confirmed) and B (unsupported) give [(A, version)]; if A were not
        /// Confirmed, nothing is returned and the exception is thrown.
        /// </summary>
        private async Task<List<Tuple<string,int>>> GetCompatibleDevicesAsync(IEnumerable<string> fpDevices)
        {
            var compatibleDevices = new List<Tuple<string,int>>();            
            
            var devices = await DeviceClient.GetDeviceOverviewForCurrentSystemAsync(false);

            if (devices != null)
            {
                IEnumerable<DeviceOverviewDTO> finalDevices;
                if (fpDevices != null && fpDevices.Any())
                {
                    finalDevices = devices.Where(d => fpDevices.Contains(d.Id));
                }
                else
                {
                    finalDevices = devices.Where(d =>
                        DeviceTypeHelper.IsFingerprint(d.DeviceType));
                }

                foreach (var device in finalDevices)
                {
                    var deviceVersion =
                        await DeviceClient.GetDeviceVersionAsync(device.Id).ConfigureAwait(true);
                    if (DeviceVersionHelper.SupportsGetStatusCommand((FirmwareAppApiVersion) deviceVersion
                        .FirmwareAppApiVersion))
                    { 
                        // A null details object or null status compares unequal to Confirmed and
                        // so also leads to the throw.
                        var onlineStatus = (await DeviceClient.GetDeviceDetailsAsync(device.Id).ConfigureAwait(false))?.OnlineStatus?.Status;
                        if (onlineStatus == DeviceOnlineStatus.Confirmed)
                        {
                            compatibleDevices.Add(new Tuple<string,int>(device.Id, deviceVersion.FirmwareAppApiVersion));
                        }
                        else
                        {
                            throw new DeviceAvailableException($"Cannot apply action on device [{device.Id}]");
                        }
                    }
                }
            }

            return compatibleDevices;
        }

        /// <summary>
        /// Commands go out one device at a time, so an exception partway leaves the earlier devices
        /// already commanded. Returns true whenever no exception escapes.
        /// </summary>
        private async Task<bool> SetSensorRotationAndFlipAsync(ImageFlipRotation rotationAndFlip, IEnumerable<string> fpDevices)
        {   
            var compatibleDevices = await GetCompatibleDevicesAsync(fpDevices);
            
            foreach (var device in compatibleDevices)
            {
                await EncryptedCommands.SetSensorRotationAndFlipAsync(DeviceClient, device.Item1, rotationAndFlip);
            }
            
            return true;
        }

        /// <summary>
        /// validUntil is the request's UtcEnd; as in the sensor path, devices are commanded
        /// sequentially and the result is true whenever no exception escapes.
        /// </summary>
        private async Task<bool> EnableFingerImageTransmissionAsync(DateTime validUntil, IEnumerable<string> fpDevices)
        {
            var compatibleDevices = await GetCompatibleDevicesAsync(fpDevices);
            
            foreach (var device in compatibleDevices)
            {
                await EncryptedCommands.EnableFingerImageTransmissionAsync(DeviceClient, device.Item1, validUntil);
            }
            
            return true;
        }

        /// <summary>
        /// Sets the same deadline in two places: the persisted CollectAppLogsUntil preference and
        /// the in-memory trace-file deadline.
        /// </summary>
        private void EnableCollectAppLogs(DateTime validUntil)
        {
            preferenceStorageService.SetPreference("CollectAppLogsUntil", validUntil);
            testConfiguration.EnableTraceFileUntil = validUntil;
        }

        /// <summary>
        /// Reads the whole log file into memory, uploads it under the transaction id, and only
        /// after the upload completes resets CollectAppLogsUntil to default(DateTime);
        /// testConfiguration.EnableTraceFileUntil is left unchanged. A missing file throws
        /// FileNotFoundException before anything is sent.
        /// </summary>
        private async Task StoreCollectedAppLogsAsync(Guid transactionId)
        {
            var appLogData = await System.IO.File.ReadAllBytesAsync(ConsoleLogger.GetAppLogsFilePath()).ConfigureAwait(true);
            var sendAppLogsModel = new SendAppLogsToSupportRequestDto(transactionId, appLogData);
            await SupportClient.SendAppLogsAsync(sendAppLogsModel).ConfigureAwait(true);
            preferenceStorageService.SetPreference("CollectAppLogsUntil", default(DateTime));
        }
    }
}
