/*
 * Parameters naming the access property and session that an enrollment result is confirmed for,
 * under the short JSON keys apid and sessid.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.ConfirmAccessPropertyEnrollment
{
    /// <summary>
    /// SessionId is a plain int, so an unset value is sent as 0 rather than being left out.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class ConfirmAccessPropertyEnrollmentParamsDto
    {
        /// <summary>
        /// Access property identifier.
        /// </summary>
        [JsonProperty("apid")]
        public System.Guid AccessPropertyId { get; set; }
        /// <summary>
        /// Session identifier.
        /// </summary>
        [JsonProperty("sessid")]
        public int SessionId { get; set; }
    }
}
