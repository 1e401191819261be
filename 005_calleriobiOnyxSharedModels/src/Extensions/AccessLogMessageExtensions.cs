/*
 * Converts access-log DTOs into AccessLogMessage objects. The older DTO is mapped field by field
 * here, with the time-window filter result always set to Unknown. The base DTO and a device id are
 * passed to AccessLogMessageParser instead.
 */
using callerio.biOnyx.Shared.Models.DTO.Log;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog.Version1;
using callerio.biOnyx.Shared.Models.IoT.Messages.AccessLog.Version1.Filter;
using System;

namespace callerio.biOnyx.Shared.Models.Extensions
{
    public static class AccessLogMessageExtensions
    {
        public static AccessLogMessage ToAccessLogMessage(this AccessLogMessageDTO_0 accessLogMessageDTO)
        {
            // With no access property id, the Guid and digital-input arguments are both null and
            // neither parse is attempted.
            if (String.IsNullOrEmpty(accessLogMessageDTO.AccessPropertyId))
            {
                return new AccessLogMessage(accessLogMessageDTO.Timestamp, accessLogMessageDTO.Action, accessLogMessageDTO.ActionDeviceId, accessLogMessageDTO.AcquireDeviceId, null, null, accessLogMessageDTO.AccessPropertyResult, accessLogMessageDTO.ExtractionResult, AccessLogFilterDataTimeWindowResult.Unknown);
            }

            // The TryParse result is ignored. On failure the out value is Guid.Empty, which the
            // check below turns into a null id.
            Guid.TryParse(accessLogMessageDTO.AccessPropertyId, out Guid accessPropertyIdGuid);
            Guid? accessPropertyId = null;
            if (accessPropertyIdGuid != Guid.Empty)
            {
                accessPropertyId = accessPropertyIdGuid;
            }

            // The same string is also offered to DigitalInputDTO.TryParse, and its out value is
            // passed on whatever the parse result.
            DigitalInputDTO.TryParse(accessLogMessageDTO.AccessPropertyId, out DigitalInputDTO digitalInputDTO);

            return new AccessLogMessage(accessLogMessageDTO.Timestamp, accessLogMessageDTO.Action, accessLogMessageDTO.ActionDeviceId, accessLogMessageDTO.AcquireDeviceId, accessPropertyId, digitalInputDTO, accessLogMessageDTO.AccessPropertyResult, accessLogMessageDTO.ExtractionResult, AccessLogFilterDataTimeWindowResult.Unknown);
        }

        /// <summary>
        /// This overload leaves all parsing to AccessLogMessageParser, using the device id the
        /// caller supplies.
        /// </summary>
        public static AccessLogMessage ToAccessLogMessage(this AccessLogMessageDTOBase accessLogMessageDTO, string deviceId)
        {
            return AccessLogMessageParser.BuildAccessLogMessage(accessLogMessageDTO, deviceId);
        }
    }
}
