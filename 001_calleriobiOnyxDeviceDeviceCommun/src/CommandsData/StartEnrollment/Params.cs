using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.StartEnrollment;

/// <summary>
/// Parameters for starting enrollment on an access property; which optional identifiers must be set
/// depends on the log source.
/// </summary>
public class Params
{
    /// <summary>
    /// Die Guid der Zugangseigenschaft, für die ein Finger oder Session hinzugefügt werden soll. Nicht null für <see cref="LogSource.Cloud"/>
    /// </summary>
    [JsonProperty("apid")]
    public Guid AccessPropertyId { get; set; }

    /// <summary>
    /// Die fingerId, unter der der Finger für die Zugangseigenschaft <see cref="AccessPropertyId"/> hinzugefügt soll. Nicht null für <see cref="LogSource.Cloud"/>
    /// </summary>
    [JsonProperty("fingerid")]
    public int? FingerId { get; set; }

    /// <summary>
    /// Die Session id der Zugangseigenschaft, die hinzugefügt werden soll. Nicht null für
    /// <see cref="LogSource.Realm"/>
    /// </summary>
    [JsonProperty("sessid")]
    public int? SessionId { get; set; }

    /// <summary>
    /// Sent as "apnot"; false is still written, because default values are not suppressed here.
    /// </summary>
    [JsonProperty("apnot")]
    public bool EnableNotifications { get; set; }
}
