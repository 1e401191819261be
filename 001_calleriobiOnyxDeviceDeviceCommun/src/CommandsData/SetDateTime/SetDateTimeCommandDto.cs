/*
 * Sends "setDateTime" with the public seven-field Params object written under the JSON key
 * "params".
 */
using Newtonsoft.Json;
using callerio.biOnyx.Shared.Models.CommandsData.BaseCommandData;

namespace callerio.biOnyx.Device.DeviceCommunication.CommandsData.SetDateTime;

public class SetDateTimeCommandDto : BaseCommandDto
{
    public override string Method => "setDateTime";

    [JsonProperty("params")]
    public Params? Params { get; set; }
}
