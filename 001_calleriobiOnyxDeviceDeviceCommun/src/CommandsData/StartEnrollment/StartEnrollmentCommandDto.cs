/*
 * Sends "startAPEnroll" with Params under "params", carrying the access property id, optional
 * finger and session ids, and a notification flag.
 */
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

using Newtonsoft.Json;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.StartEnrollment;

public class StartEnrollmentCommandDto : BaseCommandDto
{
    public override string Method => "startAPEnroll";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
