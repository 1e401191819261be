/*
 * Turns access-log entries of the current system or of one device into readable LogOverviewDTOs.
 * It fetches raw entries through the system and device clients, decrypts each base64 blob with a
 * CryptoEnricher for that device, and parses the bytes into an AccessLogMessage. It then enriches
 * the message with function, user and access point data from the other service clients. Each Parse
 * method builds a filter predicate and hands it to HandleEncryptedAccessLogMessageAsync, which
 * yields at most one entry. Fetch and notification methods initialize the key provider first; the
 * Parse methods do not. Failures while parsing are logged as warnings and become null results.
 */
using callerio.biOnyx.Mobile.Core.AccessLog;
using callerio.biOnyx.Mobile.Core.DataAccess;
using callerio.biOnyx.Mobile.Core.Services.AccessProperty;
using callerio.biOnyx.Mobile.Core.Services.Device;
using callerio.biOnyx.Mobile.Core.Services.Function;
using callerio.biOnyx.Mobile.Core.Services.System;
using callerio.biOnyx.Mobile.Core.Services.User;
using callerio.biOnyx.Shared.Models.DTO.AccessPoint;
using callerio.biOnyx.Shared.Models.DTO.AccessProperty;
using callerio.biOnyx.Shared.Models.DTO.Function;
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.DTO.Notification;
using callerio.biOnyx.Shared.Models.DTO.User;
using callerio.biOnyx.Shared.Models.Encryption;
using callerio.biOnyx.Shared.Models.Encryption.Enricher;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog.Version1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.Services.AccessLog
{
    public class AccessLogServiceClientBionyxMode : IAccessLogServiceClient
    {
        private const string Tag = nameof(AccessLogServiceClientBionyxMode);
        /// <summary>
        /// Passed to every user, access property, function and access point lookup in this class.
        /// </summary>
        private readonly IDataAccess dataAccessGoodNature;
        private readonly IUserServiceClient userServiceClient;
        private readonly ISystemServiceClient systemServiceClient;
        /// <summary>
        /// Unlike the other dependencies, this one is not null-checked; a null factory fails at the
        /// CreateLogger call in the constructor instead.
        /// </summary>
        private readonly ILoggerFactory loggerFactory;
        /// <summary>
        /// Shared with each CryptoEnricher created in DecryptAccessLogAsync; InitKeyProviderAsync
        /// is called on it before fetching or decrypting notifications.
        /// </summary>
        private readonly IEncryptionKeyProvider encryptionKeyFactory;
        private readonly IAccessPropertyServiceClient accessPropertyServiceClient;
        private readonly IDeviceServiceClient deviceClient;
        private readonly IFunctionServiceClient functionServiceClient;
        private readonly ILogger<AccessLogServiceClientBionyxMode> logger;

        public AccessLogServiceClientBionyxMode(
            ILoggerFactory loggerFactory,
            IEncryptionKeyProvider encryptionKeyFactory,
            IDeviceServiceClient deviceClient,
            IAccessPropertyServiceClient accessPropertyServiceClient,
            IUserServiceClient userServiceClient,
            ISystemServiceClient systemServiceClient,
            IFunctionServiceClient functionServiceClient,
            GoodNaturedDataAccess dataAccess)
        {
            this.userServiceClient = userServiceClient ?? throw new ArgumentNullException(nameof(userServiceClient));
            this.systemServiceClient = systemServiceClient ?? throw new ArgumentNullException(nameof(systemServiceClient));
            this.loggerFactory = loggerFactory;
            this.encryptionKeyFactory = encryptionKeyFactory ?? throw new ArgumentNullException(nameof(encryptionKeyFactory));
            this.accessPropertyServiceClient = accessPropertyServiceClient ?? throw new ArgumentNullException(nameof(accessPropertyServiceClient));
            this.deviceClient = deviceClient ?? throw new ArgumentNullException(nameof(deviceClient));
            this.functionServiceClient = functionServiceClient ?? throw new ArgumentNullException(nameof(functionServiceClient));
            dataAccessGoodNature = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            logger = loggerFactory.CreateLogger<AccessLogServiceClientBionyxMode>();
        }

        /// <summary>
        /// Resolves a notification to its access-log entry. The notification's properties must
        /// carry "deviceId" and "logId", the matching encrypted entry of the current system is
        /// decrypted, and a notification DTO is built from it. Returns null when a property is
        /// missing, no entry matches, or the decrypted entry has neither an action nor the
        /// smart-home connection flag. Any exception during decryption or lookup, including an
        /// empty decryption result, is logged as a warning and also yields null.
        /// </summary>
        public async Task<NotificationOverviewDTO?> BuildEncryptedNotificationAsync(NotificationOverviewDTO rawNotification)
        {
            // Keys must be loaded before the entry below can be decrypted.
            await encryptionKeyFactory.InitKeyProviderAsync().ConfigureAwait(continueOnCapturedContext: true);
            if (!rawNotification.Properties.TryGetValue("deviceId", out var deviceId))
            {
                logger.LogError($"{Tag}.{nameof(BuildEncryptedNotificationAsync)}: Cannot handle encrypted notifcation, device ID missing");
                return null;
            }

            if (!rawNotification.Properties.TryGetValue("logId", out var documentId))
            {
                logger.LogError($"{Tag}.{nameof(BuildEncryptedNotificationAsync)}: Cannot handle encrypted notifcation, document ID missing");
                return null;
            }

            // Filters only on device ID, because the document ID is already matched in the query
            // on the raw entries.
            Func<LogOverviewDTO, bool> selectLogFunction = (LogOverviewDTO dto) => dto.DeviceId == deviceId;
            // Keeps entries flagged encrypted whose device and document IDs both equal the
            // notification's. Where is deferred, so Any and FirstOrDefault each enumerate the
            // fetched logs.
            var source = (await systemServiceClient.GetLogsForCurrentSystemAsync().ConfigureAwait(continueOnCapturedContext: true)).Where((LogOverviewDTO log) => log.IsEncrypted && log.DeviceId == deviceId && log.DocumentId == documentId);
            if (!source.Any())
            {
                logger.LogWarning($"{Tag}.{nameof(BuildEncryptedNotificationAsync)}: Cannot handle encrypted notifcation, corresponding access log document not found");
                return null;
            }

            LogOverviewDTO log2 = source.FirstOrDefault();
            if (log2.IsEncrypted)
            {
                try
                {
                    IEnumerable<LogOverviewDTO> source2 = await HandleEncryptedAccessLogMessageAsync(deviceId, log2, selectLogFunction).ConfigureAwait(continueOnCapturedContext: true);
                    LogOverviewDTO logOverviewDTO = source2.FirstOrDefault();
                    if (logOverviewDTO.Action.HasValue)
                    {
                        // Integer division turns the action into a relay number, e.g. an Action of
                        // 23 gives relay 2, whose function details feed the notification.
                        int relayNumber = logOverviewDTO.Action.Value / 10;
                        FunctionDetailsShortDTO functionDetails = await functionServiceClient.GetFunctionDetailsForRelayAsync(dataAccessGoodNature, deviceId, relayNumber).ConfigureAwait(continueOnCapturedContext: true);
                        return AccessLogHelper.BuildNotificationDto(rawNotification, logOverviewDTO, functionDetails);
                    }

                    // Entries without an action still yield a notification when flagged as a
                    // smart-home connection call, but with no function details.
                    if (logOverviewDTO.IsSmartHomeConnectionCall)
                    {
                        return AccessLogHelper.BuildNotificationDto(rawNotification, logOverviewDTO, null);
                    }
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, $"{Tag}.{nameof(BuildEncryptedNotificationAsync)}: Cannot handle encrypted access log entry.");
                }
            }
            else
            {
                logger.LogError($"{Tag}.{nameof(BuildEncryptedNotificationAsync)}: Cannot handle encrypted notifcation, document has not encrypted flag set");
            }

            return null;
        }

        /// <summary>
        /// olderThan is passed on as is; null requests the newest logs without a cutoff.
        /// </summary>
        public async Task<IEnumerable<LogOverviewDTO>> GetRawLogDtosForSystemAsync(DateTime? olderThan)
        {
            await encryptionKeyFactory.InitKeyProviderAsync().ConfigureAwait(continueOnCapturedContext: true);
            return await (olderThan.HasValue ? systemServiceClient.GetLogsForCurrentSystemAsync(olderThan.Value) : systemServiceClient.GetLogsForCurrentSystemAsync()).ConfigureAwait(continueOnCapturedContext: true);
        }

        /// <summary>
        /// Works like the system variant but for one device: a null olderThan fetches without a
        /// cutoff.
        /// </summary>
        public async Task<IEnumerable<LogOverviewDTO>> GetRawLogDtosForDeviceAsync(string deviceId, DateTime? olderThan)
        {
            await encryptionKeyFactory.InitKeyProviderAsync().ConfigureAwait(continueOnCapturedContext: true);
            return await (olderThan.HasValue ? deviceClient.GetLogsForDeviceAsync(deviceId, olderThan.Value) : deviceClient.GetLogsForDeviceAsync(deviceId)).ConfigureAwait(continueOnCapturedContext: true);
        }

        /// <summary>
        /// Decrypts logsRaw.EncryptedLog rather than logsRaw itself, using the device ID stored on
        /// that inner entry. It keeps the result only if device, event time, Alexa routine flag and
        /// smart-home flag all match the arguments. timeStamp is converted to UTC before comparing,
        /// and a value of Kind Unspecified is treated as local time. Access points and the user ID
        /// are always resolved. A null logsRaw or EncryptedLog ends in the catch and returns null.
        /// </summary>
        public async Task<LogOverviewDTO?> ParseLogForLogDetailsAsync(string deviceId, DateTime timeStamp, LogOverviewDTO? logsRaw, bool IsAlexaRoutineNotification, bool IsSmartHomeConnectionCall)
        {
            Func<LogOverviewDTO, bool> selectFunction = (LogOverviewDTO dto) => dto.DeviceId == deviceId && dto.EventTime == timeStamp.ToUniversalTime() && dto.IsAlexaRoutineNotification == IsAlexaRoutineNotification && dto.IsSmartHomeConnectionCall == IsSmartHomeConnectionCall;
            try
            {
                return (await HandleEncryptedAccessLogMessageAsync(logsRaw.EncryptedLog.DeviceId, logsRaw.EncryptedLog, selectFunction, needsAccessPoints: true, needsUserId: true).ConfigureAwait(continueOnCapturedContext: true)).FirstOrDefault();
            }
            catch (Exception exception)
            {
                logger.LogWarning(exception, $"{Tag}.GetAccessLogsForDeviceAsync: Cannot read access log entry");
            }
            return null;
        }

        /// <summary>
        /// Keeps the decrypted entry only if its AccessPointId equals the argument. Access points
        /// are fetched, but the access property lookup runs only when the message has no user name.
        /// </summary>
        public async Task<LogOverviewDTO?> ParseLogForAccessPointAsync(int accessPointId, LogOverviewDTO? logsRaw)
        {
            Func<LogOverviewDTO, bool> selectFunction = (LogOverviewDTO dto) => dto.AccessPointId == accessPointId;
            try
            {
                return (await HandleEncryptedAccessLogMessageAsync(logsRaw.DeviceId, logsRaw, selectFunction, needsAccessPoints: true, needsUserId: false).ConfigureAwait(continueOnCapturedContext: true)).FirstOrDefault();
            }
            catch (Exception exception)
            {
                logger.LogWarning(exception, $"{Tag}.GetAccessLogsForDeviceAsync: Cannot read access log entry");
            }
            return null;
        }

        /// <summary>
        /// Keeps the entry only when its UserInfo ID equals userId; entries without UserInfo never
        /// match. needsUserId forces the access property lookup, so the user ID is refreshed even
        /// when a name is already present.
        /// </summary>
        public async Task<LogOverviewDTO?> ParseLogForUserAsync(Guid userId, LogOverviewDTO? logsRaw)
        {
            Func<LogOverviewDTO, bool> selectFunction = (LogOverviewDTO dto) => dto.UserInfo?.Id == userId;
            try
            {
                return (await HandleEncryptedAccessLogMessageAsync(logsRaw.DeviceId, logsRaw, selectFunction, needsAccessPoints: false, needsUserId: true).ConfigureAwait(continueOnCapturedContext: true)).FirstOrDefault();
            }
            catch (Exception exception)
            {
                logger.LogWarning(exception, $"{Tag}.GetAccessLogsForDeviceAsync: Cannot read access log entry");
            }
            return null;
        }

        /// <summary>
        /// Unlike the other Parse methods, this returns unencrypted entries unchanged without
        /// decrypting them. Encrypted ones are decrypted with the given deviceId, filtered on it,
        /// and skip the access point and forced user lookups. logsRaw is read before the try block,
        /// so a null value throws to the caller instead of returning null.
        /// </summary>
        public async Task<LogOverviewDTO?> ParseAccessLogForDeviceAsync(string deviceId, LogOverviewDTO? logsRaw)
        {
            Func<LogOverviewDTO, bool> selectFunction = (LogOverviewDTO dto) => dto.DeviceId == deviceId;
            if (logsRaw.IsEncrypted)
            {
                try
                {
                    return (await HandleEncryptedAccessLogMessageAsync(deviceId, logsRaw, selectFunction, needsAccessPoints: false, needsUserId: false).ConfigureAwait(continueOnCapturedContext: true)).FirstOrDefault();
                }
                catch (Exception exception)
                {
                    logger.LogWarning(exception, $"{Tag}.GetAccessLogsForDeviceAsync: Cannot handle encrypted access log entry");
                }
            }
            else
            {
                return logsRaw;
            }
            return null;
        }

        /// <summary>
        /// Shared pipeline for the Parse methods and the notification path. It decrypts and parses
        /// the entry, resolves the access point (only if needsAccessPoints) and the function name,
        /// fills in the user, and builds a DTO. The DTO comes back in a one-element list if
        /// selectFunction accepts it, otherwise the list is empty. Lookup exceptions are not caught
        /// here but in the callers.
        /// </summary>
        private async Task<IEnumerable<LogOverviewDTO>> HandleEncryptedAccessLogMessageAsync(string deviceId, LogOverviewDTO encryptedLog, Func<LogOverviewDTO, bool> selectFunction, bool needsAccessPoints = false, bool needsUserId = false)
        {
            List<LogOverviewDTO> result = new List<LogOverviewDTO>();
            AccessLogMessage? message = await RawAccessToLogMessageAsync(deviceId, encryptedLog).ConfigureAwait(continueOnCapturedContext: true);
            if (message == null)
            {
                // Unparseable content gives an empty list, so the callers' FirstOrDefault yields
                // null.
                return result;
            }

            AccessPointOverviewDTO accessPoint = await GetAccessPointAsync(message, needsAccessPoints).ConfigureAwait(continueOnCapturedContext: true);
            // Mutates the message before any DTO is built from it, so the resolved function name
            // is already in place.
            await GetFunctionNameAsync(deviceId, message).ConfigureAwait(continueOnCapturedContext: true);
            LogOverviewDTO? logOverviewDTO;
            // User data comes from the access property when one is present, otherwise from the
            // user ID. Action-only messages need no user lookup, and messages with none of the
            // three become an unknown-entry DTO.
            if (message.AccessPropertyId.HasValue)
            {
                await GetUserNameFromAccessPropertyAsync(message, needsUserId).ConfigureAwait(continueOnCapturedContext: true);
                logOverviewDTO = AccessLogHelper.CreateLogOverviewDTO(deviceId, message, accessPoint);
            }
            else if (message.UserId.HasValue)
            {
                await GetUserNameFromUserDetailsAsync(message).ConfigureAwait(continueOnCapturedContext: true);
                logOverviewDTO = AccessLogHelper.CreateLogOverviewDTO(deviceId, message, accessPoint);
            }
            else if (message.Action.HasValue)
            {
                logOverviewDTO = AccessLogHelper.CreateLogOverviewDTO(deviceId, message, accessPoint);
            }
            else
            {
                logOverviewDTO = AccessLogHelper.CreateUnKnowLogOverviewDTO(deviceId, message, accessPoint);
            }

            // The selection runs before these fields are set, so they never affect filtering.
            // EncryptedLog keeps the source entry, which ParseLogForLogDetailsAsync reads back to
            // decrypt again.
            if (selectFunction(logOverviewDTO))
            {
                logOverviewDTO.FingerIdentifier = message.FingerIdentifier;
                logOverviewDTO.AccessLogResult = message.AccessLogResult;
                logOverviewDTO.EncryptedLog = encryptedLog;
                result.Add(logOverviewDTO);
            }

            return result;
        }

        /// <summary>
        /// Fetches the display name only when the message lacks one. It reads UserId.Value, so the
        /// caller must ensure UserId has a value, as the branch in
        /// HandleEncryptedAccessLogMessageAsync does.
        /// </summary>
        private async Task GetUserNameFromUserDetailsAsync(AccessLogMessage message)
        {
            if (string.IsNullOrEmpty(message.UserName))
            {
                UserDetailsDTO apsUser = await userServiceClient.GetDetailsForUserAsync(dataAccessGoodNature, message.UserId.Value).ConfigureAwait(continueOnCapturedContext: true);
                message.UserName = apsUser.User.DisplayName;
                message.UserId = message.UserId.Value;
            }
        }

        /// <summary>
        /// Looks up the access property when the name is missing or the caller needs the user ID,
        /// overwriting both name and user ID with the property's values. Otherwise the message
        /// keeps its own values.
        /// </summary>
        private async Task GetUserNameFromAccessPropertyAsync(AccessLogMessage message, bool needsUserId)
        {
            if (string.IsNullOrEmpty(message.UserName) || needsUserId)
            {
                AccessPropertyDetailsDTO apUser = await accessPropertyServiceClient.GetAccessPropertyDetailsAsync(dataAccessGoodNature, message.AccessPropertyId.Value).ConfigureAwait(continueOnCapturedContext: true);
                message.UserName = apUser.UserName;
                message.UserId = apUser.UserId;
            }
        }

        /// <summary>
        /// Only messages with an action get a function name. An existing name is cut at the first
        /// "&lt;op&gt;", e.g. "Door&lt;op&gt;x" becomes "Door", and a name without the marker stays
        /// whole. An empty name is fetched for relay Action / 10.
        /// </summary>
        private async Task GetFunctionNameAsync(string deviceId, AccessLogMessage message)
        {
            if (message.Action.HasValue)
            {
                int relayNumber = message.Action.Value / 10;
                if (string.IsNullOrEmpty(message.FunctionName))
                {
                    FunctionDetailsShortDTO functionDetails = await functionServiceClient.GetFunctionDetailsForRelayAsync(dataAccessGoodNature, deviceId, relayNumber).ConfigureAwait(continueOnCapturedContext: true);
                    message.FunctionName = functionDetails.Name;
                }
                else
                {
                    message.FunctionName = message.FunctionName.Split("<op>")[0];
                }
            }
        }

        /// <summary>
        /// Returns null unless needsAccessPoints is set. Both lookups use AcquireDeviceId:
        /// MANUAL_INPUT and AUDIO_RECORDING entries are resolved as digital-input devices, and
        /// every other property type as an identification device.
        /// </summary>
        private async Task<AccessPointOverviewDTO> GetAccessPointAsync(AccessLogMessage message, bool needsAccessPoints)
        {
            AccessPointOverviewDTO accessPointOverviewDTO = null;
            if (needsAccessPoints)
            {
                switch (message.AccessPropertyType)
                {
                    case AccessPropertyTypeEnum.MANUAL_INPUT:
                    case AccessPropertyTypeEnum.AUDIO_RECORDING:
                        accessPointOverviewDTO = await deviceClient.GetAccesspointForDigitalInputDeviceAsync(dataAccessGoodNature, message.AcquireDeviceId).ConfigureAwait(continueOnCapturedContext: true);
                        break;
                    default:
                        accessPointOverviewDTO = await deviceClient.GetAccesspointForIdentificationDeviceAsync(dataAccessGoodNature, message.AcquireDeviceId).ConfigureAwait(continueOnCapturedContext: true);
                        break;
                }
            }

            return accessPointOverviewDTO;
        }

        /// <summary>
        /// Decrypts the entry, then lets AccessLogHelper type the bytes. A null typed message ends
        /// the pipeline with null before the parser runs.
        /// </summary>
        private async Task<AccessLogMessage?> RawAccessToLogMessageAsync(string deviceId, LogOverviewDTO rawLog)
        {
            byte[] rawBytes = await DecryptAccessLogAsync(deviceId, rawLog).ConfigureAwait(continueOnCapturedContext: true);
            AccessLogMessageDTOBase typedMessageContent = AccessLogHelper.GetTypedMessageContent(rawBytes, logger);
            if (typedMessageContent == null)
            {
                return null;
            }

            AccessLogMessage accessLogMessage = AccessLogMessageParser.BuildAccessLogMessage(typedMessageContent, deviceId);
            return accessLogMessage;
        }

        /// <summary>
        /// Decrypts the base64 blob with a CryptoEnricher built on each call from this device's
        /// access-log encryption data. A failure is swallowed only for entries not flagged
        /// encrypted, whose base64-decoded bytes are then returned as plain content. For flagged
        /// entries the exception propagates to the caller. Invalid base64 in an unflagged entry
        /// throws again at the fallback line.
        /// </summary>
        private async Task<byte[]> DecryptAccessLogAsync(string deviceId, LogOverviewDTO encryptedLog)
        {
            try
            {
                CryptoEnricher cryptoEnricher = new CryptoEnricher(encryptionKeyFactory, EncryptionDataProvider.CreateForAccessLog(deviceId), loggerFactory.CreateLogger<CryptoEnricher>());
                return await cryptoEnricher.DecryptBlobAsync(Convert.FromBase64String(encryptedLog.EncryptedBlob)).ConfigureAwait(continueOnCapturedContext: true);
            }
            catch (Exception) when (!encryptedLog.IsEncrypted)
            {
                logger.LogInformation($"{Tag}.{nameof(DecryptAccessLogAsync)}: Cannot decrypted data. Maybe the data are plain");
            }
            return Convert.FromBase64String(encryptedLog.EncryptedBlob);
        }

        public void InvalidateEncryptedAccessLogCache()
        {
            systemServiceClient.InvalidateEncryptedLogsCache();
        }
    }
}
